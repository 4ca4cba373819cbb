/*
 * Draws wind shadows behind boats. For each user it builds a flat grid mesh whose vertex alphas
 * show how much WindShadowManager.Compute lowers true wind speed there, and it drives a particle
 * system aimed by apparent wind. Init must run first: it sets the visibility distance that IsInit
 * and GridLength depend on and creates the per-user dictionaries. DisplayWindShadows recolours one
 * queued user per call from a queue refilled when empty, while DisplayWindShadowsParticles updates
 * every user each call. Visibility depends on distance to the local or focused user, or to a buoy
 * target.
 */
using System.Collections.Generic;
using UnityEngine;
using AlvaRen.Common;

[System.Serializable]
public class WindShadowHelper {

	/// <summary>Makes evaluation less aggressive.</summary>
	[Header("Radius")]
	[SerializeField]
	[Range(1, 5)]
	private float visibilityRatio = 1.5f;

	#region render
	[SerializeField] public Material gridMaterial;
	[Header("Grid")]
	/// <summary>Edge size in OBRARENSimulation units.</summary>
	[Range(1, 5)]
	[SerializeField] public float gridStep = 2f;
	[SerializeField] public Color gridColor = Color.white;
	[SerializeField] private AnimationCurve alphaSmoothingCurve;
	[SerializeField] private float minRange = 0.03f;
	[SerializeField] private float maxRange = 0.15f;
	[SerializeField] private float minMagnitudeSmoothingDistance = 5f;
	[SerializeField] private float maxMagnitudeSmoothingDistance = 5f;
	[Range(0, 1)]
	[Tooltip("No calculation under this value")]
	[SerializeField] private float alphaMin = 0.1f;
	[SerializeField] private ShadowRange[] shadowRanges;
	[Header("Boat shadow particles")]
	[SerializeField] private ParticleSystem BoatWindShadowParticle;
	[Range(0, 180)]
	[SerializeField] private int WindShadowMinAngle = 10;
	[Range(0, 180)]
	[SerializeField] private int WindShadowMaxAngle = 100;
	[Range(1, 200)]
	[SerializeField] private int WindShadowParticlesMultiplier = 25;
	[Range(0.01f, 1)]
	[SerializeField] private float WindShadowParticlesSpeedMultiplier = 5f;
	[SerializeField] private AnimationCurve WindShadowParticlesRateCurve;
	[Header("Others")]
	[SerializeField] private Color defaultShadowColor = Color.white;
	[SerializeField] public Color awaAxisColor = Color.magenta;
	private Color debugGridColor = Color.gray;

	/// <summary>
	/// Set once by Init; maxWindShadowVisibility &gt; 0 is what IsInit tests.
	/// </summary>
	private float maxWindShadowRange;
	private float maxWindShadowVisibility;

	private GameObject _buoyAsTarget;

	/// <returns>Sample count</returns>
	private int _gridLength;
	/// <summary>
	/// Cached once non-zero; with visibility 30 and gridStep 2 it is 15 samples per side. A result
	/// of 0 is not cached and is recomputed on each access.
	/// </summary>
	private int GridLength {
		get {
			if (_gridLength == 0) {
				_gridLength = Mathf.FloorToInt(maxWindShadowVisibility / gridStep);
			}
			return _gridLength;
		}
	}
	#endregion

	/// <summary>
	/// Keyed by user Id and created in Init, so every member that uses them needs Init first.
	/// </summary>
	private Dictionary<int, MeshFilter> windShadowsMeshes;
	private Dictionary<int, ParticleSystem> windShadowsParticles;
	private DebugVectors DebugVectors;
	private bool isDebug;
	public bool IsInit { get { return maxWindShadowVisibility > 0; } }

