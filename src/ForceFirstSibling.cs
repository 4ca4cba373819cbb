/*
 * Each frame, moves this RectTransform back to sibling index 0 if anything has displaced it, so it
 * is drawn first among its siblings.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ForceFirstSibling : MonoBehaviour
{
    private RectTransform m_rectTransform;

    private void Start()
    {
        m_rectTransform = GetComponent<RectTransform>();
    }
    // Update is called once per frame
    void Update () {
		if (m_rectTransform.GetSiblingIndex() != 0) {
            m_rectTransform.SetAsFirstSibling();
        }
	}
}
