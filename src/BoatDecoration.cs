using UnityEngine;

/// <summary>
/// A boat's looks: two colours and three logos (icon, country flag, sponsor). Colour 1 tints the
/// colour-1 renderers, or the boat skeleton's colourable renderers when none are set, and becomes
/// the boat's marker colour; colour 2 tints the colour-2 renderers. A null colour means the
/// prefab's default. Logos are downloaded through the decorations manager's loader and shown on
/// their renderers; a null url hides them.
/// </summary>
public class BoatDecoration : MonoBehaviour
{
	[Header("Colors")]
	[SerializeField] private Renderer[] m_color1Renderers = new Renderer[0];
	[SerializeField] private Renderer[] m_color2Renderers = new Renderer[0];
	[SerializeField] private Color m_defaultColor1 = new Color(0.5f, 0.5f, 0.5f);
	[SerializeField] private Color m_defaultColor2 = new Color(0.75f, 0.75f, 0.75f);

	[Header("Logos")]
	[SerializeField] private Renderer[] m_iconLogoRenderers = new Renderer[0];
	[SerializeField] private Renderer[] m_flagLogoRenderers = new Renderer[0];
	[SerializeField] private Renderer[] m_sponsorLogoRenderers = new Renderer[0];

	private Color? m_color1;
	private Color? m_color2;
	private string m_iconLogoUrl;
	private string m_flagLogoUrl;
	private string m_sponsorLogoUrl;

	/// <summary>
	/// Colour 1 as shown, the default when none is set.
	/// </summary>
	public Color ProperColor1
	{
		get { return m_color1.HasValue ? m_color1.Value : m_defaultColor1; }
	}

	public void SetColors(Color? color1, Color? color2)
	{
		m_color1 = color1;
		m_color2 = color2;
		_ApplyColors();
	}

	/// <summary>
	/// One colour for the whole boat; null goes back to the defaults.
	/// </summary>
	public void SetColor(Color? color)
	{
		SetColors(color, color);
	}

	/// <summary>
	/// shouldReload downloads the logo again even when the url is the one already shown.
	/// </summary>
	public void SetIconLogo(string url, bool shouldReload)
	{
		if (shouldReload || url != m_iconLogoUrl)
		{
			m_iconLogoUrl = url;
			_LoadLogo(url, m_iconLogoRenderers, () => m_iconLogoUrl);
		}
	}

	public void SetFlagLogo(string url, bool shouldReload)
	{
		if (shouldReload || url != m_flagLogoUrl)
		{
			m_flagLogoUrl = url;
			_LoadLogo(url, m_flagLogoRenderers, () => m_flagLogoUrl);
		}
	}

	public void SetSponsorLogo(string url, bool shouldReload)
	{
		if (shouldReload || url != m_sponsorLogoUrl)
		{
			m_sponsorLogoUrl = url;
			_LoadLogo(url, m_sponsorLogoRenderers, () => m_sponsorLogoUrl);
		}
	}

	/// <summary>
	/// Applies the colours again and reloads every logo, e.g. once the boat is in the scene.
	/// </summary>
	public void RefreshAll()
	{
		_ApplyColors();
		SetIconLogo(m_iconLogoUrl, true);
		SetFlagLogo(m_flagLogoUrl, true);
		SetSponsorLogo(m_sponsorLogoUrl, true);
	}

	/// <summary>
	/// Takes the colours and logos of another boat.
	/// </summary>
	public void Copy(BoatDecoration other)
	{
		if (other == null)
		{
			return;
		}
		m_color1 = other.m_color1;
		m_color2 = other.m_color2;
		m_iconLogoUrl = other.m_iconLogoUrl;
		m_flagLogoUrl = other.m_flagLogoUrl;
		m_sponsorLogoUrl = other.m_sponsorLogoUrl;
		RefreshAll();
	}

	private void _ApplyColors()
	{
		Color color1 = ProperColor1;
		Renderer[] color1Renderers = m_color1Renderers;
		Boat boat = GetComponent<Boat>();
		if ((color1Renderers == null || color1Renderers.Length == 0) && boat != null && boat.boatSkeleton != null)
		{
			color1Renderers = boat.boatSkeleton.GetRenderers(true);
		}
		_Tint(color1Renderers, color1);
		_Tint(m_color2Renderers, m_color2.HasValue ? m_color2.Value : m_defaultColor2);

		if (boat != null)
		{
			boat._UpdateColor(color1);
		}
	}

	private static void _Tint(Renderer[] renderers, Color color)
	{
		if (renderers == null)
		{
			return;
		}
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] != null)
			{
				renderers[i].material.color = color;
			}
		}
	}

	/// <summary>
	/// A download that ends after the url was changed again is dropped.
	/// </summary>
	private void _LoadLogo(string url, Renderer[] renderers, System.Func<string> currentUrl)
	{
		_ShowLogo(renderers, null);
		if (string.IsNullOrEmpty(url) || renderers == null || renderers.Length == 0)
		{
			return;
		}

		BoatsDecorationsManager decorationsManager = Singleton<BoatsDecorationsManager>.Instance;
		BoatsLogoLoader loader = decorationsManager != null ? decorationsManager.LogosLoader : null;
		if (loader == null)
		{
			Debug.LogWarningFormat("[BoatDecoration] No logo loader to load {0}".ColorTo("f2ad24"), url);
			return;
		}

		loader.Load(url, texture => {
			if (this != null && currentUrl() == url)
			{
				_ShowLogo(renderers, texture);
			}
		});
	}

	private static void _ShowLogo(Renderer[] renderers, Texture2D texture)
	{
		if (renderers == null)
		{
			return;
		}
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] == null)
			{
				continue;
			}
			renderers[i].enabled = texture != null;
			if (texture != null)
			{
				renderers[i].material.mainTexture = texture;
			}
		}
	}
}