	private List<User> usersToUpdate = new List<User>();
	/// <summary>
	/// Refilled only when empty: users that should not show a shadow get it hidden on refill, and
	/// the rest are queued. DisplayWindShadows removes one per call, so one refill spreads the mesh
	/// work over several calls.
	/// </summary>
	private List<User> UsersToUpdate {
		get {
			if (usersToUpdate.Count == 0) {
				foreach (User user in Singleton<UsersManager>.Instance.Users) {
					if (user != null && user.IsInit) {
						if (!ShouldShowWindShadow(user)) {
							ToggleWindShadows(user);
						} else {
							usersToUpdate.Add(user);
						}
					}
				}
			}
			return usersToUpdate;
		}
	}

	/// <summary>
	/// SetActive is called only when the state differs; calling with no flag hides the mesh and
	/// particles and clears debug vectors.
	/// </summary>
	private void ToggleWindShadows(User u, bool enabled = false) {
		if (windShadowsMeshes.ContainsKey(u.Id) && windShadowsMeshes[u.Id] != null && windShadowsMeshes[u.Id].gameObject.activeInHierarchy != enabled) {
			windShadowsMeshes[u.Id].gameObject.SetActive(enabled);
		}
		if (windShadowsParticles.ContainsKey(u.Id) && windShadowsParticles[u.Id] != null && windShadowsParticles[u.Id].gameObject.activeInHierarchy != enabled) {
			windShadowsParticles[u.Id].gameObject.SetActive(enabled);
		}
		if (isDebug && !enabled) {
			DebugVectors.Clear(u.Id);
		}
	}

	/// <summary>
	/// Runs only while not yet initialised, so later calls keep the first range.
	/// </summary>
	public void Init(float maxWindShadowRange) {
		if (!IsInit) {
			this.maxWindShadowRange = maxWindShadowRange;
			maxWindShadowVisibility = this.maxWindShadowRange * visibilityRatio;
			windShadowsMeshes = new Dictionary<int, MeshFilter>();
			windShadowsParticles = new Dictionary<int, ParticleSystem>();
			DebugVectors = new DebugVectors();
			debugGridColor.a = 0.2f;
		}
	}

	/// <summary>
	/// The buoy is used by ShouldShowWindShadow only when there is no local or focused user.
	/// </summary>
	public void SetBuoyAsTarget(GameObject buoyGameObject)
	{
		User u = null;
		Singleton<UsersManager>.Instance.FocusOnUser(u);
		_buoyAsTarget = buoyGameObject;
	}

	/// <summary>
	/// The reference is the local user, else the focused user. The reference itself is always
	/// shown, others only within maxWindShadowVisibility. When there is no reference, distance to
	/// the buoy decides instead.
	/// </summary>
	public bool ShouldShowWindShadow(User otherUser) {
		bool shouldShow = false;
		User localUser = Singleton<UsersManager>.Instance != null ? Singleton<UsersManager>.Instance.LocalUser : null;
		if (localUser == null && Singleton<UsersManager>.Instance != null && Singleton<UsersManager>.Instance.FocusedUser != null) {
			localUser = Singleton<UsersManager>.Instance.FocusedUser;
		}
		if (localUser == otherUser) {
			shouldShow = true;
		} else if (localUser != null && otherUser != null && localUser.BoatData != null && localUser.BoatData.BoatObject != null && otherUser.BoatData != null && otherUser.BoatData.BoatObject != null) {
			shouldShow = Vector3.Distance(localUser.BoatData.BoatObject.transform.position, otherUser.BoatData.BoatObject.transform.position) < maxWindShadowVisibility;
		}
		if (localUser == null && _buoyAsTarget != null && otherUser != null && otherUser.BoatData != null && otherUser.BoatData.BoatObject != null) {
			shouldShow = Vector3.Distance(_buoyAsTarget.transform.position, otherUser.BoatData.BoatObject.transform.position) < maxWindShadowVisibility;
		}
		return shouldShow;
	}

