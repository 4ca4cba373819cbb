/*
 * Serializable UnityEvent with a float argument, for Inspector-editable event fields.
 */
using UnityEngine;
using UnityEngine.Events;
using AlvaRen.Common.Protocol;

[System.Serializable]
public class UnityEventFloat : UnityEvent<float>
{

}
