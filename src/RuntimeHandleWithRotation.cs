using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RuntimeHandleWithRotation : RuntimeHandle
{
    [SerializeField] protected ButtonScaleOnMouse m_rotationHandle;
    [SerializeField] protected RectTransform m_rotationContainer;
    [SerializeField] protected TMPro.TMP_InputField m_rotationInputField;

    protected RotateState m_currentRotateState = RotateState.Idle;
    protected float? m_offsetRotationZNullable = null;


    [SerializeField] protected RectTransform m_sizeContainer;
    [SerializeField] protected TMPro.TMP_InputField m_sizeInputField;
    [SerializeField] protected ButtonScaleOnMouse m_sizeHandle;

    protected float m_screenSize;

    public virtual float WorldRadius { get { return m_worldSize * 0.5f; } }

    protected float m_worldSize;

    protected ResizeState m_currentResizeState = ResizeState.Idle;
    protected Nullable<Vector2> m_resizePrevPointerPosition = null;

    [SerializeField] protected float m_startWorldSize = 50;
    [SerializeField] protected float m_handlesSizeOffset = 150;

    protected List<RectTransform> m_handleRectTransforms = new List<RectTransform>();

    #region FROM BASE HANDLE

    [SerializeField] private ButtonScaleOnMouse m_leftHandle;

    [SerializeField] private ButtonScaleOnMouse m_rightHandle;

    [SerializeField] private TMPro.TMP_InputField m_positionXInputFieldLeft;
    [SerializeField] private TMPro.TMP_InputField m_positionZInputFieldLeft;

    [SerializeField] private TMPro.TMP_InputField m_positionXInputFieldRight;

    [SerializeField] private TMPro.TMP_InputField m_positionZInputFieldRight;


    #endregion

    protected Vector3 m_worldPositionLeft;
  
    public override bool IsSelected
    {
        get
        {
            return base.IsSelected;
        }
        set
        {
            base.IsSelected = value;

            m_leftHandle.IsEnabled = value;
            m_rightHandle.IsEnabled = value;
        }
    }

    public override bool IsInteracting
    {
        get
        {
            return base.IsInteracting || m_currentRotateState != RotateState.Idle || m_currentResizeState != ResizeState.Idle || m_currentMoveSidesState != MoveSidesState.Idle;
        }
    }

    public override bool IsOver
    {
        get
        {
            return base.IsOver || m_rightHandle.IsOver || m_leftHandle.IsOver;
        }
    }

    public virtual Vector3 WorldPositionLeft
    {
        get
        {
            return m_worldPositionLeft;
        }
        set
        {
            m_worldPositionLeft = value;
            m_worldPositionLeft.y = m_worldPositionRight.y = m_worldPosition.y = 0;

            m_worldPosition = Vector3.Lerp(m_worldPositionLeft = value, m_worldPositionRight, 0.5f);

            UpdateAllScreenFromWorldData();
        }
    }


    protected Vector3 m_worldPositionRight;
    protected RectTransform m_leftRectTransform;
    protected RectTransform m_rightRectTransform;


    public virtual Vector3 WorldPositionRight
    {
        get
        {
            return m_worldPositionRight;
        }
        set
        {
            m_worldPositionRight = value;
            m_worldPositionLeft.y = m_worldPositionRight.y = m_worldPosition.y = 0;

            m_worldPosition = Vector3.Lerp(m_worldPositionLeft, m_worldPositionRight, 0.5f);
            UpdateAllScreenFromWorldData();
        }
    }

    public override bool IsOnInput
    {
        get
        {
            if (base.IsOnInput)
                return true;

            if (m_rotationInputField != null && m_rotationInputField.isFocused)
                return true;
            return false;
        }
    }

#if UNITY_EDITOR
    protected new void OnValidate()
    {
        base.OnValidate();

        _DoInit();
    }
#endif

    protected override void OnEnable()
    {
        base.OnEnable();

        float angleZ = m_rotationContainer.localEulerAngles.z;

        while (angleZ > 180) angleZ -= 360.0f;
        while (angleZ <= -180) angleZ += 360.0f;

        m_rotationInputField.text = angleZ.ToString("0.0");

        UpdateScreenSize(true);
        CacheRot = FindObjectsOfType<RuntimeHandleWithRotation>();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        m_currentRotateState = RotateState.Idle;
        m_currentResizeState = ResizeState.Idle;
        m_currentMoveSidesState = MoveSidesState.Idle;

        m_offsetRotationZNullable = null;
        m_offsetNullableSide = null;
        m_resizePrevPointerPosition = null;
        CacheRot = FindObjectsOfType<RuntimeHandleWithRotation>();
    }

    public override void UpdateAllScreen()
    {
        base.UpdateAllScreen();
        UpdateScreenSize();
    }

    protected override void Update()
    {
        base.Update();
        _UpdateMoveSidesState();
        _UpdateRotateState();
        _UpdateResizeState();
    }

    public override void UpdateAllScreenFromWorldData()
    {
        float y = GetComponentInParent<UnityEngine.Canvas>().transform.position.y;

        m_worldPosition.y = y;
        m_worldPositionLeft.y = y;
        m_worldPositionRight.y = y;
        
        transform.position = m_worldPosition;
        m_positionXInputField.text = m_worldPosition.x.ToString("0.00");
        m_positionZInputfield.text = m_worldPosition.z.ToString("0.00");

        Vector2 prevLeft = UnityEngine.RectTransformUtility.WorldToScreenPoint(m_camera, m_worldPositionLeft);
        UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, prevLeft, m_camera, out prevLeft);


        m_positionXInputFieldLeft.text = m_worldPositionLeft.x.ToString("0.00");
        m_positionZInputFieldLeft.text = m_worldPositionLeft.z.ToString("0.00");

        Vector2 prevRight = UnityEngine.RectTransformUtility.WorldToScreenPoint(m_camera, m_worldPositionRight);
        UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, prevRight, m_camera, out prevRight);

        m_positionXInputFieldRight.text = m_worldPositionRight.x.ToString("0.00");
        m_positionZInputFieldRight.text = m_worldPositionRight.z.ToString("0.00");

        m_screenSize = Vector2.Distance(prevLeft, prevRight);
        m_sizeContainer.sizeDelta = Vector2.one * m_screenSize;

        m_worldSize = Vector3.Distance(m_worldPositionLeft, m_worldPositionRight);

        m_sizeInputField.text = m_worldSize.ToString("0.00");

        Vector2 result = (prevRight - prevLeft);
        float angle = Mathf.Atan2(result.y, result.x) * Mathf.Rad2Deg;

        while (angle > 180) angle -= 360.0f;
        while (angle <= -180) angle += 360.0f;

        m_rotationInputField.text = angle.ToString("0.0");

        Vector3 eulerAngles = m_rotationContainer.localEulerAngles;
        eulerAngles.z = angle;
        m_rotationContainer.localEulerAngles = eulerAngles;

        eulerAngles.z = -eulerAngles.z;
        m_rotationHandle.transform.localEulerAngles = eulerAngles;
    }



    public void UpdateScreenSize(bool shouldForce = false)
    {
        _Init();

        Vector3 leftWorldPos = transform.position;
        leftWorldPos.y = 0;
        Vector2 prevLeft = UnityEngine.RectTransformUtility.WorldToScreenPoint(m_camera, leftWorldPos);
        UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, prevLeft, m_camera, out prevLeft);

        leftWorldPos.x += m_worldSize;
        Vector2 screenPos = UnityEngine.RectTransformUtility.WorldToScreenPoint(m_camera, leftWorldPos);

        UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, screenPos, m_camera, out screenPos);

        float worldSize = Vector2.Distance(prevLeft, screenPos);

        if (shouldForce || worldSize != m_screenSize)
        {
            m_screenSize = worldSize;
            m_sizeContainer.sizeDelta = Vector2.one * m_screenSize;

            _UpdateLeftRightWorldPositions();

            float sizeX = m_screenSize * 0.5f + m_handlesSizeOffset;

            int count = m_handleRectTransforms.Count;
            Vector2 sizeDelta;
            for (int i = 0; i < count; ++i)
            {
                sizeDelta = m_handleRectTransforms[i].sizeDelta;
                sizeDelta.x = sizeX;
                m_handleRectTransforms[i].sizeDelta = sizeDelta;
            }
        }
    }

    public void UpdateWorldSize()
    {
        _Init();

        Vector3 prevLeft = m_parentRectTransform.TransformPoint(Vector2.zero);
        Vector3 screenPos = m_parentRectTransform.TransformPoint(new Vector2(m_screenSize, 0));


        prevLeft.y = screenPos.y = 0;

        m_worldSize = Vector3.Distance(prevLeft, screenPos);

        m_sizeInputField.text = m_worldSize.ToString("0.00");

        UpdateScreenSize(true);
    }

    public override void SetNewScreenPosition(Vector2 screenPos)
    {
        m_rectTransform.anchoredPosition = screenPos;

        m_worldPosition = m_parentRectTransform.TransformPoint(screenPos);

        if (m_positionXInputField != null)
            m_positionXInputField.text = m_worldPosition.x.ToString("0.00");

        if (m_positionZInputfield != null)
            m_positionZInputfield.text = m_worldPosition.z.ToString("0.00");

        _UpdateLeftRightWorldPositions();

        if (Singleton<RaceEditorCourseLengthDisplay>.Instance != null)
        {
            Singleton<RaceEditorCourseLengthDisplay>.Instance.Refresh();
        }
    }

    protected override void _DoInit()
    {
        base._DoInit();

        m_leftRectTransform = m_leftHandle.GetComponent<RectTransform>();
        m_rightRectTransform = m_rightHandle.GetComponent<RectTransform>();

        m_handleRectTransforms.Add(m_XHandle.GetComponent<RectTransform>());
        m_handleRectTransforms.Add(m_ZHandle.GetComponent<RectTransform>());
        m_handleRectTransforms.Add(m_sizeHandle.GetComponent<RectTransform>());

        m_worldSize = m_startWorldSize;
        m_sizeInputField.text = m_worldSize.ToString("0.00");
    }

    protected void _UpdateLeftRightWorldPositions()
    {
        _Init();

        Vector3 worldPosition = m_parentRectTransform.TransformPoint(m_parentRectTransform.InverseTransformPoint(m_leftRectTransform.position));
        worldPosition.y = 0;

        if (worldPosition != m_worldPositionLeft)
        {
            m_worldPositionLeft = worldPosition;
            m_positionXInputFieldLeft.text = m_worldPositionLeft.x.ToString("0.00");
            m_positionZInputFieldLeft.text = m_worldPositionLeft.z.ToString("0.00");
        }

        worldPosition = m_parentRectTransform.TransformPoint(m_parentRectTransform.InverseTransformPoint(m_rightRectTransform.position));
        worldPosition.y = 0;

        if (worldPosition != m_worldPositionRight)
        {
            m_worldPositionRight = worldPosition;
            m_positionXInputFieldRight.text = m_worldPositionRight.x.ToString("0.00");
            m_positionZInputFieldRight.text = m_worldPositionRight.z.ToString("0.00");
        }
    }

    protected void _UpdateRotateState()
    {
        if (m_isSelected && m_rotationHandle.IsDown)
        {
            m_currentRotateState = RotateState.Handle;

            Vector3 eulerAngles = m_rotationContainer.localEulerAngles;

            Vector2 dir = _PointerRectPosition - m_rectTransform.anchoredPosition - Vector2.right;

            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

            if (m_offsetRotationZNullable == null)
            {
                angle -= eulerAngles.z;

                if (angle > 180)
                    angle -= 360.0f;
                else if (angle <= -180) angle += 360.0f;

                m_offsetRotationZNullable = angle;
                angle = eulerAngles.z;
            }
            else
            {
                angle -= m_offsetRotationZNullable.Value;

                if (angle > 180)
                    angle -= 360.0f;
                else if (angle <= -180)
                    angle += 360.0f;

                eulerAngles.z = angle;
            }

            m_rotationContainer.localEulerAngles = eulerAngles;

            eulerAngles.z = -eulerAngles.z;
            m_rotationHandle.transform.localEulerAngles = eulerAngles;

            m_rotationInputField.text = angle.ToString("0.0");

            _UpdateLeftRightWorldPositions();

            return;
        }

        m_currentRotateState = RotateState.Idle;
        m_offsetRotationZNullable = null;
    }

    protected void _UpdateResizeState()
    {
        if (m_isSelected && m_sizeHandle.IsDown)
        {
            Vector2 prevPosition = _PointerRectPosition;

            m_currentResizeState = ResizeState.Handle;

            if (m_resizePrevPointerPosition == null)
                m_resizePrevPointerPosition = prevPosition;

            float worldScreenSize = m_screenSize;

            float worldOffset = m_resizePrevPointerPosition.Value.x - prevPosition.x;

            if (worldScreenSize + worldOffset < 0)
            {
                m_screenSize = 0;
                m_resizePrevPointerPosition = m_rectTransform.anchoredPosition;

                UpdateWorldSize();
                return;
            }

            m_resizePrevPointerPosition = prevPosition;
            m_screenSize += worldOffset;
            UpdateWorldSize();
            return;
        }

        m_currentResizeState = ResizeState.Idle;
        m_resizePrevPointerPosition = null;
    }

    protected MoveSidesState m_currentMoveSidesState;
    protected Nullable<Vector2> m_offsetNullableSide = null;

    protected void _UpdateMoveSidesState()
    {
        if (m_isSelected)
        {
            Vector2 pointerRawPosition = _PointerRectPosition;

            if (m_leftHandle.IsDown)
            {
                m_currentMoveSidesState = MoveSidesState.Left;

                Vector2 screenPositionLeft;

                if (m_offsetNullableSide == null)
                {
                    UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, m_camera.WorldToScreenPoint(m_leftRectTransform.position) , m_camera, out screenPositionLeft);
                    m_offsetNullableSide = pointerRawPosition - screenPositionLeft;
                }
                screenPositionLeft = pointerRawPosition - m_offsetNullableSide.Value;
                Vector2 screenPositionRight;
                UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, m_camera.WorldToScreenPoint(m_rightRectTransform.position), m_camera, out screenPositionRight);
                _OnSideMoved(screenPositionLeft, screenPositionRight);
                return;
            }
            else if (m_rightHandle.IsDown)
            {
                m_currentMoveSidesState = MoveSidesState.Right;

                Vector2 screenPositionRight;

                if (m_offsetNullableSide == null)
                {
                    UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, m_camera.WorldToScreenPoint(m_rightRectTransform.position), m_camera, out screenPositionRight);
                    m_offsetNullableSide = pointerRawPosition - screenPositionRight;
                }

                screenPositionRight = pointerRawPosition - m_offsetNullableSide.Value;
                Vector2 screenPositionLeft;
                UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, m_camera.WorldToScreenPoint(m_leftRectTransform.position), m_camera, out screenPositionLeft);
                _OnSideMoved(screenPositionLeft, screenPositionRight);

                return;
            }
        }

        m_currentMoveSidesState = MoveSidesState.Idle;
        m_offsetNullableSide = null;
    }

    private void _OnSideMoved(Vector2 screenPositionLeft, Vector2 screenPositionRight)
    {
        Vector2 screenPosition = Vector2.Lerp(screenPositionLeft, screenPositionRight, 0.5f);

        m_screenSize = Vector2.Distance(screenPositionLeft, screenPositionRight);


        Vector2 result = (screenPositionRight - screenPositionLeft);
        float angle = Mathf.Atan2(result.y, result.x) * Mathf.Rad2Deg;

        while (angle > 180) angle -= 360.0f;
        while (angle <= -180) angle += 360.0f;

        m_rotationInputField.text = angle.ToString("0.0");

        Vector3 eulerAngles = m_rotationContainer.localEulerAngles;
        eulerAngles.z = angle;
        m_rotationContainer.localEulerAngles = eulerAngles;

        eulerAngles.z = -eulerAngles.z;
        m_rotationHandle.transform.localEulerAngles = eulerAngles;

        UpdateWorldSize();
        SetNewScreenPosition(screenPosition);
    }

    protected override void _ValidateData()
    {
        if (m_rotationInputField != null)
        {
            float angle;
            if (float.TryParse(m_rotationInputField.text, out angle))
            {
                while (angle > 180) angle -= 360.0f;
                while (angle <= -180) angle += 360.0f;

                Vector3 eulerAngles = m_rotationContainer.localEulerAngles;
                eulerAngles.z = angle;
                m_rotationContainer.localEulerAngles = eulerAngles;

                eulerAngles.z = -eulerAngles.z;
                m_rotationHandle.transform.localEulerAngles = eulerAngles;

                m_rotationInputField.text = angle.ToString("0.0");
            }
        }
        bool shouldUpdatePosition = false;

        Vector3 prevLeftWorld = m_worldPositionLeft;
        Vector3 prevRightWorld = m_worldPositionRight;
        prevLeftWorld.y = prevRightWorld.y = 0;

        if (m_positionXInputFieldLeft != null && m_positionXInputFieldLeft.text != prevLeftWorld.x.ToString("0.00"))
        {
            if (float.TryParse(m_positionXInputFieldLeft.text, out prevLeftWorld.x))
                shouldUpdatePosition = true;
        }

        if (m_positionZInputFieldLeft != null && m_positionZInputFieldLeft.text != prevLeftWorld.z.ToString("0.00"))
        {
            if (float.TryParse(m_positionZInputFieldLeft.text, out prevLeftWorld.z))
                shouldUpdatePosition = true;
        }

        if (m_positionXInputFieldRight != null && m_positionXInputFieldRight.text != prevRightWorld.x.ToString("0.00"))
        {
            if (float.TryParse(m_positionXInputFieldRight.text, out prevRightWorld.x))
                shouldUpdatePosition = true;
        }

        if (m_positionZInputFieldRight != null && m_positionZInputFieldRight.text != prevRightWorld.z.ToString("0.00"))
        {
            if (float.TryParse(m_positionZInputFieldRight.text, out prevRightWorld.z))
                shouldUpdatePosition = true;
        }

        if (shouldUpdatePosition)
        {
            Vector2 prevLeftScreen;
            Vector2 prevRightScreen;

            UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, UnityEngine.RectTransformUtility.WorldToScreenPoint(m_camera, prevLeftWorld), m_camera, out prevLeftScreen);
            UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, UnityEngine.RectTransformUtility.WorldToScreenPoint(m_camera, prevRightWorld), m_camera, out prevRightScreen);
            _OnSideMoved(prevLeftScreen, prevRightScreen);
        }
        else
        {
            base._ValidateData();
        }

           

        float worldSize;
        if (m_sizeInputField != null)
        {
            if (float.TryParse(m_sizeInputField.text, out worldSize))
            {
                m_worldSize = worldSize;
                m_sizeInputField.text = m_worldSize.ToString("0.00");

                UpdateScreenSize(true);
            }
        }
    }


    public static RuntimeHandleWithRotation GetAtPosition(Vector2 worldPositionLeft, Vector2 worldPositionRight)
    {
        RuntimeHandleWithRotation[] list = CacheRot != null ? CacheRot : CacheRot = FindObjectsOfType<RuntimeHandleWithRotation>();
        RuntimeHandleWithRotation result;
        int count = list != null ? list.Length : 0;
        for (int i = 0; i < count; ++i)
        {
            result = list[i];
            if (result != null)
            {
                if ((result.WorldPositionLeft.x.ToString("0.00") == worldPositionLeft.x.ToString("0.00") && result.WorldPositionLeft.z.ToString("0.00") == worldPositionLeft.y.ToString("0.00"))
                    && (result.WorldPositionRight.x.ToString("0.00") == worldPositionRight.x.ToString("0.00") && result.WorldPositionRight.z.ToString("0.00") == worldPositionRight.y.ToString("0.00")))
                {
                    return result;
                }
            }
        }
        return null;
    }

    public enum RotateState
    {
        Idle,
        Handle
    }

    public enum ResizeState
    {
        Idle,
        Handle
    }

    public enum MoveSidesState
    {
        Idle,

        Left,
        Right
    }

    private static RuntimeHandleWithRotation[] CacheRot = null;
}
