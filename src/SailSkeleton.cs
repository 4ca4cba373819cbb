/*
 * Prepares one sail's transforms on a boat model. It names the pivot and meshes after a label,
 * creates a pivot through the boat skeleton if none is set, parents the meshes under the pivot,
 * and attaches wind-driven rotation and scaling components. Init returns the pivot's AxisSetup, or
 * null when no mesh is assigned. GetTransforms and GetMeshRenderers list only the sail meshes that
 * are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct SailSkeleton
{
    [HideInInspector]
    public string sailLabel;

    public Transform sailPivot;
    public Transform sailMesh;
    public Transform sailMeshInverted;

    public AxisSetup Init(BoatSkeleton boatSkeleton, string label, SailMode sailMode = SailMode.ALWAYS)
    {
        if (null == sailMesh)
        {
            Debug.LogWarningFormat("Mesh should be set for {0}", label);
            return null;
        }

        if (sailPivot == null)
        {
            sailPivot = boatSkeleton.AddRotationAxis(sailMesh.transform.parent);
            sailPivot.name = "[TODO]" + label + "Pivot";
        }
        else
        {
            sailPivot.name = label + "Pivot";
        }
        sailMesh.name = label;
        if (sailMeshInverted != null)
        {
            sailMeshInverted.name = label + "Inversed";
        }

        var sailSetup = sailPivot.gameObject.GetOrAddComponent<AxisSetup>();
        // While the AxisSetup is still interactable, the meshes stay where they are and only a
        // warning is logged; calling Init again after setup does the reparenting.
        if (sailSetup.interactable)
        {
            Debug.LogWarningFormat("Please setup the axis {0} (AxisSetup) and try again", sailSetup.gameObject.name);
        }
        else
        {
            sailMesh.SetParent(sailPivot);
            if (sailMeshInverted != null)
            {
                sailMeshInverted.SetParent(sailPivot);
            }
        }

        // These components are attached whether or not the reparenting happened.
        sailPivot.gameObject.GetOrAddComponent<RotateOnWindUpdate>();
        sailMesh.gameObject.GetOrAddComponent<ScaleOnWindUpdate>();

        if (sailMeshInverted != null)
        {
            sailMeshInverted.gameObject.GetOrAddComponent<ScaleOnWindUpdate>();
        }

        // ALWAYS sails get no ChangeOnSpiUpdate; other modes get one, with isSpi true only for
        // SPI.
        if (sailMode != SailMode.ALWAYS)
        {
            var changeOnSpiUpdate = sailPivot.gameObject.GetOrAddComponent<ChangeOnSpiUpdate>();
            changeOnSpiUpdate.isSpi = sailMode == SailMode.SPI;
        }

        return sailPivot.GetComponent<AxisSetup>();
    }

    /// <summary>
    /// The list holds the main mesh first, then the inverted mesh, and is empty if neither is set.
    /// </summary>
    public List<Transform> GetTransforms()
    {
        List<Transform> transforms = new List<Transform>();

        if (null != sailMesh)
        {
            transforms.Add(sailMesh);
        }

        if (null != sailMeshInverted)
        {
            transforms.Add(sailMeshInverted);
        }

        return transforms;
    }

    public List<MeshRenderer> GetMeshRenderers()
    {
        var transforms = GetTransforms();

        List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
        foreach (var transform in transforms)
        {
            // Meshes without a MeshRenderer are skipped, so the result can be shorter than
            // GetTransforms.
            MeshRenderer meshRenderer = transform.GetComponent<MeshRenderer>();
            if (null != meshRenderer)
            {
                meshRenderers.Add(meshRenderer);
            }
        }

        return meshRenderers;
    }
}
