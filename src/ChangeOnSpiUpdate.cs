/*
 * Activates this GameObject when isSpi equals the broadcast spiOn value and deactivates it
 * otherwise, so one variant shows with the spinnaker set and the other without it.
 */
using UnityEngine;

[AddComponentMenu("BoatAnimation/ChangeOnSpiUpdate")]
[DisallowMultipleComponent]
public class ChangeOnSpiUpdate : MonoBehaviour {
    [SerializeField]
    public bool isSpi;

    public void OnSpiChange(bool spiOn)
    {
        if (isSpi && spiOn || !isSpi && !spiOn)
        {
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }
}
