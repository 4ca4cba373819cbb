/*
 * Draws a windsock around the focused boat and drives the wind ambience from its wind data. Start
 * caches the follow component and the original rotation, starts three wind sounds and subscribes
 * to user focus. The targetedUser setter stores the boat data and transform and points
 * SmoothFollow at the boat. Each frame in a gameplay scene, once the intro camera has finished,
 * Update sizes the sock from camera zoom and hull length, then places, rotates and fades it,
 * updates the best-VMG ghost and sets sound volumes.
 */
using UnityEngine;
using AlvaRen.Common.Protocol;
using AlvaRen.Common.Config;

/// <summary>
/// Rendu de la manche à air en jeu.
/// </summary>
[RequireComponent(typeof(SmoothFollow))]
public class Windsock : Singleton<Windsock>
{
  private const string MATERIAL_FLOAT_BEST_VMG_RATIO = "_BestVGMRatio";
  private const string MATERIAL_FLOAT_ALPHA = "_Alpha";

  [SerializeField]
  private Transform windsockContainer;

  [SerializeField]
  private Transform windsock;

  [Header("Ghost parameters")]
  [SerializeField]
  private Transform windsockGhostContainer;

  [SerializeField]
  private Transform windsockGhost;

  /// <summary>
  /// NaN means there is no best-VMG target, which keeps the ghost hidden; other values are the
  /// angle in degrees the ghost turns to.
  /// </summary>
  [HideInInspector]
  public float BestVMGAngleDiff = float.NaN;

  // --------------------------------------------------------------------------

  private User targetedUser
  {
    set
    {
      // A user whose boat object is missing is ignored, and the previous target stays in place.
      if (value.BoatData != null && value.BoatData.BoatObject != null &&
        value.BoatData.BoatObject.gameObject != null)
      {
        userBoatData = value.BoatData;
        boatTransform = value.BoatData.BoatObject.gameObject.transform;
        follow.Init(boatTransform);
        if (Camera.main != null) mainCamTransform = Camera.main.transform;
      }
    }
  }

  public float BestVMGRatio
  {
    get
    {
      return (sockRenderer == null) ? 0f : sockRenderer.material.GetFloat(MATERIAL_FLOAT_BEST_VMG_RATIO);
    }
    set
    {
      if (sockRenderer == null) return;

      sockRenderer.sharedMaterial.SetFloat(MATERIAL_FLOAT_BEST_VMG_RATIO, value);
    }
  }

  public Transform Transform { get { return windsock.transform; } }

  // --------------------------------------------------------------------------

  private BoatData userBoatData;
  private SmoothFollow follow;
  private float rotationValue;
  private Transform axisTransform;
  private Quaternion originalWorldRotation;
  [SerializeField]
  private MeshRenderer sockRenderer;
  [SerializeField]
  private MeshRenderer sockGhostRenderer;
  [SerializeField]
  private IntroductionCamera introCamera;

  [SerializeField]
  SoundPlayer m_windSoundRegular;

  [SerializeField]
  SoundPlayer m_windSoundMolle;

  [SerializeField]
  SoundPlayer m_windSoundPuff;

  [SerializeField]
  float volumeRegular;

  [SerializeField]
  float volumePuff;

  [SerializeField]
  float volumeMolle;

  private Transform mainCamTransform;
  private Transform boatTransform;
  private User localUser;

  private const float hullLengthReference = 8.0f;

  // --------------------------------------------------------------------------
  private float currentAngle;
  private float currentGhostAngle;
  private float currentRadius;

  [SerializeField]
  private float rotationSpeed = 15f;

  [SerializeField]
  private float fadeAngle = 5f;

  [SerializeField]
  [Range(0f, 1f)]
  private float fadeAlpha = 0.1f;

  [SerializeField]
  private float originAlpha = 0.8f;

  [SerializeField]
  private float ghostSpeed = 5f;

  [SerializeField]
  private float disapperingAngle = 2f;

  [Header("Sounds")]
  [SerializeField]
  private float m_minWindSpeedKnotsReference = 10;

  [SerializeField]
  private float m_maxWindSpeedKnotsreference = 40;

  [SerializeField]
  [Range(0f, 1f)]
  private float m_minWindRegularVolume = 0.4f;

  [SerializeField]
  private Transitions.Type m_windEaseType = Transitions.Type.easeOut;

  [Header("Windsock scale params")]

  [SerializeField]
  private float radiusAdd = 0.75f;

  [SerializeField]
  private float radiusMult = 0.1f;

