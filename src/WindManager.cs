/*
 * Singleton that owns the current Wind, built from a WindConfig by ConfigureWind, and the room
 * clock that other components read. Once a Wind exists, Update lazily initializes the wind-shadow
 * helper with the simulation's maximum range. It draws wind shadows when the navigation help asks
 * for them and updates the shadow particles every frame. While enabled, the helper's debug vectors
 * are drawn through the line renderer's 3D event.
 */
using UnityEngine;
using UnityEngine.Events;

using AlvaRen.Common.Config;
using AlvaRen.Common;

public class WindManager : Singleton<WindManager>
{
    [Header("Windshadows")]
    [SerializeField]
    private bool windShadowActive;

    [SerializeField]
    private WindShadowHelper windShadowHelper;

    private float maxWindShadowRange = 0;

    private AlvaRen.Common.Wind m_wind;

    public WindShadowHelper WindShadowHelper { get { return windShadowHelper; } }

    private float MaxWindShadowRange
    {
        get
        {
            // Cached after the first positive value. While the value stays zero or less, the
            // simulation is asked again on each read.
            if(maxWindShadowRange <= 0 && BoatStatesManager.Instance != null && BoatStatesManager.Instance.Simulation != null)
            {
                maxWindShadowRange = (float)BoatStatesManager.Instance.Simulation.MaxDistanceToApplyWindShadow;
            }

            return maxWindShadowRange;
        }
    }

    public AlvaRen.Common.Wind Wind
    {
        get { return m_wind; }
        private set { m_wind = value; }
    }

    public float RoomTime
    {
        // Falls back to seconds since level load when there is no BoatStatesManager.
        get { return BoatStatesManager.Instance != null ? BoatStatesManager.Instance.RoomTimeSeconds : Time.timeSinceLevelLoad; }
    }

    public void ConfigureWind(WindConfig config)
    {
        Wind = new AlvaRen.Common.Wind(config);
    }

    private void OnEnable()
    {
        windShadowActive = Singleton<NavigationHelpManager>.Instance.HasNavHelper(NavHelpType.WINDSHADOW_DISPLAY);

        if (LineRendererManager.Instance != null)
        {
            LineRendererManager.Instance.OnRenderLines3D += RenderLines;
        }
    }

    private void OnDisable()
    {
        if (LineRendererManager.Instance != null)
        {
            LineRendererManager.Instance.OnRenderLines3D -= RenderLines;
        }
    }

    private void RenderLines()
    {
        windShadowHelper.RenderDebugVectors();
    }

    private void Update()
    {
        if(m_wind == null)
        {
            return;
        }

        // Init is deferred until a positive range is known, and is skipped once the helper reports
        // IsInit.
        if(!this.WindShadowHelper.IsInit && MaxWindShadowRange > 0)
        {
            this.WindShadowHelper.Init(MaxWindShadowRange);
        }

        if (windShadowActive)
        {
            this.WindShadowHelper.DisplayWindShadows(Wind.Inputs);
        }

        this.WindShadowHelper.DisplayWindShadowsParticles();
    }
}
