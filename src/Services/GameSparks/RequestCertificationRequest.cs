/*
 * Sends the "User_CertificationRequest" event with a user's name, description and optional social
 * and website fields as seven event attributes. Caching is off because the call rate is zero.
 * CertificationRequestFields groups the values, and its constructor turns empty optional fields
 * into null. The two Call overloads attach the same seven attribute keys in the same order, one
 * taking the struct and one taking loose strings.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

/// <summary>
/// Holds the values for a certification request; the first name, last name and description are
/// stored exactly as given.
/// </summary>
public struct CertificationRequestFields
{
    public string FirstName;
    public string LastName;
    public string Description;
    public string Facebook_url;
    public string Tweet_name;
    public string Instagram_tag;
    public string Website_url;

    public CertificationRequestFields(string firstName, string lastName, string description, string facebook_url = null, string tweet_name = null, string instagram_tag = null, string website_url = null)
    {
        FirstName = firstName;
        LastName = lastName;
        Description = description;
        // Empty optional strings become null, so "" and null reach the request the same way when
        // this struct is used.
        Facebook_url = string.IsNullOrEmpty(facebook_url) ? null : facebook_url;
        Tweet_name = string.IsNullOrEmpty(tweet_name) ? null : tweet_name;
        Instagram_tag = string.IsNullOrEmpty(instagram_tag) ? null : instagram_tag;
        Website_url = string.IsNullOrEmpty(website_url) ? null : website_url;
    }
}

namespace Services.GameSparks
{
    public class RequestCertificationRequest : RequestBase<ResponseCertificationRequest>
    {
        public RequestCertificationRequest(Action<ResponseCertificationRequest> callback, Action<ResponseCertificationRequest> RCErrorHandler = null, Action<ResponseCertificationRequest> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("User_CertificationRequest", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        /// <summary>
        /// Sends the struct's values, which already have empty optional fields turned into null.
        /// </summary>
        public static RequestCertificationRequest Call(Action<ResponseCertificationRequest> callback, CertificationRequestFields requestFields, Action<ResponseCertificationRequest> RCErrorHandler = null, Action<ResponseCertificationRequest> GSErrorHandler = null)
        {
            return new RequestCertificationRequest(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("firstname", requestFields.FirstName),
                new GameSparksAttribute("lastname", requestFields.LastName),
                new GameSparksAttribute("description", requestFields.Description),
                new GameSparksAttribute("facebook_url", requestFields.Facebook_url),
                new GameSparksAttribute("tweet_name", requestFields.Tweet_name),
                new GameSparksAttribute("instagram_tag", requestFields.Instagram_tag),
                new GameSparksAttribute("website_url", requestFields.Website_url)
            );
        }

        /// <summary>
        /// Passes its strings as given; unlike the struct path, an empty optional string is not
        /// turned into null here.
        /// </summary>
        public static RequestCertificationRequest Call(Action<ResponseCertificationRequest> callback, string firstName, string lastName, string description, string facebook_url = null, string tweet_name  = null, string instagram_tag = null, string website_url = null, Action<ResponseCertificationRequest> RCErrorHandler = null, Action<ResponseCertificationRequest> GSErrorHandler = null)
        {
            return new RequestCertificationRequest(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("firstname", firstName),
                new GameSparksAttribute("lastname", lastName),
                new GameSparksAttribute("description", description),
                new GameSparksAttribute("facebook_url", facebook_url),
                new GameSparksAttribute("tweet_name", tweet_name),
                new GameSparksAttribute("instagram_tag", instagram_tag),
                new GameSparksAttribute("website_url", website_url)
            );
        }
    }
}
