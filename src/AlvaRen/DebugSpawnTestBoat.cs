/*
 * Spawns spawnNumber test boats at random points on the plane around the world origin when
 * switched on, and destroys every boat it spawned when switched off.
 */
namespace AlvaRen
{
    using System.Collections.Generic;
    using UnityEngine;

    public class DebugSpawnTestBoat : DebugOption
    {
        [SerializeField]
        private TestBoat testBoatPrefab;

        [SerializeField]
        private float spawnRadius = 200.0f;

        [SerializeField]
        [Range(1, 64)]
        private int spawnNumber = 1;

        /// <summary>
        /// Holds every boat spawned since the last off; an off destroys and clears them all.
        /// </summary>
        private List<TestBoat> testBoats = new List<TestBoat>();

        protected override void OnSwitch(bool on)
        {
            base.OnSwitch(on);

            if (on)
            {
                if (this.testBoatPrefab != null)
                {
                    for (int i = 0; i < this.spawnNumber; ++i)
                    {
                        // A random direction times a random radius. insideUnitCircle already has a
                        // length of at most 1, so the distance never exceeds spawnRadius; for
                        // example, 0.5 × 120 places a boat 60 from the origin.
                        Vector2 diskPosition = Random.insideUnitCircle * Random.Range(0.0f, this.spawnRadius);
                        Quaternion rotation = Quaternion.identity;
                        rotation.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, Mathf.PI), 0.0f);
                        TestBoat testBoat = Instantiate(this.testBoatPrefab);
                        testBoat.transform.position = new Vector3(diskPosition.x, 0.0f, diskPosition.y);
                        testBoat.transform.rotation = rotation;
                        this.testBoats.Add(testBoat);
                    }
                }
            }
            else
            {
                foreach (TestBoat testBoat in testBoats)
                {
                    Destroy(testBoat.gameObject);
                }

                this.testBoats.Clear();
            }
        }
    }
}
