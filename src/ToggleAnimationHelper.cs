/*
 * Shows one descendant at a time, switching every delayInSeconds. The current one is chosen from
 * the global game clock, so the cycle does not restart when the object is re-enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ToggleAnimationHelper : MonoBehaviour
{
    [SerializeField, Range(1, 15)] int delayInSeconds;

    List<GameObject> children;

    int nbItems;

    int prevSeq;

    void Awake()
    {
        // GetComponentsInChildren searches all descendants, including inactive ones and
        // grandchildren, so every nested RectTransform becomes its own item in the cycle.
        RectTransform[] rtsChildren = GetComponentsInChildren<RectTransform>(true);
        children = new List<GameObject>();
        foreach (var rt in rtsChildren)
        {
            if (rt != transform)
            {
                rt.gameObject.SetActive(false);
                children.Add(rt.gameObject);
            }
        }
        nbItems = children.Count;
    }

    private void OnEnable()
    {
        // Every child is hidden in Awake, so the current one is shown here; with no
        // children the modulo divides by zero.
        int seq = Mathf.FloorToInt(Time.time / delayInSeconds) % nbItems; // sequence 
        for (int i = 0; i < nbItems; i++)
        {
            children[i].SetActive(i == seq);
        }
        prevSeq = seq;
    }

    void Update()
    {
        // With a delay of 3 and 4 items, Time.time 10 gives floor(3.33) % 4 = 3, and Time.time 12
        // wraps to item 0; children are toggled only when this index changes.
        int seq = Mathf.FloorToInt(Time.time / delayInSeconds) % nbItems; // sequence 
        if (seq != prevSeq)
        {
            for (int i = 0; i < nbItems; i++)
            {
                children[i].SetActive(i == seq);
            }
            prevSeq = seq;
        }
    }
}
