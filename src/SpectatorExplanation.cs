/*
 * On Start, shows every object in mobileSpecifics and hides every object in webSpecifics, with no
 * platform check.
 */
using UnityEngine;

public class SpectatorExplanation : MonoBehaviour
{
    [SerializeField]
    private GameObject[] mobileSpecifics;
    [SerializeField]
    private GameObject[] webSpecifics;

    void Start()
    {
        ToggleGameObjects(mobileSpecifics, webSpecifics);
    }

    /// <summary>
    /// Pass empty arrays to avoid changing anything.
    /// </summary>
    void ToggleGameObjects(GameObject[] activeObjects, GameObject[] inactiveObjects)
    {
        // A null array is skipped, so either list may be left unassigned.
        if (activeObjects != null)
        {
            foreach (GameObject obj in activeObjects)
            {
                obj.SetActive(true);
            }
        }

        if (inactiveObjects != null)
        {
            foreach (GameObject obj in inactiveObjects)
            {
                obj.SetActive(false);
            }
        }
    }
}
