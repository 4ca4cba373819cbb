/*
 * Lists the users in a game room through the "Game_GetRaceUsers" event. Call sends the room name
 * under the key "serverRoomName", which differs from the parameter name roomName. The callback and
 * error handlers go unchanged to the base constructor, whose third argument is 0.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	public class RequestGetUsersInRoom : RequestBase<ResponseGetUsersInRoom>
    {

        #region PUBLIC_FUNCTIONS

        public RequestGetUsersInRoom(Action<ResponseGetUsersInRoom> callback, Action<ResponseGetUsersInRoom> RCErrorHandler = null, 
	        Action<ResponseGetUsersInRoom> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
	        base("Game_GetRaceUsers", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
	    { }

	    public static RequestGetUsersInRoom Call(Action<ResponseGetUsersInRoom> callback, string roomName, Action<ResponseGetUsersInRoom> RCErrorHandler = null,
		    Action<ResponseGetUsersInRoom> GSErrorHandler = null)
	    {
		    {
			    return new RequestGetUsersInRoom(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
				    new GameSparksAttribute("serverRoomName", roomName)
			    });
		    }
	    }

        #endregion
    }
}
