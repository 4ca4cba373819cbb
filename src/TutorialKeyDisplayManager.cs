/*
 * Drives an on-screen tutorial prompt that highlights which direction key to press.
 * OrderPressButton shows the root if needed and ignores a request for the key already displayed.
 * Otherwise it resets all keys to their idle look through Clear, swaps the requested key's idle
 * object for its highlighted one and moves the flashing background onto it. Hide resets
 * currentKeyDisplayed, so the next order applies even for the same key.
 */
using UnityEngine;

public class TutorialKeyDisplayManager : MonoBehaviour
{
    [SerializeField] GameObject root;
    [SerializeField] GameObject FlashingKeyBackground;
    [SerializeField] GameObject PressLeft;
    [SerializeField] GameObject PressLeftON;
    [SerializeField] GameObject PressRight;
    [SerializeField] GameObject PressRightON;
    [SerializeField] GameObject PressUp;
    [SerializeField] GameObject PressUpON;
    [SerializeField] GameObject PressDown;
    [SerializeField] GameObject PressDownON;
    [SerializeField] GameObject PressMobileLeftON;
    [SerializeField] GameObject PressMobileRightON;
    [SerializeField] GameObject TextHoldKey;

    public static TutorialKeyDisplayManager Instance { get; private set; }

    /// <summary>
    /// True when the last applied order asked for the key to be held; Clear resets it.
    /// </summary>
    public bool isHolding { get; private set; }

    /// <summary>
    /// Reads the root's own active flag, not whether it is active in the hierarchy.
    /// </summary>
    public bool isShown { get { return root.activeSelf; } }


    public enum listOfKeyType
    {
        NONE,
        LEFT,
        RIGHT,
        UP,
        DOWN,
        LEFTRIGHTSAMETIME
    }
    /// <summary>
    /// Starts at NONE, the enum default, so an initial OrderPressButton(NONE) shows the root and
    /// then returns as a repeat.
    /// </summary>
    public listOfKeyType currentKeyDisplayed { get; private set; }

    private void OnEnable()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        Instance = null;
    }

    public void Show()
    {
        root.SetActive(true);
    }

    public void Hide()
    {
        root.SetActive(false);
        currentKeyDisplayed = listOfKeyType.NONE;
    }

    void Start()
    {
        Clear();
    }

    /// <summary>
    /// Puts every key back to its idle object, hides highlights and the flashing background and
    /// resets the hold flag; root and currentKeyDisplayed are left alone.
    /// </summary>
    public void Clear()
    {
        FlashingKeyBackground.SetActive(false);
        PressLeft.SetActive(true);
        PressLeftON.SetActive(false);
        PressMobileLeftON.SetActive(false);
        PressRight.SetActive(true);
        PressRightON.SetActive(false);
        PressMobileRightON.SetActive(false);
        PressUp.SetActive(true);
        PressUpON.SetActive(false);
        PressDown.SetActive(true);
        PressDownON.SetActive(false);
        // TextHoldKey is optional; an unassigned reference converts to false.
        if (TextHoldKey)
        {
            TextHoldKey.SetActive(false);
        }
        isHolding = false;
    }

    public void OrderPressButton(listOfKeyType directionValue, bool holdItValue = false)
    {
        if (!isShown)
        {
            Show();
        }

        // Only the key is compared. Ordering LEFT without hold and then LEFT with hold returns
        // here, so the hold text stays hidden.
        if (currentKeyDisplayed != directionValue)
        {
            currentKeyDisplayed = directionValue;
        }
        else
        {
            return;
        }

        // Clear has to run before the hold flag is set, because Clear resets isHolding and the
        // hold text.
        Clear();

        if (TextHoldKey)
        {
            TextHoldKey.SetActive(holdItValue);
        }
        isHolding = holdItValue;

        switch (directionValue)
        {
            // NONE keeps the cleared idle state, so no key is highlighted while the panel stays
            // shown.
            case listOfKeyType.NONE:
                {
                    break;
                }

            case listOfKeyType.LEFT:
                {
                    PressLeft.SetActive(false);
                    PressLeftON.SetActive(true);
                    PressMobileLeftON.SetActive(true);
                    FlashingKeyBackground.SetActive(true);
                    // Copies the highlighted key's local position, so the two line up when they
                    // share a parent.
                    FlashingKeyBackground.GetComponent<RectTransform>().localPosition = PressLeftON.GetComponent<RectTransform>().localPosition;
                    break;
                }

            case listOfKeyType.RIGHT:
                {
                    PressRight.SetActive(false);
                    PressRightON.SetActive(true);
                    PressMobileRightON.SetActive(true);
                    FlashingKeyBackground.SetActive(true);
                    FlashingKeyBackground.GetComponent<RectTransform>().localPosition = PressRightON.GetComponent<RectTransform>().localPosition;
                    break;
                }

            case listOfKeyType.UP:
                {
                    PressUp.SetActive(false);
                    PressUpON.SetActive(true);
                    FlashingKeyBackground.SetActive(true);
                    FlashingKeyBackground.GetComponent<RectTransform>().localPosition = PressUpON.GetComponent<RectTransform>().localPosition;
                    break;
                }

            case listOfKeyType.DOWN:
                {
                    PressDown.SetActive(false);
                    PressDownON.SetActive(true);
                    FlashingKeyBackground.SetActive(true);
                    FlashingKeyBackground.GetComponent<RectTransform>().localPosition = PressDownON.GetComponent<RectTransform>().localPosition;
                    break;
                }

            // Both keys are highlighted at once, but the flashing background stays off, as Clear
            // left it.
            case listOfKeyType.LEFTRIGHTSAMETIME:
                {
                    PressLeft.SetActive(false);
                    PressLeftON.SetActive(true);
                    PressRight.SetActive(false);
                    PressRightON.SetActive(true);
                    PressMobileLeftON.SetActive(true);
                    PressMobileRightON.SetActive(true);
                    break;
                }
        }
    }
}
