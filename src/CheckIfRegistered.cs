/*
 * Hides the resend-password button on enable whenever the player is already registered.
 */
using UnityEngine;

public class CheckIfRegistered : MonoBehaviour
{
    [SerializeField] private GameObject ResendPassButton;

    private void OnEnable()
    {
        if (GameSparksManager.Instance.IsPlayerRegistered)
        {
            ResendPassButton.SetActive(false);
        }
    }
}
