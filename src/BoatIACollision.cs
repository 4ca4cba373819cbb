/*
 * Builds trigger boxes attached to a boat and reports when another boat enters them. Setup parents
 * this object to the boat, places and sizes the box by Type, and stores a callback that
 * OnTriggerEnter invokes. The boat filter in OnTriggerEnter relies on the parenting done in Setup.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class BoatIACollision : MonoBehaviour
{
    #region DEFINE
    public enum Type
    {
        BOAT, // My BOAT
        IN_FRONT, // Trap and wall usually
        SIDE_RIGHT, // Big Invisible Wall starboard
        SIDE_LEFT, // Big Invisible Wall port
        AXIS_FRONT, // Trap on take wind
        AXIS_REAR, // Trap after take wind
    }
    #endregion

    public System.Action OnCollisionWithBoat = null; // for Event();

	#region MEMBERS
	BoxCollider m_boxCollider = null;
    #endregion

    #region METHODS
    void OnDestroy()
    {
        // Drops the callback so the destroyed trigger no longer refers to its subscriber.
        OnCollisionWithBoat = null;
    }

    public float RotationY { get { return this.transform.eulerAngles.y; } }

    /// <summary>
    /// A null boat logs an error and leaves the object unconfigured; a null callback keeps any
    /// callback already stored.
    /// </summary>
    public void Setup(Type type, GameObject boat, System.Action collisionCallback, float bassinSize = 50)
    {
        if (boat == null)
        {
            Debug.LogError("Setup for BoatIACollision need a gameobject as target");
            return;
        }

        name = GetType() + "_" + type.ToString();

        if (collisionCallback != null)
            OnCollisionWithBoat = collisionCallback;

        m_boxCollider = GetComponent<BoxCollider>();
        m_boxCollider.isTrigger = true;

        transform.parent = boat.transform;

        // The size is widened by √2, so the default 50 becomes about 70.7. The side walls then sit
        // about 35.4 along local z on either side, and the axis traps sit about 35.4 ahead of and
        // behind the boat on local x.
        bassinSize *= Mathf.Sqrt(2);
		
		switch (type) {

		// init by Copying BoatRace.Collider
		case Type.BOAT:
			{
				transform.localEulerAngles = Vector3.zero;
				transform.localPosition = Vector3.zero;
				transform.localScale = Vector3.one;
				// The boat itself must have a BoxCollider; this trigger copies its size under an
				// identity local transform.
				m_boxCollider.size = boat.GetComponent<BoxCollider>().size;
				break;
			}

		case Type.IN_FRONT:
			{
				transform.localEulerAngles = Vector3.zero;
				transform.localPosition = Vector3.right * 40;
				transform.localScale = Vector3.one;
				// Boxes other than BOAT have zero x size, making thin walls bassinSize long on
				// local z and 4 high; the AXIS types are rotated 90 degrees so that wall runs
				// across the boat's x axis.
				m_boxCollider.size = (Vector3.forward * bassinSize) + (Vector3.up*4);
                break;
			}

		case Type.SIDE_LEFT:
        {
			transform.localEulerAngles = Vector3.zero;
			transform.localPosition = (Vector3.forward * (bassinSize / 2)) + (Vector3.right * -7);
			transform.localScale = Vector3.one;
			m_boxCollider.size = (Vector3.forward * bassinSize) + (Vector3.up*4);
            break;
        }
        case Type.SIDE_RIGHT:
        {
			transform.localEulerAngles = Vector3.zero;
			transform.localPosition = (Vector3.forward * -(bassinSize / 2)) + (Vector3.right *-7);
			transform.localScale = Vector3.one;
			m_boxCollider.size = (Vector3.forward * bassinSize) + (Vector3.up*4);
            break;
        }
		case Type.AXIS_FRONT:
		{
			transform.localEulerAngles = Vector3.up * 90;
			transform.localPosition = Vector3.right * (bassinSize / 2);
			transform.localScale = Vector3.one;
			m_boxCollider.size = (Vector3.forward * bassinSize) + (Vector3.up * 4);
			break;
		}
		case Type.AXIS_REAR:
		{
			transform.localEulerAngles = Vector3.up * 90;
			transform.localPosition = Vector3.right * -(bassinSize / 2);
			transform.localScale = Vector3.one;
			m_boxCollider.size = (Vector3.forward * bassinSize) + (Vector3.up * 4);
			break;
		}
		}
    }
    #endregion

    #region OnTriggerEnter
    void OnTriggerEnter(Collider other)
    {
        // Skips anything without a Boat and any object with a BoatIACollision child, which
        // includes the boat these triggers are parented to.
        if (other == null || other.gameObject.GetComponent<Boat>() == null || other.gameObject.GetComponentInChildren<BoatIACollision>() != null)
            return;

        if (OnCollisionWithBoat != null)
            OnCollisionWithBoat();
    }
    #endregion
}
