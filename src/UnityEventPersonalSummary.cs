/*
 * UnityEvent passing a PersonalSummary to listeners; it has no Serializable attribute.
 */
using UnityEngine;
using UnityEngine.Events;
using AlvaRen.Common.Protocol;

public class UnityEventPersonalSummary : UnityEvent<PersonalSummary>
{

}
