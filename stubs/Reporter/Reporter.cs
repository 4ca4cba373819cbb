// Stand-in for the "Reporter" in-game log viewer asset: there is no GUI here, so drawing does nothing.
using UnityEngine;

public class Reporter : MonoBehaviour
{
	public void OnGUIDraw() { }
}
