/*
 * Runs in edit mode as well as play mode to rebuild a penalty situation from a JSON report pasted
 * into the inspector. The report is parsed at start and again whenever the deserializeReport box
 * is ticked; the box resets itself after one rebuild. Parsing places the penalized boat, the
 * windsock, the buoys and the nearby boats, using the Boat components under boatPool.
 */
namespace AlvaRen
{
    using UnityEngine;

    [ExecuteInEditMode]
    public class DebugPenalties : MonoBehaviour
    {
        [SerializeField]
        private Transform boatPool;

        [SerializeField]
        private bool deserializeReport;
        
        [SerializeField]
        [Multiline]
        private string penaltySummary;
        
        private PenaltyReport report;
        private Boat[] boats;

        private void Start()
        {
            this.DeserializeReport();
        }

        private void DeserializeReport()
        {
            if (!string.IsNullOrEmpty(this.penaltySummary))
            {
                // JsonUtility maps the summary's fields onto PenaltyReport. Nothing happens when
                // the summary is empty.
                this.report = JsonUtility.FromJson<PenaltyReport>(this.penaltySummary);

                if (this.boatPool != null)
                {
                    // Includes inactive children, so boats hidden by an earlier rebuild can be
                    // reused. The first boat found always receives the penalized state.
                    this.boats = this.boatPool.GetComponentsInChildren<Boat>(true);

                    if (this.boats != null && this.boats.Length > 0)
                    {
                        this.report.penalizedBoatState.ApplyToGameObject(this.boats[0]);
                        this.boats[0].gameObject.SetActive(true);

                        Windsock windsock = GameObject.FindObjectOfType<Windsock>();
                        if (windsock != null)
                        {
                            Vector3 windsockPosition = this.boats[0].transform.position;
                            // Places the windsock above the penalized boat at height 2 and turns
                            // it to the report's twd around the vertical axis.
                            windsockPosition.y = 2.0f;

                            windsock.transform.position = windsockPosition;
                            windsock.transform.rotation = Quaternion.Euler(0.0f, this.report.penalizedBoatState.twd, 0.0f);
                        }

                        Buoy[] buoys = GameObject.FindObjectsOfType<Buoy>();
                        for (int i = 0; i < buoys.Length; ++i)
                        {
                            // Every buoy is first reset to the origin. Buoys beyond the report's
                            // list stay there, while the first ones take report positions, with
                            // the 2D y mapped to world z.
                            buoys[i].gameObject.transform.position = Vector3.zero;
                        
                            if (this.report.nextBouysPosition.Length > i)
                            {
                                Vector2 buoyPosition = this.report.nextBouysPosition[i];
                                buoys[i].transform.position = new Vector3(buoyPosition.x, 0.0f, buoyPosition.y);
                                buoys[i].CircleRadius = this.report.bouyCircleRadius;
                            }
                        }

                        for (int i = 1; i < this.boats.Length; ++i)
                        {
                            // Boat i takes near state i - 1. For example, with five boats and two
                            // near states, boats 1 and 2 are shown and boats 3 and 4 are hidden.
                            int stateId = i - 1;
                            if (stateId < this.report.nearPenalizedBoatStates.Length)
                            {
                                PenaltyBoatState state = this.report.nearPenalizedBoatStates[stateId];
                                state.ApplyToGameObject(this.boats[i]);
                                this.boats[i].gameObject.SetActive(true);
                            }
                            else
                            {
                                this.boats[i].gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }

        private void Update()
        {
            if (this.deserializeReport)
            {
                this.DeserializeReport();
                this.deserializeReport = false;
            }
        }
    }
}
