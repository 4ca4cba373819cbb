/*
 * Serializable UnityEvent with a string argument, for Inspector-editable event fields.
 */
using UnityEngine;
using UnityEngine.Events;
using AlvaRen.Common.Protocol;

[System.Serializable]
public class UnityEventString : UnityEvent<string>
{

}
