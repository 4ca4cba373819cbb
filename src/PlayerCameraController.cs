using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manager that handle all cameras during the game
/// </summary>
public class PlayerCameraController : Singleton<PlayerCameraController>
{
    /// <summary>
    /// The order of these values matters: Init treats every mode at or above SPECTATOR_CLASSIC as
    /// spectator, and only modes at or below it overwrite Follow.
    /// </summary>
    public enum CameraMode
    {
        PLAYER,
        SPECTATOR_CLASSIC,
        SPECTATOR_FOLLOW,
    }

    #region Inspector

    [Header("Cameras")]
    [SerializeField]
    private CinemachineVirtualCameraBase[] playerCameras;
    [SerializeField]
    private CinemachineVirtualCameraBase[] spectatorCameras;
    [SerializeField]
    private IntroductionCamera introCamera;
    [SerializeField]
    private CinemachineTargetGroup playersGroup;

    [Header("Input: Zoom")]
    [SerializeField]
    private float pinchRatio = 0.8f;

    [SerializeField]
    private string zoomAxis = "CamY";

    [SerializeField]
    private float pinchRatioTopDown = -3f;

    [SerializeField]
    private Vector2 topDownOffsetRange = new Vector2(60, 400);

    [SerializeField]
    [Range(.1f, 15.0f)]
    private float topDownSpeedRatio = 1f;

    [Header("Input: Pan")]
    [SerializeField]
    private float dragXRatio = 1f;

    [SerializeField]
    private float spectatorArrowSpeed = 10;

    #endregion

    #region Attributes

    /// <summary>
    /// Index of current player camera POV in POVs array
    /// </summary>
    private int currentCamIdx = 0;

    /// <summary>
    /// Distance between target and camera, use for cutters transparency
    /// </summary>
    private float targetDistance;

    /// <summary>
    /// Actual POV used
    /// </summary>
    private CinemachineVirtualCameraBase currentCam;
    private CinemachineFreeLook currentFreeCam;
    private CinemachineVirtualCamera currentVirtualCam;

    /// <summary>
    /// Orbital transposer from CinemachineVirtualCameraBase
    /// </summary>
    private CinemachineOrbitalTransposer currentOrbitalTransposer;

    /// <summary>
    /// Target of current camera
    /// </summary>
    private Transform currentCameraTarget;

    private CinemachineVirtualCameraBase[] cameraPool
    {
        get
        {
            return IsSpectator ? spectatorCameras : playerCameras;
        }
    }

    private CinemachineVirtualCameraBase[] otherCameraPool
    {
        get
        {
            return IsSpectator ? playerCameras : spectatorCameras;
        }
    }

    /// <summary>
    /// Define if this is a spectator controller and play player group
    /// </summary>
    private bool? isSpectator;
    /// <summary>
    /// Without a NetworkManager this returns true but does not cache it, so the real mode is read
    /// once a NetworkManager exists.
    /// </summary>
    private bool IsSpectator
    {
        get
        {
            if (!isSpectator.HasValue)
            {
                if (NetworkManager.Instance != null)
                {
                    isSpectator = NetworkManager.IsSpectatorMode;
                }
                else
                {
                    return true;
                }
            }
            return isSpectator.Value;
        }
        // Setting the value the first time, or changing it, deactivates every camera of the pool
        // that is no longer in use.
        set
        {
            if (value != isSpectator || !isSpectator.HasValue)
            {
                isSpectator = value;
                foreach (var cam in otherCameraPool)
                {
                    cam.gameObject.SetActive(false);
                }
            }
        }
    }

    public bool IsUsingCameraTopDown
    {
        get
        {
            return currentVirtualCam != null;
        }
    }

    public Transform CurrentCameraTarget
    {
        get
        {
            if (introCamera.IsIntroductionRunning)
            {
                return introCamera.ArrowTransform;
            }
            return currentCameraTarget;
        }
    }

    public IntroductionCamera IntroCamera
    {
        get
        {
            return introCamera;
        }
    }

