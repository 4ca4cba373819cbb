/*
 * Starts a magnet effect and collects the chunks it produces. Activate normalizes the chunk count,
 * then either starts a coroutine now or stores it to run on the next OnEnable if the object is
 * inactive. The coroutine switches on the linked effectors, tags a set of attributes with this
 * helper as target, waits for the source to become active, and lets the source spawn the chunks.
 * Each chunk reports back through OnMagnetCollision, which forwards its attributes to
 * OnMagnetCollisionDone. The effectors are on while this component is enabled and off while it is
 * disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(Collider2D))]
public class MagnetHelper : MonoBehaviour
{

    [SerializeField] private MagnetableSource source;
    [SerializeField] private Effector2D[] linkedEffectors;

    public Action<MagnetableAttributes> OnMagnetCollisionDone;

    /// <summary>
    /// Incremented per activation on this helper, so each batch of chunks gets its own id.
    /// </summary>
    private int groupId;

    /// <summary>
    /// Holds at most one pending activation; a second Activate while inactive replaces the first.
    /// </summary>
    private Action ActivateOnEnable;

    [SerializeField]
    private bool deactivateOnCollision = true;

    private void OnEnable()
    {
        ToggleEffector();
        if(ActivateOnEnable != null)
        {
            // Runs once and is cleared, so later re-enables do not spawn the batch again.
            ActivateOnEnable();
            ActivateOnEnable = null;
        }
    }

    public void Activate(int nbChunks, float weight, MagnetableSource newSource = null)
    {
        if (newSource != null)
        {
            source = newSource;
        }
        // A negative count moves the sign into the weight: Activate(-3, 2f) spawns 3 chunks of
        // weight -2, which the source may draw from its negative prefab.
        if (nbChunks < 0)
        {
            nbChunks *= -1;
            weight *= -1;
        }
        if (source != null && nbChunks > 0)
        {
            if (gameObject.activeInHierarchy)
            {                
                StartCoroutine(ActivateMagnet(nbChunks, weight));
            }
            else
            {
                ActivateOnEnable = () => { StartCoroutine(ActivateMagnet(nbChunks, weight)); };
            }
        }
    }

    private IEnumerator ActivateMagnet(int nbChunks, float chunkWeight)
    {
        ToggleEffector();
        if (source != null && nbChunks > 0)
        {
            MagnetableAttributes attributes = new MagnetableAttributes
            {
                id = groupId++,
                target = this,
                weight = chunkWeight
            };
            if(source == null)
            {
                yield return null;
            }
            while (!source.gameObject.activeInHierarchy)
            {
                yield return new WaitForEndOfFrame();
            }
            // The source's spawning runs as a coroutine on this helper, so deactivating this
            // object also stops the spawning.
            yield return StartCoroutine(source.SpawnMany(nbChunks, attributes));
        }
    }

    public void OnMagnetCollision(Magnetable magnetable)
    {
        // Chunks aimed at another helper are ignored.
        if (magnetable.Attributes.target != this)
            return;

        // Deactivating the chunk makes it inactive again, which makes it available for reuse by
        // the source's pool.
        if (deactivateOnCollision)
            magnetable.gameObject.SetActive(false);

        if (OnMagnetCollisionDone != null)
        {
            OnMagnetCollisionDone(magnetable.Attributes);
        }
    }

    private void ToggleEffector(bool isActive = true)
    {
        if (linkedEffectors != null)
        {
            foreach (var item in linkedEffectors)
            {
                item.gameObject.SetActive(isActive);
            }
        }
    }

    private void OnDisable()
    {
        ToggleEffector(false);
    }
}
