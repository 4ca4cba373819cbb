/*
 * Forwards Unity's OnGUI calls to OnGUIDraw on the Reporter component of the same GameObject,
 * which Awake looks up once.
 */
using UnityEngine;

public class ReporterGUI : MonoBehaviour
{
    Reporter reporter;

	// Use this for initialization
	void Awake ()
    {
        reporter = gameObject.GetComponent<Reporter> ();
	}

    void OnGUI()
    {
        reporter.OnGUIDraw();
    }
}
