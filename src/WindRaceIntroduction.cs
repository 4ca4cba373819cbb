/*
 * Animates two wind-arrow images while playing: each frame their alphas blink in opposite phase
 * and their texture offsets scroll at a speed taken from the level's mean wind speed. Play shows
 * the container. Stop either hides it at once or fades it out, then _OnStopped resets timer,
 * arrows and cached speed. OnAwake caches both image materials and stops without fading, so the
 * arrows start hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindRaceIntroduction : Singleton<WindRaceIntroduction> {

	[SerializeField] private GameObject 		m_container;
	[SerializeField] private Vector2 			m_offsetMinMaxSpeed = new Vector2(0.5f, 4f);
    [SerializeField] private float 				m_blinkSpeed = 5f;
    [SerializeField] private Vector2 			m_windReferenceMinMaxSpeed = new Vector2(15f, 30f);
    [SerializeField] private Vector2 			m_alphaMinMax = new Vector2(0.25f, 0.75f);
	[SerializeField] private RawImage 			m_windImage1;
	[SerializeField] private RawImage 			m_windImage2;
	private float 			m_timeS = 0f;
	[SerializeField] private FadeInOnEnable 	m_fadeIn;
	[SerializeField] private FadeOutToDeactivate 	m_fadeOut;
	private Material m_windMaterial1;
	private Material m_windMaterial2;
	private Color 	m_colorTmp = Color.white;
	private Vector2 m_offsetTmp = Vector2.zero;
	private bool 	m_isPlaying;
	/// <summary>
	/// NaN means not computed yet; _OnStopped sets it back to NaN so the next play reads the level
	/// wind again.
	/// </summary>
	private float m_windOffsetSpeed = float.NaN;
	private float _WindOffsetSpeed {
		get {
			if (!float.IsNaN(m_windOffsetSpeed)) return m_windOffsetSpeed;
			var windConfig = (Singleton<GameplayManager>.Instance != null ? Singleton<GameplayManager>.Instance.LevelConfig : null)?.Wind;
			// Without a wind config the midpoint is returned but not cached, so later frames
			// retry; with the defaults (0.5, 4) that is 2.25.
			if (windConfig == null) return Mathf.Lerp(m_offsetMinMaxSpeed.x, m_offsetMinMaxSpeed.y, 0.5f);
			// InverseLerp clamps, so a mean of 22.5 with reference (15, 30) gives 0.5 and a speed
			// of 2.25, while any mean at or above 30 gives 4.
			m_windOffsetSpeed = Mathf.Lerp(m_offsetMinMaxSpeed.x, m_offsetMinMaxSpeed.y, Mathf.InverseLerp(m_windReferenceMinMaxSpeed.x, m_windReferenceMinMaxSpeed.y, windConfig.WindSpeedMean));
			return m_windOffsetSpeed;
		}
	}


	protected override void OnAwake() {
		base.OnAwake();
		m_windMaterial1 = m_windImage1.material;
		m_windMaterial2 = m_windImage2.material;
		Stop(false);
	}

    void Update() {
    	if (!m_isPlaying) return;
    	m_timeS += Time.deltaTime;
    	// Maps the sine from -1..1 to 0..1, the ratio _SetArrowsAlpha expects.
    	_SetArrowsAlpha(Mathf.Sin(m_timeS * m_blinkSpeed) * 0.5f + 0.5f);
    	// Modulo 1 keeps the offset in [0, 1), which wraps the scrolling texture.
    	_SetArrowsOffset((m_timeS * _WindOffsetSpeed) % 1f);
    }

    public void Play() {
    	m_isPlaying = true;
    	m_container.SetActive(true);
    }

    public void Stop(bool shouldFade = true) {

    	if (!shouldFade) {
	    	m_container.SetActive(false);
    		_OnStopped();
    	} else {
	    	m_fadeOut.Deactivate(_OnStopped);
    	}
    }

    void _OnStopped() {
    	m_isPlaying = false;
    	_SetArrowsOffset(0f);
    	_SetArrowsAlpha(0f);
    	m_timeS = 0f;
    	m_windOffsetSpeed = float.NaN;
    }

    void _SetArrowsAlpha(float alphaRatio) {
    	m_colorTmp.a = Mathf.Lerp(m_alphaMinMax.x, m_alphaMinMax.y, alphaRatio);
    	m_windImage1.color = m_colorTmp;
		// The second image uses the inverted ratio, so one arrow brightens while the other fades.
		m_colorTmp.a = Mathf.Lerp(m_alphaMinMax.x, m_alphaMinMax.y, 1 - alphaRatio);
    	m_windImage2.color = m_colorTmp;
    }

    void _SetArrowsOffset(float offsetY) {
    	m_offsetTmp.x = 0f;
    	m_offsetTmp.y = offsetY;
		m_windMaterial1.SetTextureOffset("_MainTex", m_offsetTmp);
    	m_offsetTmp.x = 0.5f;
    	// The second arrow is shifted half a texture in both axes, so the two patterns never
    	// overlap.
    	m_offsetTmp.y = offsetY + 0.5f;
		m_windMaterial2.SetTextureOffset("_MainTex", m_offsetTmp);
    }
}
