/*
 * Keeps a square UI outline over a square world area of m_worldSize meters that starts at
 * m_worldPosition along +x, re-projecting it through the camera every frame. The first Update
 * initialises it lazily: it finds the rect transforms, falls back to the main camera, and hooks
 * the size input fields. Every size change, typed or set in code, goes through one parser that
 * rounds the value, writes it back to all fields and recenters the editor camera.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RaceEditor;

public class RaceEditorBasinOutline : Singleton<RaceEditorBasinOutline>
{
    [SerializeField]
    protected Camera m_camera;

    [SerializeField]
    private TMP_InputField[] m_inputFieldSizes;

    private RectTransform m_rectTransform;
    private RectTransform m_parentRectTransform;

    private bool m_isInit = false;

    [SerializeField]
    private Vector3 m_worldPosition = Vector3.zero;
    [SerializeField]
    private float m_worldSize = 1000f;
    /// <summary>
    /// Side length of the square in the parent rect's local units, recomputed every frame.
    /// </summary>
    private Vector2 m_screenSize = Vector2.zero;

    public float SizeMeter
    {
        get
        {
            return m_worldSize;
        }

        set
        {
            // Routed through the same parser as typed input, so code changes also round, sync the
            // fields and recenter the camera.
            _OnSizeValueChange(value.ToString("0.00"));
        }
    }

    public bool IsInteracting {
        get
        {
            int nbInputs = m_inputFieldSizes != null ? m_inputFieldSizes.Length : 0;
            for (int i = 0; i < nbInputs; i++)
            {
                // The outline counts as in use while any size field has focus.
                if (m_inputFieldSizes[i].isFocused)
                {
                    return true;
                }
            }
            return false;
        }
    }


    private void Update()
    {
        _Init();
        

        Vector3 position = m_worldPosition;
        // Projects the origin and the point m_worldSize further along x; their local x difference
        // becomes both width and height, e.g. 0 and 400 give a 400 by 400 square.
        Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(m_camera, position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, screenPosition, m_camera, out screenPosition);
        position.x += m_worldSize;
        Vector2 screenPositionRight = RectTransformUtility.WorldToScreenPoint(m_camera, position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, screenPositionRight, m_camera, out screenPositionRight);

        m_screenSize.x = m_screenSize.y = screenPositionRight.x - screenPosition.x;

        m_rectTransform.sizeDelta = m_screenSize;

        float halfSize = m_screenSize.x * 0.5f;
        // Shifts the rect by half its side on both axes away from the projected origin.
        screenPosition.x += halfSize;
        screenPosition.y += halfSize;
        m_rectTransform.localPosition = screenPosition;
    }

    private void _Init()
    {
        if (m_isInit)
        {
            return;
        }

        

        m_rectTransform = this.GetComponent<RectTransform>();
        // Requires a parent with a RectTransform, since every projection is made into its local
        // space.
        m_parentRectTransform = this.transform.parent.GetComponent<RectTransform>();

        if(m_camera == null)
        {
            m_camera = Camera.main;
        }

        int nbInputs = m_inputFieldSizes != null ? m_inputFieldSizes.Length : 0;
        TMP_InputField currentInputField;
        for (int i = 0; i < nbInputs; i++)
        {
            if((currentInputField = m_inputFieldSizes[i]) == null)
            {
                continue;
            }
            currentInputField.onValueChanged.AddListener(_OnSizeValueChange);
        }

        // Pushes the serialized size through the parser once, so the fields show it from the
        // start.
        _OnSizeValueChange(m_worldSize.ToString());

        m_isInit = true;
    }

    private void _OnSizeValueChange(string valueStr)
    {


        float value;
        if (valueStr == null || !float.TryParse(valueStr, out value))
        {
            // Null or unparsable text resets the size to 0.
            value = 0f;
            valueStr = "0";
        } else
        {
            // The value is stored rounded to two decimals but shown with none, e.g. "12.345"
            // stores 12.35 and the fields show "12".
            value = Mathf.Round(value * 100f) / 100f;
            valueStr = value.ToString("0");
        }

        m_worldSize = value;
        int nbInputs = m_inputFieldSizes != null ? m_inputFieldSizes.Length : 0;
        TMP_InputField currentInput;
        for (int i = 0; i < nbInputs; i++)
        {
            if ((currentInput = m_inputFieldSizes[i]) == null)
            {
                continue;
            }
            currentInput.text = valueStr;
        }

        RaceEditorCamera editorCamera = RaceEditorCamera.Instance;
        if(editorCamera != null)
        {
            // The editor camera is recentered whenever the area size changes.
            editorCamera.Recenter();
        }
    }
}
