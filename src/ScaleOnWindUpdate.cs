/*
 * Stretches this object along one local axis by a factor taken from the true wind angle, with a
 * negative twa mirroring it. The resulting scale sign goes to child materials that have
 * _ScaleSign. Start gathers those materials once. Each wind update eases the scale toward its
 * target and writes the sign to the materials only when it has flipped.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("BoatAnimation/ScaleOnWindUpdate")]
[DisallowMultipleComponent]
public class ScaleOnWindUpdate : MonoBehaviour {
    public const string ScaleSignProperty = "_ScaleSign";

    public float scalingSizeMin = 0.8f;
    public float scalingSizeMax = 1f;
    public float scalingAngleMax = 150f;
    public float scalingSpeed = 15f;
    public BoatUpdater.Axis scalingAxis = BoatUpdater.Axis.z;

    Transform scaleTransform;

    // info about scale signs
    private float m_prevScaleSign = 1f;
    private List<Material> m_materials = new List<Material>();

	// Use this for initialization
	void Start () {
        scaleTransform = GetComponent<Transform>();

        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
        int meshRenderersCount = meshRenderers != null ? meshRenderers.Length : 0;

        for(int i = 0; i < meshRenderersCount; ++i)
        {
            MeshRenderer meshRenderer = meshRenderers[i];
            if(meshRenderer == null)
            {
                continue;
            }

            // Only renderers whose material has _ScaleSign are kept, including those on inactive
            // children.
            Material material = meshRenderer.material;
            if(material == null 
                || !material.HasProperty(ScaleSignProperty))
            {
                continue;
            }

            m_materials.Add(material);
        }
	}

    public void OnWindUpdate(float twa, bool trimmed = true, float twd = 0f)
    {
        // Nothing happens until Start has set scaleTransform.
        if (gameObject.activeInHierarchy && scaleTransform != null)
        {
            float ratio = Mathf.Abs(twa) / scalingAngleMax;
            // With the defaults, twa -75 gives 75 / 150 = 0.5, which lerps to 0.9 and is signed to
            // -0.9. Lerp clamps, so angles past 150 give 1. A twa of 0 yields +0.8 because
            // Mathf.Sign(0) is 1.
            ratio = Mathf.Lerp(scalingSizeMin, scalingSizeMax, ratio);
            // apply TWA
            ratio *= Mathf.Sign(twa);
            ratio = Mathf.Round(ratio * 100f) / 100f;
            
            Vector3 newScale = scaleTransform.localScale;
            float scaleSign = 1f;

            switch (scalingAxis)
            {
                case BoatUpdater.Axis.x:
                    newScale.x = ratio;
                    _SetScale(newScale);
                    // The sign is read after easing, so it flips only once the axis has actually
                    // crossed zero, which can be several updates after twa changes side.
                    scaleSign = scaleTransform.localScale.x < 0f ? -1f : 1f;
                    break;
                case BoatUpdater.Axis.y:
                    newScale.y = ratio;
                    _SetScale(newScale);
                    scaleSign = scaleTransform.localScale.y < 0f ? -1f : 1f;
                    break;
                case BoatUpdater.Axis.z:
                    newScale.z = ratio;
                    _SetScale(newScale);
                    scaleSign = scaleTransform.localScale.z < 0f ? -1f : 1f;
                    break;
            }

            // don't need to update
            if (scaleSign == m_prevScaleSign)
            {
                return;
            }

            m_prevScaleSign = scaleSign;

            // update shader
            int materialsCount = m_materials.Count;
            for (int i = 0; i < materialsCount; ++i)
            {
                m_materials[i].SetFloat(ScaleSignProperty, scaleSign);
            }
        }
    }

    private void _SetScale(Vector3 scale)
    {
        if (scalingSpeed > 0)
        {
            // LerpUnclamped with t = deltaTime * scalingSpeed moves that fraction of the gap. A
            // non-positive speed snaps straight to the target.
            scaleTransform.localScale = Vector3.LerpUnclamped(scaleTransform.localScale, scale, Time.deltaTime * scalingSpeed);
        }
        else
        {
            scaleTransform.localScale = scale;
        }
    }
}
