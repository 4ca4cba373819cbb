/*
 * Spawns batches of AttractedObject copies of a prefab and updates them every frame. Instances are
 * recycled through a static pool keyed by m_typeName, which every spawner with the same key
 * shares. Update runs DoUpdate on each moving object and returns finished ones to the pool, and
 * _SpawnOne reuses a pooled instance or instantiates a new one. Spawn clamps the count, then
 * either spawns a single object at once or starts a coroutine that spawns objects with random
 * delays; SpawnWithRatio and SpawnWithRatios first turn a ratio into a count. Start registers the
 * pool key that Update reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AttractedObjectSpawner : MonoBehaviour
{
    [SerializeField]
    private GameObject m_objectPrefab;
    /// <summary>
    /// Holds idle instances per type name. It is static, so the lists outlive any one spawner.
    /// </summary>
    private static Dictionary<string, List<AttractedObject>> Pool = new Dictionary<string, List<AttractedObject>>(); 
    /// <summary>
    /// The objects this spawner is currently animating.
    /// </summary>
    private List<AttractedObject> m_movingObjects = new List<AttractedObject>(); 
    [SerializeField]
    private Transform m_targetTransform;

    /// <summary>
    /// The sum of all delays in the latest batch, or 0 for a single spawn.
    /// </summary>
    private float m_totalDelayS;

    [SerializeField]
    private string m_parentTag;
    [SerializeField]
    private Transform m_parent;
    [SerializeField]
    private bool m_shouldApplyRelativeScale;
    [SerializeField]
    private float m_defaultAnimTimeS = 1.5f;
    /// <summary>
    /// The animation time used by the latest Spawn call.
    /// </summary>
    private float m_animTimeS = 1.5f;

    [SerializeField]
    private string m_typeName = "default";
    [SerializeField]
    private int m_minAmount = 3;
    [SerializeField]
    private int m_maxAmount = 50;
    [SerializeField]
    private bool m_shouldUpdateStartPosition = true;

    [SerializeField]
    private float m_distAtScale1 = 10f;

    public float AnimTimeS
    {
        get
        {
            return m_animTimeS;
        }
    }

    public float TotalDelayS
    {
        get
        {
            return m_totalDelayS;
        }
    }

    private void Start()
    {
        m_animTimeS = m_defaultAnimTimeS;
        m_totalDelayS = 0f;
        // Clones inherit the inactive state and the no-destroy flag, so arriving objects return to
        // the pool instead of being destroyed.
        m_objectPrefab.SetActive(false);

        var attracted = m_objectPrefab.GetComponent<AttractedObject>();
        attracted.ShouldDestroyOnArrived = false;

        if (!Pool.ContainsKey(m_typeName))
        {
            Pool.Add(m_typeName, new List<AttractedObject>());
        }
    }

    /// <summary>
    /// Hiding the objects fires their OnDisable, which resets them to Idle. Once this spawner
    /// updates again, their DoUpdate returns false and they are pooled.
    /// </summary>
    private void OnDisable()
    {
        foreach (var obj in m_movingObjects)
        {
            if (obj == null)
            {
                continue;
            }
            obj.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        var pool = Pool[m_typeName]; 
        // The --i after RemoveAt keeps the next element from being skipped.
        for (int i = 0; i < m_movingObjects.Count; i++)
        {
            var obj = m_movingObjects[i];
            if (!obj.DoUpdate())
            {
                m_movingObjects.RemoveAt(i);
                --i;

                pool.Add(obj);
            }
        }
    }

    /// <summary>
    /// Maps baseRatio within [minRatio, maxRatio] to 0..1, then shapes the result with the
    /// transition. For example, base 5, min 0, max 10 and linear give 0.5. A negative min becomes
    /// 0, and a max not above min becomes min + 1.
    /// </summary>
    public void SpawnWithRatios(
        float baseRatio,
        float maxRatio,
        float minRatio = 0f,
        Transitions.Type transitionType = Transitions.Type.linear,
        Vector2? rangeDelaySNullable = null,
        Vector3? startPositionNullable = null,
        float animTimeS = float.NaN,
        Vector2? minMaxAngleEjectionNullable = null,
        Vector2? minMaxAngleEjectionZNullable = null,
        float ejectionDist = 0.5f
    )
    {
        if (minRatio < 0f)
        {
            minRatio = 0f;
        }
        if (maxRatio <= minRatio)
        {
            maxRatio = minRatio + 1f;
        }

        baseRatio = Mathf.Clamp(baseRatio, minRatio, maxRatio);
        var t = (baseRatio - minRatio) / (maxRatio - minRatio);
        float ratio = Transitions.getTransition(
            transitionType,
            t
        );

        SpawnWithRatio(ratio, rangeDelaySNullable, startPositionNullable, animTimeS, minMaxAngleEjectionNullable, minMaxAngleEjectionZNullable, ejectionDist);
    }

    public void SpawnWithRatio(
        float ratio,
        Vector2? rangeDelaySNullable = null,
        Vector3? startPositionNullable = null,
        float animTimeS = float.NaN,
        Vector2? minMaxAngleEjectionNullable = null,
        Vector2? minMaxAngleEjectionZNullable = null,
        float ejectionDist = 0.5f
    )
    {
        ratio = Mathf.Clamp01(ratio);

        // With the default 3 and 50, a ratio of 0.5 gives floor(3 + 23.5) = 26.
        int amount = Mathf.FloorToInt(m_minAmount + ratio * (m_maxAmount - m_minAmount));
        Spawn(amount, rangeDelaySNullable, startPositionNullable, animTimeS, minMaxAngleEjectionNullable, minMaxAngleEjectionZNullable, ejectionDist);
    }

    public void Spawn(
        int amount,
        Vector2? rangeDelaySNullable = null,
        Vector3? startPositionNullable = null,
        float animTimeS = float.NaN,
        Vector2? minMaxAngleEjectionNullable = null,
        Vector2? minMaxAngleEjectionZNullable = null,
        float ejectionDist = 0.5f
    )
    {
        // An inactive spawner cannot start coroutines, so the call is ignored.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Cancels any pending batch; objects already launched keep moving.
        StopAllCoroutines();

        // With m_minAmount at 3, amounts of 0 or 1 become 3, so the single-object branch is
        // reached only when m_minAmount is 1 or less.
        amount = Mathf.Clamp(amount, m_minAmount, m_maxAmount);

        if (float.IsNaN(animTimeS))
        {
            animTimeS = m_defaultAnimTimeS;
        }
        m_animTimeS = animTimeS;

        // Repeats Start's registration in case Spawn runs before Start.
        if (!Pool.ContainsKey(m_typeName))
        {
            Pool.Add(m_typeName, new List<AttractedObject>());
        }

        _GetParent();

        if (amount == 1)
        {
            m_totalDelayS = 0f;
            _SpawnOne(startPositionNullable, animTimeS, minMaxAngleEjectionNullable, minMaxAngleEjectionZNullable, ejectionDist);
            return;
        }

        // By default each delay is drawn between 0 and 0.05 s.
        var rangeDelayS =
            rangeDelaySNullable != null ? rangeDelaySNullable.Value : new Vector2(0f, 0.05f);
        StartCoroutine(_SpawnMany(amount, rangeDelayS, startPositionNullable, animTimeS, minMaxAngleEjectionNullable, minMaxAngleEjectionZNullable, ejectionDist));
    }

    private void _SpawnOne(
        Vector3? startPositionNullable = null,
        float animTimeS = float.NaN,
        Vector2? minMaxAngleEjectionNullable = null,
        Vector2? minMaxAngleEjectionZNullable = null,
        float ejectionDist = 0.5f
    )
    {
        AttractedObject obj;
        GameObject go;
        var pool = Pool[m_typeName];
        // Drops entries whose objects have been destroyed.
        pool.RemoveAll(o => o == null);

        if (pool.Count == 0f)
        {
            go = Instantiate(m_objectPrefab);
            obj = go.GetComponent<AttractedObject>();
            if (m_parent != null)
            {
                // With worldPositionStays set to false, the local transform is kept under the new
                // parent.
                obj.transform.SetParent(m_parent, false);
            }
            obj.name = string.Format("AttractedObject_{0}", m_typeName);
        }
        else
        {
            obj = pool[0];
            go = obj.gameObject;
            pool.RemoveAt(0);
        }

        // Set before Spawn, because AttractedObject.Spawn reads this position as both its start
        // and the base of its ejection point.
        go.transform.position = startPositionNullable != null ? startPositionNullable.Value : transform.position;
        obj.Spawn(
            m_targetTransform,
            minMaxAngleEjectionNullable,
            minMaxAngleEjectionZNullable,
            animTimeS,
            ejectionDist,
            m_shouldUpdateStartPosition && startPositionNullable == null ? transform : null,
            m_shouldApplyRelativeScale ? m_distAtScale1 : float.NaN
        );
        m_movingObjects.Add(obj);
    }

    /// <summary>
    /// StartCoroutine runs this body up to the first yield, so m_totalDelayS and the first object
    /// exist before Spawn returns.
    /// </summary>
    private IEnumerator _SpawnMany(
        int amount,
        Vector2 rangeDelayS,
        Vector3? startPositionNullable,
        float animTimeS,
        Vector2? minMaxAngleEjectionNullable,
        Vector2? minMaxAngleEjectionZNullable,
        float ejectionDistRatio
    )
    {
        var delaysS = new float[amount];
        {
            float delayS;
            m_totalDelayS = 0f;

            for (int i = 0; i < amount; ++i)
            {
                delayS = Random.Range(rangeDelayS.x, rangeDelayS.y);
                delaysS[i] = delayS;
                m_totalDelayS += delayS;
            }
        }

        for (int i = 0; i < amount; ++i)
        {
            _SpawnOne(startPositionNullable, animTimeS, minMaxAngleEjectionNullable, minMaxAngleEjectionZNullable, ejectionDistRatio);

            var delayS = delaysS[i];
            // A delay shorter than the last frame time does not yield, so several objects can
            // appear in the same frame.
            if (delayS > Time.deltaTime)
            {
                yield return new WaitForSeconds(delayS);
            }
        }
    }

    /// <summary>
    /// Looks the parent up by tag only until one is found.
    /// </summary>
    private void _GetParent()
    {
        if (!string.IsNullOrEmpty(m_parentTag)
            && m_parent == null)
        {
            var parentGo = GameObject.FindGameObjectWithTag(m_parentTag);
            if (parentGo != null)
            {
                m_parent = parentGo.transform;
            }
        }
    }
}
