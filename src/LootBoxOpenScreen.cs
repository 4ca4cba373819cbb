/*
 * Runs the popup that brings a can on screen, opens it on taps and reveals each currency it holds
 * one at a time. The content comes either straight from the caller or from the server's reply to
 * an open-can request. Assigning LootBoxContent resets the reveal state and builds a shuffled list
 * of the non-zero gains. CommonSetup prepares the visuals and starts an endless hover loop, and
 * AnimateCanOnStart slides the can in. Each ClickOnLootbox then drives OpenCan, DisplayOneGain and
 * AnimateGain through shared flags and timers until every gain is shown and the close animation
 * hides the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class LootBoxOpenScreen : SimplePopupDialog<LootBoxOpenScreen>
{
    [SerializeField] public GameObject container;
    /// <summary>
    /// The setter reads this array by fixed index (0 credits, 1 gold, 2 tokens, 3 stickers), so it
    /// needs at least four entries in that order.
    /// </summary>
    [SerializeField] public LootboxGainStruct[] gainsContainer;
	[SerializeField] private Transform bidonTransform;
	[SerializeField] private Transform bidonBouchonTransform;
	[SerializeField] private Transform bidonContainerTransform;
	[SerializeField] private Transform bidonContainerTransform2;
	[SerializeField] private Transform bidonContainerTransform3;
    [SerializeField] private Transform bidonStartAnchor;
    [SerializeField] private Transform bidonOffScreenAnchor;
    [SerializeField] private Transform bidonOpenedAnchor;
	[SerializeField] private GameObject backButton;
	[SerializeField] private ParticleSystem bidonParticles;

	/// <summary>
	/// Set only by the market Show and null in the shop path; it picks the can appearance and the
	/// slot to mark empty, and decides whether a tap with no content hides the screen.
	/// </summary>
	private PlayerDetails.LootBox data;
	private CurrenciesBalance lootboxContent;
	/// <summary>
	/// Each assignment resets the reveal counter and flags so a new reveal starts from the first
	/// gain. Assigning null only resets them and leaves the previous gains list in place.
	/// </summary>
	public CurrenciesBalance LootBoxContent { get{ return lootboxContent; } set { lootboxContent = value;
				presentCpt = 0;
				hasOpenedCan = false;
				isOpeningCan = false;
				hasOpenedAllGains = false;
                closing = false;
                if (lootboxContent != null) {
					gains = new System.Collections.Generic.List<LootboxGainStruct> ();
					// Only positive amounts become gains, so the list holds 0 to 4 entries; for
					// example 50 credits and 3 tokens give two gains, credits then tokens, before
					// the shuffle.
					if (lootboxContent.NumCredits > 0) {
						gainsContainer [0].gainNb = lootboxContent.NumCredits;
						gains.Add (gainsContainer [0]);
					}
					if (lootboxContent.NumGold > 0) {
						gainsContainer [1].gainNb = lootboxContent.NumGold;
						gains.Add (gainsContainer [1]);
					}
					if (lootboxContent.NumStickers > 0) {
						gainsContainer [3].gainNb = lootboxContent.NumStickers;
						gains.Add (gainsContainer [3]);
					}
					if (lootboxContent.NumTokens > 0) {
						gainsContainer [2].gainNb = lootboxContent.NumTokens;
						gains.Add (gainsContainer [2]);
					}
					// Swaps each position with a random index so the reveal order differs between
					// openings.
					for (int i = 0; i < gains.Count; ++i) {
						// Random.Range with ints excludes the upper bound, so any gain can be the
						// swap target.
						int rand = Random.Range (0, gains.Count);
						LootboxGainStruct tmp = gains [i];
						gains [i] = gains [rand];
						gains [rand] = tmp;
					}
					// Places the reveal order into layout slots: first gain at sibling index 0,
					// second at 3, third at 1, fourth at 2.
					for (int i = 0; i < gains.Count; ++i) {
						if (i == 0) {
							gains [i].container.transform.SetSiblingIndex (0);
						} else if (i == 1) {
							gains [i].container.transform.SetSiblingIndex (3);
						} else if (i == 2) {
							gains [i].container.transform.SetSiblingIndex (1);
						} else if (i == 3) {
							gains [i].container.transform.SetSiblingIndex (2);
						}
					}
				}
			}
		}

    /// <summary>
    /// Captured in OnAwake before CommonSetup zeroes every width; AnimateGain grows each revealed
    /// gain back to it.
    /// </summary>
    private float preferredGainsWidth;
    /// <summary>
    /// Number of gains already revealed; DisplayOneGain increments it before animating, so
    /// gains[presentCpt - 1] is the current one.
    /// </summary>
    private int presentCpt;
	private bool hasOpenedCan;
	private bool isOpeningCan;
	private bool hasOpenedAllGains;
    private bool canHasArrived;
    private bool closing;
    /// <summary>
    /// Runs from 0 to 1 for the squash after each reveal; a value of 1 or more means no squash.
    /// </summary>
    private float bidonClickTimer;
    /// <summary>
    /// Cycles through wiggle (0 to 1), rest (1 to 4) and a reset past 4 with a bump sound, so the
    /// can wiggles roughly every four seconds.
    /// </summary>
    private float bidonWiggleTimer;

    protected override void OnAwake()
    {
		base.OnAwake();
        // Must run before CommonSetup sets the widths to 0, or 0 would be stored here.
        preferredGainsWidth = gainsContainer[0].container.GetComponent<LayoutElement>().preferredWidth;
    }

    //Call this when opening a can that has been Acquired in the Can Market context
    public void Show(PlayerDetails.LootBox _data, int price = 0)
    {
        // Repeated calls while the popup is already visible are ignored.
        if(Visible == false)
        {
			data = _data;
			// Content stays null until the server replies; during that wait ClickOnLootbox does
			// nothing because data is set.
			LootBoxContent = null;
			// -1 makes AnimateGain work out the spawn count from the amounts instead.
			customAmount = -1;
			CommonSetup ();

			// The price travels in the lambda; credits are only deducted once a valid response
			// arrives.
			GameSparksManager.Instance.OpenCan((Services.GameSparks.ResponseOpenCan response) => OnResponseOpenCan(response, price), data, price);

			base.Show();
        }
    }

	//Call this when openin a can that hasn't been acquired yet in the Can Shop context
	public void Show(CurrenciesBalance _content, CurrenciesBalance _balance, int price = 0, string _fakeId = "magic", int _customAmout = -1)
	{
		if(Visible == false)
		{
			data = null;
			// The content is known up front, so there is no server call: the price is deducted and
			// the can animates in at once.
			LootBoxContent = _content;
			fakeId = _fakeId;
			customAmount = _customAmout;
			CommonSetup ();

			// Assigned after CommonSetup because CommonSetup clears balance.
			balance = _balance;
			CurrenciesManager.Instance.AddCurrency(VirtualGoodType.credits, -price);
			StartCoroutine (AnimateCanOnStart ());

			base.Show();
		}
	}

	/// <summary>
	/// Shared by both Show paths. It hides the back button, disables currency buttons, collapses
	/// every gain slot, places the can off screen with its cap on and restarts the hover loop.
	/// </summary>
	private void CommonSetup()
	{
		SoundsManager.Instance.SetupMainMusic (SoundMusic.Can);
		backButton.SetActive (false);

		balance = null;

		CurrenciesManager.Instance.AreButtonsEnabled = false;
		container.GetComponent<CanvasGroup>().alpha = 1;

		for (int i = 0; i < gainsContainer.Length; ++i)
		{
			gainsContainer[i].upAnchor.gameObject.SetActive(false);
			gainsContainer[i].container.GetComponent<LayoutElement>().preferredWidth = 0;
			gainsContainer[i].modelRenderer.sortingLayerName = "OverUI";
			gainsContainer[i].modelRenderer.sortingLayerName = "OverUI";
			gainsContainer[i].modelRenderer.sortingOrder = 20;
			gainsContainer[i].modelRenderer.material.renderQueue = 3000;
		}

        if(data != null) new BidonAppearanceManager(data.type, bidonTransform);
		else new BidonAppearanceManager(fakeId, bidonTransform);
		// Puts the can's child renderers on the same layer, order and queue as the gain models so
		// they draw above the UI.
		foreach (Transform child in bidonTransform) {
			child.GetComponent<Renderer> ().sortingLayerName = "OverUI";
			child.GetComponent<Renderer> ().sortingOrder = 20;
			child.GetComponent<Renderer> ().material.renderQueue = 3000;
		}

		bidonContainerTransform.localScale = Vector3.one;
		// Starting at 1 means no squash plays when the can first appears.
		bidonClickTimer = 1;
		bidonWiggleTimer = 0;
		canHasArrived = false;

		bidonContainerTransform.position = bidonOffScreenAnchor.position;
		bidonBouchonTransform.localPosition = new Vector3 (0, 0, 17);
		bidonBouchonTransform.localRotation = Quaternion.identity;
		bidonBouchonTransform.gameObject.SetActive (true);

		var emissionModule = bidonParticles.emission;
		// Particles stay off until OpenCan turns them on.
		emissionModule.rateOverTime = 0;

		// Ends any animation left from a previous opening, so callers must start AnimateCanOnStart
		// only after CommonSetup.
		StopAllCoroutines ();
		StartCoroutine (CanHoveringAnim ());
	}

	private CurrenciesBalance balance;
	private List<LootboxGainStruct> gains;
    /// <summary>
    /// Taps are ignored until the can has arrived. The first tap opens it and later taps reveal the
    /// next gain, except while it is opening. With no content, the shop path hides and a market
    /// opening still waiting on the server does nothing.
    /// </summary>
    public void ClickOnLootbox()
    {
		if (LootBoxContent != null) {
			if(canHasArrived)
			{
				if (!hasOpenedCan && !isOpeningCan) {
					StartCoroutine (OpenCan ());
				} else if (!isOpeningCan) {
					StartCoroutine (DisplayOneGain ());
				}
			}
		} else {
			if (data == null) {
				Hide ();
			}
		}
    }

    /// <summary>
    /// On failure it shows an error popup and hides. On success it deducts the price, shows the won
    /// content, keeps the server balance for OnQuitPopup, marks the slot empty, refreshes the
    /// displays and animates the can in.
    /// </summary>
    private void OnResponseOpenCan(Services.GameSparks.ResponseOpenCan responseData, int price = 0)
    {
		if (responseData == null || responseData.IsValid == false)
		{
			// Error when sending request
			if (responseData != null && responseData.HasRCError && responseData.RCError.Type == GameSparksResponseError.TypeSub.ERR115)
			{
	
				// Get the translation
				TranslationManager translationManager = TranslationManager.Instance;
				if(translationManager != null)
				{	
					// The third argument is the text used when no translation is found.
					string title = translationManager.Get("error_generic_title", string.Empty, "Error");
					string message = responseData.RCError.Message;
					string content = translationManager.Get("error_operation_not_allowed", string.Empty, "Operation not allowed");

					// Show the text popup dialog with the error message
					SimpleTextPopupDialog.Instance.Show(title, message, content);
				}
				else
				{
					SimpleTextPopupDialog.Instance.Show("Error", "You seem to be lacking some of the money required", "Operation not allowed");
				}

				Hide();
			}
			else 
			{
				// Show the generic error message
				GenericPopupDialog.Instance.Show(
					TranslationManager.Instance.Get("error_generic_title"), 
					TranslationManager.Instance.Get("error_generic"), null, true);
				Hide ();
			}
		}
		else
		{
			CurrenciesManager.Instance.AddCurrency (VirtualGoodType.credits, -price);

			LootBoxContent = responseData.wins;
			balance = responseData.balance;

			if(data != null) GameSparksManager.Instance.playerDetails.lootBoxes[data.slot].state = LootBoxState.empty;
			if(LootBoxesDisplayer.RefreshLootBoxDisplay != null) LootBoxesDisplayer.RefreshLootBoxDisplay(false);

			StartCoroutine(AnimateCanOnStart());
		}
    }

	/// <summary>
	/// One-second slide from the off-screen anchor. LerpUnclamped keeps ratios outside 0..1 instead
	/// of clipping them.
	/// </summary>
	private IEnumerator AnimateCanOnStart()
	{
		float timer = 0;

		SoundsManager.Instance.PlaySound (SoundAction.CanArrival);

		while(timer < 1)
		{
			float ratio = Transitions.getTransition (Transitions.Type.easeOutElastic, timer);
			bidonContainerTransform.position = Vector3.LerpUnclamped (bidonOffScreenAnchor.position, bidonStartAnchor.position, ratio);

			timer += Time.deltaTime * 1;
			// Taps are accepted halfway through, before the slide settles.
			if (timer > 0.5f) { canHasArrived = true; }
			yield return null;
		}
		// Snaps to the anchor because the last frame's ratio was taken just before the timer
		// reached 1.
		bidonContainerTransform.position = bidonStartAnchor.position;
		canHasArrived = true;

        yield return null;
	}

	/// <summary>
	/// Endless per-frame loop that only CommonSetup or OnQuitPopup stops. While bidonClickTimer
	/// &lt; 1, ratio = cos(20t)(1 - t) squashes the can: at t = 0 the scale is x 1.25, y 0.75; at t
	/// = 0.5 ratio ≈ -0.42, giving x ≈ 0.9, y ≈ 1.1.
	/// </summary>
	private IEnumerator CanHoveringAnim()
	{
		while (true) {
			if (bidonClickTimer < 1) {
				float ratio = Mathf.Cos (bidonClickTimer * 20) * (1 - bidonClickTimer);
				bidonContainerTransform2.localScale = new Vector3 (1 + 0.25f * ratio, 1 - 0.25f * ratio, 1 + 0.25f * ratio);
				bidonClickTimer += Time.deltaTime;
			} else {
				// The wiggle stops for good once every gain is shown, and pauses during opening.
				if (!hasOpenedAllGains && !isOpeningCan) {
					if (bidonWiggleTimer < 1) {
						float ratio = Mathf.Cos (bidonWiggleTimer * 20) * (1 - bidonWiggleTimer);
						bidonContainerTransform.localRotation = Quaternion.Euler (0, 0, ratio * 10);
					} else if (bidonWiggleTimer > 4) {
						bidonWiggleTimer = 0;
						SoundsManager.Instance.PlaySound (SoundAction.CanBump);
					} else {
						bidonContainerTransform.localRotation = Quaternion.identity;
					}
					bidonWiggleTimer += Time.deltaTime;
				}
				// Bobs by up to 10 units, only while no squash is playing.
				bidonTransform.localPosition = new Vector3(0, Mathf.Cos (Time.time)*10, 0);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Blocks taps, starts particles and spends one second swelling the can and spinning the cap
	/// two full turns. It then reveals the first gain, unblocks taps and moves the can to the
	/// opened anchor at 0.75 scale while lifting the cap 200 units, and finally hides the cap.
	/// </summary>
	private IEnumerator OpenCan()
	{
		bidonWiggleTimer = 1;
		isOpeningCan = true;
		bidonContainerTransform.localRotation = Quaternion.identity;

		var emissionModule = bidonParticles.emission;
		emissionModule.rateOverTime = 10;

		SoundsManager.Instance.PlaySound (SoundAction.CanTurn);

		float timer = 0;
		while (timer < 1) {
			float ratio = Transitions.getTransition (Transitions.Type.easeIn, timer);
			bidonContainerTransform3.localScale = new Vector3 (1 + 0.5f * ratio, 1 - 0.25f * ratio, 1 + 0.5f * ratio);
			bidonBouchonTransform.localRotation = Quaternion.Euler (0, 0, Mathf.Lerp(0, -720, ratio));
			timer += Time.deltaTime;

			yield return null;
		}
		bidonContainerTransform3.localScale = new Vector3 (1, 1, 1);
		// The first gain is revealed without another tap.
		StartCoroutine (DisplayOneGain ());
		yield return null;

		// From here ClickOnLootbox routes taps to DisplayOneGain, even while the can is still
		// moving.
		isOpeningCan = false;
		hasOpenedCan = true;

        yield return null;

		timer = 0;
        while (timer < 1)
        {
            float ratio = Transitions.getTransition(Transitions.Type.easeOutElastic, timer);
            bidonContainerTransform.position = Vector3.LerpUnclamped(bidonStartAnchor.position, bidonOpenedAnchor.position, ratio);
            bidonContainerTransform.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 0.75f, ratio);
			bidonBouchonTransform.localPosition = new Vector3 (0, 0, 17 + ratio*200);

            timer += Time.deltaTime;
            yield return null;
        }
		bidonContainerTransform.position = bidonOpenedAnchor.position;
		bidonContainerTransform.localScale = Vector3.one * 0.75f;
		bidonBouchonTransform.gameObject.SetActive (false);

		yield return null;
	}

    /// <summary>
    /// Reveals the next gain and waits for its animation. After the last one it shows the back
    /// button, re-enables currency buttons, stops particles and ends the wiggle. A tap after that
    /// closes the screen with animation, and null content hides it.
    /// </summary>
    private IEnumerator DisplayOneGain()
	{
		if (LootBoxContent != null) {
			if (presentCpt < gains.Count) {
				++presentCpt;
				yield return StartCoroutine (AnimateGain (gains [presentCpt - 1]));

				if (presentCpt == gains.Count) {
					backButton.SetActive (true);
					CurrenciesManager.Instance.AreButtonsEnabled = true;
					var emissionModule = bidonParticles.emission;
					emissionModule.rateOverTime = 0;

					hasOpenedAllGains = true;
				}
			} else if (backButton.activeSelf) {
				OnCloseWithAnim ();
			}
		} else {
			Hide ();
		}

		yield return null;
    }

	private int customAmount;
	private string fakeId;
	/// <summary>
	/// One-second reveal: the model flies from the can to its anchor while the slot widens, fades
	/// in and counts up; coins spawn and currency is credited once.
	/// </summary>
	private IEnumerator AnimateGain(LootboxGainStruct gain)
	{
		bidonWiggleTimer = 1;
        
		SoundsManager.Instance.PlaySound (SoundAction.CanOut);
		gain.upAnchor.gameObject.SetActive (true);
		gain.container.GetComponent<CanvasGroup>().alpha = 0;
		bidonContainerTransform.localRotation = Quaternion.identity;

		Vector3 goalScale = gain.modelRenderer.transform.localScale;
		bidonClickTimer = 0;
        float timer = 0;

		bool gainSpawned = false;
		int gainToSpawn = 0;
		// A positive custom amount overrides the computed number of spawned pieces.
		if (customAmount > 0) {
			gainToSpawn = customAmount;
		} else {
			// 500 is used when the server settings have no maximum for this can type; without data
			// the type is "magic".
			int max = 500;
			string canType = this.data == null ? "magic" : this.data.type;
			if (Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.canMax.cansBalance.ContainsKey (canType)) {
				max = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.canMax.cansBalance [canType].GetCurrency (gain.type);
			}
			// Scales the amount to at most 100 pieces, capped at the amount itself: max 500 and
			// 250 gained gives 250 / 500 × 100 = 50; max 40 and 30 gained gives 30.
			gainToSpawn = (int)((float)gain.gainNb / max * Mathf.Min(max, 100));
			gainToSpawn = Mathf.Min (gainToSpawn, gain.gainNb);
		}

		while (timer < 1)
        {
            float ratio = Transitions.getTransition(Transitions.Type.easeOutElastic, timer);
			gain.modelRenderer.transform.position = Vector3.LerpUnclamped(bidonTransform.position, gain.upAnchor.position, ratio);
			gain.modelRenderer.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, goalScale, ratio);
			gain.container.GetComponent<LayoutElement>().preferredWidth = Mathf.LerpUnclamped(0, preferredGainsWidth, ratio);
			gain.container.GetComponent<CanvasGroup>().alpha = ratio;

			float ratio2 = Transitions.getTransition(Transitions.Type.linear, timer);
			// The label counts up linearly from 1 to the full amount.
			gain.numLabel.text = "x" + (int)Mathf.Lerp(1, gain.gainNb, ratio2);

			// Spawns once after 0.2 s and credits the amount, delayed by the spawner's total delay
			// plus 0.2 s and timed with its animation time.
			if (timer > 0.2f && gainSpawned == false) {
				gainSpawned = true;
				gain.spawner.Spawn (gainToSpawn, null, null, float.NaN, new Vector2 (-45, 225));
				CurrenciesManager.Instance.AddCurrency(gain.type, gain.gainNb, true, gain.spawner.TotalDelayS+0.2f, Transitions.Type.easeOut, gain.spawner.AnimTimeS);
			}

			// Each slot's height follows its world x: weight = |1.5 - |x|| / 1.5, so x = 0 gives
			// 200, x = 0.75 gives 100 and x = 1.5 gives 0.
			for (int i = 0; i < gains.Count; ++i) {
				float weight = Mathf.Abs (1.5f - Mathf.Abs (gains [i].container.transform.position.x)) / 1.5f;
				gains [i].container.GetComponent<LayoutElement>().preferredHeight = Mathf.Lerp (0, 200, weight);
			}

            timer += Time.deltaTime*1;
            yield return null;
        }
		gain.modelRenderer.transform.position = gain.upAnchor.position;
		gain.container.GetComponent<LayoutElement>().preferredWidth = preferredGainsWidth;
		gain.container.GetComponent<CanvasGroup>().alpha = 1;
		gain.numLabel.text = "x" + gain.gainNb;
		// If one long frame ended the loop before 0.2 s, the spawn and credit still happen, and
		// only once.
		if (gainSpawned == false) {
			gainSpawned = true;
			gain.spawner.Spawn (gainToSpawn, null, null, float.NaN, new Vector2 (-45, 225));
			CurrenciesManager.Instance.AddCurrency(gain.type, gain.gainNb, true, gain.spawner.TotalDelayS+0.2f, Transitions.Type.easeOut, gain.spawner.AnimTimeS);
		}

        yield return null;
	}

    public void OnCloseWithAnim()
    {
		// Stops a second close coroutine from starting while one runs.
		if (!closing) {
			StartCoroutine (CloseScreenAnim ());
		}
    }

    /// <summary>
    /// Half-second close (timer advances at twice the frame time). The can moves to world point (2,
    /// 0, 0), gain anchors slide 4000 units right and the container fades out. The anchors are then
    /// reset so the next opening starts in place.
    /// </summary>
    public IEnumerator CloseScreenAnim()
    {
        closing = true;
        SoundsManager.Instance.PlaySound(SoundAction.CanArrival);

        int i = -1;
        float timer = 0;
        while (timer < 1)
        {
            float ratio = Transitions.getTransition(Transitions.Type.easeIn, timer);
            bidonContainerTransform.position = Vector3.LerpUnclamped(bidonOpenedAnchor.position, Vector3.right * 2, ratio);
            i = -1;
            while (++i < gains.Count)
            {
                gains[i].upAnchor.GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(Vector2.zero, Vector2.right * 4000, ratio);
            }
            container.GetComponent<CanvasGroup>().alpha = 1 - ratio;

            timer += Time.deltaTime*2;
            yield return null;
        }
        i = -1;
        while (++i < gains.Count)
        {
            gains[i].upAnchor.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
        Hide();
        closing = false;
    }

	/// <summary>
	/// Stops every coroutine, including the hover loop. Music goes to Marina when there is no scene
	/// controller or the marina scene is loaded, and to Lobby otherwise. Currency buttons come back
	/// on, and a kept balance from the server or the shop caller is applied.
	/// </summary>
	public void OnQuitPopup()
	{
		StopAllCoroutines ();
		GameManager gameManager = GameManager.Instance;
		SceneController sceneController = gameManager != null ? gameManager.SceneController : null;
		SoundsManager.Instance.SetupMainMusic(sceneController == null || sceneController.IsInMarinaScene ? SoundMusic.Marina : SoundMusic.Lobby);
		CurrenciesManager.Instance.AreButtonsEnabled = true;
		if (balance != null) {
			CurrenciesManager.Instance.SetCurrencies(balance);
		}
	}
}
