/*
 * Opens the marina scene from the lobby with the boat id chosen by the boat list manager, or 0
 * when that manager is absent. Nothing loads when no scene controller can be reached.
 */
using UnityEngine;

public class LobbyMarinaButton : MonoBehaviour {

    public void OnClick()
    {
        GameManager gameMgr = Singleton<GameManager>.Instance;
        SceneController sceneController = gameMgr != null ? gameMgr.SceneController : null;
        if (sceneController == null)
        {
            Debug.LogError("Scene controller not found");
            return;
        }

        int boatId = 0;
        BoatsListManager boatMgr = Singleton<BoatsListManager>.Instance;
        if (boatMgr != null)
        {
            boatId = boatMgr.HighestLevelBoatWithUpgradeOrRandom;
        }
        sceneController.LoadMarinaScene(boatId, false);
    }
}
