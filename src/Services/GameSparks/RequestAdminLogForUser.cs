/*
 * Builds a GameSparks request keyed "Admin_LogForUser" whose attributes carry a log source, a
 * message and a level.
 */
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestAdminLogForUser : RequestBase<ResponseAdminLogForUser>
    {

        public RequestAdminLogForUser(System.Action<ResponseAdminLogForUser> callback, System.Action<ResponseAdminLogForUser> RCErrorHandler = null, System.Action<ResponseAdminLogForUser> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Admin_LogForUser", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        /// <summary>
        /// Call wraps the three values as named attributes for the constructor. Level defaults to
        /// "info" and msg to an empty string, and error handlers left out are passed to the base as
        /// null.
        /// </summary>
        public static RequestAdminLogForUser Call(System.Action<ResponseAdminLogForUser> callback, string source, string level = "info", string msg = "", System.Action<ResponseAdminLogForUser> RCErrorHandler = null, System.Action<ResponseAdminLogForUser> GSErrorHandler = null)
        {
            return new RequestAdminLogForUser(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("source", source), new GameSparksAttribute("msg", msg), new GameSparksAttribute("level", level));
        }
    }
}
