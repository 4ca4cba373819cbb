using System.Collections.Generic;
using Services.GameSparks;
using TMPro;
using UnityEngine;

/// <summary>
/// News popup, on the object tagged "PopupNews". Each Show asks the server for the news in the
/// current language and lists them, one row per news, newest first. Only its content container is
/// hidden, so the tagged object stays findable.
/// </summary>
public class OverlayPopupNews : MonoBehaviour
{
	[SerializeField]
	private GameObject m_container = null;
	[SerializeField]
	private GameObject m_loading = null;
	[SerializeField]
	private TextMeshProUGUI m_labelError = null;
	[SerializeField]
	private TextMeshProUGUI m_rowPrefab = null;
	[SerializeField]
	private Transform m_listContent = null;

	private List<TextMeshProUGUI> m_rows = new List<TextMeshProUGUI>();
	private int m_requestIndex = 0;

	public void Show()
	{
		_ClearRows();
		_SetText(m_labelError, null);
		_SetActive(m_container, true);

		GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
		if (gameSparksManager == null)
		{
			return;
		}

		TranslationManager translationManager = Singleton<TranslationManager>.Instance;
		string lang = translationManager != null ? translationManager.CurrentLanguage.GetCode() : null;

		// A reply to an earlier Show, or arriving after Hide, is dropped.
		int requestIndex = ++m_requestIndex;
		_SetActive(m_loading, true);
		gameSparksManager.GetNews((response) =>
		{
			if (requestIndex == m_requestIndex)
			{
				_OnNews(response);
			}
		}, lang);
	}

	public void Hide()
	{
		++m_requestIndex;
		_ClearRows();
		_SetActive(m_loading, false);
		_SetActive(m_container, false);
	}

	private void _OnNews(ResponseNewsGetList response)
	{
		_SetActive(m_loading, false);

		if (response == null || !response.IsValid || response.res == null)
		{
			TranslationManager translationManager = Singleton<TranslationManager>.Instance;
			_SetText(m_labelError, translationManager != null ? translationManager.Get("error_generic", string.Empty, "An error occurred") : "An error occurred");
			return;
		}

		List<SocialNewsStruct> news = new List<SocialNewsStruct>(response.res);
		news.Sort((a, b) => b.ts.CompareTo(a.ts));

		if (m_rowPrefab == null || m_listContent == null)
		{
			return;
		}

		for (int i = 0; i < news.Count; i++)
		{
			TextMeshProUGUI row = Instantiate(m_rowPrefab, m_listContent);
			row.gameObject.SetActive(true);
			row.text = string.IsNullOrEmpty(news[i].title) ? news[i].msg : "<b>" + news[i].title + "</b>\n" + news[i].msg;
			row.color = news[i].color;
			m_rows.Add(row);
		}
	}

	private void _ClearRows()
	{
		for (int i = 0; i < m_rows.Count; i++)
		{
			if (m_rows[i] != null)
			{
				Destroy(m_rows[i].gameObject);
			}
		}
		m_rows.Clear();
	}

	private static void _SetActive(GameObject go, bool isActive)
	{
		if (go != null)
		{
			go.SetActive(isActive);
		}
	}

	private static void _SetText(TextMeshProUGUI label, string text)
	{
		if (label != null)
		{
			label.text = text;
		}
	}
}
