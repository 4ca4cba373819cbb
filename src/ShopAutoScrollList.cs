/*
 * Scrolls a horizontal shop list so the section for a requested currency lines up near the
 * viewport's left edge. A Tween moves the content and is advanced each frame in Update. A request
 * made while the object is inactive is stored and replayed in OnEnable, and disabling drops any
 * stored request. Animation time scales with distance over the full scroll range, and the target
 * section's Bump, if any, is re-armed to start when the scroll ends.
 */
using UnityEngine;
using UnityEngine.UI;

//--------------

public class ShopAutoScrollList : MonoBehaviour
{

	[SerializeField] private ScrollRect m_scrollRect;
	[SerializeField] private RectTransform m_viewPortTransform;
	/// <summary>
	/// One section per currency; magic maps to the lootboxes section.
	/// </summary>
	[SerializeField] private RectTransform m_contentCreditsTransform, m_contentGoldTransform, m_contentLootboxesTransform, m_contentStickersTransform, m_contentTokenTransform;
	private RectTransform m_contentContainerTransform;
	[SerializeField] private HorizontalLayoutGroup m_contentLayout;

	//--------------------

	private Tween m_tween = null;

	//--------------------

	private PushedSetup m_pushedSetup = null;
	/// <summary>
	/// Holds the arguments of a request made while inactive; each later request replaces it, so
	/// only the last is replayed.
	/// </summary>
	private class PushedSetup
	{
		public VirtualGoodType CurrencyType;
		public float MinAnimTimeS;
		public float MaxAnimTimeS;
		public float AnimDelayS;
		public Transitions.Type TransitionType;

		//--------

		public PushedSetup(VirtualGoodType currencyType, float minAnimTimeS, float maxAnimTimeS, float animDelayS, Transitions.Type transitionType)
		{
			CurrencyType = currencyType;
			MinAnimTimeS = minAnimTimeS;
			MaxAnimTimeS = maxAnimTimeS;
			AnimDelayS = animDelayS;
			TransitionType = transitionType;
		}
	}

	//==================

	private void OnEnable()
	{
		// Cached before the replay below because ScrollTo reads the container size.
		m_contentContainerTransform = m_contentLayout.GetComponent<RectTransform>();

		//--------
		if (m_pushedSetup != null)
		{
			ScrollTo(m_pushedSetup.CurrencyType, m_pushedSetup.MinAnimTimeS, m_pushedSetup.MaxAnimTimeS, m_pushedSetup.AnimDelayS, m_pushedSetup.TransitionType);
		}
	}

	//--------

	private void OnDisable()
	{
		// Requests made after disabling still survive to the next enable.
		m_pushedSetup = null;
	}

	//--------

	private void Update()
	{
		if (m_tween != null)
		{
			// The tween is dropped once Update reports false, so the next ScrollTo creates a fresh
			// one.
			if (m_tween.Update() == false)
			{
				m_tween = null;
			}
		}
	}

	//==================

