/*
 * Caches the Image component on first access so subclasses can use it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageHelper : MonoBehaviour {
    private Image image;

    protected Image Image => image != null ? image : (image = GetComponent<Image>());

}
