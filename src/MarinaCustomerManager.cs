/*
 * Builds a display copy of the owned boat chosen in the marina, for the customization and upgrade
 * view. SetBoatData resets, checks the data, instantiates the prefab, turns off its gameplay
 * behaviour, copies the marina's current decoration, picks which renderers stay visible, measures
 * bounds for the camera and level-up marker, and poses the copy by a per-boat preset or an upgrade
 * pose. ApplyLevels and SetUpgrade edit the stored BoatSetupData, pass the change to
 * MarinaBoatListManager and rebuild through SetBoatData. m_boatDataNullable and m_boatCopy hold
 * the shared state between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marina shop boat upgrade manager.
/// </summary>
public class MarinaCustomerManager : Singleton<MarinaCustomerManager>
{
    /// <summary>
    /// Display pose for one boat id; boats without an entry get a default instance, tilted 10
    /// degrees about X with the simple animation on.
    /// </summary>
    [Serializable]
    public class BoatDisplayPreset
    {
        public int BoatId;

        public Vector3 OffsetPosition = Vector3.zero;
        public Vector3 EulerRotation = new Vector3(10f, 0f, 0f);
        public bool IsSimpleAnimActive = true;
    }

    #region Public fields
    /// <summary>
    /// Null when no boat is set, the list manager is missing or the setup is null; otherwise the
    /// upgrade following the boat's current level.
    /// </summary>
    public NextUpgradeData? NextUpgradeData
    { 
        get 
        {
            if (!m_boatDataNullable.HasValue) return null;

            BoatsListManager blm = Singleton<BoatsListManager>.Instance;
            if (blm == null) return null;

            BoatSetupData data = m_boatDataNullable.Value.BoatSetup;
            if (data == null) return null;

            return blm.GetNextUpgradeData(data.Level);
        } 
    }

    public BoatDecoration CurrentBoatDecoration
    {
        get
        {
            if (m_boatCopy == null) return null;
            return m_boatCopy.GetComponent<BoatDecoration>();
        }
    }

    /// <summary>
    /// Set only after a successful SetBoatData and cleared by Reset.
    /// </summary>
    public Bounds? CurrentBounds { get; private set; }
    #endregion
    
    #region Private methods
    /// <summary>
    /// Reset this instance.
    /// </summary>
    public void Reset()
    {
        if (m_boatCopy != null)
        {
            // Unity destroys the object at the end of the frame; m_boatCopy still refers to it
            // until the next successful SetBoatData replaces it.
            Destroy(m_boatCopy);
        }

        CurrentBounds = null;
        // Clearing the stored data makes ApplyLevels and SetUpgrade return false until SetBoatData
        // succeeds again.
        m_boatDataNullable = null;

        // reset panel
        if (m_upgradePanel != null)
        {
            m_upgradePanel.Reset();
        }
    }

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <returns><c>true</c>, if data was seted, <c>false</c> otherwise.</returns>
    /// <param name="boatDataNullable">Data.</param>
    public bool SetBoatData(MarinaBoatListManager.Data? boatDataNullable)
    {
        // reset
        Reset();
        
        // check input
        if (!boatDataNullable.HasValue) 
        { 
            Debug.LogError("No proper boat data passed"); 
            return false; 
        }

        // Reset has already run, so each failed check leaves no copy and no stored data; an
        // unowned boat fails without logging.
        MarinaBoatListManager.Data data = boatDataNullable.Value;

        // check prefab
        if (data.Prefab == null) 
        { 
            Debug.LogError("No boat prefab found"); 
            return false; 
        }

        // check setup
        BoatSetupData setupData = data.BoatSetup;
        if (setupData == null) 
        { 
            Debug.LogError("No setup found"); 
            return false; 
        }
        
        // check ownership
        if (!setupData.IsOwned) return false;

        // check boats manager
        BoatsListManager blm = Singleton<BoatsListManager>.Instance;
        if (blm == null) 
        { 
            Debug.LogError("No boat list manager found"); 
            return false; 
        }
        
        // create a copy to the current boat
        m_boatDataNullable = boatDataNullable;
        // Data is stored only after every check passes, so Refresh, ApplyLevels and SetUpgrade
        // work only on a valid owned boat.
        m_boatCopy = Instantiate(data.Prefab);
        m_boatCopy.gameObject.SetActive(true);

        // set rotation
        Boat boat = m_boatCopy.GetComponent<Boat>();
        boat.SetEulerRotation(Vector3.zero);

        // The copy is for display only, so trails, user and the Boat component's updates are
        // turned off.
        boat.IsFakeTrailEnabled = false;
        boat.IsTrailEnabled = false;
        boat.SetUser(null);
        boat.enabled = false;

        // pass the decoration colors
        MarinaManager marina = Singleton<MarinaManager>.Instance;
        BoatDecoration colors = marina != null ? marina.CurrentBoatDecoration : null;
        if (colors != null)
        {
            BoatDecoration copyDecoration = m_boatCopy.GetComponent<BoatDecoration>();

            if (copyDecoration != null)
            {
                if (colors != null)
                {
                    // The copy takes over the decoration currently shown by the marina.
                    copyDecoration.Copy(colors);
                }
            }
            else if (colors != null)
            {
                // set the decoration colors
                colors.SetColors(null, null);
            }
        }
        
        // The transform is reset before renderers are measured, so the bounds are taken with the
        // copy at the world origin, unrotated and at unit scale.
        m_boatCopy.transform.localScale = Vector3.one;
        m_boatCopy.transform.position = Vector3.zero;
        m_boatCopy.transform.eulerAngles = Vector3.zero;

        // no sailing posing
        bool isUpgrading = setupData.IsUpgrading;
        SailsController sc = m_boatCopy.GetComponent<SailsController>();
        if (sc != null)
            sc.enabled = false;
        
        // set static
        LODGroup lodGroup = m_boatCopy.GetComponent<LODGroup>();
        // A default Bounds is centered at zero with zero size, so Encapsulate always keeps the
        // origin inside; without an LODGroup the bounds stay empty and the level-up marker ends at
        // height zero.
        Bounds bounds = new Bounds();

        if (lodGroup != null)
        {
            // disable lod group
            lodGroup.enabled = false;
            
            // get LODs
            LOD[] lods = lodGroup.GetLODs();

            // organize
            List<Renderer> lod0Renderers = new List<Renderer>(lods[0].renderers);
            // Renderer lists of the first three LOD levels, used below to keep only the most
            // detailed mesh of each part.
            List<Renderer> lod1Renderers = new List<Renderer>(lods[1].renderers);
            List<Renderer> lod2Renderers = new List<Renderer>(lods[2].renderers);
            // gather bounds
            MeshRenderer[] meshRenderers = m_boatCopy.GetComponentsInChildren<MeshRenderer>();

            for (int i = 0; i < meshRenderers.Length; ++i)
            {
                MeshRenderer mr = meshRenderers[i];

                // Occluders and wake meshes are always shown and never added to the bounds.
                if (boat.IsOccluder(mr))
                {
                    mr.enabled = true;
                }
                else if (mr.gameObject.layer == LayerMask.NameToLayer("Wake"))
                {
                    mr.gameObject.SetActive(true);
                    mr.enabled = true;
                }
                else if (mr.gameObject.activeSelf)
                {
                    // whether the current mr is sail
                    bool isSail = false;

                    // isSail is assigned inside the condition only when a sails controller exists;
                    // sails and underwater parts are shown but left out of the bounds.
                    if ((sc != null && (isSail = sc.IsSail(mr))) || boat.IsUnderWater(mr))
                    {
                        mr.enabled = true;
                        
                        // Sails wave only while the boat is upgrading and the material supports
                        // it.
                        if (isUpgrading && isSail && mr.material.HasProperty("_ShouldWave"))
                        {
                            mr.material.SetFloat("_ShouldWave", 1f);
                        }
                    }
                    else
                    {
                        // set enabled 
                        if (mr.gameObject.layer == LayerMask.NameToLayer("GamespaceMarkers") || mr.gameObject.layer == LayerMask.NameToLayer("MiniMapRadar"))
                        {
                            mr.enabled = false;
                        }
                        else
                        {
                            // Keeps LOD0 renderers and renderers in no LOD level; a renderer only
                            // in LOD1 or LOD2 is hidden, so each part is drawn once at full
                            // detail.
                            mr.enabled = lod0Renderers.Contains(mr) || !lod1Renderers.Contains(mr) && !lod2Renderers.Contains(mr);
                        }
                        
                        // extend bounds
                        if (mr.enabled)
                        {
                            bounds.Encapsulate(mr.bounds);
                            // A render queue of -1 makes the material use its shader's own queue.
                            mr.material.renderQueue = -1;
                        }
                    }

                    if (mr.material.HasProperty("_UnderWaterMult"))
                    {
                        // Halves the underwater effect on every active mesh that supports it.
                        mr.material.SetFloat("_UnderWaterMult", 0.5f);
                    }

                    mr.material.renderQueue = -1;
                }
            }
        }

        // The fake trail is shown only when not upgrading.
        boat.IsFakeTrailEnabled = !isUpgrading;
        
        // set parent and reset local position and rotation
        m_boatCopy.transform.SetParent(m_boatContainerTransform, false);
        // Scale is set again after parenting to the container, which keeps local values.
        m_boatCopy.transform.localScale = Vector3.one;

        BoatSimpleAnim boatSimpleAnim = m_boatCopy.GetComponentInChildren<BoatSimpleAnim>();

        if (!isUpgrading)
        {
            // Normal display takes position, rotation and animation from the preset; an upgrading
            // boat sits at the container origin, always animates and runs the advance animation at
            // 100 times speed.
            BoatDisplayPreset preset = _GetBoatdisplayPreset(setupData.BoatId);

            if (boatSimpleAnim != null)
            {
                boatSimpleAnim.enabled = preset.IsSimpleAnimActive;
            }
            
            m_boatCopy.transform.localPosition = preset.OffsetPosition;
            boat.SetEulerRotation(preset.EulerRotation);
            m_boatAdvanceAnimation.TimeScale = 1f;
        }
        else 
        {
            if (boatSimpleAnim != null)
            {
                boatSimpleAnim.enabled = true;
            }

            m_boatCopy.transform.localPosition = Vector3.zero;
            boat.SetEulerRotation(Vector3.zero);
            m_boatAdvanceAnimation.TimeScale = 100f;
        }

        // Each wind rotator is stopped and then given one fixed wind update so its parts take a
        // still pose for the view.
        RotateOnWindUpdate[] rotators = m_boatCopy.GetComponentsInChildren<RotateOnWindUpdate>(true);
        int rotatorsCount = rotators != null ? rotators.Length : 0;

        for (int boatRotatorIndex = 0; boatRotatorIndex < rotatorsCount; ++boatRotatorIndex)
        {
            RotateOnWindUpdate boatRotator = rotators[boatRotatorIndex];

            if (boatRotator != null)
            {
                boatRotator.rotationSpeed = 0f;
                boatRotator.OnWindUpdate(18f, isUpgrading, 0f);
            }
        }
        
        // The camera frames the measured bounds.
        CurrentBounds = bounds;
        m_camera.BoatBounds = bounds;

        Vector3 tl = m_levelUpTargetTransform.localPosition;
        // The level-up marker is raised to the boat height times the ratio, e.g. 4 units of height
        // at the default 2.5 puts it at 10.
        tl.y = bounds.size.y * m_levelUpTargetBoatHeightRatio;
        m_levelUpTargetTransform.localPosition = tl;

        // well done
        return true;
    }

    /// <summary>
    /// Forces the tab selection.
    /// </summary>
    /// <param name="index">Index.</param>
    public void ForceTabSelection(int index)
    {
        if (m_togglesGroup != null)
        {
            m_togglesGroup.ForceSelection(index);
        }
    }

    public bool Refresh()
    {
        // Works even though SetBoatData calls Reset first, because the stored nullable value is
        // passed as an argument before Reset clears the field.
        return SetBoatData(m_boatDataNullable);
    }

    /// <summary>
    /// Fields of the stored BoatSetupData object are changed before the list manager call, so on a
    /// false return they keep the new values but the copy isn't rebuilt. On success the setup is
    /// written back into the data and the display is rebuilt.
    /// </summary>
    public bool ApplyLevels(int level, int downwindLevel, int upwindLevel, int manoeuvrabilityLevel, bool shouldSetStatusReady = true) 
    {
        // check
        if (!m_boatDataNullable.HasValue) return false;

        // check boat list manager
        MarinaBoatListManager blm = Singleton<MarinaBoatListManager>.Instance;
        if (blm == null) return false;

        // get setup
        MarinaBoatListManager.Data boatData = m_boatDataNullable.Value;
        BoatSetupData boatSetupData = boatData.BoatSetup;
        if (boatSetupData == null) return false;

        // set all ready
        if (shouldSetStatusReady)
        {
            boatSetupData.Status = BoatSetupData.StatusType.ready;
            // A ready boat carries no pending upgrade.
            boatSetupData.BoatUpgrade = null;
        }
        
        // set local data
        boatSetupData.Level = level;
        boatSetupData.DownwindLevel = downwindLevel;
        boatSetupData.UpwindLevel = upwindLevel;
        boatSetupData.ManoeuvrabilityLevel = manoeuvrabilityLevel;

        // update list data
        if (blm.ApplyLevels(boatSetupData.BoatId, boatSetupData.Level, boatSetupData.DownwindLevel, boatSetupData.UpwindLevel, boatSetupData.ManoeuvrabilityLevel, shouldSetStatusReady))
        {
            // set new local data
            boatData.BoatSetup = boatSetupData;

            // refresh
            SetBoatData(boatData);

            // return well done
            return true;
        }

        // return failure
        return false;
    }

    /// <summary>
    /// Same flow as ApplyLevels: the upgrade is stored on the setup object, sent to the list
    /// manager, and on success the copy is rebuilt in its upgrading pose.
    /// </summary>
    public bool SetUpgrade(BoatSetupData.Upgrade upgrade, bool shouldSetStatusUpgrading = true) 
    {
        // check
        if (!m_boatDataNullable.HasValue) return false;
        
        // check boat list manager
        MarinaBoatListManager blm = Singleton<MarinaBoatListManager>.Instance;
        if (blm == null) return false;

        // get setup
        MarinaBoatListManager.Data boatData = m_boatDataNullable.Value;
        BoatSetupData boatSetupData = boatData.BoatSetup;
        if (boatSetupData == null) return false;

        // set upgrade
        boatSetupData.BoatUpgrade = upgrade;

        // set status
        if (shouldSetStatusUpgrading)
        {
            boatSetupData.Status = BoatSetupData.StatusType.upgrading;
        }

        // update list data
        if (blm.SetUpgrade(boatSetupData.BoatId, upgrade, shouldSetStatusUpgrading))
        {
            // set new local data
            boatData.BoatSetup = boatSetupData;

            // refresh
            SetBoatData(boatData);

            // return well done
            return true;
        }

        // return failure
        return false;
    }
    
    /// <summary>
    /// Linear search returning the first preset with the boat id; null entries are skipped and a
    /// fresh default preset is returned when none matches.
    /// </summary>
    private BoatDisplayPreset _GetBoatdisplayPreset(int boatId)
    {
        int presetsCount = m_boatDisplayPresets != null ? m_boatDisplayPresets.Count : 0;

        for (int i = 0; i < presetsCount; ++i)
        {
            BoatDisplayPreset preset = m_boatDisplayPresets[i];

            if (preset != null && preset.BoatId == boatId)
            {
                return preset;
            }
        }

        return new BoatDisplayPreset();
    }
    #endregion

    #region Private members
    /// <summary>
    /// The boat container transform.
    /// </summary>
    [HeaderAttribute("References")]
    [SerializeField]
    Transform m_boatContainerTransform;

    /// <summary>
    /// The toggles grid.
    /// </summary>
    [SerializeField]
    MarinaCustomPanelTogglesGroup m_togglesGroup;

    /// <summary>
    /// The boat info panel.
    /// </summary>
    [SerializeField]
    MarinaStatsPanel m_upgradePanel;

    /// <summary>
    /// The marina customer camera.
    /// </summary>
    [SerializeField]
    MarinaCustomerCamera m_camera;

    /// <summary>
    /// The object that marks the target transform of the boat in the level up state.
    /// </summary>
    [SerializeField]
    Transform m_levelUpTargetTransform;

    /// <summary>
    /// The boat advance animation.
    /// </summary>
    [SerializeField]
    MoveTo m_boatAdvanceAnimation;
    
    /// <summary>
    /// Multiplier on the measured boat height that sets the level-up marker's local y.
    /// </summary>
    [HeaderAttribute("Setup")]
    [SerializeField]
    float m_levelUpTargetBoatHeightRatio = 2.5f;

    [SerializeField]
    List<BoatDisplayPreset> m_boatDisplayPresets = new List<BoatDisplayPreset>();

    /// <summary>
    /// Data of the boat currently shown; null before a successful SetBoatData and after Reset.
    /// </summary>
    MarinaBoatListManager.Data? m_boatDataNullable;
    GameObject m_boatCopy;
    #endregion
}
