/*
 * Swaps materials on child mesh renderers between a normal set and a gray set. Awake drops
 * incomplete switch pairs, then records every child renderer whose main shared material has a
 * switch, with a per-slot switch for each of its material slots. SetupGrayModeEnabled applies the
 * switched or the original materials to the recorded renderers, and only when the requested state
 * differs from the current one. The debug flags can force the state every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MaterialSwitch
{
	public Material Original;
	public Material Switched;
}

public class GrayMode : MonoBehaviour
{
	#region Network
	public bool GrayModeEnabled { get; private set; }
	public void SetupGrayModeEnabled(bool enabled) {
		// Repeated calls with the same value do nothing, so calling this every frame costs little.
		if (this.GrayModeEnabled != enabled) {
			this.GrayModeEnabled = enabled;
			foreach (MeshRendererSwitch mrs in this.mrSwitches) {
				mrs.MeshRenderer.sharedMaterial = enabled ? mrs.SharedSwitch.Switched : mrs.SharedSwitch.Original;
				// A new array is built and assigned because changing the array returned by
				// sharedMaterials does not update the renderer.
				Material[] sharedMaterials = new Material[mrs.SharedSwitches.Length];
				for (int i=0; i<mrs.SharedSwitches.Length; i++){
					sharedMaterials[i] = enabled ? mrs.SharedSwitches[i].Switched : mrs.SharedSwitches[i].Original;
				}
				mrs.MeshRenderer.sharedMaterials = sharedMaterials;
			}
		}
	}
	#endregion Network

	#region Inspector Values

	[Header("Config")]
	[SerializeField] MaterialSwitch[] switches = new MaterialSwitch[0];

	[Header("Debug")]
	public bool DBG_Enabled;
	public bool DBG_IsGray;
	#endregion Inspector Values

	MeshRendererSwitch[] mrSwitches = new MeshRendererSwitch[0];

	void Awake() {
		// Remove switches with a missing original or switched material
		List<MaterialSwitch> temp = new List<MaterialSwitch>(this.switches);
		// Drops null entries and pairs missing either material, so later lookups can read both
		// fields without checks.
		temp.RemoveAll(x=>x==null || x.Original==null || x.Switched==null);
		this.switches = temp.ToArray();

		MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
		List<MeshRendererSwitch> mrls = new List<MeshRendererSwitch>();
		foreach (MeshRenderer mr in mrs) {
			if (mr != null) {
				// Only renderers whose main shared material has a switch are recorded. Renderers
				// added after Awake are never switched.
				MaterialSwitch matSwitch = GetMaterialSwitch(mr.sharedMaterial);
				if (matSwitch!=null) {
					Material[] originalSharedMaterials = mr.sharedMaterials;
					MaterialSwitch[] switches = new MaterialSwitch[originalSharedMaterials.Length];
					for (int i=0; i<originalSharedMaterials.Length; i++) {
						MaterialSwitch msw = GetMaterialSwitch(originalSharedMaterials[i]);
						if (msw==null) {
							// Slots without a configured switch get a pair mapping the material to
							// itself, so they stay unchanged in both modes.
							msw = new MaterialSwitch {
								Original = originalSharedMaterials[i],
								Switched = originalSharedMaterials[i]
							};
						}
						switches[i] = msw;
					}
					mrls.Add(new MeshRendererSwitch {
						MeshRenderer = mr,
						SharedSwitch = matSwitch,
						SharedSwitches = switches,
					});
				}
			}
		}
		this.mrSwitches = mrls.ToArray();
	}

	MaterialSwitch GetMaterialSwitch(Material original) {
		if (original != null) {
			for (int i=0; i<this.switches.Length; i++) {
				// Matches by material reference and returns the first matching pair.
				if (this.switches[i].Original == original)
					return this.switches[i];
			}
		}
		return null;
	}

	void Update() {
		// While DBG_Enabled is set, DBG_IsGray overrides any state set from elsewhere.
		if (this.DBG_Enabled) this.SetupGrayModeEnabled(this.DBG_IsGray);
	}

	private class MeshRendererSwitch {
		public MeshRenderer MeshRenderer;
		public MaterialSwitch SharedSwitch;
		public MaterialSwitch[] SharedSwitches = new MaterialSwitch[0];
	}
}
