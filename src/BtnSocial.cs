/*
 * Accepts a player id and optional name, then ignores them.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BtnSocial : MonoBehaviour {

    public void SetIdPlayer(string id, string name = "") {
    }
}
