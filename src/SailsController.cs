/*
 * Switches a boat's sails between flapping and still, and plays the matching sounds. Each frame
 * Update reads the displayed state of the Boat component's user and derives from trim and the true
 * wind angle whether foc and main, and separately the spi, should flap. It acts only when that
 * result differs from the stored last status. On a change it sets the shader wave and x-scale
 * properties on every renderer of the group, restores the vertex copies taken in Awake when
 * flapping stops, and starts or stops that group's sound.
 */
using AlvaRen.Client;
using AlvaRen.Common;
using AlvaRen.Common.Config;
using AlvaRen.Common.Primitives;
using UnityEngine;
using AlvaRen.Common.Protocol;

/// <summary>
/// Sails controller, manage the flapping, the popping of the spi,
/// and the opacity of the loose sail.
/// </summary>
[RequireComponent(typeof(Boat))]
public class SailsController : MonoBehaviour
{
    #region Serialized fields

    /// <summary>
    /// Index i in each renderer array matches index i of the vertex copies made in Awake.
    /// </summary>
    [SerializeField]
    private MeshRenderer[] mainSails;

    [SerializeField]
    private MeshRenderer[] focSails;

    [SerializeField]
    private MeshRenderer[] spiSails;

    #endregion

    #region Private fields

    /// <summary>
    /// Shader property names; each is set only on materials that declare it.
    /// </summary>
    private const string WAVE_TOGGLE_PROPERTY = "_ShouldWave";
    private const string SCALE_X_PROPERTY = "_ScaleX";

    /// <summary>
    /// One vertex array per renderer, read once in Awake and written back when flapping stops.
    /// </summary>
    private Vector3[][] mainSailsVertices;
    private Vector3[][] focSailsVertices;
    private Vector3[][] spiSailsVertices; // which are the default vertices of the spiSails

    private Boat boatComp;
    #endregion

    #region Properties

    /// <summary>
    /// Both start false, so nothing changes until a sail first needs to flap.
    /// </summary>
    public bool lastFocAndMainFlapStatus;
    public bool lastSpiFlapStatus;

    /// <summary>
    /// Is true when FOC and main are flapping
    /// </summary>
    public bool shouldFlapFocAndMainSail;

    /// <summary>
    /// Is true when spi is flapping
    /// </summary>
    public bool shouldFlapSpi;

    #endregion

    #region Sound related content

    private SoundPlayer soundPlayerFlapping;
    private SoundPlayer soundPlayerFlappingSpi;

    #endregion

    #region monobehaviour

    /// <summary>
    /// Absolute true wind angle in degrees below which the foc and main flap.
    /// </summary>
    [SerializeField]
    private float easeThresholdFoc = 25.0f;

    /// <summary>
    /// Same limit for the spi, which also flaps above 170 degrees.
    /// </summary>
    [SerializeField]
    private float easeThresholdSpi = 80.0f;

    /// <summary>
    /// Each listed renderer is expected to carry a MeshFilter; reading its mesh gives the renderer
    /// its own mesh instance, whose vertices are copied here.
    /// </summary>
    void Awake()
    {
        //initiate memory space
        mainSailsVertices = new Vector3[mainSails.Length][];
        focSailsVertices = new Vector3[focSails.Length][];
        spiSailsVertices = new Vector3[spiSails.Length][];

        //we need to copy it manually, because of mesh deformation on flapping
        for (int i = 0; i < mainSails.Length; i++)
        {
            mainSailsVertices[i] = mainSails[i].GetComponent<MeshFilter>().mesh.vertices;
        }
        for (int i = 0; i < focSails.Length; i++)
        {
            focSailsVertices[i] = focSails[i].GetComponent<MeshFilter>().mesh.vertices;
        }
        for (int i = 0; i < spiSails.Length; i++)
        {
            spiSailsVertices[i] = spiSails[i].GetComponent<MeshFilter>().mesh.vertices;
        }

        boatComp = GetComponent <Boat>();

    }

    /// <summary>
    /// Only the renderer arrays are replaced; the vertex copies stay those built in Awake, indexed
    /// as before.
    /// </summary>
    public void SetSails(MeshRenderer[] main, MeshRenderer[] foc, MeshRenderer[] spi)
    {
        mainSails = main;
        focSails = foc;
        spiSails = spi;
    }

