/*
 * Switches the lobby between the marina container and the boat customization container behind a
 * fade transition, and hides both while the shop is open. Each GoTo call stops any running
 * transition and starts a coroutine. The coroutine fades in, updates the display status flags, and
 * calls _RefreshVisibility to activate the matching container, then fades out and sets the music.
 * Shop open and close events from CurrenciesManager, subscribed in Start and removed in OnDestroy,
 * toggle the Hidden bit on the same status, so the shop can overlay either view.
 */
using UnityEngine;
using System.Collections;

public class MarinaBoatCustomToggle : MonoBehaviour
{
	#region enum

	/// <summary>
	/// None is bit 0 rather than zero, so it still counts as a set bit. Hidden is combined with
	/// Marina or BoatCustomer.
	/// </summary>
	[System.Flags]
	public enum DisplayStatus : byte
	{
		None = (1 << 0),
		Marina = (1 << 1),
		BoatCustomer = (1 << 2),
		Hidden = (1 << 3),
	}

	#endregion

	#region Fields

	[Header("Containers")]
	[SerializeField]
	private GameObject m_sceneContainerMarina;
	[SerializeField]
	private GameObject m_sceneContainerBoatCustomer;

	[Header("Panels")]
	[SerializeField]
	private MarinaBoatDecorationPanel m_panelColors;
	[SerializeField]
	private MarinaBoatDecorationPanel m_panelLogo;

	[Header("Transition")]
	[SerializeField]
	private GameObject m_transitionObject;
	[SerializeField]
	private FadeInOnEnable m_transitionFadeIn;
	[SerializeField]
	private FadeOutToDeactivate m_transitionFadeOut;

	/// <summary>
	/// Holds the current view, plus the Hidden bit while the shop is open.
	/// </summary>
	private DisplayStatus m_displayStatus;

	#endregion

	#region Properties

	public DisplayStatus StatusDisplay { get { return m_displayStatus; } }

	#endregion

	#region Methods

	#region Utils

	private void Awake()
	{
		// Starts on the marina view with the transition overlay off.
		m_displayStatus = DisplayStatus.Marina;
		m_sceneContainerBoatCustomer.SetActive(false);
		m_sceneContainerMarina.SetActive(true);

		// Just to be sure
		StopAllCoroutines();
		m_transitionObject.SetActive(false);
	}

	////////////////////////////////////////////////////////////////////////////////
	private void Start()
	{
		// If the manager is missing, shop events are never subscribed and Hidden is never set.
		var currenciesManager = Singleton<CurrenciesManager>.Instance;
		if (currenciesManager == null)
			return;

		currenciesManager.OnShopOpenedListener.AddListener(_OnShopOpened);
		currenciesManager.OnShopClosedListener.AddListener(_OnShopClosed);
	}

	////////////////////////////////////////////////////////////////////////////////
	private void OnDestroy()
	{
		var currenciesManager = Singleton<CurrenciesManager>.Instance;
		if (currenciesManager == null)
			return;

		currenciesManager.OnShopOpenedListener.RemoveListener(_OnShopOpened);
		currenciesManager.OnShopClosedListener.RemoveListener(_OnShopClosed);
	}

	#endregion

	#region Public methods

	////////////////////////////////////////////////////////////////////////////////
	public void GoToMarina()
	{
		StopAllCoroutines();
		StartCoroutine(_GoToMarina());
	}

	////////////////////////////////////////////////////////////////////////////////
	public void GoToCustomer(MarinaCustomPanels selectedPanel)
	{
		// Subtracts one to get the tab index, e.g. a panel value of 1 selects tab 0.
		GoToCustomer((int)selectedPanel - 1);
	}

	////////////////////////////////////////////////////////////////////////////////
	public void GoToCustomer()
	{
		GoToCustomer(0);
	}

	////////////////////////////////////////////////////////////////////////////////
	public void GoToCustomer(int tabIndex)
	{
		// Stopping first cancels a transition still in progress, and the new coroutine runs the
		// whole sequence from the start.
		StopAllCoroutines();
		StartCoroutine(_GoToCustomer(tabIndex));
	}

	#endregion

	#region Coroutines

