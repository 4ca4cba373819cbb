/*
 * A button that saves manager state and then exits the application; it starts hidden, and further
 * clicks are ignored once exiting has begun.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ExitButton : MonoBehaviour
{
    private bool isExiting;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnExit);

        // The listener is registered before deactivating, so the button works as soon as other
        // code activates it.
        this.gameObject.SetActive(false);
    }

    private void OnExit()
    {
        if (isExiting)
        {
            return;
        }

        StartCoroutine(Exit());
    }

    private IEnumerator Exit()
    {
        // Set first so that clicks during the 0.6-second wait do not start a second exit.
        isExiting = true;

        Singleton<GameManager>.Instance.ForceSaveManagers();

        //Wait for upload to finish
        yield return new WaitForSeconds(0.6f);

        //Force kill the application
        if (!Application.isEditor)
            System.Diagnostics.Process.GetCurrentProcess().Kill();

        //Close the application
        Application.Quit();
    }
}
