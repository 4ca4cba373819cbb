using UnityEngine;

public class TopDownCamera : MonoBehaviour
{
    private Transform camTransform;

    [SerializeField]
    private float moveSpeed = 15.0f;

    [SerializeField]
    private float zoomSpeed = 20.0f;

    [SerializeField]
    private Vector2 zoomBounds = new Vector2(5, 150);

    private void Start()
    {
        // init camera transform
        camTransform = this.transform;
    }

    private void Update()
    {
        UpdateTranslation();
        UpdateZoom();
    }

    private void UpdateTranslation()
    {
        // translation
        // store Y and Z for reuse
        float vertical = Input.GetAxis("Vertical");
        float horizontal = Input.GetAxis("Horizontal");

        // init empty movement
        Vector3 movement = Vector3.zero;

        // add and apply vertical movement value
        movement += Vector3.up * vertical;

        // add and apply horizontal movement value
        movement += Vector3.right * horizontal;

        // transform
        camTransform.Translate(movement * moveSpeed * Time.deltaTime);
    }

    private void UpdateZoom()
    {
        // zoom
        if (Input.GetAxis("Mouse ScrollWheel") != 0f)
        {
            // scroll value
            float scroll = Input.GetAxis("Mouse ScrollWheel");

            // apply zoom
            float zoomPos = camTransform.position.y - (scroll * zoomSpeed * Time.deltaTime);
            // The height is clamped to zoomBounds; with the defaults, a result of 200 becomes 150
            // and 2 becomes 5.
            zoomPos = Mathf.Max(zoomPos, zoomBounds.x);
            zoomPos = Mathf.Min(zoomPos, zoomBounds.y);

            // position camera
            camTransform.position = new Vector3(camTransform.position.x, zoomPos, camTransform.position.z);
        }
    }
}
