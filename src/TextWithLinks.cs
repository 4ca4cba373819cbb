/*
 * Makes links in a TextMeshPro text react to the mouse. On enable, it loads translated text and
 * waits for the end of the frame so the link info is filled; each LateUpdate then colors the
 * hovered link's glyphs with an active color and returns the previously hovered link to an idle
 * color. Colors are written directly into the mesh vertex colors. OnClick opens the link under the
 * mouse together with a translated warning.
 */
using System.Collections;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextWithLinks : MonoBehaviour
{
    [Header("Colors")]
    [SerializeField] private Color linkActiveColor = default;

    [SerializeField] private Color linkIdleColor = default;

    [Header("Translation Tags")]
    [SerializeField] private string translationTagDefault = default;
    [SerializeField] private string translationTagMobile = default;
    [SerializeField] private string translationTagWeb = default;

    private TextMeshProUGUI richText = default;
    private string originalText = default;

    private int selectedLinkId = -1;

    private bool isInit = false;

    /// <summary>
    /// Uses translationTagMobile when it is non-empty, otherwise translationTagDefault.
    /// </summary>
    private string TranslationTag
    {
        get
        {
            string r = translationTagDefault;
            if (!string.IsNullOrEmpty(translationTagMobile))
            {
                r = translationTagMobile;
            }

            return r;
        }
    }

    private void Awake()
    {
        richText = GetComponent<TextMeshProUGUI>();
        // The inspector text is kept and passed to the translation lookup on every enable.
        originalText = richText.text;
    }

    private void OnEnable()
    {
        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        isInit = false;

        if (!string.IsNullOrEmpty(TranslationTag))
        {
            richText.text = Singleton<TranslationManager>.Instance.Get(TranslationTag, string.Empty, originalText);
        }

        // textInfo reflects the new text only after the mesh is generated, so links are read at
        // the end of the frame.
        yield return new WaitForEndOfFrame();

        if (richText.textInfo.linkInfo != null && richText.textInfo.linkCount > 0)
        {
            // Text without links leaves hover handling off.
            isInit = true;
        }
    }

    /// <summary>
    /// If linkActiveColor has no NaN channel, it is returned, or linkIdleColor when isIdle and that
    /// color is valid. Otherwise the vertex's current RGB is inverted with alpha kept, so (200, 50,
    /// 0) becomes (55, 205, 255).
    /// </summary>
    private Color32 GetLinkActiveColor(int characterIndex, int meshIndex, int vertexIndex, bool isIdle = false)
    {
        Color32 linkColor;
        if(!float.IsNaN(linkActiveColor.r) && !float.IsNaN(linkActiveColor.g) && !float.IsNaN(linkActiveColor.b))
        {
            linkColor = linkActiveColor;

            if(isIdle && !float.IsNaN(linkIdleColor.r) && !float.IsNaN(linkIdleColor.g) && !float.IsNaN(linkIdleColor.b))
            {
                linkColor = linkIdleColor;
            }
        }
        else
        {
            Color32[] vertexColors = richText.textInfo.meshInfo[meshIndex].colors32;
            linkColor = vertexColors[vertexIndex];

            linkColor.r = (byte)(255 - linkColor.r);
            linkColor.g = (byte)(255 - linkColor.g);
            linkColor.b = (byte)(255 - linkColor.b);
        }

        return linkColor;
    }

    private void LateUpdate()
    {
        if(!isInit)
        {
            return;
        }

        int linkIndex = TMP_TextUtilities.FindIntersectingLink(richText, Input.mousePosition, Camera.main);
        // Leaving a link, or moving onto another one, returns the old link to the idle color
        // before anything new is highlighted.
        if(selectedLinkId != -1)
        {
            // Idling
            if(linkIndex == -1 || linkIndex != selectedLinkId)
            {
                RefreshLink(selectedLinkId, true);
                selectedLinkId = -1;
            }
        }

        // Recoloring happens only when the hovered link changes, not every frame.
        if(linkIndex != -1 && linkIndex != selectedLinkId)
        {
            selectedLinkId = linkIndex;
            RefreshLink(selectedLinkId);
        }
    }

    private void RefreshLink(int selectedLinkId, bool isIdle = false)
    {
        TMP_LinkInfo linkInfo = richText.textInfo.linkInfo[selectedLinkId];

        for (int i = 0; i < linkInfo.linkTextLength; i++)
        {
            int characterIndex = linkInfo.linkTextfirstCharacterIndex + i;
            int meshIndex = richText.textInfo.characterInfo[characterIndex].materialReferenceIndex;
            int vertexIndex = richText.textInfo.characterInfo[characterIndex].vertexIndex;

            Color32[] vertexColors = richText.textInfo.meshInfo[meshIndex].colors32;

            Color32 c = GetLinkActiveColor(characterIndex, meshIndex, vertexIndex, isIdle);

            // Characters after the first whose vertexIndex is 0 keep their colors.
            if (vertexIndex == 0 && characterIndex > 0)
            {
                continue;
            }

            // Each glyph is a quad of four vertices, so four colors are written.
            for (int j = 0; j < 4; j++)
            {
                vertexColors[vertexIndex + j] = c;
            }
        }
        // Pushes the edited vertex colors to the rendered mesh.
        richText.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
    }

    public void OnClick()
    {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(richText, Input.mousePosition, Camera.main);
        if(linkIndex >= 0)
        {
            TMP_LinkInfo linkInfo = richText.textInfo.linkInfo[linkIndex];
            Constants.OpenURL(linkInfo.GetLinkID(), Singleton<TranslationManager>.Instance.Get("warning", string.Empty, "Warning"), Singleton<TranslationManager>.Instance.Get("externalPage", string.Empty, "You will be redirected to an external page"));
        }
    }
}
