/*
 * Serializable UnityEvent type that passes a ButtonScaleOnMouse to its listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[Serializable]
public class ButtonScaleOnMouseClickEvent : UnityEvent<ButtonScaleOnMouse> { }
