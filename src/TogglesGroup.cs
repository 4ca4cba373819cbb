/*
 * Makes a set of buttons act as tabs with one selected at a time. The selected button gets its
 * Selected sprite and color and the others their Unselected look, and each button's linked content
 * is shown only while that button is selected. Start initializes every entry, optionally giving
 * all of them the first entry's looks, then selects index 0. Every click goes to one handler,
 * which updates all entries and raises the selection event with the newly selected index.
 */
using System;
using UnityEngine;

public class TogglesGroup : MonoBehaviour
{
	[Serializable]
	public struct ToggleSetup
	{
		[Serializable]
		public struct SelectionSetup
		{
			public Sprite Sprite;
			public Color Color;

			public SelectionSetup(SelectionSetup copy)
			{
				Sprite = copy.Sprite;
				Color = copy.Color;
			}
		}

		public ButtonScaleOnMouse Button;
		public SelectionSetup Selected;
		public SelectionSetup Unselected;
		public GameObject ContentContainer;
		public GameObject LinkedContentContainer;

		private bool m_isInit;
		private bool m_isSelected;

		/// <summary>
		/// Returns whether the selection state changed. Before Init has run, the entry is forced to
		/// unselected, its linked content is hidden, and false is returned whatever the value.
		/// </summary>
		public bool SetSelected(bool value)
		{
			if (!m_isInit)
			{
				m_isSelected = false;

				// Protect against unselected state when not initialized.
				if (LinkedContentContainer != null)
				{
					LinkedContentContainer.SetActive(false);
				}

				return false;
			}

			bool hasChanged = m_isSelected != value;
			m_isSelected = value;

			if (Button != null)
			{
				UnityEngine.UI.Image button = Button.TargetImage;
				if (button != null)
				{
					if (value)
					{
						button.sprite = Selected.Sprite;
						button.color = Selected.Color;
					}
					else
					{
						button.sprite = Unselected.Sprite;
						button.color = Unselected.Color;
					}
				}
			}

			if (LinkedContentContainer != null)
			{
				LinkedContentContainer.SetActive(value);
			}

			return hasChanged;
		}

		/// <summary>
		/// A missing sprite falls back to the button image's current sprite, so an entry with no
		/// sprites set keeps its look when toggled; the button starts out in the unselected look.
		/// Without a button, the entry stays uninitialized and SetSelected keeps it unselected.
		/// </summary>
		public void Init(UnityEngine.Events.UnityAction<ButtonScaleOnMouse> callback)
		{
			if (Button == null)
			{
				return;
			}

			Button.RemoveAllClickListeners();
			Button.AddClickListener(callback);

			UnityEngine.UI.Image image = Button.TargetImage;

			if (Selected.Sprite == null)
			{
				Selected.Sprite = image != null ? image.sprite : null;
			}

			if (Unselected.Sprite == null)
			{
				Unselected.Sprite = image != null ? image.sprite : Selected.Sprite;
			}

			if (image != null)
			{
				image.sprite = Unselected.Sprite;
				image.color = Unselected.Color;
			}

			m_isSelected = false;

			if (ContentContainer == null)
			{
				ContentContainer = Button.transform.parent.gameObject;
			}
			// Puts the content container last among its siblings, so it is drawn above them.
			ContentContainer.transform.SetAsLastSibling();

			m_isInit = true;
		}

		public void Init(UnityEngine.Events.UnityAction<ButtonScaleOnMouse> callback,
						ToggleSetup copy)
		{
			// Only the looks are copied; the button and containers stay this entry's own. _Init
			// sets up entry 0 first, so its fallback sprites are already filled in when they are
			// copied here.
			Selected = new SelectionSetup(copy.Selected);
			Unselected = new SelectionSetup(copy.Unselected);

			Init(callback);
		}
	}

	[SerializeField]
	private ToggleSetup[] m_toggles = null;

	[SerializeField]
	private bool m_shouldApplySameSetupToAll = true;

	[SerializeField]
	private bool m_shouldSelectFirstTabOnDisable = false;

	[SerializeField]
	protected TogglesGroupSelectionEvent m_onSelectionEvent =
		new TogglesGroupSelectionEvent();

	private bool m_isInit = false;

	private void Start()
	{
		_Init();
	}

	private void OnDisable()
	{
		if (!m_shouldSelectFirstTabOnDisable)
		{
			return;
		}

		// Entries are only reselected after _Init, so the group opens again on its first tab.
		if (m_isInit)
		{
			ForceSelection(0);
		}
	}

	/// <summary>
	/// An index out of range deselects every entry and raises no event.
	/// </summary>
	public void ForceSelection(int index)
	{
		if (index < 0 || index >= m_toggles.Length)
		{
			_OnClick(null);
			return;
		}

		_OnClick(m_toggles[index].Button);
	}

	protected virtual void _Init()
	{
		int count = m_toggles.Length;
		for (int i = 0; i < count; ++i)
		{
			// Entries after the first copy entry 0's looks unless the same-setup flag is off.
			if (i == 0 || !m_shouldApplySameSetupToAll)
			{
				m_toggles[i].Init(_OnClick);
			}
			else
			{
				m_toggles[i].Init(_OnClick, m_toggles[0]);
			}
		}
		m_isInit = true;

		ForceSelection(0);
	}

	/// <summary>
	/// Called with null, it unselects every entry. The event fires only when the clicked entry was
	/// not already selected, so clicking the current tab again raises nothing.
	/// </summary>
	private void _OnClick(ButtonScaleOnMouse button)
	{
		int selectionIndex = -1;

		int count = m_toggles.Length;
		for (int i = 0; i < count; ++i)
		{
			// ToggleSetup is a struct, so the array entry itself is taken by reference.
			ref ToggleSetup toggleSetup = ref m_toggles[i];

			if (toggleSetup.Button == null)
			{
				continue;
			}

			if (button == toggleSetup.Button)
			{
				if (toggleSetup.SetSelected(true))
				{
					selectionIndex = i;
				}
			}
			else
			{
				toggleSetup.SetSelected(false);
			}
		}

		if (selectionIndex > -1 && m_onSelectionEvent != null)
		{
			m_onSelectionEvent.Invoke(selectionIndex);
		}
	}
}