	/// <summary>
	/// Only drops below -minRange give alpha. With 0.03 and 0.15, -0.09 gives r = 0.06 / 0.12 = 0.5
	/// and alpha = curve(0.5), -0.2 clamps r to 1, and any positive delta stays transparent.
	/// </summary>
	public Color GetShadowColorSmoothed(float deltaTWS) {
		Color color = defaultShadowColor;
		float alpha = 0;
		if (alphaSmoothingCurve != null && deltaTWS < -minRange) {
			float r = (Mathf.Abs(deltaTWS) - minRange) / (maxRange - minRange);
			if (r > 1) {
				r = 1;
			} else if (r < 0) {
				r = 0;
			}
			alpha = alphaSmoothingCurve.Evaluate(r);
		}
		color.a = alpha;
		return color;
	}

	/// <summary>
	/// Returns the colour of the first range whose bound the drop exceeds, so array order decides
	/// ties; if none matches, the result is transparent black.
	/// </summary>
	public Color GetShadowColorRanged(float deltaTWS) {
		Color color = new Color(0,0,0,0);
		if (shadowRanges != null) {
			int index = 1;
			foreach (ShadowRange shadowRange in shadowRanges) {
				if (deltaTWS < -shadowRange.maxBound) {
					return shadowRange.color;
				}
				index++;
			}
		}
		return color;
	}

	/// <summary>
	/// Rows run forward from z = 0 and columns are centred on x; with 15 samples and step 2, x
	/// spans -15 to 13. Vertices are stored row-major at x + z * GridLength.
	/// </summary>
	private Vector3[] CreateVertices() {
		var v = new Vector3[GridLength * GridLength];
		for (int z = 0; z < GridLength; z++) {
			float posZ = (z) * gridStep;
				for (int x = 0; x < GridLength; x++) {
				float posX = (x) * gridStep - GridLength * 0.5f * gridStep;
				var i = x + z * GridLength;
	            v[i] = new Vector3(posX, 0, posZ);
	        }
		}
        return v;
    }

	private Vector3[] CreateNormals(Vector3[] vertices) {
        var n = new Vector3[vertices.Length];
        for (int i = 0; i < n.Length; i++) {
            n[i] = Vector3.up;
        }
        return n;
	}

	/// <summary>
	/// UVs go from 0 to 1 across each axis, dividing by GridLength - 1.
	/// </summary>
	private Vector2[] CreateUVs(Vector3[] vertices) {
        var u = new Vector2[vertices.Length];

        for(int z = 0; z < GridLength; z++) {
            for(int i = 0; i < GridLength; i++) {
                u[i + z * GridLength] = new Vector2((float)i / (GridLength - 1), (float)z / (GridLength - 1));
            }
        }

		return u;
	}

	/// <summary>
	/// Builds two triangles per cell. Cell i has its first corner at column i % (GridLength - 1) of
	/// row i / (GridLength - 1); with GridLength 3, cell 2 starts at vertex 3.
	/// </summary>
	private int[] CreateTriangles() {
		int cells = (GridLength - 1) * (GridLength - 1);
        var t = new int[cells * 6];

        int ti = 0;
        for (int i = 0; i < cells; i++) {
            int vi = i%(GridLength - 1) + ((i/(GridLength - 1)) * GridLength);
            t[ti++] = vi + GridLength;
            t[ti++] = vi + 1;
            t[ti++] = vi;
            t[ti++] = vi + GridLength;
            t[ti++] = vi + GridLength + 1;
            t[ti++] = vi + 1;
        }
        return t;
	}