	////////////////////////////////////////////////////////////////////////////////
	private IEnumerator _GoToMarina()
	{
		// Desactivate pending panel action
		m_panelColors.Reset();
		m_panelLogo.Reset();

		m_transitionObject.SetActive(true);
		// Containers are swapped only once the overlay alpha reaches 1, so the swap happens out of
		// view.
		yield return new WaitUntil(() => m_transitionFadeIn.Alpha == 1.0f);

		// This should reset all the boat views not being displayed
		var customerManager = Singleton<MarinaCustomerManager>.Instance;
		if (customerManager != null)
			customerManager.Reset();

		// This refresh the current boat in the marina
		var marinaManager = Singleton<MarinaManager>.Instance;
		if (marinaManager != null)
			marinaManager.RefreshCurrentPontoon(false);

		// Keeps the Hidden bit if the shop opened earlier, so the marina stays hidden until the
		// shop closes.
		m_displayStatus = (m_displayStatus & DisplayStatus.Hidden) == DisplayStatus.Hidden ? DisplayStatus.Marina | DisplayStatus.Hidden : DisplayStatus.Marina;
		_RefreshVisibility();

		m_transitionFadeOut.Deactivate();

		// Update Musics
		var soundsManager = Singleton<SoundsManager>.Instance;
		if (soundsManager != null)
			soundsManager.SetupMainMusic(SoundMusic.Marina);

		// Resets the status to Marina alone, clearing any Hidden bit. The containers are not
		// refreshed after this assignment.
		m_displayStatus = DisplayStatus.Marina;
	}

	////////////////////////////////////////////////////////////////////////////////
	private IEnumerator _GoToCustomer(int tabIndex)
	{
		var customerManager = Singleton<MarinaCustomerManager>.Instance;
		var marinaManager = Singleton<MarinaManager>.Instance;
		// Aborts before any fade when either manager is missing or the current boat data is
		// rejected, leaving the marina shown.
		if (customerManager == null || marinaManager == null || !customerManager.SetBoatData(marinaManager.GetCurrentBoatData()))
			yield break;

		m_transitionObject.SetActive(true);
		yield return new WaitUntil(() => m_transitionFadeIn.Alpha == 1.0f);

		m_displayStatus = (m_displayStatus & DisplayStatus.Hidden) == DisplayStatus.Hidden ? DisplayStatus.BoatCustomer | DisplayStatus.Hidden : DisplayStatus.BoatCustomer;
		_RefreshVisibility();

		// The tab is forced after the container is activated and its manager refreshed.
		customerManager.ForceTabSelection(tabIndex);

		m_transitionFadeOut.Deactivate();

		// Update Musics
		var soundsManager = Singleton<SoundsManager>.Instance;
		if (soundsManager != null)
			soundsManager.SetupMainMusic(SoundMusic.InGame);
	}

	#endregion

	#region Utils

	////////////////////////////////////////////////////////////////////////////////
	private void _OnShopOpened()
	{
		m_displayStatus = m_displayStatus | DisplayStatus.Hidden;
		_RefreshVisibility();
	}

	////////////////////////////////////////////////////////////////////////////////
	private void _OnShopClosed()
	{
		m_displayStatus = m_displayStatus & ~DisplayStatus.Hidden;
		_RefreshVisibility();
	}

	////////////////////////////////////////////////////////////////////////////////
	private void _RefreshVisibility()
	{
		// While Hidden is set, both containers are off regardless of the view bits.
		if ((m_displayStatus & DisplayStatus.Hidden) == DisplayStatus.Hidden)
		{
			m_sceneContainerBoatCustomer.SetActive(false);
			m_sceneContainerMarina.SetActive(false);
		}
		else
		{
			m_sceneContainerBoatCustomer.SetActive((m_displayStatus & DisplayStatus.BoatCustomer) == DisplayStatus.BoatCustomer);
			m_sceneContainerMarina.SetActive((m_displayStatus & DisplayStatus.Marina) == DisplayStatus.Marina);

			// The manager of each container left active is refreshed, so it shows current data
			// when it reappears.
			if (m_sceneContainerBoatCustomer.activeSelf)
			{
				var customerManager = Singleton<MarinaCustomerManager>.Instance;
				if (customerManager != null)
					customerManager.Refresh();
			}

			if (m_sceneContainerMarina.activeSelf)
			{
				var marinaManager = Singleton<MarinaManager>.Instance;
				if (marinaManager != null)
					marinaManager.RefreshCurrentPontoon(false);
			}
		}
	}

	#endregion
	#endregion
}
