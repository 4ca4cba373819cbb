/*
 * Holds the state of a pair of laylines for one wind leg and drives their rendering. Set stores
 * wind direction, speed and leg data and asks VMG for the best true wind angle on upwind and
 * downwind legs. SetVisuals then either computes dash widths (GL mode, when either transform is
 * missing) or stretches and colours the two meshes. UpdateRotation eases both lines toward the
 * wind direction plus or minus that angle, using Time.deltaTime.
 */
using System.Collections.Generic;
using UnityEngine;
using AlvaRen.Common;
using AlvaRen.Common.Config;

public class LayLine {

	public LayLine () {
		lineColor = Color.white;
		lineStyle = LaylineStyle.Dashed;
	}
	public LayLine (BoatConfig boatConfig, Transform layLineA, Transform layLineB, Color lineColor, LaylineStyle lineStyle, bool isOdd, float smoothRotationSpeed) {
        this.boatConfig = boatConfig;
		this.layLineA = layLineA;
		if (this.layLineA) {
			laylineMeshA = this.layLineA.GetComponentInChildren<MeshRenderer> (true);
		}
		this.layLineB = layLineB;
        if (this.layLineB) {
            laylineMeshB = this.layLineB.GetComponentInChildren<MeshRenderer> (true);
        }
		this.lineColor = lineColor;
        this.lineStyle = lineStyle;
        this.isOdd = isOdd;
		this.smoothRotationSpeed = smoothRotationSpeed;
		
        isGLMode = this.layLineA == null || this.layLineB == null;
	}

	public Color lineColor { get; private set; }
	public float startGap { get; private set; }
	public float fillWidth { get; private set; }
    public float voidWidth { get; private set; }
	public float legLength { get; private set; }



	public Vector3 startPositionA;
	public Vector3 startPositionB;
	public Vector3 endPositionA;
	public Vector3 endPositionB;

	public Transform layLineA;
	public Transform layLineB;
	MeshRenderer laylineMeshA;
	MeshRenderer laylineMeshB;

    LaylineStyle lineStyle;
	WindLegType legType;
	float smoothRotationSpeed;   
	float twd;
	float tws;
    public bool isGLMode;
    bool isOdd;
    int? targetAngle;

    BoatConfig boatConfig;

    public Vector2 lerpedAngles = new Vector2(0f,0f);

    public bool isVisible{
        get { return legType != WindLegType.Reaching && targetAngle.HasValue && !(TutorialManager.Instance && TutorialManager.Instance.IsRunning); }
    }

	/// <summary>
	/// Only the upper bound is folded: twd 400 becomes 40, while -200 is left as it is. Legs other
	/// than upwind and downwind clear targetAngle, which hides the lines and makes GetLayLineAngle
	/// return null; a null lineColor keeps the previous colour.
	/// </summary>
	public void Set (float twd, float tws, WindLegType legType, float legLength, float startGap, Color? lineColor = null) {
        while (twd > 180) twd -= 360;

        this.legType   = legType;
		this.tws       = tws;
		this.legLength = legLength;
		this.startGap  = startGap;
		this.twd       = twd;

        switch(this.legType)
        {
            case WindLegType.Downwind:
            case WindLegType.Upwind:
                targetAngle = Mathf.RoundToInt(Singleton<VMG>.Instance.GetBestVmgTwa(boatConfig, this.tws, this.legType));
                break;
            default:
                targetAngle = null;
                break;
        }
		if (lineColor != null) {
			this.lineColor = lineColor.Value;
		}
        SetVisuals ();
	}

    public float? GetLayLineAngle(float currentAngle, bool isLeft){

        if (targetAngle.HasValue) {

            // Left takes +target and right -target, both offset by twd: twd 10 with target 45
            // gives 55 and -35.
            float targetAngleComplete = isLeft ? targetAngle.Value : -targetAngle.Value;

            targetAngleComplete += twd;

            // Gaps over 10 degrees snap at once, and smaller ones ease at smoothRotationSpeed
            // degrees per second. The gap is plain subtraction, so 350 and -10 count as 360 apart
            // and snap.
            if (Mathf.Abs (currentAngle - targetAngleComplete) > 10f) {
                currentAngle = targetAngleComplete;
            } else {
                currentAngle = Mathf.MoveTowardsAngle (currentAngle, targetAngleComplete, smoothRotationSpeed * Time.deltaTime);
            }

            return currentAngle;
        }
        return null;
	}

    public Vector2 GetLayLineAngles() {

        // Both sides read from and write back to lerpedAngles, so each call continues easing from
        // the last result; a null angle becomes 0.
        lerpedAngles = new Vector2(GetLayLineAngle(lerpedAngles.x, true).GetValueOrDefault(), GetLayLineAngle(lerpedAngles.y, false).GetValueOrDefault());

        return lerpedAngles;
    }

    /// <summary>
    /// Clears leg data and colour but leaves the meshes and lerpedAngles untouched until the next
    /// SetVisuals or UpdateRotation.
    /// </summary>
    public void Reset () {
        twd = 0;
        tws = 0;
        legType = WindLegType.None;
        legLength = 0;
        lineColor = Color.clear;
        targetAngle = null;
    }

    public void SetVisuals() {

        if (isGLMode) {
            startGap = 0;

            var gapSize = new Vector2(2.0f, 2.0f);

            switch (lineStyle) {
            case LaylineStyle.Dashed:
                gapSize = new Vector2(2.5f, 1.5f);
                break;
            case LaylineStyle.Dotted:
                gapSize = new Vector2(1.25f, 0.85f);
                break;
            }

            // isOdd swaps the fill and void widths and shifts the start by one gap. Dashed gives
            // start 0, void 2.5, fill 1.5, or start 1.5, void 1.5, fill 2.5 when odd; styles other
            // than Dashed and Dotted use 2 and 2.
            startGap = isOdd ? gapSize.y : 0f;
            voidWidth = isOdd ? gapSize.y : gapSize.x;
            fillWidth  = isOdd ? gapSize.x : gapSize.y;
        } else {
            SetLayLine (laylineMeshA);
            SetLayLine (laylineMeshB);
        }
    }

    void SetLayLine(MeshRenderer laylineMesh) {
        if (laylineMesh) {
            var scale = laylineMesh.transform.localScale;
            // The mesh is stretched to legLength and pushed back along -Z by legLength plus
            // startGap.
            scale.y = legLength;
            laylineMesh.transform.localScale = scale;
            laylineMesh.transform.localPosition = new Vector3(0f, 0f, - (legLength + startGap));
            laylineMesh.material.SetColor ("_Color", lineColor);

            // Texture tiling follows the length, so a 200 m leg gets a vertical scale of 1.
            laylineMesh.material.SetTextureScale ("_MainTex", new Vector2 (0f, legLength * 0.005f));
        }
	}

    public void UpdateRotation() {

        GetLayLineAngles ();

        if (layLineA) {
            layLineA.rotation = Quaternion.Euler (0f, lerpedAngles.x, 0f);
        }

        if (layLineB) {
            layLineB.rotation = Quaternion.Euler (0f, lerpedAngles.y, 0f);
        }
    }
}
