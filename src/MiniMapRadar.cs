/*
 * While the left mouse button is held over hitTestCollider, converts the pointer position on the
 * render-target image into a point in the radar camera's frame and moves DBGMarker there. The
 * click becomes a 0 to 1 fraction of the rect, scaled by twice the camera's orthographic size,
 * with the image's vertical axis giving world x and its flipped horizontal axis giving world z.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniMapRadar : MonoBehaviour
{
    [SerializeField] Camera miniMapRadarCamera;

    [SerializeField] Collider2D hitTestCollider;

    [SerializeField] RectTransform renderTarget;

    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            var hit = Physics2D.OverlapPoint(Input.mousePosition);
            if (hitTestCollider == hit && renderTarget)
            {
                var worldClickPos = Vector3.zero;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(renderTarget, Input.mousePosition, null, out worldClickPos);

                var relativeClickPos = renderTarget.transform.InverseTransformPoint(worldClickPos);

                var image = renderTarget.GetComponent<RawImage>();

                if (image != null && image.texture != null)
                {
                    var currentPosPct = Vector3.zero;
                    // Adding 0.5 maps a centred pivot to 0..1: a click at the centre gives (0.5,
                    // 0.5), which with an orthographic size of 100 puts the marker at x 100, z
                    // 100.
                    currentPosPct.x = relativeClickPos.x / image.rectTransform.rect.width + 0.5f;
                    currentPosPct.y = relativeClickPos.y / image.rectTransform.rect.height + 0.5f;

                    var dbgLocalWorldPosMine = Vector3.zero;
                    dbgLocalWorldPosMine.z = (1f - currentPosPct.x) * miniMapRadarCamera.orthographicSize * 2f;
                    dbgLocalWorldPosMine.x = currentPosPct.y * miniMapRadarCamera.orthographicSize * 2f;

                    if (DBGMarker)
                    {
                        DBGMarker.position = dbgLocalWorldPosMine;
                    }
                }
            }
        }
    }
    public Transform DBGMarker;
}
