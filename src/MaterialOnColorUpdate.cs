/*
 * Sets the colour of one material slot on this object's MeshRenderer when a colour update is
 * broadcast.
 */
using UnityEngine;

[AddComponentMenu("BoatAnimation/MaterialOnColorUpdate")]
[DisallowMultipleComponent]
[RequireComponent(typeof(MeshRenderer))]
public class MaterialOnColorUpdate : MonoBehaviour {
    [SerializeField]
    int materialIndex = 0;
    MeshRenderer currentMesh;

	// Use this for initialization
	void Start () {
        currentMesh = GetComponent<MeshRenderer>();
        if (currentMesh == null)
            this.enabled = false;
	}

    public void OnColorUpdate(Color newColor)
    {
        // A call can arrive before Start has run, so Start is called here to fetch the renderer.
        // Without a renderer, the update is ignored.
        if (currentMesh == null)
        {
            Start();
            if (currentMesh == null)
            {
                return;
            }
        }

        Material[] materials = currentMesh.materials;
        // An index past the end of the material array is ignored and raises no error.
        if (materials.Length > materialIndex)
        {
            materials[materialIndex].color = newColor;
        }
    }
}
