/*
 * Fetches a StoreFront resource list, authenticates against the server when it answers 401, then
 * requests ICA launch content for a resource and starts it as a local process. GetResources drives
 * authentication through GetToken, which may call itself and SendProtocolResponse. Along the way,
 * tokens go into the token repository and the service from the WWW-Authenticate header goes into
 * the service repository. GetICAContent later finds its Authorization token through those two
 * repositories by resource URL, so GetResources must have authenticated first for launch requests
 * to carry a token. Settings are read at call time, so Initialize should precede other calls.
 * GetToken may swap _currentOS, which then shapes protocol discovery and process start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using MideZa.Connectors.Model.Citrix.StoreFront.Entities;
using MideZa.Connectors.Model.Citrix.StoreFront.Helpers;
using MideZa.Connectors.Model.Citrix.StoreFront.Helpers.Interfaces;
using MideZa.Connectors.Model.Citrix.StoreFront.Interfaces;
using MideZa.Connectors.Model.Citrix.StoreFront.OS;
using MideZa.Connectors.Model.Citrix.StoreFront.OS.Factory;
using MideZa.Connectors.Model.Citrix.StoreFront.Repositories.Interfaces;
using MideZa.Connectors.Services.Errors;
using MideZa.Connectors.Services.Logging.Interfaces;

namespace MideZa.Connectors.Model.Citrix.StoreFront
{
    public class StoreFrontApi : IStoreFrontApi
    {
        private readonly IErrorHandler _errorHandler;
        private readonly ILogger _logger;
        private readonly ISpecificOSFactory _specificOSFactory;
        private readonly IWebHelper _webHelper;
        private readonly IDataParser _dataParser;
        private readonly ISerializer _serializer;
        /// <summary>
        /// The service repository maps a URL to a service id, and the token repository maps that id
        /// to a token; GetAuthToken chains the two lookups.
        /// </summary>
        private readonly ITokenRepository _tokenRepository;
        private readonly IServiceRepository _serviceRepository;
        /// <summary>
        /// Starts as the Windows implementation and is replaced by the Linux one when the first
        /// token POST returns null; LaunchICA and protocol discovery use whichever is current.
        /// </summary>
        private ISpecificOS _currentOS;
        /// <summary>
        /// A default Settings object until Initialize replaces it, so calls made before Initialize
        /// see default values.
        /// </summary>
        private Settings _settings;

        public event Action Authenticating;
        public event Action Authenticated;

        /// <summary>
        /// Accepts a server certificate only when the SSL stack reported no policy errors.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static bool SertificateValidator(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public StoreFrontApi(
            IErrorHandler errorHandler, 
            ILogger logger, 
            ISpecificOSFactory specificOSFactory,
            IWebHelper webHelper, 
            ITokenRepository tokenRepository, 
            IServiceRepository serviceRepository,
            IDataParser dataParser,
            ISerializer serializer)
        {
            _errorHandler = errorHandler;
            _logger = logger;
            _specificOSFactory = specificOSFactory;
            _webHelper = webHelper;
            _tokenRepository = tokenRepository;
            _serviceRepository = serviceRepository;
            _dataParser = dataParser;
            _serializer = serializer;
            // Windows is assumed until GetToken sees a null token response.
            _currentOS = _specificOSFactory.Create(SupportedOS.Windows);
            _settings = new Settings();

            // ServicePointManager is process-wide, so this affects every HttpWebRequest in the
            // process; the assignment limits the protocol set to TLS 1.2, and each constructed
            // instance adds the validator again.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback += SertificateValidator;
        }

        public void Initialize(Settings settings)
        {
            // Replaces the settings object wholesale; later calls read timeout, credentials and
            // protocol from it.
            _settings = settings;
        }

        protected virtual void OnAuthenticating()
        {
            Authenticating?.Invoke();
        }

        protected virtual void OnAuthenticated()
        {
            Authenticated?.Invoke();
        }

        public virtual List<AvailableResource> GetResources(string url)
        {
            var resourceUrl = GetResourceUrl(url);
            _logger.Log($"Connecting to resource URL '{resourceUrl}'..");
            // The first request sends no token and no content type; a 401 here is what starts
            // authentication.
            var urlResponse = _webHelper.SendRequestGet(resourceUrl, _settings.Timeout, null, null);

            if (urlResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                _logger.Log("Got 'Unauthorized' response, trying to authenticate");
                OnAuthenticating();
                // GetToken throws on most failures itself, but the null check below still guards
                // its result.
                var authToken = GetToken(urlResponse);

                if (authToken == null)
                {
                    _logger.Log("Error authenticating: wrong username or password, the https cert for the Storefront URL is not trusted or storefront is down. Try with HTTP if you are using HTTPS.");
                    throw _errorHandler.ThrowError(ResultCode.DataReceivingError, "authentication token");
                }

                // Math.Min keeps Substring in range, e.g. a 6-character token logs all 6
                // characters instead of throwing.
                var authTokenShort = authToken.Substring(0, Math.Min(authToken.Length, 10)); // force not to trim beyond the end of the authtoken string
                _logger.Log($"Getting resources again with the authentication token {authTokenShort}...");
                urlResponse = _webHelper.SendRequestGet(resourceUrl, _settings.Timeout, ContentType.AppResources, authToken);
            }
            // Checks whichever response is current, the unauthenticated one or the retry sent with
            // the token.
            if (urlResponse.StatusCode != HttpStatusCode.OK)
            {
                throw _errorHandler.ThrowError(ResultCode.WrongResponseError, urlResponse.StatusCode);
            }

            // Raised on any OK response, including when no authentication was needed.
            OnAuthenticated(); // we are authenticated nicely end logged in and everything
            _logger.Log("Reading resource data..");
            var xml = _webHelper.ReadDataFromStream(urlResponse);

            _logger.Log("Parsing resource data..");
            var resources = _dataParser.ParseResources(xml);
            _logger.Log($"Finished parsing received XML data. {resources.Count} resources were processed");
            return resources;
        }

        private string GetToken(WebResponse urlResponse)
        {
            _logger.Log("Getting token by received response");
            var wwwAuthenticateHeader = urlResponse.Headers["WWW-Authenticate"];
            if (string.IsNullOrEmpty(wwwAuthenticateHeader))
            {
                throw _errorHandler.ThrowError(ResultCode.NoRequiredDataInResponse, "WWW-Authenticate header", "GetToken response");
            }

            var authHeader = _dataParser.ParseAuthHeader(wwwAuthenticateHeader);
            if (authHeader == null)
            {
                throw _errorHandler.ThrowError(ResultCode.DataReceivingError, "Authentication data");
            }

            // The service is recorded before the token request so GetAuthToken can resolve it once
            // a token is stored.
            _serviceRepository.Add(authHeader, urlResponse.ResponseUri);
            // The token request asks for a one-hour lifetime; the same bytes are reused for every
            // later token POST in this call chain.
            var data = _serializer.GenerateTokenXml(authHeader.Realm, 
                authHeader.ServiceRootHint, 
                authHeader.ReqTokenTemplate, 
                new TimeSpan(1, 0, 0));

            var tokenResponse = _webHelper.SendRequestPost(authHeader.Location, 
                data, 
                null, 
                ContentType.AppRequestToken, 
                null);

            // A null response switches to the Linux helper, and execution continues to
            // GetProtocols with tokenResponse still null.
            if (tokenResponse == null)
            {
                _logger.Log("Looks like we are running under Linux, adapting.. (response was null)");
                _currentOS = _specificOSFactory.Create(SupportedOS.Linux);
            }
            else if (tokenResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                _logger.Log($"Got 'Unauthorized' status trying to get the token");
                // A 401 from the token endpoint is handled recursively: its own WWW-Authenticate
                // header yields a temporary token, which is then sent with the original request
                // data.
                var temporaryToken = GetToken(tokenResponse);
                _logger.Log($"Temporary token is created successfully");

                _logger.Log("Getting token by temorary token");
                tokenResponse = _webHelper.SendRequestPost(authHeader.Location,
                    data,
                    temporaryToken,
                    ContentType.AppRequestToken,
                    null);
                
                if (tokenResponse == null)
                {
                    throw _errorHandler.ThrowError(ResultCode.DataReceivingError, "token response");
                }

                var tokenDataAttempt2 = _webHelper.ReadDataFromStream(tokenResponse);
                var tokenAttempt2 = _dataParser.ParseToken(tokenDataAttempt2);
                // This branch returns the parsed token directly and skips protocol selection.
                _tokenRepository.Add(tokenAttempt2);

                return tokenAttempt2.Token;
            }
            else if (tokenResponse.StatusCode != HttpStatusCode.MultipleChoices)
            {
                throw _errorHandler.ThrowError(ResultCode.WrongResponseError, $"GetToken status code = '{tokenResponse.StatusCode}'");
            }

            var protocols = _currentOS.GetProtocols(_settings, tokenResponse);
            _logger.Log($"Got {protocols.Count} availiable protocol(s)");
            return SendProtocolResponse(protocols, data);
        }

        private string SendProtocolResponse(Dictionary<string, string> protocols, byte[] data)
        {
            _logger.Log("Sending protocol response");
            // Display mode lists the protocol names and stops the application by throwing
            // ApplicationExitException, so no token is ever returned.
            if (_settings.DisplayProtocols)
            {
                _logger.Log("Valid protocols for this StoreFront site:");
                foreach (var protocol in protocols.Keys)
                {
                    _logger.Log(protocol);
                }

                _logger.Log("Valid protocols have been displayed. Exitin the application...");
                throw new ApplicationExitException();
            }

            var activeProtocolName = GetActiveProtocol(protocols);
            var activeProtocolUrl = protocols[activeProtocolName];
            
            _logger.Log($"Using protocol '{activeProtocolName}' and URL '{activeProtocolUrl}' to get the token");

            // The protocol endpoint receives the same token request bytes that were first sent to
            // the token location.
            var protocolResponse = _webHelper.SendRequestPost(activeProtocolUrl, data, null, ContentType.AppRequestToken, null);
            if (protocolResponse == null) //..probably there was no connection (Exception), other response codes can be acceptable.
            {
                throw _errorHandler.ThrowError(ResultCode.DataReceivingError, "web response by active protocol");
            }

            var statusCode = protocolResponse.StatusCode;
            if (statusCode != HttpStatusCode.OK)
            {
                // redirect, conflict, notfound, etc, etc
                throw _errorHandler.ThrowError(ResultCode.WrongResponseError, $"Status '{statusCode}' was got from web response by active protocol");
            }

            var contentType = protocolResponse.ContentType;
            // StartsWith tolerates parameters appended to the content type, such as a charset.
            if (!contentType.StartsWith(ContentType.AppAuthResponse))
            {
                throw _errorHandler.ThrowError(ResultCode.UnexpectedValueError, contentType, "expected contentType value");
            }

            _logger.Log("Response is succesful. Start reading data");
            var dataForProtocol = _webHelper.ReadDataFromStream(protocolResponse);
            var formsData = _dataParser.ParseForms(dataForProtocol);
            // PostBack holds the path the filled-in form must be posted to; it is appended to the
            // site root below.
            if (!formsData.TryGetValue("PostBack", out var postBack))
            {
                throw _errorHandler.ThrowError(ResultCode.NoRequiredDataInResponse, "PostBack", "forms data");
            }

            // Credentials are merged into the parsed form fields, and the URL-encoded form then
            // replaces the token request bytes in data.
            AddCredentialsFromSettings(formsData);
            data = Encoding.UTF8.GetBytes(ConstructFormData(formsData));

            _logger.Log("Authenticating user credentials");
            var responseUri = protocolResponse.ResponseUri;
            // Removing AbsolutePath from AbsoluteUri leaves the scheme and host part, to which the
            // PostBack path is joined.
            var siteRoot = responseUri.AbsoluteUri.Replace(responseUri.AbsolutePath,"");
            var authenticationResponse = _webHelper.SendRequestPost(siteRoot + postBack,
                data, 
                null, 
                ContentType.AppForm, 
                null);

            if (authenticationResponse == null)
            {
                throw _errorHandler.ThrowError(ResultCode.DataReceivingError, "authentication response");
            }

            _logger.Log("Authentication response was received");
            var contentTypeAttempt2 = authenticationResponse.ContentType;

            // Getting the authentication form type back means the submitted credentials were not
            // accepted, so this check must run before the token-response check.
            if (contentTypeAttempt2.StartsWith(ContentType.AppAuthResponse)) // to be precise - AuthenticationResponseV1 - xml
            {
                throw _errorHandler.ThrowError(ResultCode.AuthenticationError);
            }

            if (!contentTypeAttempt2.StartsWith(ContentType.AppRequestTokenResponse))
            {
                throw _errorHandler.ThrowError(ResultCode.UnexpectedValueError, contentTypeAttempt2, $"authentication response. Expected: '{ContentType.AppRequestTokenResponse}'");
            }

            _logger.Log("Authentication OK, getting data");
            var tokenData = _webHelper.ReadDataFromStream(authenticationResponse);
            var token = _dataParser.ParseToken(tokenData);
            _tokenRepository.Add(token);
            return token.Token;
        }

        public virtual string GetICAContent(string icaAddress, string url)
        {
            _logger.Log("Preparing to request ICA content for the selected resource..");

            // Null here means all download attempts ended without success.
            var contentData = DownloadContent(icaAddress, url);
            if (contentData == null)
            {
                throw _errorHandler.ThrowError(ResultCode.DataReceivingError, "ICA content data");
            }

            return InsertCustomCommand(contentData);
        }

        private string DownloadContent(string icaAddress, string url)
        {
            var content = _serializer.GenerateIcaXml(_settings);
            if (content == null)
            {
                throw _errorHandler.ThrowError(ResultCode.DataReceivingError, "ica xml serialized data");
            }

            _logger.Log($"ICA data is generated, total size is {content.Length}");

            // Three attempts; the token is looked up again on each pass, so a token stored
            // meanwhile is used on the next try.
            for (var i = 1; i <= 3; i++)
            {
                _logger.Log($"Getting ICA content. Attempt #{i}...");
                // A null token sends the launch request without an Authorization value.
                var authToken = GetAuthToken(url);
                var icaResponse = _webHelper.SendRequestPost(icaAddress, 
                    content, 
                    authToken, 
                    ContentType.AppLaunchParams, 
                    ContentType.AppLaunchData);

                // A null response aborts at once rather than using up the remaining attempts.
                if (icaResponse == null )
                {
                    throw _errorHandler.ThrowError(ResultCode.WrongResponseError, "Cannot get ICA response");
                }

                var icaXmlData = GetIcaXmlData(icaResponse);
                switch (icaXmlData.Status)
                {
                    case IcaStatus.Success:
                        _logger.Log("ICA file content was received");
                        return icaXmlData.ICAContent;
                    // Retry switches later attempts to the server-supplied URL and waits
                    // RetryTimeout seconds, e.g. 5 becomes Thread.Sleep(5000); this still uses up
                    // one of the three attempts.
                    case IcaStatus.Retry:
                        icaAddress = icaXmlData.RetryUrl;
                        _logger.Log($"Received 'retry', retrying in {icaXmlData.RetryTimeout} seconds");
                        Thread.Sleep(icaXmlData.RetryTimeout * 1000);
                        break;
                    // Covers every other status, including the default IcaXmlData returned for a
                    // non-OK HTTP status, with a fixed 3-second pause.
                    default: 
                        _logger.Log($"ICA content status '{icaXmlData.Status}', failed to get ICA file content. Verify that XA/XD machines are registered in Citrix Studio. Will try again now.");
                        Thread.Sleep(3000);
                        break;
                }
            }
            // Reached only after the third attempt ends without Success; GetICAContent turns this
            // into an error.
            return null;
        }

        private IcaXmlData GetIcaXmlData(HttpWebResponse icaResponse)
        {
            _logger.Log("Received ICA content response.");
            if( icaResponse.StatusCode != HttpStatusCode.OK)
            { 
                _logger.Log($"Received HTTP status code is '{icaResponse.StatusCode}' with description '{icaResponse.StatusDescription}'");
                // A non-OK status returns a default IcaXmlData, which falls to the default branch
                // in DownloadContent and counts as a failed attempt instead of throwing; the unread
                // response is closed so that its connection is free for the next attempt.
                icaResponse.Close();
                return new IcaXmlData();
            }

            _logger.Log("Reading ICA content from stream");
            var xml = _webHelper.ReadDataFromStream(icaResponse);
            // An empty body throws instead of counting as a failed attempt.
            if (string.IsNullOrEmpty(xml))
            {
                throw _errorHandler.ThrowError(ResultCode.DataReceivingError, "ica responce data");
            }

            _logger.Log("Parsing ICA XML data");
            var icaXmlData = _dataParser.ParseICA(xml);
            if (icaXmlData == null)
            {
                throw _errorHandler.ThrowError(ResultCode.DataReceivingError, "ica deserialized data");
            }

            _logger.Log("Finished parsing ICA XML data received.");
            return icaXmlData;
        }

        public virtual System.Diagnostics.Process LaunchICA(string icaContent)
        {
            _logger.Log("Launching ICA file by retrieved content..");
            // A fresh GUID name gives each launch a distinct .ica file name.
            var fileName = Guid.NewGuid().ToString() + ".ica";
            // The OS helper decides the executable and arguments from settings, name and content.
            var startInfo = _currentOS.GetProcessStartInfo(_settings, fileName, icaContent);

            try
            {
                _logger.Log($"Running file located at '{startInfo.FileName}'. Arguments are: '{startInfo.Arguments}'");
                return System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception e)
            {
                // Any start failure is rethrown as ICALaunchError carrying the file name and the
                // original message.
                throw _errorHandler.ThrowError(ResultCode.ICALaunchError, startInfo.FileName, e.Message);
            }
        }

        /// <summary>
        /// Builds an application/x-www-form-urlencoded body; e.g. username "a b" and PostBack "/x"
        /// yield "username=a%20b".
        /// </summary>
        private string ConstructFormData(Dictionary<string, string> formData)
        {
            var serializedData = formData
                .Where(x => !x.Key.EndsWith("postback", StringComparison.InvariantCultureIgnoreCase))
                .Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value))
                .ToArray();

            _logger.Log($"{serializedData.Length} form data were serialized");
            return string.Join("&", serializedData);
        }

        private string InsertCustomCommand(string icaContent)
        {
            // Takes the first parameter whose key is exactly "seamlessmode"; the match is
            // case-sensitive.
            var seamlessMode = _settings.ConnectorParameters
                .Where(x => x.Key == "seamlessmode")
                .Select(x => x.Value)
                .FirstOrDefault();

            if (seamlessMode == null)
            {
                return icaContent;
            }

            // The value is inverted: "0" or "false" in any case gives ConnectionBar=1, and any
            // other value, such as "1" or "yes", gives ConnectionBar=0.
            var value = seamlessMode == "0" || seamlessMode.ToLower() == "false"
                ? "1"
                : "0";

            _logger.Log($"Inserting line ConnectionBar={seamlessMode} in ICA content (disableseamless)");
            return InsertLineIntoICAFileUnderAppSettings(icaContent, "ConnectionBar=", value);
        }

        private string GetAuthToken(string url)
        {
            // The lookup key is the same resource URL built in GetResources, so url must match the
            // one used there.
            var resourceUrl = GetResourceUrl(url);
            var serviceId = _serviceRepository.GetValue(resourceUrl);
            if(serviceId == null)
            {
                _logger.Log($"No service stored for URL '{resourceUrl}', skipped Authorization header");
                return null;
            }

            var token = _tokenRepository.GetValue(serviceId);
            if (token == null)
            {
                _logger.Log($"No token stored for ServiceID '{serviceId}', skipped Authorization header");
                return null;
            }
            return token;
        }

        private static string GetResourceUrl(string url)
        {
            // Appends "/resources/v2" with no separator handling, so a trailing slash on url
            // yields a double slash.
            return url + "/resources/v2";
        }

        private void AddCredentialsFromSettings(Dictionary<string, string> formsData)
        {
            _logger.Log("Adding credentials");
            var domain = _settings.Domain;
            var username = _settings.User;
            var password = _settings.Password;

            if (domain == null 
                && username != null
                && username.Contains("\\"))
            {
                domain = username.Substring(0, username.IndexOf("\\", StringComparison.Ordinal)); 
                _logger.Log($"Domain was parsed as '{domain}'");
            }

            // The username is written only when the form already has a username field.
            if (username != null && formsData.ContainsKey("username"))
            {
                if(domain != null && !username.Contains(@"\"))
                {
                    username = domain + '\\' + username;
                    _logger.Log($"Username was combined as '{username}'");
                }
                formsData["username"] = username;
            }

            // The password is also written only into an existing password field.
            if (password != null && formsData.ContainsKey("password"))
            {
                formsData["password"] = password;
            }

            // Unlike username and password, domain is added even when the form had no domain
            // field.
            if (domain != null)
            {
                formsData["domain"] = domain;
            }
            _logger.Log("All credentials were added");
        }

        private string GetActiveProtocol(Dictionary<string, string> protocols)
        {
            // An empty protocol list throws instead of falling through to First().
            if (protocols.Count == 0)
            {
                _logger.Log("No valid protocol was found on this StoreFront site");
                throw _errorHandler.ThrowError(ResultCode.DataReceivingError, "protocols");
            }

            // A configured protocol must match a key exactly; otherwise the error lists the
            // available names.
            var protocolName = _settings.Protocol;
            if (protocolName != null)
            {
                if (!protocols.ContainsKey(protocolName))
                {
                    throw _errorHandler.ThrowError(ResultCode.NoRequiredDataInResponse, protocolName, $"list of protocols configured on this StoreFront site ({string.Join(",", protocols.Keys)})");
                }
                return protocolName;
            }

            // Without configuration, ExplicitForms is preferred, then the first key the dictionary
            // enumerates.
            return protocols.ContainsKey("ExplicitForms") 
                ? "ExplicitForms" 
                : protocols.Keys.First();
        }

        private string InsertLineIntoICAFileUnderAppSettings(string icaContent, string line, string value)
        {
            // Splitting on CRLF with RemoveEmptyEntries drops blank lines, so the rebuilt content
            // has none and no trailing line break.
            var lines = icaContent.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // An existing line with the prefix is overwritten in place, keeping its position.
            var existingLine = lines.FirstOrDefault(x => x.StartsWith(line));
            if (existingLine != null)
            {
                lines[lines.IndexOf(existingLine)] = line + value;
            }
            else
            {
                // Otherwise the new line is inserted just after the first line beginning with
                // "Address".
                existingLine = lines.FirstOrDefault(x => x.StartsWith("Address"));
                if (existingLine == null)
                {
                    _logger.Log("Line was not inserted.");
                    // Without such a line the content is returned as received, with blank lines
                    // kept.
                    return icaContent;
                } 

                lines.Insert(lines.IndexOf(existingLine) + 1, line + value);
            }

            return string.Join("\r\n", lines);
        }
    }
}
