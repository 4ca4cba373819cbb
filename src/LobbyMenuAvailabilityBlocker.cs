/// <summary>
/// Shows a translated availability message on a background Image. Setting DiffTimeStamp formats the
/// value with StringUtils.FormatDuration. Zero or positive values use the unavailable-since text
/// and negative ones the available-in text, with the duration put into %duration% and into the
/// optional duration-only label. OnDisable clears both labels and the cache so the next set
/// redraws.
/// </summary>
[UnityEngine.RequireComponent(typeof(UnityEngine.UI.Image))]
public class LobbyMenuAvailabilityBlocker : UnityEngine.MonoBehaviour
{
	public LobbyMenuAvailabilityBlocker()
	{
	}

	private void OnDisable()
	{
		this.m_label.text = string.Empty;
		if (this.m_labelDurationOnly != null)
		{
			this.m_labelDurationOnly.text = string.Empty;
		}
		this.m_currDiffTS = 0L;
		this.m_isInit = false;
	}

	public float BackgroundAlpha
	{
		get
		{
			if (this.m_background == null)
			{
				// The Image is fetched lazily, and RequireComponent guarantees one exists on this
				// object.
				this.m_background = base.GetComponent<UnityEngine.UI.Image>();
			}
			return this.m_background.color.a;
		}
		set
		{
			if (this.m_background == null)
			{
				this.m_background = base.GetComponent<UnityEngine.UI.Image>();
			}
			UnityEngine.Color color = this.m_background.color;
			color.a = value;
			this.m_background.color = color;
		}
	}

	public bool IsTimeDisplayAvailable
	{
		get
		{
			if (this.m_background == null)
			{
				this.m_background = base.GetComponent<UnityEngine.UI.Image>();
			}
			return this.m_background.enabled && this.m_label.enabled;
		}
		set
		{
			if (this.m_background == null)
			{
				this.m_background = base.GetComponent<UnityEngine.UI.Image>();
			}
			// The duration-only label is not affected by this toggle.
			this.m_background.enabled = value;
			this.m_label.enabled = value;
		}
	}

	public long DiffTimeStamp
	{
		get
		{
			return this.m_currDiffTS;
		}
		set
		{
			TranslationManager instance = Singleton<TranslationManager>.Instance;
			if (instance == null)
			{
				// Without translations the label is cleared and the value is not stored, so the
				// getter keeps returning the previous value.
				this.m_label.text = string.Empty;
				return;
			}
			// m_isInit lets a first value of 0 draw even though the cache already holds 0.
			if (this.m_currDiffTS == value && this.m_isInit)
			{
				return;
			}
			this.m_currDiffTS = value;
			this.m_isInit = true;
			string text = StringUtils.FormatDuration(value, true);
			if (value >= 0L)
			{
				if (this.m_labelDurationOnly != null)
				{
					this.m_labelDurationOnly.text = text;
				}
				this.m_label.text = instance.Get("lobby_challenge_unavailable_since", string.Empty, string.Empty).Replace("%duration%", text);
			}
			else
			{
				if (this.m_labelDurationOnly != null)
				{
					this.m_labelDurationOnly.text = text;
				}
				this.m_label.text = instance.Get("lobby_challenge_available_in", string.Empty, string.Empty).Replace("%duration%", text);
			}
		}
	}

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI m_label;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI m_labelDurationOnly;

	private UnityEngine.UI.Image m_background;

	private long m_currDiffTS;

	private bool m_isInit;
}
