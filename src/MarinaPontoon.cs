/*
 * Holds one boat on a marina tile: SetupBoat instantiates the boat prefab as a static display
 * model, filters its renderers, records their bounds and parks it on the front anchor.
 * RefreshVisual shows the work-in-progress props while an upgrade runs or is ready, and Update
 * watches for the moment a running upgrade becomes ready, then stops the smoke and rolls the clock
 * back to rest with ClockRollBack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MarinaPontoon : MonoBehaviour {

    [SerializeField]
    private Transform m_frontBoatAnchor = null;
    [SerializeField]
    private GameObject m_wipRoot = null;
    [SerializeField]
    private ParticleSystem smoke = null;
    [SerializeField]
    private TimerAnim clock = null;
    [SerializeField]
    private MeshRenderer m_mainPontoonMeshRenderer = null;
    [SerializeField]
    private Canvas m_3dCanvas = null;

    /// <summary>
    /// The displayed boat instance; null until SetupBoat runs.
    /// </summary>
    private GameObject m_boatGameObject = null;
    public GameObject BoatGameObject
	{
        get{ return m_boatGameObject; }
    }

    public MeshRenderer MainPontoonMeshRenderer
    {
        get{ return m_mainPontoonMeshRenderer; }
    }

    public BoatDecoration BoatDecoration
	{
        get
        {
            if (m_boatGameObject == null)
                return null;

            return this.BoatGameObject.GetComponent<BoatDecoration>();
        }
    }

    /// <summary>
    /// Combined bounds of the visible boat renderers, set by SetupBoat and cleared by _Clear.
    /// </summary>
    public Bounds? CurrentBounds { get; private set; }
    /// <summary>
    /// True while RefreshVisual saw an upgrade running; Update clears it once that upgrade is
    /// ready, so the ready transition is handled once.
    /// </summary>
    private bool isUpgrading;
    /// <summary>
    /// Last setup given to RefreshVisual; while it is null, OnEnable treats the tile as empty.
    /// </summary>
    private BoatSetupData boatSetup = null;

    private void OnEnable()
    {
        // A tile that already shows a boat keeps its state when re-enabled; an empty tile hides
        // the work-in-progress props and shows its 3D canvas.
        if (boatSetup != null)
            return;

        _ResetWip();
        m_3dCanvas.gameObject.SetActive(true);
    }

    public void SetupBoat(MarinaBoatListManager.Data boatData, bool isLocked)
	{
		// The boat is created unparented with a reset transform, so the renderer bounds measured
		// below are taken around the origin.
		m_boatGameObject = GameObject.Instantiate(boatData.Prefab);
		m_boatGameObject.transform.localScale = Vector3.one;
		m_boatGameObject.transform.localEulerAngles = Vector3.zero;
		m_boatGameObject.transform.localPosition = Vector3.zero;

		this.RefreshVisual(boatData.BoatSetup);

        // SetupBoat hides the 3D canvas that OnEnable shows for empty tiles.
        m_3dCanvas.gameObject.SetActive(false);

        // SAIL
        SailsController sailController = BoatGameObject.GetComponent<SailsController>();
        if(sailController != null)
        {
            // The sail script is turned off, and the renderer loop below hides the sails.
            sailController.enabled = false;
        }

        Boat boat = m_boatGameObject.GetComponent<Boat>();

        LODGroup lodGroup = m_boatGameObject.GetComponent<LODGroup>();
        Bounds bounds = new Bounds();
        // The LOD group is disabled so LOD switching cannot re-enable the renderers chosen here;
        // without a LOD group no renderer is filtered or tinted and the bounds stay empty.
        if (lodGroup != null)
        {
            lodGroup.enabled = false;
            LOD[] lods = lodGroup.GetLODs();
            // Expects at least three LOD levels.
            List<Renderer> lod0RendererList = new List<Renderer>(lods[0].renderers);
            List<Renderer> lod1RendererList = new List<Renderer>(lods[1].renderers);
            List<Renderer> lod2RendererList = new List<Renderer>(lods[2].renderers);

            MeshRenderer[] meshRendererList = m_boatGameObject.GetComponentsInChildren<MeshRenderer>();
            int count = meshRendererList.Length;
            for (int i = 0; i < count; i++)
            {
                MeshRenderer meshRend = meshRendererList[i];

                // Occluder renderers stay visible regardless of LOD and are left out of the
                // bounds.
                if (boat != null && boat.IsOccluder(meshRend))
                {
                    meshRend.enabled = true;
                    continue;
                }

                // A renderer is kept when it belongs to LOD 0 or to none of the first three
                // levels, so only the most detailed version shows.
                meshRend.enabled = lod0RendererList.Contains(meshRend) ||
                    (!lod1RendererList.Contains(meshRend) && !lod2RendererList.Contains(meshRend));

                if (meshRend.enabled && sailController != null)
                {
                    meshRend.enabled = !sailController.IsSail(meshRend);
                }

                if (meshRend.enabled)
                {
                    // Renderers on these effect and marker layers are hidden and left out of the
                    // bounds.
                    if (meshRend.gameObject.layer == LayerMask.NameToLayer("Wake") || 
                        meshRend.gameObject.layer == LayerMask.NameToLayer("TransparentFX") ||
                        meshRend.gameObject.layer == LayerMask.NameToLayer("GamespaceMarkers") ||
                        meshRend.gameObject.layer == LayerMask.NameToLayer("MiniMapRadar"))
                    {
                        meshRend.enabled = false;
                    }
                }

                if (meshRend.enabled)
                {
                    // Locked boats use 0.75 transparency when the shader supports it, otherwise
                    // they are darkened to a quarter brightness with the alpha unchanged.
                    if (isLocked && meshRend.material.HasProperty("_Transparency"))
                    {
                        meshRend.material.SetFloat("_Transparency", 0.75f);
                    }
                    else if (isLocked && meshRend.material.HasProperty("_Color"))
                    {
                        meshRend.material.color = new Color(0.25f, 0.25f, 0.25f, meshRend.material.color.a);
                    }

                    // A render queue of -1 makes the material use its shader's own queue.
                    meshRend.material.renderQueue = -1;

                    if (meshRend.material.HasProperty("_UnderWaterMult"))
                    {
                        meshRend.material.SetFloat("_UnderWaterMult", 0.5f);
                    }

                    if (meshRend.material.HasProperty("_UnderWaterSquared"))
                    {
                        meshRend.material.SetFloat("_UnderWaterSquared", 0f);
                    }

                    // The bounds start as a zero-size box at the origin, so the origin is always
                    // included.
                    bounds.Encapsulate(meshRend.bounds);
                }
            }
        }

        this.CurrentBounds = bounds;

        // Disable Compass Object
        int childCount = this.m_boatGameObject.transform.childCount;

        for (int i = 0; i < childCount; i++)
		{
            Transform childTrans = this.m_boatGameObject.transform.GetChild(i);

            if (childTrans == null)
                continue;

            if (childTrans.gameObject == null)
                continue;

            // Only direct children on the minimap layer are deactivated; deeper ones are left
            // alone.
            if (childTrans.gameObject.layer == LayerMask.NameToLayer("MiniMapRadar"))
			{
                childTrans.gameObject.SetActive(false);
            }
        }

        BoatSimpleAnim boatSimpleAnim = m_boatGameObject.GetComponentInChildren<BoatSimpleAnim>();
        if (boatSimpleAnim != null)
        {
            boatSimpleAnim.Weight = 0.75f;
        }

        m_boatGameObject.transform.SetParent(m_frontBoatAnchor, false);
        // Shifts the boat back by half its width and depth: extents of (2, 1, 5) put it at (-2, 0,
        // -5) under the anchor.
        m_boatGameObject.transform.localPosition = new Vector3(-bounds.extents.x, 0f, -bounds.extents.z);

        m_boatGameObject.SetActive(true);

        if (boat != null)
        {
            // The occluder object is turned off only when the skeleton allows it.
            if (boat.boatSkeleton != null && boat.boatSkeleton.canDeactivateOccluder 
                && boat.boatSkeleton.occluder != null && boat.boatSkeleton.occluder.gameObject != null)
            {
                boat.boatSkeleton.occluder.gameObject.SetActive(false);
            }

            boat.IsTrailEnabled = false;
            boat.IsFakeTrailEnabled = false;
            boat.SetUser(null);
            boat.enabled = false; // Disable script
        }

        // Resets the colours before _InitDecorations applies the saved ones.
        BoatDecoration boatDecorationComp = m_boatGameObject.GetComponent<BoatDecoration>();
		if(boatDecorationComp != null)
		{
			boatDecorationComp.SetColor(null);
		}
	}

    public void RefreshVisual(BoatSetupData boatSetup)
    {
        // Upgrade state: while running, the props, smoke and ticking clock are on; when ready, the
        // props stay on with the clock stopped; otherwise everything is reset.
        this.boatSetup = boatSetup;
        this.isUpgrading = this.boatSetup.HasUpgradeRunning;

        if (boatSetup.HasUpgradeRunning || boatSetup.HasUpgradeReady)
        {
            m_wipRoot.SetActive(true);
            if (boatSetup.HasUpgradeRunning)
            {
                smoke.Play();
            }
            clock.enabled = boatSetup.HasUpgradeRunning;
            clock.transform.rotation = Quaternion.identity;
        }
        else
        {
            this._ResetWip();
        }
    }

    private void Update()
    {
        // Fires once when an upgrade seen running reports ready: the clock stops ticking and rolls
        // back to rest, and the smoke stops.
        if (this.boatSetup != null && this.isUpgrading && this.boatSetup.HasUpgradeReady)
        {
            this.clock.enabled = false;
            this.StopAndStartCoroutine("ClockRollBack");
            this.isUpgrading = false;
            this.smoke.Stop();
        }
    }

    /// <summary>
    /// Uses the elapsed time directly as the blend factor, so the clock returns to rest over about
    /// one second, then snaps exactly to identity.
    /// </summary>
    private IEnumerator ClockRollBack()
    {
        float timer = 0.0f;
        Quaternion originalRot = this.clock.transform.localRotation;

        while (timer < 1.0f)
        {
            timer += Time.deltaTime;
            this.clock.transform.localRotation = Quaternion.Lerp(originalRot, Quaternion.identity, timer);
            yield return null;
        }

        this.clock.transform.localRotation = Quaternion.identity;

        yield return null;
    }

    /// <summary>
    /// Removes the boat instance and its bounds, leaving the tile empty.
    /// </summary>
    private void _Clear()
    {
        if (m_boatGameObject != null)
        {
            GameObject.Destroy(m_boatGameObject);
            m_boatGameObject = null;
        }

        this.CurrentBounds = null;
    }

    private void _ResetWip()
    {
        m_wipRoot.SetActive(false);
        this.smoke.Stop();
        this.clock.enabled = false;
        this.clock.transform.rotation = Quaternion.identity;
        // Stops a roll-back still in progress so it cannot rotate the clock after the reset.
        this.StopCoroutine("ClockRollBack");
    }
}
