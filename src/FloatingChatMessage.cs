/*
 * Shows a short text or emoji bubble over another user's boat, in screen space, for a limited
 * time. The static Set loads and instantiates the prefab and hands off to Setup. Setup finds the
 * emitter's boat and registers the instance in the static Collection by emitter id, destroying any
 * earlier bubble from that emitter. It then parents the bubble under a given or tagged holder and
 * fills the text or the image. Each Update counts down the lifetime, places the bubble over the
 * boat with FollowWorldTransform and scales it by camera zoom. The bubble destroys itself when
 * time runs out or when the boat or canvas is gone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FloatingChatMessage : MonoBehaviour
{
	/// <summary>
	/// Keeps one live bubble per emitter id; Setup replaces an existing entry.
	/// </summary>
	public static Dictionary<int, FloatingChatMessage> Collection = new Dictionary<int, FloatingChatMessage>();
    
	[SerializeField] private TextMeshProUGUI m_label;
	[SerializeField] private Image m_emojiImage;
	[SerializeField] private float m_lifeTimeS;

	[SerializeField] private Transform m_followedTransform;
        
	private RectTransform m_rectTransform;
	private PlayerCameraController m_cameraController;
        
	private float m_remainingTimeS;

	// cache
	private RectTransform m_canvasRect;
	private CanvasRatioScaler m_canvasRatioScaler;
        
	[SerializeField] private Vector3 m_offsetPosFreeLook = Vector3.zero;
	[SerializeField] private Vector3 m_offsetPosTopDown = Vector3.zero;
	[SerializeField] private Vector2 m_scaleFromTo = new Vector2(0.5f, 1.5f);

	/// <summary>
	/// Messages from the local user are ignored, so nothing floats over the player's own boat. It
	/// returns true once the component is found, even if Setup then destroys the instance because
	/// the camera, lifetime or boat is missing.
	/// </summary>
	public static bool Set(int emmiterId, string localizedMessage, Sprite emojiSprite, RectTransform parent = null, float lifeTimeS = float.NaN)
	{
		if (Singleton<UsersManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser != null && emmiterId == Singleton<UsersManager>.Instance.LocalUser.Id)
		{
			return false;
		}

		var floatingChatPrefab = Resources.Load("Prefabs/Chat/FloatingChatMessage") as GameObject;
		if (floatingChatPrefab == null)
		{
			return false;
		}

		// The prefab variable is reused for the clone, so the Destroy below removes the instance
		// and not the loaded asset.
		floatingChatPrefab = Instantiate<GameObject>(floatingChatPrefab);
		var floatingChatMessage = floatingChatPrefab.GetComponent<FloatingChatMessage>();
        
		if (floatingChatMessage == null)
		{
			if (floatingChatPrefab != null)
				Destroy(floatingChatPrefab);

			return false;
		}
        
		floatingChatMessage.Setup(emmiterId, localizedMessage, emojiSprite, parent, lifeTimeS);

		return true;
	}
    
    private void Start()
    {
	    m_rectTransform = GetComponent<RectTransform>();
    }
    
    private void Update()
    {
	    if (gameObject == null)
	    {
		    return;
	    }

	    // The countdown happens inside the condition, so time only decreases while the followed
	    // transform still exists.
	    if (m_followedTransform == null || (m_remainingTimeS -= Time.deltaTime) <= 0)
	    {
		    Destroy(gameObject);
		    return;
	    }

	    var canvas = GetComponentInParent<Canvas>();
	    if (canvas == null)
	    {
		    Destroy(gameObject);
		    return;
	    }

	    // The canvas rect and ratio scaler are fetched once, on the first frame a parent canvas is
	    // found, and reused afterwards.
	    if (m_canvasRect == null)
	    {
		    m_canvasRect = canvas.GetComponent<RectTransform>();
		    m_canvasRatioScaler = GetComponentInParent<CanvasRatioScaler>();
	    }

	    var worldPos = m_followedTransform.position;
	    float scale = 1;
	    var offset = Vector3.zero;
	    if (m_cameraController != null)
	    {
		    if (!m_cameraController.IsUsingCameraTopDown)
		    {
			    offset = m_offsetPosFreeLook;
			    // Lerp runs from y to x. Zoom 0 gives m_scaleFromTo.y (1.5 by default) and zoom 1
			    // gives x (0.5), so the bubble shrinks as zoom rises. Mathf.Lerp clamps zoom
			    // values outside 0 to 1.
			    scale = Mathf.Lerp(m_scaleFromTo.y, m_scaleFromTo.x, m_cameraController.ZoomValue);
		    }
		    else
		    {
			    offset = m_offsetPosTopDown;
			    scale = Mathf.Lerp(m_scaleFromTo.y, m_scaleFromTo.x, m_cameraController.ZoomValue);
		    }
	    }

	    // With no camera controller the offset stays zero and the scale stays 1.
	    m_rectTransform.FollowWorldTransform(worldPos + offset, m_canvasRatioScaler != null ? (Vector3)m_canvasRatioScaler.CenterOffset : Vector3.zero, m_canvasRect.sizeDelta, scale);
    }

    public void Setup(int emitterId, string localizedMessage, Sprite emojiSprite, RectTransform parent = null, float lifeTimeS = float.NaN)
    {
	    // Deactivated first so a half-configured bubble is not shown or updated. Every early exit
	    // destroys it, and only a complete setup activates it again.
	    gameObject.SetActive(false);
	    
	    // 3d pos
	    m_cameraController = Singleton<PlayerCameraController>.Instance;
	    if (m_cameraController == null)
	    {
		    Destroy(gameObject);
		    return;
	    }

	    // NaN keeps the serialized lifetime; any other value replaces it, and a result of zero or
	    // less destroys the bubble.
	    if (!float.IsNaN(lifeTimeS))
	    {
		    m_lifeTimeS = lifeTimeS;
	    }

	    if (m_lifeTimeS <= 0)
	    {
		    Destroy(gameObject);
		    return;
	    }

	    m_remainingTimeS = m_lifeTimeS;
	    
	    var usersManager = Singleton<UsersManager>.Instance;
	    var user = usersManager != null ? usersManager.GetUserById(emitterId, false) : null;
	    if (user == null || user.BoatData == null || user.BoatData.BoatObject == null || user.BoatData.BoatObject.gameObject == null)
	    {
		    Destroy(gameObject);
		    return;
	    }

	    m_followedTransform = user.BoatData.BoatObject.gameObject.transform;
        
	    // An older bubble from the same emitter is removed and destroyed, so the Add below never
	    // meets a duplicate key.
	    if (Collection.TryGetValue(emitterId, out var previousChat))
	    {
		    Collection.Remove(emitterId);
		    if (previousChat != null && previousChat.gameObject != null)
		    {
			    Destroy(previousChat.gameObject);
		    }
	    }
	    
	    Collection.Add(emitterId, this);
	    
	    if (parent == null)
	    {
		    // With no parent given, the first child of the object tagged FloatingChatMessages is
		    // used. If there is none, the bubble stays unparented.
		    var holder = GameObject.FindGameObjectWithTag("FloatingChatMessages");
		    if (holder != null && holder.transform.childCount > 0)
		    {
			    parent = holder.transform.GetChild(0).GetComponent<RectTransform>();
		    }
	    }

	    if (parent != null)
	    {
		    parent.localPosition = Vector3.zero;
		    GetComponent<RectTransform>().SetParent(parent, false);
	    }

	    // A null sprite selects text mode; otherwise the emoji is shown and the label is hidden
	    // and emptied.
	    if (emojiSprite == null)
	    {
		    m_label.gameObject.SetActive(true);
		    m_emojiImage.gameObject.SetActive(false);
		    m_label.text = localizedMessage;
		    m_emojiImage.sprite = null;
	    }
	    else
	    {
		    m_label.gameObject.SetActive(false);
		    m_emojiImage.gameObject.SetActive(true);
		    m_label.text = null;
		    m_emojiImage.sprite = emojiSprite;
	    }
	    
	    gameObject.SetActive(true);
    }
}
