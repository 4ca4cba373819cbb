/*
 * Drives one leg row in the race editor: it links a start and an end InOutPoint, shows their
 * ground distance, and keeps a variable set of number input fields whose parsed values form
 * Numbers. NumSlots decides how many fields exist, and _RefreshLabels clones or destroys fields to
 * match it before rebuilding Numbers from the field texts. Every add, remove or edit therefore
 * passes through _RefreshLabels. A static cache of all rows lets other code ask whether the
 * pointer or keyboard focus is on any row.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class RaceEditorLegLine : MonoBehaviour
{
    /// <summary>
    /// Shared by all rows. It is rebuilt in OnEnable and OnDisable, and built lazily if a static
    /// property is read first.
    /// </summary>
    static RaceEditorLegLine[] Cache = null;
    public static bool IsInteractingWithOne { get
        {
            var list = Cache ?? (Cache = FindObjectsOfType<RaceEditorLegLine>());
            for (int i = list?.Length ?? 0; i-- > 0;)
            {
                var raceEditor = list[i];
                // Cached entries can refer to rows destroyed since the last rebuild, and those
                // compare equal to null.
                if (raceEditor == null) { continue;  }
                if (raceEditor.IsOnInput) {  return true; }
            }

            return false;
        } }
    public static bool IsOverOne { get
        {
            var list = Cache ?? (Cache = FindObjectsOfType<RaceEditorLegLine>());
            for (int i = list?.Length ?? 0; i-- > 0;)
            {
                var raceEditor = list[i];
                if (raceEditor == null) { continue; }
                // Unlike IsInteractingWithOne, hovering the arrow button also counts here.
                if (raceEditor.IsOver || raceEditor.IsOnInput) { return true; }
            }

            return false;
        } }

    [SerializeField] SpriteSwapButton m_buttonDelete;
    [SerializeField] SpriteSwapButton m_buttonAdd;
    [SerializeField] TextMeshProUGUI m_labelDistPrefix;
    [SerializeField] TextMeshProUGUI m_labelDistValue;
    [SerializeField] ButtonScaleOnMouse m_buttonArrow;
    [SerializeField] GameObject m_legNumberContainer;
    private bool m_prevIsLegNumberShown;

    public InOutPoint PointStart { get; private set; }
    public InOutPoint PointEnd { get; private set; }
    public float Distance { get
        {
            if (PointEnd == null || PointStart == null) { return 0f; }
            Vector3 _z = PointStart.WorldPosition / 1f, _a = PointEnd.WorldPosition / 1f;
            // Height is dropped so the result is a ground-plane distance; for example, start
            // (0,5,0) and end (3,0,4) give 5.
            _z.y = _a.y = 0f;

            return Vector3.Distance(_z, _a);
        } }
    public float Angle { get
        {
            if (PointStart != null)
            {
                // The start point's angle is used when that point is linked or being dragged.
                // Otherwise the end point's angle is turned by 180 degrees so it faces back along
                // the leg.
                if (PointStart.ConnectedPoint != null || PointStart.IsInteracting)
                    return PointStart.Angle;
            }

            if (PointEnd != null)
            {
                if (PointEnd.ConnectedPoint != null || PointEnd.IsInteracting)
                    return PointEnd.Angle + 180f;
            }

            return 0f;
        } }

    [SerializeField] private List<TMP_InputField> m_fields = new List<TMP_InputField>();
    private int m_numSlots = 1;

    /// <summary>
    /// Holds the distinct positive integers parsed from the fields, in field order. _RefreshLabels
    /// rebuilds it, so direct edits do not last past the next refresh.
    /// </summary>
    public List<int> Numbers = new List<int>();
    public bool IsOnInput { get {
            for (int i = m_fields.Count; i-- > 0; )
            {
                if (m_fields[i].isFocused) { return true;  }
            }

            return false; } }
    public bool IsOver { get { return m_buttonArrow.IsOver; } }

    private void Awake()
	{
        // With one slot, the _RefreshLabels call below destroys any extra fields serialized on the
        // object. Only the first field is wired here because each clone gets the listener when it
        // is created.
        NumSlots = 1;
        m_buttonDelete.gameObject.SetActive(false);
        _RefreshLabels();
        m_buttonAdd.ClickListener = AddOneSlot;
        m_buttonDelete.ClickListener = RemoveOneSlot;
        m_fields[0].onValueChanged.AddListener(_OnOneValueChanged);
    }

    private void OnEnable()
    {
        Cache = FindObjectsOfType<RaceEditorLegLine>();
    }
    private void OnDisable()
    {
        Cache = FindObjectsOfType<RaceEditorLegLine>();
    }

    private void Update()
    {
        _RefreshDist();
        _RefreshFocus();
    }

    public bool IsStartLeg { get { return PointStart != null && PointStart.IsFromStartLine; } }
    public bool IsFinishLeg { get { return PointEnd != null && PointEnd.IsFromStartLine; } }

    /// <summary>
    /// Both the getter and the setter clamp to at least 1, so decrementing from 1 stays at 1.
    /// </summary>
    public int NumSlots { get { return Mathf.Max(m_numSlots, 1); } private set { m_numSlots = Mathf.Max(value, 1); } }
    public void OnAdded(InOutPoint pointStart, InOutPoint pointEnd)
    {
        PointStart = pointStart;
        PointEnd = pointEnd;
        Numbers.Clear();
        _Refresh();
    }

    public void AddOneSlot(SpriteSwapButton button = null)
    {
        NumSlots++;
        m_buttonDelete.gameObject.SetActive(true);
        _RefreshLabels();
    }
    public void RemoveOneSlot(SpriteSwapButton button = null)
    {
        if (NumSlots == 1) {
            m_buttonDelete.gameObject.SetActive(false);
            return;
        }

        NumSlots--;
        m_buttonDelete.gameObject.SetActive(NumSlots > 1);
        _RefreshLabels();
        if (Singleton<RaceEditorCourseLengthDisplay>.Instance != null)
        { Singleton<RaceEditorCourseLengthDisplay>.Instance.Refresh(); }
    }

    public void AddNumber(int number)
    {
        // Duplicates are ignored, so calling AddNumber(3) twice gives one entry.
        if (Numbers.Contains(number)) { return; }

        Numbers.Add(number);
        // Example: with Numbers [3] in one field, AddNumber(5) makes [3,5] and adds a slot whose
        // new field reads "?" (that refresh rebuilds Numbers as [3]). It then writes 5 into the
        // last field, and _Refresh parses it back to [3,5].
        if (NumSlots < Numbers.Count) { AddOneSlot();  }

        m_fields[m_fields.Count - 1].text = number.ToString();
        _Refresh();
    }
    /// <summary>
    /// Extra field objects are removed here and the remaining field is reset to "?".
    /// </summary>
    public void ClearNumbers()
    {
        NumSlots = 1;
        m_fields[0].text = "?";
        _RefreshLabels();
        Numbers.Clear();
        m_buttonDelete.gameObject.SetActive(false);
    }

    private void _Refresh()
    {
        _RefreshLabels();
        _RefreshDist();
    }

    private void _RefreshLabels()
    {
        TMP_InputField tmpfield;
        // Fields are removed from the end, so the earlier fields keep their text when slots
        // shrink.
        while (m_fields.Count > NumSlots)
        {
            tmpfield = m_fields[m_fields.Count - 1];
            Destroy(tmpfield.gameObject);
            m_fields.RemoveAt(m_fields.Count - 1);
        }
        while (m_fields.Count < NumSlots)
        {
            // New fields are clones of the first field under the same parent. When the row is
            // active, the current selection is cleared first so that the new field takes focus.
            var go = Instantiate(m_fields[0].gameObject);
            go.transform.SetParent(m_fields[0].transform.parent, false);
            tmpfield = go.GetComponent<TMP_InputField>();
            tmpfield.text = "?";
            if (gameObject.activeInHierarchy)
            {
                EventSystem.current.SetSelectedGameObject(null, null);
                tmpfield.Select();
            }
            tmpfield.onValueChanged.AddListener(_OnOneValueChanged);

            m_fields.Add(tmpfield);
        }

        // Re-appended in this order so the buttons and distance labels stay after all the fields
        // in the layout.
        m_buttonAdd.transform.SetAsLastSibling();
        m_buttonDelete.transform.SetAsLastSibling();
        m_labelDistPrefix.transform.SetAsLastSibling();
        m_labelDistValue.transform.SetAsLastSibling();

        int count = m_fields.Count, number = 0;
        Numbers.Clear();
        for (int i = 0; i < count; i++)
        {
            var field = m_fields[i];
            tmpfield = field;
            // A field counts as empty when it is blank or exactly "?". Otherwise stray question
            // marks are trimmed, so "?7" becomes "7".
            bool isEmpty = string.IsNullOrEmpty(field.text) || tmpfield.text == "?", isFocused = tmpfield.isFocused;
            if (!isEmpty)
            {
                tmpfield.text = tmpfield.text.Trim('?');
                // Non-numbers, zero and negative values revert to "?". A number already present
                // keeps its text in the field but is added to Numbers only once.
                if (!int.TryParse(tmpfield.text, out number) || number < 1)
                {
                    tmpfield.text = "?";
                    isEmpty = true;
                }
                else if (!Numbers.Contains(number))
                {
                    Numbers.Add(number);
                }
            } else { tmpfield.text = "?"; }

            // If the focused field was just reset to "?", it is selected again so typing continues
            // there.
            if (isFocused && isEmpty && gameObject.activeInHierarchy)
            {
                EventSystem.current.SetSelectedGameObject(null, null);
                tmpfield.Select();
            }
        }
    }
    /// <summary>
    /// Any change in any field reparses all fields and refreshes the course length display if one
    /// exists.
    /// </summary>
    private void _OnOneValueChanged(string value)
    {
        _RefreshLabels();
        if (Singleton<RaceEditorCourseLengthDisplay>.Instance != null)
        { Singleton<RaceEditorCourseLengthDisplay>.Instance.Refresh(); }
    }

    private void _RefreshDist()
    {
        if (PointEnd == null || PointStart == null)
        {
            m_labelDistValue.text = "-";
            return;
        }
        // Shows one decimal; for example, 12.34 is shown as "12.3m".
        m_labelDistValue.text = string.Format("{0}m", Distance.ToString("0.0"));
    }

    private void _RefreshFocus()
    {
        var current = m_legNumberContainer.activeSelf;
        // Selects the last field only on the frame the leg number container changes from hidden to
        // shown.
        if (current && !m_prevIsLegNumberShown)
        {
            m_fields[m_fields.Count - 1].Select();
        }
        m_prevIsLegNumberShown = current;
    }
}
