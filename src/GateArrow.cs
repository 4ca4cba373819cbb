/*
 * Places a bobbing marker at the average end position of the leg before the local user's LegIndex.
 * The marker is shown only while the race is Racing, while it is not hidden by a position switch,
 * and while the local boat is farther away than minDistanceFromBoat. Race state arrives through a
 * GameplayManager event subscribed in OnEnable and removed in OnDisable. Visibility, placement,
 * bobbing and distance scaling are all recomputed in Update.
 */
using UnityEngine;

/**
 * Simple component for a floating arrow that points out the end of the local user's current leg
 */
public class GateArrow : MonoBehaviour
{
    [SerializeField] private float heightAnimationRadius = 4;
    [SerializeField] private float animationSpeed = 1f;

    /// <summary>
    /// currentIndex starts at -1, so the first positive LegIndex always moves the arrow; LegIndex 1
    /// places it at the end of leg 0.
    /// </summary>
    [SerializeField] private int currentIndex = -1, nextLegIndex;
    private Vector3 targetPosition;

    private float distanceFromCam;
    private Vector3 initialScale;
    [SerializeField] private bool isActive = true;
    [SerializeField] private float arrowScale = 1;
    /// <summary>
    /// Clamp range for the multiplier applied to the child's initial scale.
    /// </summary>
    [SerializeField] private Vector2 scaleBounds = new Vector2(2, 5);

    public Transform childTransform;

    private float originalY;
    private Transform currentTransform;

    private bool isHidden = false;

    [SerializeField] private float minDistanceFromBoat = 10f;

    private bool isOutsideZone = true;

    private Transform localBoat;
    
    private void Awake()
    {
        // Without a child to move, the component disables itself, so Update does not run.
        if (childTransform == null)
        {
            this.enabled = false;
            return;
        }

        currentTransform = transform;
        originalY = childTransform.localPosition.y;
        initialScale = childTransform.localScale;
        // Hidden and inactive until a race state change reports Racing.
        childTransform.gameObject.SetActive(false);

        isActive = false;
    }

    private void OnEnable()
    {
        if (Singleton<GameplayManager>.Instance != null)
        {
            Singleton<GameplayManager>.Instance.OnRaceStateChanged += onRaceStateChanged;
        }
    }

    private void OnSwitchToPos(int positionIdx)
    {
        // Index 0 hides the arrow; any other index shows it again.
        isHidden = positionIdx == 0;
    }

    private void onRaceStateChanged()
    {
        isActive = false;

        if (Singleton<GameplayManager>.Instance.RaceState == AlvaRen.Common.Protocol.RaceStateIDs.Racing)
        {
            isActive = true;
        }

        if (!isActive && childTransform.gameObject.activeInHierarchy)
        {
            childTransform.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        CheckDistanceFromBoat();
        // Visibility is reapplied every frame from the three conditions, so a failing condition
        // hides the child on that frame.
        childTransform.gameObject.SetActive(isActive && !isHidden && isOutsideZone);
        
        if (!childTransform.gameObject.activeInHierarchy)
        {
            return;
        }
        
        if (isActive)
        {
            if (Singleton<GameplayManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser != null)
            {
                nextLegIndex = Singleton<UsersManager>.Instance.LocalUser.LegIndex;
                if (nextLegIndex > 0 && nextLegIndex - 1 != currentIndex)
                {
                    currentIndex = nextLegIndex - 1;
                    targetPosition = Singleton<GameplayManager>.Instance.GetLegAvgEndPos(currentIndex);
                    this.transform.position = targetPosition;
                    childTransform.gameObject.SetActive(true);
                }
            }
        }

        Vector3 newPos = childTransform.localPosition;
        newPos.y = originalY + Mathf.Sin(Time.time * animationSpeed) * heightAnimationRadius;
        childTransform.localPosition = newPos;

        // The scale multiplier is camera distance times arrowScale, clamped to scaleBounds. With
        // the defaults, 3 units gives 3, 30 units gives 5, and 1 unit gives 2.
        distanceFromCam = Vector3.Distance(Camera.main.transform.position, currentTransform.position);
        childTransform.localScale = initialScale * Mathf.Max(scaleBounds.x, Mathf.Min(scaleBounds.y, distanceFromCam  * arrowScale));
    }

    private void CheckDistanceFromBoat()
    {
        try
        {
            // The boat transform is cached once found. An exception while resolving it, such as
            // before the local user exists, is ignored, and the lookup repeats next frame; until
            // then isOutsideZone stays true.
            if (localBoat == null && Singleton<UsersManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject != null)
            {
                localBoat = Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject.transform;
            }
        }
        catch (System.Exception)
        {
        }

        if (localBoat != null)
        {
            float dist = Vector3.Distance(localBoat.position, currentTransform.position);
            isOutsideZone = dist > minDistanceFromBoat;
        }
    }

    private void OnDisable()
    {
        if (Singleton<GameplayManager>.Instance != null)
        {
            Singleton<GameplayManager>.Instance.OnRaceStateChanged -= onRaceStateChanged;
        }
    }
}