  [SerializeField]
  private Vector2 scaleMinMax = new Vector2(0.2f, 5);

  [SerializeField]
  private float scaleRatioMult = 0.025f;

  [SerializeField]
  private float scaleRatioMultPerspective = 0.01f;



  // --------------------------------------------------------------------------
  private void Start()
  {
    // Without a GameManager the component disables itself, so Update never runs.
    if (Singleton<GameManager>.Instance == null)
    {
      this.enabled = false;
      return;
    }

    follow = GetComponent<SmoothFollow>();
    axisTransform = this.transform;
    // Rotate applies the wind direction on top of this starting orientation.
    originalWorldRotation = axisTransform.rotation;


    this.sockRenderer.material.SetFloat(MATERIAL_FLOAT_BEST_VMG_RATIO, 0f);

    windsockContainer.gameObject.SetActive(true);
    windsockGhostContainer.gameObject.SetActive(false);
    localUser = Singleton<UsersManager>.Instance.LocalUser;

    Singleton<UsersManager>.Instance.OnUserFocused += OnUserFocused;

    // Play the wind sounds
    m_windSoundRegular = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.WindRegular, transform, true, 0);
    // Like the regular sound above, each sound handle is kept so SetWindVolume can change its
    // volume every frame.
    m_windSoundPuff = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.WindPuff, transform, true, 0);
    m_windSoundMolle = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.WindMolle, transform, true, 0);
  }

  private void OnUserFocused(User focusedUser)
  {
    this.targetedUser = focusedUser;
  }

  private void Update()
  {
    if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene)
    {
      this.CheckBoat();

      if (userBoatData != null && userBoatData.Setup != null && userBoatData.Setup.General != null && !introCamera.IsIntroductionRunning)
      {
        float orthoSize = 1;

        // Perspective cameras use distance times field of view times scaleRatioMultPerspective as
        // the zoom measure.
        if (Camera.main.orthographic) orthoSize = Camera.main.orthographicSize;
        else orthoSize = Vector3.Distance(windsock.position, mainCamTransform.position) * Camera.main.fieldOfView * scaleRatioMultPerspective;

        // Example: with an 8 m hull and orthographic size 40, the radius is 0.75*8 + 40*0.1 = 10,
        // and the scale is 40*0.025 = 1, inside the 0.2 to 5 clamp.
        currentRadius = radiusAdd * userBoatData.Setup.General.VisualHullLengthMeters + orthoSize * radiusMult;
        orthoSize = Mathf.Clamp(orthoSize * scaleRatioMult, scaleMinMax.x, scaleMinMax.y);

        var sockScaleVector = Vector3.one * orthoSize;
        if (this.sockRenderer)
        {
          this.sockRenderer.transform.localScale = sockScaleVector;
        }
        if (this.sockGhostRenderer)
        {
          this.sockGhostRenderer.transform.localScale = sockScaleVector;
        }
        this.SetPosition();
        this.Rotate(this.userBoatData.DisplayedState.Wind.TwdDegrees);
        this.Fade();
        this.SetGhost();
        this.SetWindVolume();
      }
    }

    // The socks hide once the local user has finished and show otherwise; the check below
    // overrides this when no boat transform is tracked.
    if (Singleton<GameplayManager>.Instance.LevelConfigLoaded)
    {
      if (localUser == null)
      {
        localUser = Singleton<UsersManager>.Instance.LocalUser;
      }
      else if (localUser.UserRuleState == UserStateIDs.Finished)
      {
        this.ToggleSocks(false);
      }
      else
      {
        this.ToggleSocks(true);
      }
    }

    // Without a boat transform the socks are hidden.
    if (this.boatTransform == null)
    {
      this.ToggleSocks(false);
    }
  }

  private void SetWindVolume()
  {
    float windSpeed = this.userBoatData.DisplayedState.Wind.TwsKnots;

    // Volume of the regular sound is always proportional to the wind speed
    float proportionalVolume = Mathf.Clamp01(Mathf.InverseLerp(m_minWindSpeedKnotsReference, m_maxWindSpeedKnotsreference, windSpeed));
    // Example with the default 10 to 40 knot range: 25 knots gives 0.5, so the regular volume is
    // 0.4 + 0.5*0.6 = 0.7.
    volumeRegular = m_minWindRegularVolume + (proportionalVolume * (1f - m_minWindRegularVolume));

    // The eased value is then split between m_windSoundPuff and m_windSoundMolle, whose volumes
    // always sum to 1.
    proportionalVolume = Transitions.getTransition(m_windEaseType, proportionalVolume);
    volumePuff = proportionalVolume;
    volumeMolle = 1f - proportionalVolume;

    Singleton<SoundsManager>.Instance.SetUpVolume(m_windSoundRegular, volumeRegular);
    Singleton<SoundsManager>.Instance.SetUpVolume(m_windSoundPuff, volumePuff);
    Singleton<SoundsManager>.Instance.SetUpVolume(m_windSoundMolle, volumeMolle);
  }

  private void ToggleSocks(bool mode)
  {
    this.sockRenderer.enabled = mode;
    this.sockGhostRenderer.enabled = mode;
  }

  private void SetGhost()
  {
    // The ghost is hidden first on every call and only reactivated when every check below passes.
    this.windsockGhostContainer.gameObject.SetActive(false);

    if (float.IsNaN(this.BestVMGAngleDiff))
    {
      return;
    }

    if (!this.sockRenderer.gameObject.activeInHierarchy)
    {
      return;
    }

    // Smoothing starts from the previous ghost angle, so a jump in the target turns the ghost
    // gradually.
    this.currentGhostAngle = Mathf.LerpAngle(this.currentGhostAngle, this.BestVMGAngleDiff, Time.deltaTime * this.ghostSpeed);

    // Only differences strictly between disapperingAngle (default 2) and 60 degrees show the
    // ghost.
    if (Mathf.Abs(this.BestVMGAngleDiff) > this.disapperingAngle && Mathf.Abs(this.BestVMGAngleDiff) < 60f)
    {
      this.windsockGhostContainer.localEulerAngles = new Vector3(0, this.currentGhostAngle, 0);
      this.windsockGhostContainer.gameObject.SetActive(true);
    }
  }

  private void Rotate(double angle)
  {
    this.rotationValue = (float)angle;
    Quaternion newRot = Quaternion.identity;
    newRot = this.originalWorldRotation * Quaternion.Euler(rotationValue * Vector3.up);
    // With rotationSpeed 15, the sock turns at most 15 degrees per second toward the wind, or 0.25
    // degrees in a 60 fps frame; a speed of 0 snaps directly.
    this.axisTransform.rotation = this.rotationSpeed != 0 ? Quaternion.RotateTowards(this.axisTransform.localRotation, newRot, Time.deltaTime * this.rotationSpeed) : newRot;
  }

  private void Fade()
  {
    if (this.sockRenderer != null)
    {
      // The angle is measured between the camera-to-boat and sock-to-boat directions; below
      // fadeAngle, the sock lies close to the camera's line of sight toward the boat.
      this.currentAngle = Vector3.Angle(this.boatTransform.position - this.mainCamTransform.position, this.boatTransform.position - this.windsock.position);
      float targetAlpha = this.originAlpha;
      if (this.currentAngle < this.fadeAngle)
      {
        targetAlpha = this.fadeAlpha;
      }
      // Alpha moves by 0.2 per second, so fading from 0.8 to 0.1 takes 3.5 seconds.
      this.sockRenderer.material.SetFloat(MATERIAL_FLOAT_ALPHA, Mathf.MoveTowards(this.sockRenderer.material.GetFloat(MATERIAL_FLOAT_ALPHA), targetAlpha, Time.deltaTime * 0.2f));
    }
  }

  private void CheckBoat()
  {
    // A destroyed boat object compares equal to null in Unity, which drops the stale data and
    // retargets the local user.
    if (this.boatTransform == null)
    {
      this.userBoatData = null;
    }
    if (this.userBoatData == null)
    {
      if (Singleton<UsersManager>.Instance.LocalUser != null)
      {
        this.targetedUser = Singleton<UsersManager>.Instance.LocalUser;
      }
    }
  }

  private void SetPosition()
  {
    var pos = this.windsock.localPosition;
    // A non-positive radius leaves the previous position unchanged.
    if (this.currentRadius > 0)
    {
      this.windsockContainer.localPosition = Vector3.zero;
      this.windsock.localPosition = new Vector3(pos.x, pos.y, this.currentRadius);

      this.windsockGhostContainer.localPosition = Vector3.zero;
      // The ghost copies the sock's offset so both sit on the same circle around the boat.
      this.windsockGhost.localPosition = this.windsock.localPosition;
    }
  }

  private void OnDestroy()
  {
    // Unsubscribing keeps UsersManager from calling into a destroyed windsock.
    Singleton<UsersManager>.Instance.OnUserFocused -= this.OnUserFocused;
  }
}
