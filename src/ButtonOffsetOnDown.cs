/*
 * While the button is interactable, pressed and under the pointer at once, its child graphics are
 * shifted by a fixed offset to look pressed. Start puts four pointer entries into an EventTrigger
 * and records each direct child of the container with its starting anchored position. Each pointer
 * event updates one flag and then reapplies the offset relative to those recorded positions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class ButtonOffsetOnDown : MonoBehaviour
{
    /// <summary>
    /// Keeps the anchored position captured at creation, so offsets never accumulate. An origin of
    /// (10,0) with offset (4,-12) gives (14,-12), and a zero offset returns it to (10,0).
    /// </summary>
    public struct GraphicChild
    {
        RectTransform m_rectTransform;

        Vector2 m_origPosition;


        public GraphicChild(GameObject gameObject)
        {
            m_rectTransform = gameObject.GetComponent<RectTransform>();

            m_origPosition = m_rectTransform.anchoredPosition;
        }


        public void ApplyOffset(Vector2 offset)
        {
            m_rectTransform.anchoredPosition = m_origPosition + offset;
        }
    }


    [SerializeField]
    Vector2 m_offset = new Vector2(4f, -12f);

    [SerializeField]
    RectTransform m_containerRectTransform;


    Button m_button;

    List<GraphicChild> m_graphicChildren = new List<GraphicChild>();

    EventTrigger m_eventTrigger;

    bool m_isDown;
    bool m_isOver;


    void Start()
    {
        m_button = GetComponent<Button>();

        // Reuses any EventTrigger found on this object or its children, and clearing its triggers
        // removes any other entries configured on it.
        m_eventTrigger = gameObject.GetComponentInChildren<EventTrigger>();

        if (m_eventTrigger == null)
        {
            m_eventTrigger = gameObject.AddComponent<EventTrigger>();
        }

        m_eventTrigger.triggers.Clear();

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.callback.AddListener(_OnDown);
        entry.eventID = EventTriggerType.PointerDown;
        m_eventTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.callback.AddListener(_OnUp);
        entry.eventID = EventTriggerType.PointerUp;
        m_eventTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.callback.AddListener(_OnEnter);
        entry.eventID = EventTriggerType.PointerEnter;
        m_eventTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.callback.AddListener(_OnExit);
        entry.eventID = EventTriggerType.PointerExit;
        m_eventTrigger.triggers.Add(entry);

        // Without an assigned container, the button's own children are moved.
        if (m_containerRectTransform == null)
        {
            m_containerRectTransform = m_button.GetComponent<RectTransform>();
        }

        // Only direct children present at Start are captured; children added later never move.
        int childCount = m_containerRectTransform.childCount;

        for (int i = 0; i < childCount; ++i)
        {
            Transform child = m_containerRectTransform.GetChild(i);

            if (child == null)
            {
                continue;
            }

            GameObject gameObject = child.gameObject;

            if (gameObject == null)
            {
                continue;
            }

            m_graphicChildren.Add(new GraphicChild(gameObject));
        }
    }


    /// <summary>
    /// Resets both flags and returns the children to their recorded positions, so a button disabled
    /// mid-press does not stay shifted.
    /// </summary>
    void OnDisable()
    {
        m_isDown = false;
        m_isOver = false;

        _ApplyOffsetToChildren();
    }


    void _ApplyOffsetToChildren()
    {
        // All three conditions must hold. Dragging off while held clears m_isOver and restores the
        // graphics, and re-entering shifts them again.
        Vector2 offset = (m_button.interactable && m_isOver && m_isDown) ? m_offset : Vector2.zero;

        int count = m_graphicChildren != null ? m_graphicChildren.Count : 0;

        for (int i = 0; i < count; ++i)
        {
            m_graphicChildren[i].ApplyOffset(offset);
        }
    }


    void _OnUp(BaseEventData eventData)
    {
        m_isDown = false;

        _ApplyOffsetToChildren();
    }


    void _OnDown(BaseEventData eventData)
    {
        m_isDown = true;

        _ApplyOffsetToChildren();
    }


    void _OnEnter(BaseEventData eventData)
    {
        m_isOver = true;

        _ApplyOffsetToChildren();
    }


    void _OnExit(BaseEventData eventData)
    {
        m_isOver = false;

        _ApplyOffsetToChildren();
    }
}