	public void ScrollTo(VirtualGoodType currencyType, float minAnimTimeS = 0.2f, float maxAnimTimeS = 0.5f, float animDelayS = 0.0f, Transitions.Type transitionType = Transitions.Type.easeOut)
	{
		// Note: delay - time from moment when request to scroll happened, called once
		// Id est, you can push the scroll before the screen even gets enabled/visible
		// so you won't see how the scroll is being directed (you will only see delays)

		//-----
		if (currencyType == VirtualGoodType.none)
		{
			// Ignored without touching a stored request.
			return;
		}

		//-----------------
		if (!isActiveAndEnabled)
		{
			// We had a request while waiting in the line, store it to execute later
			m_pushedSetup = new PushedSetup(currencyType, minAnimTimeS, maxAnimTimeS, animDelayS, transitionType);

			return;
		}

		//------
		m_pushedSetup = null;

		//--------------
		LayoutRebuilder.ForceRebuildLayoutImmediate(m_viewPortTransform);
		// Forces layout now so the sizes and child positions read below are current, even on the
		// frame the object was enabled.
		LayoutRebuilder.ForceRebuildLayoutImmediate(m_contentContainerTransform);

		//--------
		float contentWidth = m_contentContainerTransform.sizeDelta.x;
		float viewPortWidth = m_viewPortTransform.rect.width;
		// Negative when content is wider, e.g. viewport 400 and content 1000 give -600, the
		// farthest leftward content position.
		float scrollSpaceW = viewPortWidth - contentWidth;

		//------
		float padding = m_contentLayout.padding.left;

		//------
		Vector2 contentPos = m_scrollRect.content.anchoredPosition;
		// Defaults to the current position, so an unhandled currency stays put apart from the
		// clamp.
		float destContentPosX = contentPos.x;
		Bump bump = null;

		switch (currencyType)
		{
		case VirtualGoodType.credits:
			// Anchored x minus pivot times width is the section's left edge; e.g. x 650, pivot
			// 0.5, width 300, padding 20 gives -650+150+20 = -480. Clamping with scrollSpaceW then
			// turns -700 into -600, stopping past the content's end.
			destContentPosX = -m_contentCreditsTransform.anchoredPosition.x + (m_contentCreditsTransform.pivot.x * m_contentCreditsTransform.sizeDelta.x) + padding;
			bump = m_contentCreditsTransform.GetComponent<Bump>();
			break;
		case VirtualGoodType.gold:
			destContentPosX = -m_contentGoldTransform.anchoredPosition.x + (m_contentGoldTransform.pivot.x * m_contentGoldTransform.sizeDelta.x)+ padding;
			bump = m_contentGoldTransform.GetComponent<Bump>();
			break;
		case VirtualGoodType.magic:
			destContentPosX = -m_contentLootboxesTransform.anchoredPosition.x + (m_contentLootboxesTransform.pivot.x * m_contentLootboxesTransform.sizeDelta.x)+ padding;
			bump = m_contentLootboxesTransform.GetComponent<Bump>();
			break;
		case VirtualGoodType.stickers:
			destContentPosX = -m_contentStickersTransform.anchoredPosition.x + (m_contentStickersTransform.pivot.x * m_contentStickersTransform.sizeDelta.x)+ padding;
			bump = m_contentStickersTransform.GetComponent<Bump>();
			break;
		case VirtualGoodType.tokens:
			destContentPosX = -m_contentTokenTransform.anchoredPosition.x + (m_contentTokenTransform.pivot.x * m_contentTokenTransform.sizeDelta.x)+ padding;
			bump = m_contentTokenTransform.GetComponent<Bump>();
			break;
		}

		//-----------
		destContentPosX = Mathf.Max(destContentPosX, scrollSpaceW);
		Vector2 destContentPos = new Vector2(destContentPosX, contentPos.y);

		//-----------------
		if (m_tween == null)
		{
			// A running tween is reused and retargeted from the current content position.
			m_tween = new Tween(m_scrollRect.content.gameObject);
		}
			
		//-------------
		//  Linear (left/right (north/south)) speed is fixed,
		//  and max scroll space = viewport width - content width.
		//  						 \/ 
		//  Identify how much space left to the destination point and
		//  use it to calculate fully utilized scroll space ratio.
		//
		//	Then we can adjust animation time:
		//  maxAnimTime = maxAnimTime * maxTraveledSpaceRatio
		float animTimeS = Mathf.Max(minAnimTimeS, maxAnimTimeS * Mathf.Abs(((contentPos.x - destContentPos.x) / scrollSpaceW)));

		//--------------
		m_tween.TweenPos(contentPos, destContentPos, transitionType, animTimeS, animDelayS, true);

		//----------
		if (bump == null)
		{
			return;
		}

		//--------
		bump.IsEnabled = false;
		// Bump starts after the delay plus scroll; e.g. moving 0 to -300 over a -600 range gives
		// max(0.2, 0.5*0.5) = 0.25s, so with 0.1s delay Bump waits 0.35s.
		bump.AnimationStartDelayTimeS = animTimeS + animDelayS;
		bump.IsEnabled = true;
	}
}