	/// <summary>
	/// Created once per user and cached. The root follows the boat so DisplayWindShadows can rotate
	/// it alone, and the grid is moved back by half the shadow range.
	/// </summary>
	private MeshFilter GetActorShadowMeshFilter(User user) {
		if (user == null || !user.IsInit) return null;
		if (!windShadowsMeshes.ContainsKey(user.Id)) {
			var root = new GameObject("WindShadowRoot");
			root.transform.SetParent(user.BoatData.BoatObject.transform);
			root.transform.localPosition = new Vector3(0f, 0f, 0f);
			root.transform.localScale = new Vector3(1f, 1f, 1f);

			var shadowObject = new GameObject("WindShadow");
			shadowObject.transform.SetParent(root.transform, false);
		    // Lower per Id, so grids of different users sit at different heights; Id 3 gives 0.7.
		    var height = 0.4f + user.Id / 10f;
			shadowObject.transform.localPosition = new Vector3(
				0f,
				-height,
				-maxWindShadowRange/2
			);
			shadowObject.transform.localScale = Vector3.one / user.BoatData.Setup.General.VisualScaling;

			var rend = shadowObject.GetOrAddComponent<MeshRenderer>();
			rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			rend.receiveShadows = false;
			rend.allowOcclusionWhenDynamic = false;
			rend.material = gridMaterial;

			var filter = shadowObject.GetOrAddComponent<MeshFilter>();
			// Reading MeshFilter.mesh gives this filter its own mesh instance, so each user's
			// colours stay separate.
			var mesh = filter.mesh;
			mesh.Clear();
			mesh.vertices = CreateVertices();
	        mesh.normals = CreateNormals(mesh.vertices);
	        mesh.uv = CreateUVs(mesh.vertices);
	        mesh.triangles = CreateTriangles();
	        mesh.RecalculateBounds();
	        filter.mesh = mesh;
			windShadowsMeshes.Add(user.Id, filter);
		}
		return windShadowsMeshes[user.Id];
	}

	/// <summary>
	/// Returns null for users with Id 0 or below or without a boat, and callers skip those. It is
	/// parented to the boat root when present, otherwise to the boat object.
	/// </summary>
	private ParticleSystem GetActorParticleSystem(User user) {
		if (BoatWindShadowParticle == null || user == null || user.Id <= 0 || user.BoatData == null || user.BoatData.BoatObject == null) {
			return null;
		}
		if (!windShadowsParticles.ContainsKey(user.Id)) {
			var go = Object.Instantiate(BoatWindShadowParticle);
			go.name = "WindShadowParticles";
			if (user.BoatData.BoatObject.boatSkeleton != null && user.BoatData.BoatObject.boatSkeleton.boatRoot != null) {
				go.transform.SetParent(user.BoatData.BoatObject.boatSkeleton.boatRoot, false);
			} else {
				go.transform.SetParent(user.BoatData.BoatObject.transform, false);
			}
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			if (user.BoatData.BoatObject.boatSkeleton != null && user.BoatData.BoatObject.boatSkeleton.mast != null) {
				var filter = user.BoatData.BoatObject.boatSkeleton.mast.GetComponent<MeshFilter>();
				if (filter != null) {
					var bounds = filter.mesh.bounds;
					// Placed at 90% of the mast mesh's largest bound coordinate, with the cone
					// shifted forward by a quarter of the hull length.
					var meshYSize = Mathf.Max(bounds.max.x, bounds.max.y, bounds.max.z) * 0.9f;
					go.transform.localPosition = new Vector3(0, meshYSize, 0);
					var main = go.main;
					main.startSpeed = 1;
					var shape = go.shape;
					shape.enabled = true;
					shape.shapeType = ParticleSystemShapeType.ConeVolume;
					shape.position = new Vector3(0, 0, user.BoatData.Setup.General.VisualHullLengthMeters / 4);
				}
			}
			windShadowsParticles.Add(user.Id, go);
		}
		return windShadowsParticles[user.Id];
	}

