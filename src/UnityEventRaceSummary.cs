/*
 * UnityEvent passing a RaceSummary to listeners; it has no Serializable attribute.
 */
using UnityEngine;
using UnityEngine.Events;
using AlvaRen.Common.Protocol;

public class UnityEventRaceSummary : UnityEvent<RaceSummary>
{

}
