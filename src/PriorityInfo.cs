/*
 * In debug mode, labels other players' boats with their current priority rule or penalty number,
 * using text objects that follow each boat on screen. OnEnable gathers all child texts, caches
 * their RectTransforms and hides them, then works out the canvas size used for projection. Update
 * hands texts out in user order, skipping users without a boat object and the watched player
 * unless penalised, and hides whatever texts are left over.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using System;
using AlvaRen.Common.Protocol;

public class PriorityInfo : MonoBehaviour
{
    [SerializeField]
    private bool isRuleDisplayEnabled = false;
    [SerializeField]
    private TextMeshProUGUI[] prioritiesText = null;
    private RectTransform[] textTransforms = null;

    [SerializeField]
    [Tooltip("Offset based on cam position")]
    private Vector2 prioritiesTextOffset = new Vector2(8, 8);
    [SerializeField]
    private Vector2 prioritiesTextScaleRange = new Vector2(1, 2);
    [SerializeField]
    private float prioritiesTextMaxScaleDistance = 100f;
    [SerializeField]
    private RectTransform canvasRect = null;
    [SerializeField]
    private Vector2 sizeDelta = Vector2.zero;
    private CanvasRatioScaler m_canvasRatioScaler;
    private Dictionary<PriorityRuleIDs, string> formattedRuleNames = new Dictionary<PriorityRuleIDs, string >();

    public bool IsRuleDisplayEnabled { get { return isRuleDisplayEnabled; } }

	private void OnEnable ()
	{
        prioritiesText = GetComponentsInChildren<TextMeshProUGUI>(true);

        if (prioritiesText == null || prioritiesText.Length == 0)
            return;

        textTransforms = new RectTransform[prioritiesText.Length];
        for (int i = 0; i < prioritiesText.Length; ++i)
        {
            textTransforms[i] = prioritiesText[i].gameObject.GetComponent<RectTransform>();
            prioritiesText[i].gameObject.SetActive(false);
        }

        // Overwritten from OptionsMenu.DebugMode here and on every Update, so the serialized value
        // has no lasting effect.
        isRuleDisplayEnabled = OptionsMenu.DebugMode;        

        if (canvasRect == null)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            if (canvas == null)
                return;

            canvasRect = GetComponent<RectTransform>();
            m_canvasRatioScaler = GetComponentInParent<CanvasRatioScaler>();
            sizeDelta = canvasRect.sizeDelta;
            CanvasScaler canvasScaler = m_canvasRatioScaler != null ? m_canvasRatioScaler.GetComponentInParent<CanvasScaler>() : null;
            // A zero size falls back to the CanvasScaler's reference resolution.
            if (sizeDelta == Vector2.zero && canvasScaler != null)
                sizeDelta = new Vector2(canvasScaler.referenceResolution.x, canvasScaler.referenceResolution.y);
        }
	}
	
	private void Update ()
	{
        isRuleDisplayEnabled = OptionsMenu.DebugMode;
        if (!isRuleDisplayEnabled)
            return;

        UsersManager userManager = UsersManager.Instance;
        if(userManager == null)
            return;

        List<User> users = userManager.Users;
        int usersCount = users?.Count ?? 0;
        if (usersCount == 0)
            return;

        // The local user is preferred, then the focused user; with neither, or a non-positive id,
        // nothing is updated and the texts keep their last state.
        int screenPlayerId = userManager.LocalUser?.Id ?? userManager.FocusedUser?.Id ?? 0;
        if (screenPlayerId <= 0)
            return;
        
        int textIndex = 0;
        for (int i = 0; i < usersCount; ++i)
        {
            if (textIndex >= prioritiesText.Length)
                break;

            TextMeshProUGUI text = prioritiesText[textIndex];
            // Hidden first so that, if this user is skipped, the same text stays hidden and is
            // reused for the next user; textIndex advances only when a label is filled.
            text.gameObject.SetActive(false);

            User user = users[i];
            PriorityRuleIDs rule = user.CurrentPriorityRule;
            if(user.Id == screenPlayerId && !user.HasPenalty)
                continue;

            BoatData boatData;
            Boat boat;
            if ((boatData = user.BoatData) == null || (boat = boatData.BoatObject) == null)
                continue;

            Vector3 boatPosition = boat.transform.position;
            // Lerp clamps its factor, so with range (1, 2) and max distance 100, a boat 50 units
            // away scales to 1.5 and anything beyond 100 stays at 2.
            float scale = Mathf.Lerp(prioritiesTextScaleRange.x, prioritiesTextScaleRange.y, Vector3.Distance(boatPosition, Camera.main.transform.position) / prioritiesTextMaxScaleDistance);

            textTransforms[textIndex].parent.localPosition = Vector3.zero;

            textTransforms[textIndex].FollowWorldTransform(boatPosition, prioritiesTextOffset + (m_canvasRatioScaler != null ? m_canvasRatioScaler.CenterOffset : Vector2.zero), sizeDelta, scale);

            if (rule != PriorityRuleIDs.None && user.HasPenalty)
            {
                // Penalised users show "! n !" with n from Penalties.GetPenaltyNumber, or "!!!"
                // when the penalty carries no details.
                text.text = (user.LastPenalty == null) ? "!!!" : ("! " + Penalties.GetPenaltyNumber(user.LastPenalty.Reason) + " !"); 
                text.color = Color.red; 
            }
            else if (rule != PriorityRuleIDs.None)
            {
                text.text = GetRuleFormattedName(rule);
                // Red when this user holds priority, green otherwise.
                text.color = user.CurrentPriorityState == User.PriorityState.Priority ? Color.red : Color.green;
            }
            else
            {
                text.text = string.Empty;
                text.color = Color.white;
            }

            if (!text.gameObject.activeInHierarchy)
                text.gameObject.SetActive(true);

            ++textIndex;
        }

        for (; textIndex < prioritiesText.Length; ++textIndex)
            prioritiesText[textIndex].gameObject.SetActive(false);

    }
    /// <summary>
    /// Caches a display label per rule by stripping "Rule" from the enum name and dividing numbers
    /// of 100 or more by ten. Rule161 would give 16.1 but is forced to "16", and a non-numeric
    /// remainder is kept as text.
    /// </summary>
    private string GetRuleFormattedName(PriorityRuleIDs ruleID)
    {
        string ruleName = string.Empty;
        if (!formattedRuleNames.TryGetValue(ruleID, out ruleName))
        {
            ruleName = ruleID.ToString().Replace("Rule", string.Empty);
            int ruleNr = 0;
            if (Int32.TryParse(ruleName, out ruleNr))
            {
                if (ruleNr < 100)
                    ruleName = ruleNr.ToString();
                else
                    ruleName = ((float)ruleNr / 10).ToString();
            }

            if(ruleID == PriorityRuleIDs.Rule161)
                ruleName = "16";

            formattedRuleNames[ruleID] = ruleName;
        }
        return ruleName;
    }
}
