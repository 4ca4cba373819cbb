/*
 * A friend list group label whose separator object Init shows or hides.
 */
using UnityEngine;

public class FriendGroupLabel : MonoBehaviour
{
    [SerializeField]
    private GameObject separator = default;

    public void Init(bool displaySeparator)
    {
        separator.SetActive(displaySeparator);
    }
}
