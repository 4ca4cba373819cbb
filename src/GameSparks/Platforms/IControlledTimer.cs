/*
 * Timer whose progress is driven by explicit Update calls with tick counts.
 */
using GameSparks.Core;

namespace GameSparks.Platforms {
    public interface IControlledTimer: IGameSparksTimer
    {
        void Update(long ticks);
    }
}
