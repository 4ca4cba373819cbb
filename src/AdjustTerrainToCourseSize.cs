/*
 * Waits in Update until the gameplay level config exists, then moves this object once by (course
 * size − referenceCoordinates) on X and Z. For example, a size of 1200 with the default 1000
 * shifts it by +200 on each axis.
 */
using UnityEngine;

public class AdjustTerrainToCourseSize : MonoBehaviour
{
    private bool init;

    public Vector3 referenceCoordinates = new Vector3(1000f, 0f, 1000f);

    void Update()
    {
        if (!init && Singleton<GameplayManager>.Instance.LevelConfig != null)
        {
            OffsetTerrain(Singleton<GameplayManager>.Instance.LevelConfig.Course.Size);
            init = true;
        }
    }

    private void OffsetTerrain(float courseSize)
    {
        var offset = new Vector3(courseSize, 0f, courseSize);
        transform.position += (offset - referenceCoordinates);
    }
}
