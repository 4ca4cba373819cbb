/*
 * Sets the active state of root objects with a given name in a given scene to match the toggle.
 */
namespace AlvaRen.FrontEnd
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class DebugActivateObjectOnScene : DebugOption
    {
        [SerializeField]
        private string sceneName = "Lobby";

        [SerializeField]
        private string objectToActivate = "OldLobbyMenu";

        protected override void OnSwitch(bool on)
        {
            base.OnSwitch(on);

            StartCoroutine(this.CheckScene(on));
        }

        /// <summary>
        /// While the named scene is active but still loading, waits one frame at a time. Once it
        /// has loaded, sets every root object with the target name and stops. If another scene is
        /// active, stops at once without changes.
        /// </summary>
        private IEnumerator CheckScene(bool on)
        {
            while (true)
            {
                Scene scene = SceneManager.GetActiveScene();

                if (scene.name == this.sceneName && scene.IsValid())
                {
                    if (scene.isLoaded)
                    {
                        GameObject[] rootGameObjects = scene.GetRootGameObjects();

                        for (int i = 0; i < rootGameObjects.Length; ++i)
                        {
                            if (rootGameObjects[i].name == this.objectToActivate)
                            {
                                rootGameObjects[i].SetActive(on);
                            }
                        }

                        // Stops after a single pass, so objects that become roots later are not
                        // affected by this switch.
                        break;
                    }

                    yield return null;
                }
                else
                {
                    break;
                }
            }
        }
    }
}
