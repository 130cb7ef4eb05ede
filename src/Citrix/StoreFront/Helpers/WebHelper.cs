/*
 * Sends GET and POST requests and reads response bodies as text. A single CookieContainer, created
 * with each WebHelper, is attached to every request it sends, so cookies from one response go out
 * with later requests through the same instance. The actual send and body write go through
 * IWebRequestHelper, which WebRequestHelper implements directly on HttpWebRequest. HTTP error
 * statuses come back as responses rather than exceptions, so callers must check the status;
 * ReadDataFromStream closes the response it reads.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Text;
using MideZa.Connectors.Model.Citrix.StoreFront.Helpers.Interfaces;
using MideZa.Connectors.Services.Errors;
using MideZa.Connectors.Services.Errors.Helpers;
using MideZa.Connectors.Services.Logging.Interfaces;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Helpers
{
    // can persist connection settings
    public class WebHelper : IWebHelper
    {
        #region Fields and Properties

        private readonly IErrorHandler _errorHandler;

        private readonly ILogger _logger;

        private readonly IWebRequestHelper _webRequestHelper;

        /// <summary>
        /// Shared by every request from this instance: cookies returned by the server are stored
        /// here and sent back on later requests to matching hosts.
        /// </summary>
        private readonly CookieContainer _cookieContainer;

        #endregion

        #region Constructors

        public WebHelper(IErrorHandler errorHandler, ILogger logger, IWebRequestHelper webRequestHelper)
        {
            _errorHandler = errorHandler;
            _logger = logger;
            _webRequestHelper = webRequestHelper;
            _cookieContainer=new CookieContainer();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Read the data from the response stream
        /// </summary>
        public virtual string ReadDataFromStream(WebResponse response)
        {
            try
            {
                using (Stream stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        // This throw is inside the try, so the catch below replaces it with a
                        // CannotRetrieveData error.
                        throw _errorHandler.ThrowError(ResultCode.NoData, "responce stream");
                    }
                    // The body is always decoded as UTF-8, whatever charset the response declares.
                    var encode = Encoding.GetEncoding("UTF-8");
                    using (var reader = new StreamReader(stream, encode))
                    {
                        var result = reader.ReadToEnd();
                        _logger.Log($"{result.Length} symbols were read from response");
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Log(ex, "");
                // throw error to prevent future failures which can be masked
                throw _errorHandler.ThrowError(ResultCode.CannotRetrieveData, "cannot read a response from the specified stream");
            }
            finally
            {
                // The response is closed whether reading succeeds or fails, so callers must not
                // use it afterwards.
                response.Close();
            }
        }

        /// <summary>
        /// This method performs sending get request to the url, with timeout, and headers
        /// </summary>
        /// <param name="url">For fetching url if given, else it's null </param>
        /// <param name="timeout">Timeout value</param>
        /// <param name="accept">Type of data to be accepted; like "XML", "IntegratedAuth", etc.</param>
        /// <param name="token">token is null by default</param>
        public virtual HttpWebResponse SendRequestGet(string url, int timeout, string accept = null, string token = null)
        {
            _logger.Log($"Sending GET request to '{url}'");

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);

                request.CookieContainer = _cookieContainer;

                request.Method = "GET";
                // Timeout is in milliseconds, as HttpWebRequest.Timeout defines it.
                request.Timeout = timeout;

                if (accept != null)
                {
                    request.Accept = accept;
                }

                if (token != null)
                {
                    // The token is sent under the CitrixAuth scheme, e.g. Authorization:
                    // CitrixAuth abc.
                    request.Headers.Add("Authorization", "CitrixAuth " + token);
                }

                HttpWebResponse response = _webRequestHelper.GetResponse(request);
                _logger.Log($"Response from '{url}' was received");

                return response;

            }
            catch (WebException ex)
            {
                // An HTTP error status such as 401 arrives as a WebException that carries a
                // response. That response is returned for the caller to inspect, while failures
                // with no response become CannotRetrieveData.
                var errorResponse = ex.Response as HttpWebResponse;
                if (errorResponse == null)
                {
                    _logger.Log(ex, "");
                    throw _errorHandler.ThrowError(ResultCode.CannotRetrieveData, "Cannot procees HTTP response from " + url + ": " + ex.Message);
                }
                _logger.Log(ex.Message);
                return errorResponse;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, "");
                // Other failures, such as an invalid URL passed to WebRequest.Create, also become
                // CannotRetrieveData.
                throw _errorHandler.ThrowError(ResultCode.CannotRetrieveData, "Cannot get resources from " + url + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Send post request
        /// </summary>
        /// <param name="url">URL of the location</param>
        /// <param name="data">Custom settings to be passed as data</param>
        /// <param name="tmpToken">Token Template</param>
        /// <param name="contentType">Content-Format of the request</param>
        /// <param name="accept">Required response format</param>
        public virtual HttpWebResponse SendRequestPost(string url, byte[] data, string tmpToken = null, string contentType = ContentType.AppRequestToken, string accept = null)
        {
            _logger.Log($"Sending POST request to url '{url}'. The message's length is {data.Length} bytes.");

            HttpWebRequest request;

            // Building the request and writing the body are guarded apart from reading the
            // response, and only failures in this part become errors.
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);

                request.CookieContainer = _cookieContainer;

                request.Method = "POST";
                request.ContentType = contentType;
                request.ContentLength = data.Length;
                // Without an explicit accept value, the request accepts token responses, plain XML
                // and authentication responses.
                request.Accept = accept ?? $"{ContentType.AppRequestTokenResponse}, text/xml, {ContentType.AppAuthResponse}";

                if (tmpToken != null)
                {
                    request.Headers.Add("Authorization", "CitrixAuth " + tmpToken);
                }

                request.Headers.Add("Accept-Language", "EN");

                // write data for the request
                _webRequestHelper.WritePostData(request, data);

            }
            catch (Exception ex)
            {
                _logger.Log(ex, "");
                throw _errorHandler.ThrowError(ResultCode.CannotRetrieveData, "'" + ex.Message + "' during sending request to " + url);
            }

            _logger.Log("Request to '" + url + "' was sent. Getting response...");

            try
            {
                HttpWebResponse response = _webRequestHelper.GetResponse(request);
                _logger.Log("Response from '" + url + "' was received");
                return response;
            }
            catch (WebException ex)
            {
                _logger.Log(ex.Message);
                // Unlike GET, a WebException with no response yields null here, and so does any
                // other failure below, so callers must check for null.
                return ex.Response as HttpWebResponse;
            }
            catch (Exception ex)
            {
                _logger.Log(ex.Message);
                return null;
            }
        }

        #endregion

    }

    /// <summary>
    /// Passes calls straight to HttpWebRequest with no logging or error handling of its own.
    /// GetResponse throws WebException for HTTP error statuses, which WebHelper catches.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WebRequestHelper : IWebRequestHelper
    {
        public HttpWebResponse GetResponse(HttpWebRequest webRequest)
        {
            return (HttpWebResponse)webRequest.GetResponse();
        }

        public void WritePostData(HttpWebRequest webRequest, byte[] data)
        {
            // Writes the whole buffer, matching the ContentLength set in SendRequestPost, and
            // closes the stream before the response is requested.
            using (Stream dataStream = webRequest.GetRequestStream())
            {
                dataStream.Write(data, 0, data.Length);
            }
        }
    }
}
