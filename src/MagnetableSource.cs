/*
 * Spawns Magnetable chunks at random points around its RectTransform and recycles them. SpawnMany
 * paces the spawns with delays. SpawnOne first tries to reactivate an inactive pooled chunk and
 * only instantiates a new one when none fits. New chunks are parented to this transform and kept
 * in the pool for reuse. Chunks with a negative weight use a separate prefab when one is set, and
 * that prefab's instances are tracked so the pool never hands a chunk of one kind to a request for
 * the other.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class MagnetableSource : MonoBehaviour
{

    [SerializeField] private Magnetable spawnedObject;
    [SerializeField] private Magnetable negativeSpawnedObject;
    /// <summary>
    /// Assigned in Start; chunks are parented to it.
    /// </summary>
    private RectTransform sourceTransform;

    [SerializeField] private float randomPositionRadius = 150f;
    [SerializeField, Range(0, 1)] private float minRadiusDistanceSpawn = 0.4f;

    [SerializeField] private float delayBeforeFirstSpawn = 0.1f;
    [SerializeField] private Vector2 delayBetweenSpawn = new Vector2(0.1f, 0.2f);

    private List<Magnetable> poolItems = new List<Magnetable>();
    /// <summary>
    /// Marks which pooled chunks came from the negative prefab.
    /// </summary>
    private HashSet<Magnetable> negativeItems = new HashSet<Magnetable>();

    /// <summary>
    /// Returns the name of the spawned prefab's layer, or null when no prefab is set.
    /// </summary>
    public string MagnetLayer
    {
        get
        {
            if (spawnedObject != null)
            {
                return LayerMask.LayerToName(spawnedObject.gameObject.layer);
            }
            return null;
        }
    }

    // Use this for initialization
    void Start()
    {
        sourceTransform = GetComponent<RectTransform>();
    }

    public void SpawnMagnetables(int nbWanted)
    {
        StartCoroutine(SpawnMany(nbWanted, new MagnetableAttributes()));
    }

    public IEnumerator SpawnMany(int nbSpawn, MagnetableAttributes attr)
	{
        // Timing is delayBeforeFirstSpawn, then after every spawn a random wait between
        // delayBetweenSpawn.x and .y, including after the last spawn.
        yield return new WaitForSeconds(delayBeforeFirstSpawn);
        for (int i = 0; i < nbSpawn; i++)
        {
            SpawnOne(attr);
            yield return new WaitForSeconds(Random.Range(delayBetweenSpawn.x, delayBetweenSpawn.y));
        }
	}

    public void SpawnOne(MagnetableAttributes attr)
    {
        if (spawnedObject == null)
            return;

        if (GetFromPool(attr))
            return;

        Magnetable chunk;
        // A negative weight without a negative prefab falls back to the normal prefab and is
        // pooled as a normal chunk.
        if (attr.weight < 0 && negativeSpawnedObject != null)
        {
            chunk = Instantiate(negativeSpawnedObject);
            negativeItems.Add(chunk);
        }
        else
        {
            chunk = Instantiate(spawnedObject);
        }
        chunk.transform.SetParent(sourceTransform);
        chunk.transform.localPosition = GetStartPosition();
        // The scale is reset so that parenting does not leave an inherited scale.
        chunk.transform.localScale = Vector3.one;
        chunk.Init(attr);
        poolItems.Add(chunk);
    }

    public bool GetFromPool(MagnetableAttributes attr)
    {
        foreach (Magnetable item in poolItems)
        {
            if (item == null)
                continue;

            // A chunk fits when it is inactive and its kind matches what SpawnOne would
            // instantiate for this weight, so a negative prefab instance is only reused for a
            // negative request when the negative prefab exists.
            if (item.gameObject.activeInHierarchy == false
                && negativeItems.Contains(item) == (attr.weight < 0 && negativeSpawnedObject != null))
            {
                item.transform.localPosition = GetStartPosition();
                item.Init(attr);
                item.gameObject.SetActive(true);
                return true;
            }
        }
        return false;
    }

    private Vector2 GetStartPosition()
    {
        // The result lies in a ring. With a radius of 150 and a minimum of 0.4, a sample at
        // magnitude 0.1 is pushed out to 0.4 and lands 60 units from the center, so every point is
        // 60 to 150 units away.
        var random = Random.insideUnitCircle;
        var magnitude = random.magnitude;
        if (magnitude < minRadiusDistanceSpawn)
        {
            random = random.normalized * minRadiusDistanceSpawn;
        }
        return random * randomPositionRadius;
    }
}
