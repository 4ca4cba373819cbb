using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls the banner from +born to -born horizontally, then jumps back. With speed 0.05, one pass
/// of val from 1 to -1 takes 40 s.
/// </summary>
public class NewsBannerAnim : MonoBehaviour
{
    float val;
    RectTransform rect;
    public float speed = 0.05f;
    public float born = 2000f;   // Pour afficher ou non un titre dès qu'il sort de la bordure

    void Start()
    {
        
        val = 1;
        rect = GetComponent<RectTransform>();
    }

    void Update()
    {
        val -= Time.deltaTime*speed;
        if(val < -1)
        {
            val = 1;
        }
        rect.anchoredPosition = new Vector2(val * born, 0);
        
    }
}
