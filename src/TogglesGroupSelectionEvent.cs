/*
 * UnityEvent carrying one int, marked Serializable so it can be a serialized field and wired up in
 * the inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class TogglesGroupSelectionEvent : UnityEvent<int>
{
}
