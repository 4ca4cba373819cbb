/*
 * Changes the player's display name and/or password with the SDK's ChangeUserDetailsRequest
 * instead of a log event. It uses the parameterless base constructor, so no event key or call rate
 * is set and _OnResponse never reads or writes the cache. The reply still passes through
 * _OnRequestCallback and _OnResponse, with RC error checking off.
 */
using System;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestChangeUserDetails : RequestBase<ResponseChangeUserDetails>
    {
        public const float CallRateS = 120f; // 2 min

        public RequestChangeUserDetails(Action<ResponseChangeUserDetails> callback, Action<ResponseChangeUserDetails> RCErrorHandler = null, Action<ResponseChangeUserDetails> GSErrorHandler = null, params GameSparksAttribute[] attributes)
        {
            m_shouldCheckRCErrors = false;
            m_callback = callback;
            m_GSErrorHandler = GSErrorHandler;
            m_RCErrorHandler = RCErrorHandler;

            ChangeUserDetailsRequest request = new ChangeUserDetailsRequest();

            int attributesCount = attributes != null ? attributes.Length : 0;
            for (int i = 0; i < attributesCount; ++i)
            {
                GameSparksAttribute attribute = attributes[i];
                // Keys are matched by exact, case-sensitive comparison; any other key is ignored.
                // A repeated key overwrites the earlier value on the request.
                if (attribute.Key == "Display_name")
                {
                    request.SetDisplayName(attribute.Value.ToString());
                }
                else if (attribute.Key == "Old_password")
                {
                    request.SetOldPassword(attribute.Value.ToString());
                }
                else if (attribute.Key == "New_password")
                {
                    request.SetNewPassword(attribute.Value.ToString());
                }
                else
                {
                }
            }

            request.Send(_OnRequestCallback);
        }

        public static RequestChangeUserDetails Call(Action<ResponseChangeUserDetails> callback, Action<ResponseChangeUserDetails> RCErrorHandler = null, Action<ResponseChangeUserDetails> GSErrorHandler = null, params GameSparksAttribute[] attributes)
        {
            return new RequestChangeUserDetails(callback, RCErrorHandler, GSErrorHandler, attributes);
        }
    }
}