	/// <summary>
	/// isDebug is forced off here, so the debug branches below never run from this call. Every
	/// shadow root is turned to 180 + AWA on each call, but only the first queued user's colours
	/// are recomputed.
	/// </summary>
	public void DisplayWindShadows(AlvaRen.Common.WindInputs windInputs) {
		if (!IsInit) return;
		isDebug = false;
		if (UsersToUpdate.Count > 0) {
			User u;
			// Update rotation of all boats
			foreach (User user in Singleton<UsersManager>.Instance.Users) {
				if (user.IsInit && user.BoatData.BoatObject != null && windShadowsMeshes.ContainsKey(user.Id)) {
					BoatState displayedState = user.BoatData.DisplayedState;
					var awaAngleDegrees = displayedState.AwaAngleDegrees;
					float awa180 = 180 + awaAngleDegrees;
					var filter = windShadowsMeshes[user.Id];
					filter.transform.parent.rotation = Quaternion.Euler(0, awa180, 0);
				}
			}
			u = UsersToUpdate[0];
			if (u.IsInit && u.BoatData.BoatObject != null) {
				if (isDebug) {
					DebugVectors.Clear(u.Id);
				}
				var filter = GetActorShadowMeshFilter(u);
				ToggleWindShadows(u, true);
				var state = u.BoatData.DisplayedState;
				var setup = u.BoatData.Setup;
				var transform = filter.transform;
				var mesh = filter.mesh;
				Vector3 boatPos = u.BoatData.BoatObject.transform.position;
				var awaAngleDegrees = state.AwaAngleDegrees;
				float awa180 = 180 + awaAngleDegrees;
				var vertices = mesh.vertices;
				var vertexCount = mesh.vertexCount;
				var triangles = mesh.triangles;
				Color _gridColor = gridColor;
				// A fresh array each call, so vertices skipped below stay transparent black.
				Color[] colors = new Color[vertexCount];
				Vector3 positionWorld;
				Vector3D position;
				AlvaRen.Common.WindShadow result;
				int vi = 0;
				int ti = 0;
				int w = GridLength;
				// Each row walks from the middle column outward on both sides at once; with w =
				// 15, mid is 7, side 0 covers columns 7 to 14 and side 1 mirrors them to 7 down to
				// 0.
				int mid = Mathf.FloorToInt(w / 2);
				bool[] sidesInRange = {true, true};
				float maxNegativeDeltaTwsPercent = 0;
				for (int z = 0; z < w; z++) {
					sidesInRange[0] = sidesInRange[1] = true;
					for (int i = mid; i < w; i++) {
						vi = i + z*w;
						for (int side = 0; side < 2; side++) {
							if (side > 0) {
								vi = w - 1 - i + z*w;
							}
							_gridColor.a = 0;
			                Vector3 vertex = vertices[vi];
							float distance = Vector3.Distance(boatPos, transform.TransformPoint(vertex));
							// Once a vertex on a side is out of range, or below alphaMin, that
							// side stops computing for the rest of the row.
							if (distance > maxWindShadowRange) {
								sidesInRange[side] = false;
								continue;
							}
							if (sidesInRange[side] || isDebug) {
				                positionWorld = transform.TransformPoint(vertex);
				                position = OBRARENSimulationProjection.FromUnityPosition(positionWorld);
				                result = WindShadowManager.Compute(position, state, setup, windInputs);
				                _gridColor = GetShadowColorSmoothed(result.DeltaTwsPercent);
								if (_gridColor.a < alphaMin) {
									sidesInRange[side] = false;
								}
								// Fades alpha near the outer edge: with range 20, smoothing
								// distance 5 and distance 18, alpha is multiplied by 2 / 5.
								if (distance > maxWindShadowRange - maxMagnitudeSmoothingDistance) {
									_gridColor.a *= (maxWindShadowRange - distance) / maxMagnitudeSmoothingDistance;
								}
								// Fades alpha near the boat as well: at distance 2 with a
								// smoothing distance of 5, alpha is multiplied by 0.4.
								if (distance < minMagnitudeSmoothingDistance) {
									_gridColor.a *= distance / minMagnitudeSmoothingDistance;
								}
								if (maxNegativeDeltaTwsPercent > result.DeltaTwsPercent) {
									maxNegativeDeltaTwsPercent = result.DeltaTwsPercent;
								}
								if (isDebug && _gridColor.a > alphaMin && (i + z) % 2 == 0) {
					                Vector3 end = Quaternion.AngleAxis(result.Twd, Vector3.up) * new Vector3(0, 0, 3);
					                var d = result.DeltaTwd;
                                    Color color = d > 0 ? Color.green : Color.red;
                                    if (d == 0) color = Color.white;
					                DebugVectors.Add(positionWorld, positionWorld + end, color, u.Id);
				                }
				                colors[vi] = _gridColor;
							}
						}
					}
					mesh.colors = colors;
				}
			}
			// Removing the processed user makes the next call handle the next queued one.
			usersToUpdate.Remove(u);
		}
	}

