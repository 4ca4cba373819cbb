/*
 * Sends the "Duel_ChallengePlayer" event for a target player with a zero call rate, so nothing is
 * cached.
 */
using System;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestDuelChallengePlayer : RequestBase<ResponseDuelChallengePlayer>
    {
        public RequestDuelChallengePlayer(Action<ResponseDuelChallengePlayer> callback, Action<ResponseDuelChallengePlayer> RCErrorHandler = null, Action<ResponseDuelChallengePlayer> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Duel_ChallengePlayer", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        /// <summary>
        /// The target goes out as the "userId" event attribute; it is separate from the caller's
        /// own user id, which _Init appends to the event key.
        /// </summary>
        public static RequestDuelChallengePlayer Call(Action<ResponseDuelChallengePlayer> callback, string userId, Action<ResponseDuelChallengePlayer> RCErrorHandler = null, Action<ResponseDuelChallengePlayer> GSErrorHandler = null)
        {
            return new RequestDuelChallengePlayer(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("userId", userId)
            );
        }
    }
}
