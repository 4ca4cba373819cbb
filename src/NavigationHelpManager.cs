/*
 * Holds the local player's navigation helpers as a flag set and sizes laylines from it. The set
 * starts empty at Awake, InitHelpers replaces it, and AddHelper and RemoveHelper edit individual
 * flags.
 */
using UnityEngine;

public class NavigationHelpManager : Singleton<NavigationHelpManager>
    {
        NavHelpType currentPlayerHelpers;
        [SerializeField] [Multiline] string PlayerHelpersStr;

        #region Init

        const int defaultLaylineLength = 15;
        const int improvedLaylineLength = 120;
        const float improvedLaylineRatio = 0.85f;

        protected override void OnAwake()
        {
            InitHelpers(NavHelpType.NONE);
        }

        public void InitHelpers(NavHelpType playerHelpers)
        {
            currentPlayerHelpers = playerHelpers;
        }

        public bool HasNavHelper(NavHelpType helper)
        {
            // A combined argument returns true only when every one of its bits is set.
            return (currentPlayerHelpers & helper) == helper;
        }

        public void AddHelper(NavHelpType helper)
        {
            currentPlayerHelpers |= helper;
        }

        public void RemoveHelper(NavHelpType helper)
        {
            currentPlayerHelpers &= ~helper;
        }

        /// <summary>
        /// With LONG_LAYLINES, the length is the larger of 120 and floor(leg × 0.85). For example,
        /// a leg of 200 gives 170 and a leg of 100 gives 120. Without the helper, the length is 15.
        /// </summary>
        public int GetLaylineLength(float legLength)
        {
            var laylineLen = Mathf.Max(improvedLaylineLength, Mathf.FloorToInt(legLength * improvedLaylineRatio));
        return HasNavHelper(NavHelpType.LONG_LAYLINES)?laylineLen:defaultLaylineLength;
        }
        #endregion
}