    /// <summary>
    /// Get normalized value (0-1) of current zoom value for current POV
    /// </summary>
    public float ZoomValue
    {
        get
        {
            if (currentCam != null)
            {
                if (currentFreeCam != null)
                {
                    return currentFreeCam.m_YAxis.Value;
                }
                else if (currentVirtualCam != null)
                {
                    // Maps the orthographic size into 0-1 over topDownOffsetRange; with the
                    // default 60-400, a size of 230 gives 0.5.
                    return Mathf.InverseLerp(topDownOffsetRange.x, topDownOffsetRange.y, currentVirtualCam.m_Lens.OrthographicSize);
                }
            }
            return 0f;
        }
    }

    private float PinchRatio
    {
        get
        {
            // The top-down ratio is negative, so the same pinch gesture drives the orthographic
            // size in the opposite direction to the free-look Y axis.
            return IsUsingCameraTopDown ? pinchRatioTopDown : pinchRatio;
        }
    }

    /// <summary>
    /// Variables for handling touch inputs for support zoom and pan
    /// </summary>
    private float zoomInput;
    private float panInput;
    private float recenterTime = -1;

    /// <summary>
    /// Current drag to get pan speed normalized
    /// </summary>
    private Vector2 currentDrag = Vector2.zero;

    /// <summary>
    /// Callback sent when player switch its camera point of view
    /// </summary>
    public System.Action OnPOVSwitch;

    /// <summary>
    /// Callback for camera zoom
    /// </summary>
    public System.Action OnZoom;

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Hull length dimension to be used as a reference to scale camera module parameters
    /// </summary>
    private const float hullLengthReference = 16;
    private bool isScaled = false;

    /// <summary>
    /// Both camera pools start inactive so that SwitchTo leaves exactly one POV enabled.
    /// </summary>
    private void OnEnable()
    {
        // Desactive all POVs
        foreach (var cam in cameraPool)
        {
            cam.gameObject.SetActive(false);
        }
        foreach(var cam in otherCameraPool)
        {
            cam.gameObject.SetActive(false);
        }

        if (InputManager.Instance != null)
        {
            // Removing before adding keeps a single subscription when the component is disabled
            // and enabled again.
            InputManager.Instance.OnToggleCamera -= OnToggleCamera;
            InputManager.Instance.OnToggleCamera += OnToggleCamera;
        }

        if (UsersManager.Instance != null)
        {
            UsersManager.Instance.OnUserFocused -= OnUserFocused;
            UsersManager.Instance.OnUserFocused += OnUserFocused;
        }

        // Put first POV active
        SwitchTo(0);

        // Coroutine Find Target Auto
        StartCoroutine(FindTargetAutoCoroutine());
    }

    #endregion

    #region Public

    /// <summary>
    /// Called on start to get player player object to show
    /// </summary>
    /// <param name="playerGameObject"></param>
    public bool Init(GameObject playerGameObject, CameraMode cameraMode = CameraMode.PLAYER)
    {
        if (playerGameObject == null)
        {
            return false;
        }

        // In spectator mode a buoy only replaces the target when one is already set; otherwise the
        // previous target is kept.
        if (!NetworkManager.IsSpectatorMode || currentCameraTarget != null || playerGameObject.GetComponent<Buoy>() == null)
        {
            currentCameraTarget = playerGameObject.transform;
        }

        var isSpectator = IsSpectator = cameraMode >= CameraMode.SPECTATOR_CLASSIC;
        // Only the first nine cameras of the pool are retargeted.
        for (int camIdx = 0; camIdx < cameraPool.Length && camIdx < 9; camIdx++)
        {
            CinemachineVirtualCameraBase cineCamBase = cameraPool[camIdx];
            // Cameras that follow the players group keep that group and are not retargeted or
            // scaled.
            if (cineCamBase.Follow == null || cineCamBase.Follow.transform != playersGroup.transform)
            {
                // Set to all cams the good target
                // If free look, just follow Y axis
                if (cameraMode <= CameraMode.SPECTATOR_CLASSIC)
                    cineCamBase.Follow = currentCameraTarget;

                cineCamBase.LookAt = currentCameraTarget;

                // Scale cam to hull length
                if (isSpectator && isScaled) continue;
                ScaleToCam(cineCamBase);
            }
        }

        isScaled = true;

        SwitchTo(currentCamIdx);

        return true;
    }

    private void OnToggleCamera()
    {
        // Wraps to the first camera; with three cameras, index 2 goes to 0.
        SwitchTo((int)Mathf.Repeat(currentCamIdx + 1, cameraPool.Length));
    }

