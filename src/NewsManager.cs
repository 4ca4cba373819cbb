/*
 * Displays one news entry that starts collapsed and expands to its full text when clicked. Init
 * sets the texts and colours and styles link tags. OnEnable loads the optional image, either
 * directly from an http URL or through a GameSparks downloadable short code, then starts
 * CheckExpanding, which measures the full text height one frame later and sets the collapsed
 * height. Expand then applies the full height while keeping the scroll position.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using GameSparks.Core;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;

public class NewsManager : MonoBehaviour {
    [SerializeField]
    private Image image;

    [SerializeField]
    private RectTransform textRect;       // Permet de changer le textRect au démarrage du script // Pour savoir si l'image est utilisée

    [SerializeField]
    private TextMeshProUGUI content;

    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private TextMeshProUGUI date;

    [SerializeField]
    private GameObject fullIcon;
    
    [SerializeField]
    private Image background;

    [SerializeField]
    private Color defaultTextColor;
    
    [SerializeField]
    private ButtonScaleOnMouse button;

    /// <summary>
    /// Either a URL starting with "http" or a downloadable short code. It is read in OnEnable, so
    /// Init must run before the object is enabled for the image to load.
    /// </summary>
    private string imageKey;
    /// <summary>
    /// Row height is baseHeight plus the text height; for example, full text of 300 gives 100 + 115
    /// = 215 collapsed and 400 expanded.
    /// </summary>
    private float baseHeight = 100;
    private float maxShortHeight = 115;
    private float shortHeight, fullHeight;
    private bool expanded;

    /// <summary>
    /// Once expanded, the expand icon is hidden and the hover and press scaling is turned off.
    /// </summary>
    public bool Expanded {
        get {
            return expanded;
        } set {
            expanded = value;
            fullIcon.SetActive(!value);
            button.m_scaleOver = value ? Vector3.one : new Vector3(1.01f, 1.01f, 1);
            button.m_scaleDown = value ? Vector3.one : new Vector3(0.99f, 0.99f, 1);
        }
    }

    public void Init(string _title, string _content, string _date, Color bgColor, string _image) {
        // If the color of the line is at the initial color (white), the background becomes transparent, so that it uses the default colors instead.
        background.color = bgColor == Color.white ? new Color(0, 0, 0, 0) : bgColor;

        // Every link is made bold, underlined and coloured, black when the background is similar
        // to the reference colour, otherwise 3366BB.
        _content = _content.Replace("<link", "<b><color=#" + (Constants.IsSimilarColor(background.color, new Color(0.19921875f, 0.3984375f, 0.73046875f)) ? "000000" : "3366BB") + "><u><link");
        _content = _content.Replace("</link>", "</link></u></color></b>");

        title.text = _title;
        content.text = _content;
        date.text = _date;
        Expanded = false;
        imageKey = _image;

        // Change text colors with background colors
        title.color = defaultTextColor;
        content.color = defaultTextColor;
        fullIcon.GetComponent<Image>().color = defaultTextColor;
    }

    public void OnClick() {
        if(!Expanded) {
            StartCoroutine(Expand());
        }
    }

    /// <summary>
    /// Saves the normalized scroll position, waits one frame for the layout to apply the new
    /// height, then restores the position so the list does not jump.
    /// </summary>
    private IEnumerator Expand() {
        ScrollRect parentScrollRect = GetComponentInParent<ScrollRect>();
        float verticalPos = parentScrollRect.verticalNormalizedPosition;
        GetComponent<LayoutElement>().preferredHeight = baseHeight + fullHeight;
        yield return null;
        parentScrollRect.verticalNormalizedPosition = verticalPos;
        Expanded = true;
    }

    void OnEnable() {
        if(!string.IsNullOrEmpty(imageKey)) {
            image.gameObject.SetActive(true);
            /* If we have a image, we need to set caption to the right */
            textRect.offsetMin = new Vector2(205, textRect.offsetMin.y);
            if(imageKey.StartsWith("http")) {
                StartCoroutine(ImageUtils.LoadAndSetToImage(imageKey, image, true, true, false, true, false, 10, true, true, false, null));
            } else {
                // If the response has no Url, no image is loaded and the image object stays
                // active.
                new GetDownloadableRequest().SetShortCode(imageKey).Send((GetDownloadableResponse response) => {
                    if(!string.IsNullOrEmpty(response.Url)) {
                        StartCoroutine(ImageUtils.LoadAndSetToImage(response.Url, image, true, true, false, true, false, 10, true, true, false, imageKey));
                    }
                });
            }
        } else {
            textRect.offsetMin = new Vector2(5, textRect.offsetMin.y);
            image.gameObject.SetActive(false);
        }
        StartCoroutine(CheckExpanding());
    }

    private IEnumerator CheckExpanding() {
        /* This coroutine set the OverflowModes to Unlimited in order to know
           the full height of the text. Than is set to Ellipsis for show contracted layout */
        content.overflowMode = TextOverflowModes.Overflow;
        yield return null;
        // Read one frame after switching to Overflow, so the text has been laid out at full
        // length.
        fullHeight = content.renderedHeight;
        content.overflowMode = TextOverflowModes.Ellipsis;
        // With an image the collapsed height is always 115. Without one, full text of 80 gives 80,
        // and since 80 is not below 80 the entry counts as already expanded.
        if(string.IsNullOrEmpty(imageKey)) {
            shortHeight = fullHeight > maxShortHeight ? maxShortHeight : fullHeight;
        } else {
            shortHeight = maxShortHeight;
        }
        GetComponent<LayoutElement>().preferredHeight = baseHeight + shortHeight;
        if(shortHeight < fullHeight) {
            Expanded = false;
        } else {
            Expanded = true;
        }
    }
}