    void Update()
    {
        // A missing link anywhere from user to sail setup skips the frame, leaving sails and
        // sounds as they were.
        var user = boatComp.User;
        if (user == null)
        {
            return;
        }

        var boatData = user.BoatData;
        if (boatData == null)
        {
            return;
        }

        var state = boatData.DisplayedState;
        if (state == null)
        {
            return;
        }

        if (boatData.Setup == null || boatData.Setup.Sails == null)
        {
            return;
        }

        bool isTrim = state.Action.Trim;

        // Example: at TWA 30 without trim the foc and main stay still while the spi flaps if the
        // gennaker is set; at 120 neither flaps; at 175 only the spi does.
        shouldFlapFocAndMainSail = isTrim || Mathf.Abs(state.Wind.TwaDegrees) < easeThresholdFoc;
        shouldFlapSpi = isTrim || Mathf.Abs(state.Wind.TwaDegrees) < easeThresholdSpi;
        shouldFlapSpi = shouldFlapSpi || Mathf.Abs(state.Wind.TwaDegrees) > 170f;
        // The spi can only flap when the boat has a gennaker and is sailing with it.
        shouldFlapSpi &= (boatData.Setup.Sails.HasGennaker && state.Sails.IsInGennaker);

        // when flap update
        if (lastFocAndMainFlapStatus != shouldFlapFocAndMainSail)
        {
            // Storing the new status first makes this block run once per change, not every frame.
            lastFocAndMainFlapStatus = shouldFlapFocAndMainSail;
            //Main sail
            for (int i = 0; i < mainSails.Length; i++)
            {          
                MeshRenderer main = mainSails[i];
                if (main.material.HasProperty(WAVE_TOGGLE_PROPERTY))
                {
                    main.material.SetFloat(WAVE_TOGGLE_PROPERTY, shouldFlapFocAndMainSail ? 1.0f : 0.0f);
                }
                if (main.material.HasProperty(SCALE_X_PROPERTY))
                {
                    // Trimming mirrors the wave by passing the negative x scale; this is refreshed
                    // only when the flap status changes.
                    main.material.SetFloat(SCALE_X_PROPERTY, isTrim ? -main.gameObject.transform.localScale.x : main.gameObject.transform.localScale.x);
                }
                // The restore happens once, on the frame flapping stops.
                if (!shouldFlapFocAndMainSail)
                {
                    main.GetComponent<MeshFilter>().mesh.vertices = mainSailsVertices[i]; // we take the original vertices on stop
                }
            }
            //Foc
            for (int i = 0; i < focSails.Length; i++)
            {       
                MeshRenderer foc = focSails[i];
                if (foc.material.HasProperty(WAVE_TOGGLE_PROPERTY))
                {
                    foc.material.SetFloat(WAVE_TOGGLE_PROPERTY, shouldFlapFocAndMainSail ? 1.0f : 0.0f);
                }
                if (foc.material.HasProperty(SCALE_X_PROPERTY))
                {
                    foc.material.SetFloat(SCALE_X_PROPERTY, isTrim ? -foc.gameObject.transform.localScale.x : foc.gameObject.transform.localScale.x);
                }
                if (!shouldFlapFocAndMainSail)
                {
                    foc.GetComponent<MeshFilter>().mesh.vertices = focSailsVertices[i]; // we take the original vertices on stop
                }
            }
            // Update sounds
            if (shouldFlapFocAndMainSail)
            {
                // The returned player is kept so the stop call in the other branch can target it.
                soundPlayerFlapping = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.FlappingFocAndMain, boatComp.transform, true);
            }
            else
            {
                Singleton<SoundsManager>.Instance.StopSound(soundPlayerFlapping);
            }
        }

        //Spi
        if (lastSpiFlapStatus != shouldFlapSpi)
        {
            lastSpiFlapStatus = shouldFlapSpi;
            for (int i = 0; i < spiSails.Length; i++)
            {
                MeshRenderer spi = spiSails[i];
                if (spi.material.HasProperty(WAVE_TOGGLE_PROPERTY))
                {
                    spi.material.SetFloat(WAVE_TOGGLE_PROPERTY, shouldFlapSpi ? 1.0f : 0.0f);
                }
                if (spi.material.HasProperty(SCALE_X_PROPERTY))
                {
                    spi.material.SetFloat(SCALE_X_PROPERTY, isTrim ? -spi.gameObject.transform.localScale.x : spi.gameObject.transform.localScale.x);
                }
                if (!shouldFlapSpi)
                {
                    spi.GetComponent<MeshFilter>().mesh.vertices = spiSailsVertices[i]; // we take the original vertices on stop
                }
            }
            // Update sound
            if (shouldFlapSpi)
            {
                soundPlayerFlappingSpi = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.FlappingSpi, boatComp.transform, true);
            }
            else
            {
                Singleton<SoundsManager>.Instance.StopSound(soundPlayerFlappingSpi);

                // if not flapping, Spi is putting itself up
                if (boatData.DisplayedState.Sails.IsInGennaker)
                {
                    // A spi that stops flapping while still in gennaker mode plays the pop sound.
                    Singleton<SoundsManager>.Instance.PlaySound(SoundAction.SpiPop, boatComp.transform, true);
                }
            }
        }

        // if spi is not up -> stop flapping
        if (!boatData.DisplayedState.Sails.IsInGennaker || !boatData.Setup.Sails.HasGennaker)
        {
            // This check runs every frame, outside the status-change blocks, so the spi sound is
            // stopped whenever the gennaker is down or absent.
            Singleton<SoundsManager>.Instance.StopSound(soundPlayerFlappingSpi);
        }

    }

    /// <summary>
    /// Check if the MeshRenderer passed as parameter is a sail (eg foc, main or spinaker)
    /// </summary>
    public bool IsSail(MeshRenderer meshRenderer) {
        // Compares references against the main, spi and foc renderers in that order; a null array
        // counts as empty.
        int count = mainSails != null ? mainSails.Length : 0;
		for (int i = 0; i < count; i++) {
			if (mainSails [i] == meshRenderer) {
				return true;
			}
		}

        count = spiSails != null ? spiSails.Length : 0;
        for (int i = 0; i < count; i++) {
			if (spiSails [i] == meshRenderer) {
				return true;
			}
		}

        count = focSails != null ? focSails.Length : 0;
        for (int i = 0; i < count; i++) {
			if (focSails [i] == meshRenderer) {
				return true;
			}
		}

		return false;
	}

    #endregion
}
