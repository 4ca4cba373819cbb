/*
 * Serializable UnityEvent with an int argument, for Inspector-editable event fields.
 */
using UnityEngine;
using UnityEngine.Events;
using AlvaRen.Common.Protocol;

[System.Serializable]
public class UnityEventInt : UnityEvent<int>
{

}
