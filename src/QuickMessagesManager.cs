/*
 * Queues quick chat messages and shows them one at a time on a fixed pool of ChatLogEntry widgets
 * that rotate through a chain of holder RectTransforms. AddNewEntry appends to a linked list. The
 * DisplayCoroutine started in OnEnable pops the oldest entry and writes it into the widget at
 * currentEntry. It then starts a MoveLevel animation for every widget, shifting each one holder
 * further along and wrapping the last back to the first. Spectator mode disables the whole object.
 */
using System;
using System.Collections;
using UI.SpriteClips;
using UnityEngine;

public class QuickMessagesManager : Singleton<QuickMessagesManager>
{
    
    /// <summary>
    /// Snapshot of one pushed message, held in the queue until the display loop reaches it.
    /// </summary>
    public struct PushedEntry
    {
        public string name;
        public string localizedMessage;
        public Sprite emojiSprite;
        public Color color;

        public PushedEntry(string _name, string _localizedMessage, Sprite _emojiSprite, Color  _color)
        {
            name = _name;
            localizedMessage = _localizedMessage;
            emojiSprite = _emojiSprite;
            color = _color;
        }
    }

    [SerializeField]
    private RectTransform[] messagesHolders;
    [SerializeField]
    private ChatLogEntry[] messages;
    [SerializeField]
    private float messageLifeS = 3f;

    /// <summary>
    /// FIFO queue: AddNewEntry appends at the end and DisplayCoroutine removes from the front. It
    /// is recreated in OnEnable, so entries still queued when the object is disabled are dropped.
    /// </summary>
    private System.Collections.Generic.LinkedList<PushedEntry> m_pushedMessages;
    
    /// <summary>
    /// Index of the widget that receives the next message; it cycles through messages, e.g. with 3
    /// widgets it goes 0, 1, 2, 0.
    /// </summary>
    private int currentEntry;

    private void OnEnable()
    {
        if (NetworkManager.IsSpectatorMode)
        {
            gameObject.SetActive(false);
            return;
        }
        StopAllCoroutines();
        m_pushedMessages = new System.Collections.Generic.LinkedList<PushedEntry>();
        for (int i = 0; i < messages.Length; i++)
        {
            messages[i].Alpha = 0;
        }
        StartCoroutine(DisplayCoroutine());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        for (int i = 0; i < messages.Length; i++)
        {
            messages[i].Alpha = 0;
        }
    }

    private IEnumerator DisplayCoroutine()
    {
        while (true)
        {
            if (m_pushedMessages.Count > 0)
            {
                DisplayNewEntry(m_pushedMessages.First.Value);
                m_pushedMessages.RemoveFirst();
                // This 1 s plus the 0.5 s below spaces messages at least 1.5 s apart; an empty
                // queue is polled every 0.5 s.
                yield return new WaitForSeconds(1f);
            }
            yield return new WaitForSeconds(.5f);
        }
        
    }

    public void AddNewEntry(string name, string localizedMessage, Sprite emojiSprite, Color color)
    {
        m_pushedMessages.AddLast(new PushedEntry(name, localizedMessage, emojiSprite, color));
    }

    public void DisplayNewEntry(PushedEntry entry)
    {
        messages[currentEntry].Setup(entry.name, entry.localizedMessage,entry.emojiSprite, entry.color);
        for(int i = 0; i < messages.Length; i++)
        {
            StartCoroutine(MoveLevel(messages[i]));
        }
        currentEntry = currentEntry + 1 > messages.Length - 1 ? 0 : currentEntry + 1;
    }

    IEnumerator MoveLevel(ChatLogEntry newEntry)
    {
        int parent = 0;
        Transform currentParent = newEntry.transform.parent;
        // A widget whose parent matches no holder keeps parent = 0 and is treated as being in the
        // first holder.
        for(int i = 0; i < messagesHolders.Length; i++)
        {
            if(messagesHolders[i].transform == currentParent)
            {
                parent = i;
            }
        }
        // With 4 holders, a widget in holder 2 is hidden as it moves to 3. One in 0 starts its
        // messageLifeS timer as it moves to 1. One in 3 wraps to 0 with neither call.
        if(parent == messagesHolders.Length - 2)//start to fade out
        {
            newEntry.OnForceHide();
        }
        else if(parent == 0)//start to fade in
        {
            newEntry.OnCreate(messageLifeS);
        }
        if (parent < messagesHolders.Length -1)
        {
            newEntry.transform.SetParent(messagesHolders[parent + 1]);
        }
        else
        {
            newEntry.transform.SetParent(messagesHolders[0]);
        }
        Vector2 posOrigin = newEntry.Rect.anchoredPosition;
        Vector2 posGoal = Vector2.zero;
        Vector2 scaleOrigin = newEntry.Rect.localScale;
        Vector2 scaleGoal = Vector2.one;

        // Eases from the widget's current anchored position and scale to zero and one inside its
        // new holder; timer grows by twice the frame time, so the move takes about 0.5 s.
        float timer = 0f;
        while(timer < 1f)
        {
            float ratio = Transitions.getTransition(Transitions.Type.easeOut, timer);
            newEntry.SetRect(Vector2.Lerp(posOrigin, posGoal, ratio), Vector2.Lerp(scaleOrigin, scaleGoal, ratio));
            timer += Time.deltaTime * 2;
            yield return null;
        }
        newEntry.SetRect(posGoal, scaleGoal);
        yield return null;
    }
}
