/*
 * Shows one navigation-help item in one of three states: available, bought, or given free. Each
 * state change toggles the matching top and bottom objects and adds or removes the help type in
 * NavigationHelpManager. Free items have their button disabled and can play a two-phase shine
 * animation on a reflection image.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceAssistItem : MonoBehaviour
{
    [SerializeField] private GameObject topBought;
    [SerializeField] private GameObject topAvailable;
    [SerializeField] private GameObject botBought;
    [SerializeField] private GameObject botAvailable;
    [SerializeField] private GameObject botGiven;
    [SerializeField] private Button button;
    [SerializeField] private RawImage reflectEffect;

    public NavHelpType type;
    private bool isBought = false;
    private bool isFree = false;
    private bool isActivated = false;

    /// <summary>
    /// True when the item is either bought or free.
    /// </summary>
    public bool IsActivated { 
        get { return IsBought || IsFree; }
    }

    public bool IsFree
    {
        get { return isFree; }
        set
        {
            isFree = value;
            // Free items cannot be clicked.
            button.interactable = !isFree;
            SetState();
            // Zero alpha hides the reflection until DisplayFreeAnim plays it.
            reflectEffect.color = new Color(1,1,1,0);
        }
    }

    public void DisplayFreeAnim()
    {
        if (isFree)
        {
            // Stopping the previous run prevents overlapping shines. An inactive object cannot
            // start a coroutine, so the reflection is simply hidden instead.
            StopAllCoroutines();
            if (isActiveAndEnabled)
            {
                // Started by name, so this string must match the coroutine method's name.
                StartCoroutine("freeAnim");
            } else
            {
                reflectEffect.color = new Color(1, 1, 1, 0);
            }
            
        }
    }

    System.Collections.IEnumerator freeAnim()
    {
        reflectEffect.color = new Color(1, 1, 1, 0);
        float timer = 0;
        bool sound = false;
        while (timer < 1)
        {
            // At a rate of 1.5 per second, each phase lasts about 0.67 seconds.
            timer += Time.deltaTime * 1.5f;
            float ratio = Transitions.getTransition(Transitions.Type.easeIn, timer);
            Rect ret = reflectEffect.uvRect;
            // The first phase slides the UV x from 0.2 to 0, narrows the width from 2 to 1 and
            // fades in. The sound plays once, after the halfway point.
            ret.x = Mathf.Lerp(0.2f, 0, ratio);
            ret.width = Mathf.Lerp(2, 1, ratio);
            reflectEffect.uvRect = ret;
            reflectEffect.color = new Color(1, 1, 1, ratio);

            if (timer > 0.5f && !sound)
            {
                sound = true;
                Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Shiny);    
            }

            yield return null;
        }

        timer = 0;

        while (timer < 1)
        {
            timer += Time.deltaTime * 1.5f;
            float ratio = Transitions.getTransition(Transitions.Type.easeOut, timer);
            Rect ret = reflectEffect.uvRect;
            // The second phase slides x on to −0.3 while fading out, leaving the width at 1.
            ret.x = Mathf.Lerp(0, -0.3f, ratio);
            reflectEffect.uvRect = ret;
            reflectEffect.color = new Color(1, 1, 1, (1 - ratio));
            yield return null;
        }

        reflectEffect.color = new Color(1, 1, 1, 0);
        yield return null;
    }

    public bool IsBought {
        get { return isBought; }
        set
        {
            isBought = value;
            SetState();
        }
    }

    public void SetState()
    {
        // The free state takes precedence over bought and shows top-bought with bottom-given.
        // Bought and free both register the helper, while available removes it.
        if (!IsFree)
        {
            if (!IsBought)
            {
                topBought.SetActive(false);
                topAvailable.SetActive(true);
                botBought.SetActive(false);
                botAvailable.SetActive(true);
                botGiven.SetActive(false);
                Singleton<NavigationHelpManager>.Instance.RemoveHelper(type);
            }
            else if (IsBought)
            {
                topBought.SetActive(true);
                topAvailable.SetActive(false);
                botBought.SetActive(true);
                botAvailable.SetActive(false);
                botGiven.SetActive(false);
                Singleton<NavigationHelpManager>.Instance.AddHelper(type);
            }
        } else
        {
            topBought.SetActive(true);
            topAvailable.SetActive(false);
            botBought.SetActive(false);
            botAvailable.SetActive(false);
            botGiven.SetActive(true);
            Singleton<NavigationHelpManager>.Instance.AddHelper(type);
        }
    }
}
