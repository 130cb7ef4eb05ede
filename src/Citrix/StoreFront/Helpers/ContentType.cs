/*
 * String constants for HTTP media types: the Citrix XML payloads for launch parameters, request
 * tokens, authentication and token responses, launch data and resources, plus the standard
 * URL-encoded form type.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.Helpers
{
    public class ContentType
    {
        public const string AppLaunchParams = "application/vnd.citrix.launchparams+xml";
        public const string AppRequestToken = "application/vnd.citrix.requesttoken+xml";
        public const string AppForm = "application/x-www-form-urlencoded";
        public const string AppAuthResponse = "application/vnd.citrix.authenticateresponse-1+xml";
        public const string AppRequestTokenResponse = "application/vnd.citrix.requesttokenresponse+xml";
        public const string AppLaunchData = "application/vnd.citrix.launchdata+xml";
        public const string AppResources = "application/vnd.citrix.resources+xml";
    }
}
