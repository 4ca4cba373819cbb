/*
 * Defines an empty MonoBehaviour, a component type with no fields or behavior of its own.
 */
using UnityEngine;

public class SocketDummy : MonoBehaviour
{
}
