/*
 * A spawned chunk that carries its attributes and reports to its target helper. It reports once it
 * touches the target's collider, or if it is disabled before that, so the target hears about
 * chunks that never arrived.
 */
using UnityEngine;

public class Magnetable : MonoBehaviour
{
    [SerializeField] private MagnetableAttributes attributes;
    private bool hasCollided;

    public MagnetableAttributes Attributes
    {
        get
        {
            return attributes;
        }
    }

    public void Init(MagnetableAttributes a)
    {
        attributes = a;
    }

    private void OnEnable()
    {
        // Reset here because pooled chunks are re-enabled and reused.
        hasCollided = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (attributes.target != null && other.gameObject == attributes.target.gameObject)
        {
            hasCollided = true;
            // If the helper then deactivates this chunk, OnDisable sees hasCollided and does not
            // report a second time.
            attributes.target.OnMagnetCollision(this);
        }        
    }

    public bool IsTarget(MagnetHelper mh)
    {
        bool ret = false;
        // True only when a target is set and it is the given helper.
        if(attributes.target != null && mh == attributes.target)
        {
            ret = true;
        }
        return ret;
    }

    private void OnDisable()
    {
        if(!hasCollided && attributes.target != null)
        {
            attributes.target.OnMagnetCollision(this);
        }
    }
}
