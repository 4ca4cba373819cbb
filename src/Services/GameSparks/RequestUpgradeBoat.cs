/*
 * Builds the Boat_upgrade request, sending a boat id and two enum choices as attributes through
 * RequestBase with a zero float argument.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestUpgradeBoat : RequestBase<ResponseUpgradeBoat>
    {                
        public RequestUpgradeBoat(Action<ResponseUpgradeBoat> callback, Action<ResponseUpgradeBoat> RCErrorHandler = null, Action<ResponseUpgradeBoat> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Boat_upgrade", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

        /// <summary>
        /// The enums are sent as their ToString names under the keys type and characteristic.
        /// Renaming a member of UpgradeAction or UpgradeLevelType therefore changes the string
        /// sent, and a value that matches no member is sent as its digits.
        /// </summary>
        public static RequestUpgradeBoat Call(Action<ResponseUpgradeBoat> callback, int boatId, UpgradeAction upgradeAction, UpgradeLevelType levelType, Action<ResponseUpgradeBoat> RCErrorHandler = null, Action<ResponseUpgradeBoat> GSErrorHandler = null)
        {
            return new RequestUpgradeBoat(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("boatId", boatId),new GameSparksAttribute("type", upgradeAction.ToString()),new GameSparksAttribute("characteristic", levelType.ToString()));
        }
    }
}
