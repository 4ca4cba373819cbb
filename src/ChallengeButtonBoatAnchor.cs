/*
 * Shows a boat model as a 3D GUI element under this transform. It loads the boat prefab from an
 * asset bundle and instantiates it, then turns it into a static display by switching off sails,
 * trails, LOD switching and the Boat component, and recolors, rescales and parents it here.
 * SetBoat, by id or by setup data, is the entry point: it either starts _LoadBoat, or reconfigures
 * the existing instance through _SetupBoat. A request made while inactive is deferred through
 * m_hasPushLoad until OnEnable calls RefreshBoat. Disabling stops coroutines and hides the current
 * boat instead of destroying it.
 */
#pragma warning disable 0618 // -> Features that have been deprecated in later Unity versions

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ChallengeButtonBoatAnchor : MonoBehaviour 
{
	/// <summary>
	/// Any value of -1000 or lower means unset, and Awake then resolves the GUI3D layer by name.
	/// </summary>
	[SerializeField]
	private int m_layer = -1000;

	[SerializeField]
	private float m_baseScale = 160.0f;

	[SerializeField]
	private string layerName = "Default";

	private GameObject m_currentBoatGameObject = null;

	private BoatSetupData m_currentSetupData = null;
	private int m_currentBoatId = 0;

	/// <summary>
	/// Set when a load was requested while the component was not active and enabled, so no
	/// coroutine was started; OnEnable consumes it.
	/// </summary>
	private bool m_hasPushLoad = false;

	public int CurrentBoatId
	{
		get
		{
			return m_currentBoatId;
		}
	}

	void Awake ()
	{
		if (m_layer <= -1000)
		{
			m_layer = LayerMask.NameToLayer("GUI3D");
		}

		gameObject.layer = m_layer;
	}

	/// <summary>
	/// Re-shows the boat that OnDisable hid, then runs any load that was deferred while inactive.
	/// </summary>
	private void OnEnable()
	{
		if (m_currentBoatGameObject != null)
		{
			m_currentBoatGameObject.SetActive(true);
		}

		if (m_hasPushLoad)
		{
			m_hasPushLoad = false;
			RefreshBoat();
		}
	}

	private void OnDisable()
	{
		// Abandons any pending _LoadBoat wait; destroying with shouldDestroyCurrent false removes
		// other decorated children but keeps the current boat, which is only hidden.
		StopAllCoroutines();
		_DestroyBoat(shouldDestroyCurrent:false);
		
		if (m_currentBoatGameObject != null)
		{
			m_currentBoatGameObject.SetActive(false);
		}
	}

	public void SetBoat (int boatId, bool shouldForce = false)
	{
		var boatListManager = BoatsListManager.Instance;
		BoatSetupData data = null;
		// The id must be non-negative and known to the list manager, and the assignment inside the
		// condition keeps the looked-up data. Otherwise all boats are cleared and the id goes back
		// to 0.
		if (boatId >= 0 && boatListManager != null && (data = boatListManager.GetBoatSetupData(boatId)) != null)
		{
			m_currentBoatId = boatId;
			SetBoat(data, shouldForce);
		}
		else
		{
			StopAllCoroutines();
			_DestroyBoat(shouldDestroyCurrent:true);
			m_currentSetupData = null;
			m_currentBoatId = 0;
			m_hasPushLoad = false;
		}
	}

	public void SetBoat (BoatSetupData boatSetupData, bool shouldForce = false)
	{
		m_hasPushLoad = false;
		
		StopAllCoroutines();
		if (boatSetupData == null)
		{
			_DestroyBoat(shouldDestroyCurrent:true);
			m_currentSetupData = null;
			// Null data leaves the id at -1, while the id overload uses 0; RefreshBoat treats both
			// as no boat because it checks for 0 or less.
			m_currentBoatId = -1;
		}
		else
		{
			m_currentBoatId = boatSetupData.BoatId;
			
			// Example: with boat 5 shown, SetBoat(7) reloads, while SetBoat(5) or SetBoat(7,
			// shouldForce: true) keeps the existing instance and only reapplies setup.
			if (m_currentBoatGameObject == null
			||  m_currentSetupData == null
			||  (!shouldForce && boatSetupData.BoatId != m_currentSetupData.BoatId))
			{
				m_currentSetupData = boatSetupData;
				
				_DestroyBoat(shouldDestroyCurrent:true);
				// isActiveAndEnabled requires both an active GameObject and an enabled component;
				// otherwise the load waits for OnEnable.
				if (!isActiveAndEnabled)
				{
					m_hasPushLoad = true;
				}
				else
				{
					StartCoroutine(_LoadBoat());
				}
			}
			else
			{
				// Other decorated children are removed but the current instance is kept, then
				// reconfigured with the new data.
				_DestroyBoat(shouldDestroyCurrent:false);
				m_currentSetupData = boatSetupData;
				_SetupBoat();
			}
		}
	}

	/// <summary>
	/// Re-requests the current boat by id, recovering the id from the stored setup data when it is
	/// 0 or less; it does nothing if neither gives a positive id. Because the id is unchanged and
	/// shouldForce is false, an existing instance is reconfigured rather than reloaded.
	/// </summary>
	public void RefreshBoat ()
	{
		StopAllCoroutines();
		
		if (m_currentBoatId <= 0)
		{
			if (m_currentSetupData == null)
			{
				return;
			}
			if ((m_currentBoatId = m_currentSetupData.BoatId) <= 0)
			{
				return;
			}
		}

		SetBoat(m_currentBoatId, false);
	}

	/// <summary>
	/// Destroys every direct child carrying BoatDecoration, except the current boat when
	/// shouldDestroyCurrent is false; when asked, it also destroys the current boat even if it is
	/// not a child. With false, the reference survives only if the current boat is found among the
	/// children.
	/// </summary>
	private void _DestroyBoat (bool shouldDestroyCurrent = true)
	{
		bool keep = false;

		// Unity's overloaded equality makes a destroyed component compare equal to null, so this
		// covers calls that arrive after destruction.
		if (this != null && transform != null)
		{
			var trans = transform;
			GameObject child;
			for (int i = 0, childCount = trans.childCount; i < childCount; i++)
			{
				child = trans.GetChild(i).gameObject;
				if (child != null && child.GetComponent<BoatDecoration>() != null)
				{
					if (m_currentBoatGameObject == child)
					{
						keep = true;
						
						if (!shouldDestroyCurrent)
						{
							continue;
						}
					}

					// Destroy is deferred to the end of the frame, so child indexes and the cached
					// count stay valid during this loop.
					Destroy(child);
				}
			}
		}

		if (shouldDestroyCurrent && m_currentBoatGameObject != null)
		{
			keep = true;
			Destroy(m_currentBoatGameObject);
		}

		if (shouldDestroyCurrent || !keep)
		{
			m_currentBoatGameObject = null;
		}
	}

	private IEnumerator _LoadBoat ()
	{
		if (m_currentSetupData == null)
		{
			yield break;
		}

		var boatListManager = BoatsListManager.Instance;
		if (boatListManager == null)
		{
			yield break;
		}

		var bundleManager = BundleManager.Instance;
		if (bundleManager == null)
		{
			yield break;
		}

		// Wait for init to avoid being stuck in a waiting-for-download coroutine awkward state
		yield return new WaitUntil(() => { return bundleManager.IsInitialized; });

		// The tag is captured so the load callback can tell whether the request has been
		// superseded; the bundle name is "vrships-" followed by the tag.
		var unityTag = m_currentSetupData.UnityTag;
		bundleManager.LoadGameObject("vrships-" + unityTag, boatListManager.GetBoatPrefabName(unityTag), 
			(GameObject boatPrefab) => 
			{
				// On boat loaded, check if still useful
				if (m_currentSetupData == null || m_currentSetupData.UnityTag != unityTag)
				{
					return;
				}
				
	    		_OnBoatPrefabLoaded(boatPrefab);
			}, 
			false);
	}

	/// <summary>
	/// Clears any existing boat first, so a second callback replaces the instance instead of adding
	/// another; this == null catches destruction during the load.
	/// </summary>
	private void _OnBoatPrefabLoaded (GameObject boatPrefab)
	{
		_DestroyBoat(shouldDestroyCurrent:true);

		if (boatPrefab == null || this == null)
		{
			return;
		}

		m_currentBoatGameObject = Instantiate(boatPrefab);
		_SetupBoat();
    }

	/// <summary>
	/// Needs both setup data and an instance, and otherwise clears all boats. Otherwise it resets
	/// the transform, configures the renderers, rescales this anchor from the measured bounds and
	/// reparents the boat here.
	/// </summary>
	private void _SetupBoat ()
	{
		if (m_currentSetupData == null || m_currentBoatGameObject == null)
		{
			_DestroyBoat();
			return;
		}

		if (m_currentBoatGameObject == null)
		{
			return;
		}

		// The boat is unparented with an identity transform so the world-space renderer bounds
		// below measure the raw prefab, not this anchor's scale.
		m_currentBoatGameObject.transform.SetParent(null, false);
		m_currentBoatGameObject.transform.localScale = Vector3.one;
		m_currentBoatGameObject.transform.localEulerAngles = Vector3.zero;
		m_currentBoatGameObject.transform.localPosition = Vector3.zero;

		#region raw boat config
		bool isInDealerMode = !m_currentSetupData.IsOwned;
		SailsController sails = m_currentBoatGameObject.GetComponent<SailsController>();
		if (sails != null)
		{
			sails.enabled = false;
		}

		BoatSimpleAnim anim = m_currentBoatGameObject.GetComponentInChildren<BoatSimpleAnim>();
		if (anim != null)
		{
			anim.Weight = 1.25f;
		}

		Boat boat = m_currentBoatGameObject.GetComponent<Boat>();

		LODGroup lodGroup = m_currentBoatGameObject.GetComponent<LODGroup>();
		// A default Bounds is a zero-size box at the origin, so the encapsulated box always
		// includes the origin.
		Bounds bounds = new Bounds();

		if (lodGroup != null)
		{
			lodGroup.enabled = false;
		}
		{
			// When a LODGroup exists it must have at least three levels, since indexes 0, 1 and 2
			// are read directly.
			LOD[] lods = lodGroup != null ? lodGroup.GetLODs() : null;
			List<Renderer> highLODRendererList = new List<Renderer>(lods != null ? lods[0].renderers : new Renderer[0]);
			List<Renderer> mediumLODRendererList = new List<Renderer>(lods != null ? lods[1].renderers : new Renderer[0]);
			List<Renderer> lowLODRendererList = new List<Renderer>(lods != null ? lods[2].renderers : new Renderer[0]);

			MeshRenderer[] renderers = m_currentBoatGameObject.GetComponentsInChildren<MeshRenderer>();
			
			int rendererCount = renderers.Length;
			MeshRenderer renderer;
			for (int j = 0 ; j < rendererCount ; j++)
			{
				renderer = renderers[j];
				if (boat != null && boat.IsOccluder(renderer))
				{
					renderer.enabled = false;
					continue;
				}

				// && binds tighter than ||, so a renderer stays on if it is in LOD0 or in no LOD
				// at all. For example, a renderer only in LOD1 is hidden, and one outside every
				// LOD stays visible.
				renderer.enabled = highLODRendererList.Contains(renderer) || !mediumLODRendererList.Contains(renderer) && !lowLODRendererList.Contains(renderer);

				if (renderer.enabled)
				{
					// Renderers on helper layers are hidden even when the LOD rule keeps them.
					if (renderer.gameObject.layer == LayerMask.NameToLayer("Wake")
					||  renderer.gameObject.layer == LayerMask.NameToLayer("TransparentFX")
					||  renderer.gameObject.layer == LayerMask.NameToLayer("GamespaceMarkers")
					||  renderer.gameObject.layer == LayerMask.NameToLayer("MiniMapRadar"))
					{
						renderer.enabled = false;
					}
				}

				if (renderer.enabled)
				{
					// Reading renderer.material gives each renderer its own material instance, so
					// these edits leave the prefab's shared material untouched.
					if (renderer.material.HasProperty("_Transparency"))
					{
						renderer.material.SetFloat("_Transparency", 1.0f);
					}
					else if (renderer.material.HasProperty("_Color"))
					{
						// Materials without _Transparency but with _Color are darkened to 0.1
						// gray, keeping their alpha.
						renderer.material.color = new Color(0.1f, 0.1f, 0.1f, renderer.material.color.a);
					}

					if (renderer.material.HasProperty("_UnderWater"))
					{
						renderer.material.SetFloat("_UnderWater", 0.0f);
					}

					renderer.material.renderQueue = 2450;

					renderer.sortingLayerName = layerName;
					renderer.sortingOrder = 2;

					// Moves each shown renderer onto the anchor's layer, the GUI3D layer unless
					// overridden.
					renderer.gameObject.layer = m_layer;

					bounds.Encapsulate(renderer.bounds);
				}
			}
 
			if (boat != null)
			{
				if (boat.boatSkeleton != null && boat.boatSkeleton.canDeactivateOccluder && boat.boatSkeleton.occluder != null && boat.boatSkeleton.occluder.gameObject != null)
				{
					boat.boatSkeleton.occluder.gameObject.SetActive(false);
				}

				boat.IsTrailEnabled = false;
				boat.IsFakeTrailEnabled = false;
				boat.SetUser(null);
				boat.enabled = false;
			}

			var myTrans = transform;
			// Example: m_baseScale 160 and extents.y 4 give a scale of 40 on X and Y, and 0.8 on
			// Z, which flattens the depth. With no visible renderer the extent is 0 and the anchor
			// scale is left unchanged.
			float yOffset = bounds.extents.y;
			if (yOffset != 0)
			{
				// Rescale
				Vector3 myScale = Vector3.one * (m_baseScale / yOffset);
				myScale.z = myScale.x * 0.02f;
				myTrans.localScale = myScale;
			}

			// worldPositionStays false keeps the identity local transform, so the boat inherits
			// the anchor's scale and position.
			m_currentBoatGameObject.transform.SetParent(myTrans, false);

			BoatDecoration boatDecoration = m_currentBoatGameObject.GetComponent<BoatDecoration>();
			if (boatDecoration != null)
			{
				// Owned boats show the selected logo and colors, while boats shown in dealer mode
				// get no logo and fixed grays.
				if (!isInDealerMode)
				{
					BoatsDecorationsManager decoMgr = BoatsDecorationsManager.Instance;
					if (decoMgr == null)
					{
						return;
					}

					var logoDecoration = decoMgr.GetSelectedLogoDecoration(m_currentSetupData.BoatId);
					boatDecoration.SetIconLogo(logoDecoration != null ? logoDecoration.LogoURL : null, false);

					var colorDecoration = decoMgr.GetSelectedColorDecoration(m_currentSetupData.BoatId);
					boatDecoration.SetColors(colorDecoration != null ? colorDecoration.Color1 : (Color?) null, colorDecoration != null ? colorDecoration.Color2 : (Color?) null);
				}
				else
				{
					boatDecoration.SetIconLogo(null, false);
					boatDecoration.SetColors(new Color(0.5f, 0.5f, 0.5f), new Color(0.75f, 0.75f, 0.75f));
				}
			}
			#endregion

			m_currentBoatGameObject.SetActive(true);
		}
	}
}
