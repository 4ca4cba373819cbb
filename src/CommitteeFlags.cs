using UnityEngine;

public class CommitteeFlags : MonoBehaviour
{
    [SerializeField]
    private GameObject FlagI = null;
    [SerializeField]
    private GameObject FlagPending = null;
    [SerializeField]
    private GameObject FlagClass = null;

    private void Start()
    {
        if (FlagClass)
        {
            FlagClass.SetActive(false);
        }
        if (FlagPending)
        {
            FlagPending.SetActive(true);
        }
        if (FlagI)
        {
            FlagI.SetActive(false);
        }
    }

    private void Update()
    {
        // There are no null checks here, so all three flags must be assigned; Start's checks only
        // cover the first frame.
        switch (Singleton<GameplayManager>.Instance.RaceState)
        {
            case AlvaRen.Common.Protocol.RaceStateIDs.Pending:
                FlagPending.SetActive(true);
                FlagClass.SetActive(false);
                FlagI.SetActive(false);
                break;
            case AlvaRen.Common.Protocol.RaceStateIDs.Warning:
                FlagPending.SetActive(false);
                FlagClass.SetActive(true);
                FlagI.SetActive(true);
                break;
            case AlvaRen.Common.Protocol.RaceStateIDs.OneMinute:
                FlagPending.SetActive(false);
                FlagClass.SetActive(true);
                FlagI.SetActive(false);
                break;
            default:
                FlagPending.SetActive(false);
                FlagClass.SetActive(false);
                FlagI.SetActive(false);
                break;
        }
    }
}
