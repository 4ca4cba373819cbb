/*
 * Keyboard navigation for a form, active only while the validation button is active. Tab moves the
 * selection to the selectable below the current one, and Return or keypad Enter presses the
 * validation button if it is interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class FormNavigation : MonoBehaviour
{
    [SerializeField]
    private Button validationButton;
    private EventSystem system;

    private void Start()
    {
        system = EventSystem.current;
    }

    private void Update()
    {
        if(validationButton == null || !validationButton.IsActive())
		    return;

		if (Input.GetKeyDown(KeyCode.Tab))
        {
            GameObject current = system.currentSelectedGameObject;
            Selectable next = null;
            if (current == null)
            {
                // With nothing selected, Tab starts at the first Selectable found on this object
                // or its children.
                next = this.gameObject.GetComponentInChildren<Selectable>();
            }
            else
            {
                next = current.GetComponent<Selectable>().FindSelectableOnDown();
            }
            if (next != null)
            {
                TMP_InputField inputfield = next.GetComponent<TMP_InputField>();
                if (inputfield != null)
                {
                    // A synthetic pointer click is sent to an input field so it reacts as if
                    // clicked, not merely selected.
                    inputfield.OnPointerClick(new PointerEventData(system));  
                }

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (validationButton != null && validationButton.interactable)
            {
                validationButton.onClick.Invoke();
            }
        }
    }
}