    /// <summary>
    /// Scale a cam to hull length
    /// Use to handle any size of skiff and still look appealing
    /// </summary>
    private void ScaleToCam(CinemachineVirtualCameraBase cineCamBase)
    {
        Debug.Log("Scaling cam dist".ColorTo("f2ad24"));
        if (cineCamBase is CinemachineFreeLook)
        {
            CinemachineFreeLook freeLook = (cineCamBase as CinemachineFreeLook);
            float ratio = 1f;
            if (GameplayManager.Instance.LevelConfig != null)
            {
                // Example: an 8 m visual hull gives 8 / 16 = 0.5, so an orbit of height 4 and
                // radius 10 becomes 2 and 5.
                ratio = GameplayManager.Instance.LevelConfig.Boat.General.VisualHullLengthMeters / hullLengthReference;
            }

            //Update transposer distance and height
            List<CinemachineFreeLook.Orbit> newOrbits = new List<CinemachineFreeLook.Orbit>();

            foreach (var orbit in freeLook.m_Orbits)
            {
                // Each orbit is built again with scaled height and radius, and the array is
                // assigned back as a whole.
                newOrbits.Add(new CinemachineFreeLook.Orbit(orbit.m_Height * ratio, orbit.m_Radius * ratio));
            }

            freeLook.m_Orbits = newOrbits.ToArray();

            //Update look target height
            for (int i = 0; i < 3; i++)
            {
                CinemachineVirtualCamera rig = freeLook.GetRig(i);
                if (rig.GetCinemachineComponent(CinemachineCore.Stage.Aim) != null)
                {
                    var cam = rig.GetCinemachineComponent(CinemachineCore.Stage.Aim);
                    if (cam is CinemachineComposer)
                    {
                        var comp = (cam as CinemachineComposer);

                        // Only aim offsets that point upward are scaled; zero or negative offsets
                        // stay as they are.
                        if (comp.m_TrackedObjectOffset.y > 0)
                            comp.m_TrackedObjectOffset *= ratio;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Change current cam to the one matching with index
    /// </summary>
    /// <param name="camIdx"></param>
    private void SwitchTo(int camIdx)
    {
        int numCams = cameraPool.Length;

        // Loop if above
        camIdx = (int)Mathf.Repeat(camIdx, numCams);

        // Active used camera
        for (int i = 0; i < numCams; i++)
        {
            CinemachineVirtualCameraBase POV = cameraPool[i];
            POV.gameObject.SetActive(camIdx == i);
        }

        currentCamIdx = camIdx;
        currentCam = cameraPool[camIdx];

        // Switch to is free look
        if (currentCam is CinemachineVirtualCamera)
        {
            currentVirtualCam = currentCam as CinemachineVirtualCamera;
            currentFreeCam = null;
            Camera.main.orthographic = true;
        }
        else
        {
            currentFreeCam = currentCam as CinemachineFreeLook;
            currentVirtualCam = null;
            Camera.main.orthographic = false;
        }

        // Reset look at - degression
        currentOrbitalTransposer = null;
        if (currentCam is CinemachineVirtualCamera)
        {
            currentOrbitalTransposer = (currentCam as CinemachineVirtualCamera).GetCinemachineComponent<CinemachineOrbitalTransposer>();
        }

        // Has follow group and test reveal
        if (playersGroup != null && playersGroup.transform == currentCam.Follow)
        {
            playersGroup.enabled = true;
            // The group weights are refreshed right away so the group view frames the boats as
            // soon as it becomes active.
            if (UsersManager.Instance != null && UsersManager.Instance.UsersCount > 0)
                OnUserRankingUpdated(UsersManager.Instance.Users);
        }


        // Hide wakes as they glitch when switching camera
        var wakeTrails = FindObjectsOfType<WakeTrail2>();

        // Wakes are hidden on every switch because they glitch when the camera changes.
        if (wakeTrails != null && wakeTrails.Length > 0)
        {
            int i = -1;
            while (++i < wakeTrails.Length)
            {
                wakeTrails[i].HideMesh();
            }
        }

        if (OnPOVSwitch != null)
        {
            OnPOVSwitch();
        }
    }

    private void Update()
    {
        if (currentCam == null)
        {
            return;
        }

        if (currentCam.LookAt == null)
        {
            FindTargetAuto();
        }

        // Dont catch zoom from InputManager if hover UI
        if (!InteractableUI.IsPointerDownOrOver)
        {
            // Handle API Input with zoom input
            if (currentFreeCam == null)
                zoomInput = Input.GetAxis(zoomAxis);

            // If no API Input, catch Touch gestures
            if (zoomInput == 0)
                zoomInput = CatchZoomEvent() * Time.deltaTime;

            // Callback zoom
            if (zoomInput != 0 && OnZoom != null)
                OnZoom();
        }
        else
        {
            zoomInput = 0;
            // While the pointer is over UI, the free-look axis input is also cleared so it stops
            // zooming.
            if (currentFreeCam != null)
                currentFreeCam.m_YAxis.m_InputAxisValue = 0;
        }

        CheckRecenter();

        SpectatorInput();

        //Transparency for bots in race
        UpdateBoatsTransparency();
    }

    private void LateUpdate()
    {
        if (currentVirtualCam != null && zoomInput != 0)
        {
            // Example: size 100, zoomInput 5 and speed ratio 1 give 95; the result is clamped to
            // topDownOffsetRange.
            float val = currentVirtualCam.m_Lens.OrthographicSize - (zoomInput * topDownSpeedRatio);
            currentVirtualCam.m_Lens.OrthographicSize = Mathf.Clamp(val, topDownOffsetRange.x, topDownOffsetRange.y);
        }
        if (currentFreeCam != null)
        {
            if (zoomInput != 0)
            {
                // assigning zoom input value on Y axis
                currentFreeCam.m_YAxis.Value += zoomInput;
            }

            if (panInput != 0 && currentFreeCam != null)
            {
                currentFreeCam.m_XAxis.Value += panInput;
                // Marking the previous state as valid keeps damping from the last frame instead of
                // snapping the camera.
                currentFreeCam.PreviousStateIsValid = true;

                // First, disable auto-recenter
                if (currentFreeCam.m_RecenterToTargetHeading.m_enabled)
                {
                    // A manual pan disables recentering for the recenter wait time; CheckRecenter
                    // turns it back on when that time has passed.
                    currentFreeCam.m_RecenterToTargetHeading.m_enabled = false;
                    recenterTime = Time.time + currentFreeCam.m_RecenterToTargetHeading.m_WaitTime;
                }
            }
        }
        // Orbital transposer pan (temporary degression T5-2667)
        else if (currentOrbitalTransposer != null && panInput != 0)
        {
            // The orbital transposer pans at a third of the drag speed.
            currentOrbitalTransposer.m_XAxis.Value += (panInput * 0.33f);
        }

        // Reset zoom value after frame passed
        zoomInput = 0;
        panInput = 0;
    }

    private void CheckRecenter()
    {
        // Secondly: re-enable the auto-recenter when the "XAxis" starts moving again
        if (recenterTime > 0 && recenterTime < Time.time && currentFreeCam != null)
        {
            currentFreeCam.m_RecenterToTargetHeading.m_enabled = true;
        }
    }

    /// <summary>
    /// Drag action to pan camera in X axis
    /// </summary>
    /// <param name="m_currentDragDelta"></param>
    public void OnDrag(Vector2 m_currentDragDelta)
    {
        // If FreeLook, no orbital and X Axis from InputManager handle it
        if (currentFreeCam != null && !string.IsNullOrEmpty(currentFreeCam.m_XAxis.m_InputAxisName))
        {
            return;
        }

        // "XAxis.Value" is the angle (in degrees, in [-180,180]) of the orbit around the Y axis.
        panInput = currentDrag.x * dragXRatio * Time.deltaTime;
        currentDrag = m_currentDragDelta;
    }

    /// <summary>
    /// Catch 2 fingers touch event, use the distance between them to get zoom input
    /// </summary>
    /// <returns></returns>
    private float CatchZoomEvent()
    {
        if (currentFreeCam != null && currentCam.LookAt == null)
        {
            return 0.0f;
        }

        if (Input.touchCount == 2)
        {
            var touchIds = OnScreenInput.Instance != null ? OnScreenInput.Instance.CurrentDownTouchIds : null;
            var touchAboveOnScreenfingerCount = (touchIds == null ? 0 : touchIds.Count);

            // Pinch is ignored while any finger is on the on-screen controls.
            if (touchAboveOnScreenfingerCount == 0)
            {
                Touch touchZero = Input.GetTouch(0);
                Touch touchOne = Input.GetTouch(1);

                Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                // The value is positive when the fingers move closer; example: 200 px to 150 px
                // gives 50, times 0.8 = 40.
                float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

                return deltaMagnitudeDiff * PinchRatio;
            }
        }

        return 0f;
    }

    /// <summary>
    /// Update all players in player group
    /// Could have player the actual player or other rubber boys
    /// </summary>
    /// <param name="rankedUsers"></param>
    private void OnUserRankingUpdated(List<User> rankedUsers)
    {
        if (playersGroup == null || !playersGroup.isActiveAndEnabled)
        {
            return;
        }

        // The target array is rebuilt from scratch; slots for users without an active boat keep
        // default values.
        playersGroup.m_Targets = null;

        if (rankedUsers != null && rankedUsers.Count > 0)
        {
            int boatCount = rankedUsers.Count;
            playersGroup.m_Targets = new CinemachineTargetGroup.Target[boatCount];
            for (int i = 0; i < boatCount; i++)
            {
                var user = rankedUsers[i];
                if (user.BoatData != null && user.BoatData.BoatObject != null && user.BoatData.BoatObject.isActiveAndEnabled)
                {
                    // The weight falls with rank; with 5 boats, rank 1 gets 16 and rank 5 gets 0.
                    // The focused user gets 25, the largest weight.
                    float weight = Mathf.Pow(boatCount - user.Rank, 2);
                    // Increase weight if focused user
                    if (user == UsersManager.Instance.FocusedUser)
                    {
                        weight = Mathf.Pow(boatCount, 2);
                    }
                    var target = new CinemachineTargetGroup.Target()
                    {
                        target = user.BoatData.BoatObject.transform,
                        weight = weight
                    };
                    playersGroup.m_Targets[i] = target;
                }
            }
        }
        else
        {
            // Failed again => acitve next camera
            playersGroup.enabled = false;
            // With no ranked users, the group is turned off and the next camera is used instead.
            SwitchTo(currentCamIdx + 1);
        }
    }

    /// <summary>
    /// Make cutter opaque when next to target
    /// </summary>
    private void UpdateBoatsTransparency()
    {
        // Only during race
        if (!IsSpectator && currentCam != null)
        {
            var target = currentCam.LookAt;
            
            if (target == null)
                return;
            
            var camPosition = currentCam.transform.position;
            Vector3 targetVector = camPosition - target.position;
            targetDistance = targetVector.magnitude;

            // Check and update cutter state if changed
            foreach (var user in UsersManager.Instance.Users)
            {
                // The local boat is never flagged.
                if (user.IsLocal) continue;

                if (user.BoatData.BoatObject != null)
                {
                    var isInTheWay = false;
                    var boat = user.BoatData.BoatObject;
                    var boatVector = camPosition - user.BoatData.BoatObject.transform.position;
                    var distance = boatVector.magnitude;

                    // A boat counts as in the way when it is closer than the target and either
                    // within 20 units of the camera or within 10 degrees of the camera-to-target
                    // line.
                    if (distance > 0 && distance < targetDistance)
                    {
                        if (distance < 20 || Vector3.Angle(targetVector, boatVector) < 10) // degrees; to be tuned
                        {
                            isInTheWay = true;
                        }
                    }

                    boat.IsInTheWay = isInTheWay;
                }
            }
        }
    }

    /// <summary>
    /// To check every 2 seconds that target is always existing (Eg: error of user not found in PlayerIOManager)
    /// </summary>
    private IEnumerator FindTargetAutoCoroutine()
    {
        yield return new WaitForSeconds(2);
        if (IsSpectator)
        {
            FindTargetAuto();
            // The check repeats every 2 seconds, and only as long as the controller is a
            // spectator.
            yield return FindTargetAutoCoroutine();
        }
    }

    /// <summary>
    /// Find an active user boat and set it as target
    /// </summary>
    private void FindTargetAuto()
    {
        bool bLookForRaceMark = true;
        if (UsersManager.Instance != null)
        {
            // Special condition
            // current camera target is a boat: don't switch to another user
            if (currentCameraTarget != null)
            {
                Boat boat;
                // A target that is not a boat, such as the finish mark, is never replaced
                // automatically.
                if ((boat = currentCameraTarget.GetComponent<Boat>()) == null)
                {
                    // Camera target is the finish cup: don't switch to user boat
                    return;
                }
                if(boat.isActiveAndEnabled)
                {
                    // An active boat target is kept; only a missing or inactive one triggers a
                    // search.
                    return;
                }
            }

            // Find a user object
            User user = RankingManager.Instance != null ? RankingManager.Instance.CurrentLeader : null;
            if (user == null)
            {
                // Leader not defined, try to find user 1
                user = UsersManager.Instance.GetUserByRank(1);
            }
            if (user == null && UsersManager.Instance.UsersCount > 0)
            {
                // No User 1, try another one
                user = UsersManager.Instance.Users[0];
            }
            if (user != null
                && user.BoatData != null
                && user.BoatData.BoatObject != null
                && user.BoatData.BoatObject.isActiveAndEnabled
                && !string.IsNullOrEmpty(user.Name))
            {
                // Setup PlayerCameraController target
                UsersManager.Instance.FocusOnUser(user);

                // No RaceMarker
                bLookForRaceMark = false;
            }
        }

        if (bLookForRaceMark)
        {
            // Try to find RaceMarker
            var raceMark = GameObject.FindWithTag("RaceMark");
            // Comparing with the current target avoids calling Init again for the same mark each
            // time.
            if (raceMark != null && raceMark.transform != currentCameraTarget)
            {
                // Setup PlayerCameraController target
                Init(raceMark, CameraMode.SPECTATOR_CLASSIC);
            }
        }
    }

    /// <summary>
    /// Call back from event
    /// </summary>
    /// <param name="focusedUser"></param>
    private void OnUserFocused(User focusedUser)
    {
        // If current target is RaceMarker and user focused not null, change target
        // If  focusedUser != null display FOLLOWED USER
        if (IsSpectator && focusedUser != null && focusedUser.BoatData != null && focusedUser.BoatData.BoatObject != null)
        {
            var bi = Init(focusedUser.BoatData.BoatObject.gameObject, CameraMode.SPECTATOR_CLASSIC);
        }
    }

    private void SpectatorInput()
    {
        if (IsSpectator)
        {
            // Use arrows to rotate camera
            if (panInput != 0)
            {
                // If a drag already set the pan this frame, arrow keys are ignored.
                return;
            }
            if (InputManager.Instance != null)
            {
                if (InputManager.Instance.GetInput(InputType.Left, false))
                {
                    // Left arrow pans with a positive value and right arrow with a negative one.
                    OnDrag(new Vector2(spectatorArrowSpeed, 0));
                }
                else if (InputManager.Instance.GetInput(InputType.Right, false))
                {
                    OnDrag(new Vector2(-spectatorArrowSpeed, 0));
                }
            }
            // Use commands to focus user
            if (Input.GetMouseButtonUp(0))
            {
                /// Left mouse button clicked => focus on boat hovered (for info display)
                if (OnScreenInput.Instance != null && OnScreenInput.Instance.UserHovered != null)
                {
                    // Focus is handed to UsersManager only when Init accepts the boat.
                    if (Init(OnScreenInput.Instance.UserHovered.BoatData.BoatObject.gameObject, CameraMode.SPECTATOR_CLASSIC))
                    {
                        UsersManager.Instance.FocusOnUser(OnScreenInput.Instance.UserHovered);
                        return;
                    }
                }

                GameObject targetObject = GetTargetObject<Boat>();
                if (targetObject == null)
                    targetObject = GetTargetObject<Buoy>();

                if (targetObject != null)
                {
                    if (Init(targetObject, CameraMode.SPECTATOR_CLASSIC))
                    {
                        if (WindManager.Instance && WindManager.Instance.WindShadowHelper != null)
                        {
                            WindManager.Instance.WindShadowHelper.SetBuoyAsTarget(targetObject);
                        }
                        return;
                    }
                }
            }
            else if (Input.GetMouseButtonUp(1))
            {
                // Right mouse button clicked => follow boat hovered in free mode
                if (OnScreenInput.Instance != null && OnScreenInput.Instance.UserHovered != null)
                {
                    if (Init(OnScreenInput.Instance.UserHovered.BoatData.BoatObject.gameObject, CameraMode.SPECTATOR_FOLLOW))
                    {
                        return;
                    }
                }
            }
        }
    }

    private GameObject GetTargetObject<T>() where T : MonoBehaviour
    {
        // cast ray and detect something under the mouse cursor
        RaycastHit hit;
        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out hit, 1000))
        {
            var behaviour = hit.collider.GetComponentInParent<T>();

            if (behaviour != null)
            {
                return behaviour.gameObject;
            }
        }
        return null;
    }
    #endregion
}

[ExecuteInEditMode]
public class ReflectionCamera : MonoBehaviour
{
    [SerializeField]
    private Transform m_reflectionCameraTranform;

    private Camera m_reflectionCamera;

    private Camera m_renderCamera;
    [SerializeField]
    private Transform m_renderCameraTransform;
    [SerializeField]
    private Canvas m_reflectionCanvas;
    [SerializeField]
    private UnityEngine.UI.RawImage m_renderTextureImage;

    [SerializeField]
    private int m_renderTextureHeightBase = 128;

    private Vector3 m_eulerRotation;
    private Vector3 m_position;

    private void OnEnable()
    {
        m_reflectionCamera = m_reflectionCameraTranform.GetComponent<Camera>();
        m_renderCamera = m_renderCameraTransform.GetComponent<Camera>();
        _UpdateTextureSize();
    }

    // Update is called once per frame
    private void Update()
    {
        if (m_reflectionCameraTranform == null || m_renderCameraTransform == null || m_renderCamera == null || !m_renderCamera.isActiveAndEnabled)
        {
            return;
        }

        m_eulerRotation = m_renderCameraTransform.eulerAngles;
        // Mirrors the render camera across the y = 0 plane: the pitch and height are negated, so a
        // camera at y 10 is reflected to y -10.
        m_eulerRotation.x = -m_eulerRotation.x;

        m_position = m_renderCameraTransform.position;
        m_position.y = -m_position.y;

        m_reflectionCameraTranform.eulerAngles = m_eulerRotation;
        m_reflectionCameraTranform.position = m_position;

        if (m_reflectionCamera == null || m_renderCamera == null)
        {
            return;
        }

        // Each property is copied only when it differs, so nothing is written on frames where they
        // already match.
        if (m_renderCamera.orthographic != m_reflectionCamera.orthographic)
        {
            m_reflectionCamera.orthographic = m_renderCamera.orthographic;
        }
        if (!m_renderCamera.orthographic && m_renderCamera.fieldOfView != m_reflectionCamera.fieldOfView)
        {
            m_reflectionCamera.fieldOfView = m_renderCamera.fieldOfView;
        }
        if (m_renderCamera.orthographic && m_renderCamera.orthographicSize != m_reflectionCamera.orthographicSize)
        {
            m_reflectionCamera.orthographicSize = m_renderCamera.orthographicSize;
        }
        if (m_reflectionCanvas != null && m_reflectionCanvas.worldCamera != m_renderCamera)
        {
            m_reflectionCanvas.worldCamera = m_renderCamera;
        }
    }

    private void _UpdateTextureSize()
    {
        if (m_renderTextureImage == null)
        {
            return;
        }

        // The width keeps the screen aspect at the base height; with 128 on a 1920x1080 screen,
        // the width is 227.
        int textureWidth = (int)(((float)m_renderTextureHeightBase / Screen.height) * Screen.width);
        if ((m_reflectionCamera.targetTexture == null)
            || (m_reflectionCamera.targetTexture.width != textureWidth)
            || m_reflectionCamera.targetTexture.height != m_renderTextureHeightBase)
        {
            // A new texture with a 16-bit depth buffer is created only when the size changes.
            m_reflectionCamera.targetTexture = new RenderTexture(textureWidth, m_renderTextureHeightBase, 16);
        }
        m_renderTextureImage.texture = m_reflectionCamera.targetTexture;
    }
}
