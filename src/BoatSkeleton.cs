/*
 * Wires up a boat model from transforms and three sail skeletons set in the inspector. Setup
 * renames the parts and tags mast and boom with Boat.NoColorTag. It also adds heel and rudder
 * update components, and it can parent mast and boom under the main sail's result. AddRotationAxis
 * supplies a rudder pivot when none was assigned, and it may fill boatRoot as a side effect. Both
 * GetRenderers overloads collect MeshRenderers under boatRoot, including inactive ones. One
 * filters them by detail level and the other by the no-color tag.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BoatSkeleton
{
    [Header("Root")] [SerializeField] public Transform boatRoot;

    [Header("Sails")] [SerializeField] public SailSkeleton mainSail;
    [SerializeField] public SailSkeleton jibSail;
    [SerializeField] [Tooltip("Or SPI")] public SailSkeleton gennakerSail;

    [Header("Rudder")] [SerializeField] public Transform rudderPivot;
    [SerializeField] public Transform rudder;

    [Header("Others")]
    [SerializeField]
    public Transform hull;
    [SerializeField] public Transform mast;
    [SerializeField] public Transform boom;
    [SerializeField] public Transform bowSprit;
    [SerializeField] public Transform keel;
    [SerializeField] public Transform occluder;
    [SerializeField] public bool canDeactivateOccluder;

    public void Setup()
    {
        // Heel components are added only if boatRoot is already set here; if AddRotationAxis fills
        // boatRoot later in Setup, these two components are not added to it.
        if (boatRoot != null)
        {
            boatRoot.gameObject.GetOrAddComponent<RotateOnHeelUpdate>();
            boatRoot.gameObject.GetOrAddComponent<HeightOnHeelUpdate>();
        }

        if (rudder != null)
        {
            rudder.name = "rudder";
            if (rudderPivot != null)
            {
                // Passing true keeps the rudder's world pose while moving it under the pivot, so
                // turning the pivot swings the rudder around it.
                rudder.SetParent(rudderPivot,true);
                rudderPivot.name = "rudderPivot";
            }
            else
            {
                // Without a pivot, a RotationAxis instance is placed at the origin of boatRoot, or
                // of the rudder's parent when boatRoot is null; the rudder itself is not moved
                // under it.
                rudderPivot = AddRotationAxis(rudder.parent);
                Debug.LogWarning("Position the rudderPivot transform and try Again");

                rudderPivot.name = "[TODO]rudderPivot";
            }

            rudderPivot.gameObject.GetOrAddComponent<RotateOnRudderUpdate>();
        }


        // A null or empty sailLabel falls back to a default name; only the main sail's return
        // value is kept, for the mast and boom parenting below.
        var mainSailInit =
            mainSail.Init(this, string.IsNullOrEmpty(mainSail.sailLabel) ? "mainSail" : mainSail.sailLabel,
                SailMode.ALWAYS);
        jibSail.Init(this, string.IsNullOrEmpty(jibSail.sailLabel) ? "jibSail" : jibSail.sailLabel, SailMode.JIB);
        gennakerSail.Init(this, string.IsNullOrEmpty(gennakerSail.sailLabel) ? "gennakerSail" : gennakerSail.sailLabel,
            SailMode.SPI);

        if (hull != null)
            hull.name = "hull";

        if (mast != null)
        {
            mast.name = "mast";
            mast.gameObject.tag = Boat.NoColorTag;

            // When the main sail's result is not interactable, the mast moves under its transform,
            // keeping its world position, so it follows the sail.
            if (mainSailInit != null && !mainSailInit.interactable)
                mast.SetParent(mainSailInit.transform);
        }

        if (boom != null)
        {
            boom.name = "boom";
            boom.gameObject.tag = Boat.NoColorTag;

            if (mainSailInit != null && !mainSailInit.interactable)
                boom.SetParent(mainSailInit.transform);
        }

        if (bowSprit != null)
            bowSprit.name = "bowSprit";

        if (keel != null)
            keel.name = "keel";
    }

    /// <summary>
    /// Loads and instantiates the RotationAxis prefab and runs AxisSetup.Init if the prefab has
    /// one. The axis sits at the local origin of boatRoot, or of axisParent when boatRoot is null.
    /// In that case axisParent also becomes boatRoot, so with boatRoot null and axisParent the
    /// rudder's parent, both the axis and boatRoot end up at that parent.
    /// </summary>
    public Transform AddRotationAxis(Transform axisParent)
    {
        GameObject axis = Object.Instantiate(Resources.Load("Prefabs/Helpers/RotationAxis")) as GameObject;
        axis.name = "BoatRotationAxis";
        AxisSetup axisSetup = axis.GetComponent<AxisSetup>();
        if (axisSetup != null)
            axisSetup.Init();

        Transform parent = boatRoot == null ? axisParent : boatRoot;
        if (parent != null)
        {
            axis.transform.SetParent(parent);
            axis.transform.localPosition = Vector3.zero;
        }

        if (boatRoot == null)
            boatRoot = axisParent;

        return axis.transform;
    }

    /// <summary>
    /// LOD 0 or below returns every MeshRenderer. LOD 1 drops renderers sitting exactly on keel or
    /// rudder, not on their children. LOD 2 or more also keeps only hull, mast, bowSprit and sail
    /// transforms, so a boom renderer is dropped.
    /// </summary>
    public Renderer[] GetRenderers(int LOD)
    {
        List<Renderer> renderers = new List<Renderer>();
        if (boatRoot != null)
        {
            Renderer[] rends = boatRoot.GetComponentsInChildren<MeshRenderer>(true);
            // bowSprit is listed only when assigned; hull and mast are added even if null, which
            // matches no renderer's transform.
            List<Transform> iList = bowSprit != null
                ? new List<Transform>() { hull, mast, bowSprit }
                : new List<Transform>() { hull, mast };

            iList.AddRange(mainSail.GetTransforms());
            iList.AddRange(jibSail.GetTransforms());
            iList.AddRange(gennakerSail.GetTransforms());

            foreach (var rend in rends)
            {
                if (LOD > 0)
                {
                    if (rend.transform == keel)
                        continue;

                    if (rend.transform == rudder)
                        continue;


                    if (LOD > 1 && !iList.Contains(rend.transform))
                        continue;
                }

                renderers.Add(rend);
            }
        }

        return renderers.ToArray();
    }

    /// <summary>
    /// colored true returns renderers not tagged Boat.NoColorTag; false returns only the tagged
    /// ones.
    /// </summary>
    public Renderer[] GetRenderers(bool colored = true)
    {
        List<Renderer> renderers = new List<Renderer>();
        if (boatRoot != null)
        {
            Renderer[] rends = boatRoot.GetComponentsInChildren<MeshRenderer>(true);

            foreach (var rend in rends)
            {
                if (colored == (rend.gameObject.tag == Boat.NoColorTag))
                    continue;

                renderers.Add(rend);
            }
        }

        return renderers.ToArray();
    }
}
