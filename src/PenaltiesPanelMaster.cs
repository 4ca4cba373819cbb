/*
 * Feeds the penalty panel each frame from the local user's penalty state, or with random sample
 * values when debugMode is set.
 */
using UnityEngine;

public class PenaltiesPanelMaster : MonoBehaviour
{
    [SerializeField]
    private PenaltiesPanel penaltiesPanel;

    [Header("Debug")]
    [SerializeField]
    private bool debugMode;

    void Awake()
    {

    }

    void Update()
    {
        if (debugMode)
            DebugUpdate();
        else
            RealUpdate();
    }

    void DebugUpdate()
    {
        if (!penaltiesPanel)
            return;

        // Cycles every 4 seconds, on for 3 and off for 1; values are drawn only while the panel is
        // off, so each on phase keeps one sample (countdown 0–59, penalties 0–2, as the int Range
        // upper bound is exclusive).
        if (Mathf.Repeat(UnityEngine.Time.timeSinceLevelLoad, 4f) < 3f)
        {
            if (!penaltiesPanel.IsOn)
            {
                penaltiesPanel.CountdownValue = UnityEngine.Random.Range(0, 60);
                string[] vals = new string[] { "10", "11", "12", "13", "15", "16", "17", "18.2", "18.3", "22.2", "22.3", "31" };
                penaltiesPanel.RuleNumber = vals[UnityEngine.Random.Range(0, vals.Length)];
                penaltiesPanel.PenaltiesAmount = UnityEngine.Random.Range(0, 3);
            }

            penaltiesPanel.TurnOn();
        }
        else
            penaltiesPanel.TurnOff();
    }

    void RealUpdate()
    {
        if (!penaltiesPanel)
            return;

        if (!UsersManager.Instance)
            return;

        if (UsersManager.Instance.LocalUser == null)
            return;

        if (UsersManager.Instance.LocalUser.HasPenalty)
        {
            penaltiesPanel.TurnOn();
            penaltiesPanel.PenaltiesAmount = UsersManager.Instance.LocalUser.PenaltiesCount;
            // A penalty with no details (the sandbox's fake penalty) shows no countdown or rule.
            if (UsersManager.Instance.LocalUser.LastPenalty == null)
                return;
            // Integer division truncates, so 12500 ms shows 12.
            penaltiesPanel.CountdownValue = UsersManager.Instance.LocalUser.LastPenalty.TimeToRecoverMs/1000;
            penaltiesPanel.RuleNumber = Penalties.GetPenaltyNumber(UsersManager.Instance.LocalUser.LastPenalty.Reason);
        }
        else
        {
            // Resetting to zero means the next penalty counts as an increase and shows the warning
            // sign again.
            penaltiesPanel.PenaltiesAmount = 0;

            penaltiesPanel.TurnOff();
        }
    }
}