	public void DisplayWindShadowsParticles() {
		if (!IsInit) return;
		foreach (User user in Singleton<UsersManager>.Instance.Users) {
			if (user.IsInit) {
				BoatState state = user.BoatData.DisplayedState;
				ParticleSystem go = GetActorParticleSystem(user);
				if (go == null) continue;
				Transform t = go.GetComponent<Transform>();
				if (ShouldShowWindShadow(user)) {
					if (!go.gameObject.activeInHierarchy) {
						go.gameObject.SetActive(true);
					}
					t.rotation = Quaternion.Euler(0, 180 + state.AwaAngleDegrees, 0);
					
					var main = go.main;

					// Angle between true wind direction and heading, from 0 to 180 degrees.
					var WindShadowDegrees = Mathf.Abs(Mathf.DeltaAngle(state.Wind.TwdDegrees, state.Rotation.HeadingDegrees));
					float wsParticlesRate = 0;
					float wsParticlesSpeed = 0.1f;
					if (WindShadowDegrees > WindShadowMinAngle) {
						if (WindShadowDegrees > WindShadowMaxAngle) {
							WindShadowDegrees = WindShadowMaxAngle;
						}
						// With min 10, max 100 and 55 degrees, evalX = 45 / 170 ≈ 0.26, the rate
						// is curve(0.26) × 25 and the speed is 5 × TWS × 0.76. The 100-degree cap
						// limits evalX to about 0.53. At or below the minimum angle the rate is 0
						// and the speed 0.1.
						var evalX = (WindShadowDegrees - WindShadowMinAngle) / (180 - WindShadowMinAngle);
						wsParticlesRate = WindShadowParticlesRateCurve.Evaluate(evalX) * WindShadowParticlesMultiplier;
						wsParticlesSpeed = WindShadowParticlesSpeedMultiplier * state.Wind.TwsKnots * (evalX + 0.5f);
					}
					main.startSpeed = wsParticlesSpeed;
					var emission = go.emission;
					emission.rateOverTimeMultiplier = wsParticlesRate;
				} else {
					if (go.gameObject.activeInHierarchy) {
						go.gameObject.SetActive(false);
					}
				}
			}
		}
	}

    /// <summary>
    /// Emits vertices in start and end pairs, with a caller-set GL.Color before each group. Per
    /// user it adds a 20-unit yellow line along true wind direction and a magenta line along AWA.
    /// </summary>
    public void RenderDebugVectors() {
        if (isDebug) {
            foreach (var v in DebugVectors.vectors) {
                GL.Color(v.color);
                GL.Vertex(v.startPos);
                GL.Vertex(v.endPos);
            }
            Vector3 start, end;
            foreach (var u in Singleton<UsersManager>.Instance.Users) {
                if (u != null && u.IsInit) {
                    var state = u.BoatData.DisplayedState;
                    GL.Color(Color.yellow);
                    start = u.BoatData.BoatObject.transform.position;
                    end = Quaternion.AngleAxis(state.Wind.TwdDegrees, Vector3.up) * new Vector3(0, 0, 20);
                    GL.Vertex(start);
                    GL.Vertex(start + end);
                    GL.Color(Color.magenta);
                    start = u.BoatData.BoatObject.transform.position;
                    var awaAngleDegrees = state.AwaAngleDegrees;
                    end = Quaternion.AngleAxis(awaAngleDegrees, Vector3.up) * new Vector3(0, 0, 20);
                    GL.Vertex(start);
                    GL.Vertex(start + end);
                }
            }
        }
    }

    /// <summary>
    /// DebugVectors is null until Init runs, hence the check.
    /// </summary>
    public void OnDrawGizmos() {
        if (DebugVectors != null) {
            Gizmos.color = Color.white;
            foreach (var v in DebugVectors.vectors) {
                Gizmos.DrawSphere(v.startPos, 0.2f);
            }
        }
    }

    private static Vector3 rayVector = Vector3.up * 100;

}
