/*
 * Turns StoreFront responses into objects. Every XML method first loads the text through
 * GetXMLDoc, which reports any load failure as BadFormat. It then picks out nodes either by XPath
 * with a namespace bound to the prefix x or by plain element name. Missing mandatory parts are
 * reported by throwing what the error handler's ThrowError returns, while optional or unrecognised
 * parts are skipped, sometimes with a log line. ParseAuthHeader works on a header string with a
 * regular expression instead of XML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using MideZa.Connectors.Model.Citrix.StoreFront.Entities;
using MideZa.Connectors.Model.Citrix.StoreFront.Helpers.Interfaces;
using MideZa.Connectors.Services.Errors;
using MideZa.Connectors.Services.Errors.Helpers;
using MideZa.Connectors.Services.Logging.Interfaces;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Helpers
{
    public class DataParser : IDataParser
    {
        
        #region Fields and Properties

        private readonly IErrorHandler _errorHandler;
        private readonly ILogger _logger;

        #endregion

        #region Constructors

        public DataParser(IErrorHandler errorHandler, ILogger logger)
        {
            _errorHandler = errorHandler;
            _logger = logger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps a lower-cased credential ID to the path, relative to the Input node, where its
        /// value sits. ParseForms ignores IDs not listed here, and a new dictionary is built on
        /// each call.
        /// </summary>
        private static Dictionary<string, string> GetDataTypesMap() =>
            new Dictionary<string, string>
            {
                ["username"] = "Text/x:InitialValue",
                ["password"] = "Text/x:InitialValue",
                ["domain"] = "Text/x:InitialValue",
                ["savecredentials"] = "CheckBox/x:InitialValue",
                ["loginbtn"] = "Button"
            };

        /// <summary>
        /// The name may contain further "x:" steps (e.g. "result/x:ica"), so the "x" prefix must be
        /// registered on the manager; returns null when the node is null or no node matches.
        /// </summary>
        private static string GetNodeText(XmlNode node, string name, XmlNamespaceManager xmlNsMgr) =>
            node?.SelectSingleNode("./x:" + name, xmlNsMgr)?.InnerText;

        /// <summary>
        /// Compares each direct child's qualified name, prefix included, case-sensitively with name
        /// and returns the first match's text or null. Unlike GetNodeText it ignores namespaces,
        /// and it needs a non-null node.
        /// </summary>
        private static string GetChildNodeText(XmlNode node, string name) =>
            node.OfType<XmlNode>().FirstOrDefault(x => x.Name == name)?.InnerText;

        private XmlDocument GetXMLDoc(string xmlData)
        {
            // Clearing XmlResolver keeps the document from fetching external resources such as
            // DTDs while loading.
            var doc = new XmlDocument { XmlResolver = null };

            try
            {
                doc.LoadXml(xmlData);
            }
            catch (Exception ex)
            {
                _logger.Log(ex, "");
                // Any load failure, including empty input, becomes a BadFormat error that carries
                // the raw text.
                throw _errorHandler.ThrowError(ResultCode.BadFormat, xmlData, "valid XML");
            }

            return doc;
        }

        private string GetAuthValue(IEnumerable<GroupCollection> list, string name)
        {
            // Group 1 is the key and group 2 the value. Keys must match exactly after trimming,
            // and quotes are stripped from the value, so realm="Store" gives Store. When a key
            // repeats, the first match wins.
            string result = list
                .Where(group => group[1].Value.Trim() == name)
                .Select(group => group[2].Value.Replace("\"", "").Trim()).FirstOrDefault();

            // An empty value still passes; only a missing key is an error.
            if (result == null)
            {
                throw _errorHandler.ThrowError(ResultCode.StoreDataError, name, "Citrix auth collection");
            }

            return result;
        }

        #region IDataParser

        /// <summary>
        /// Parse the specific xml ica data for the active resource
        /// </summary>
        /// <param name="xmlData">raw String data, containing xml, which is used to ICA connection</param>
        /// <returns>object containing status and ICA xml data</returns>
          public virtual IcaXmlData ParseICA(string xmlData)
        {
            XmlDocument xmlDoc = GetXMLDoc(xmlData);
            XmlNamespaceManager xmlNsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
            // The launch namespace is bound to prefix x, so launch elements in any other namespace
            // are not found.
            xmlNsMgr.AddNamespace("x", "http://citrix.com/delivery-services/1-0/launch");

            // The whole document is searched, so launch need not be the root; the first one in
            // document order is used.
            XmlNode launchNode = xmlDoc.SelectSingleNode("//x:launch", xmlNsMgr);

            if (launchNode == null)
            {
                throw _errorHandler.ThrowError(ResultCode.StoreDataError, "launch", "xml nodes");
            }

            // The status attribute is mandatory; without it StoreDataError is thrown before any
            // branch runs.
            XmlAttribute statusAttribute = launchNode.Attributes?["status"];

            if (statusAttribute == null)
            {
                throw _errorHandler.ThrowError(ResultCode.StoreDataError, "status", "xml attributes");
            }

            var statusValue = statusAttribute.Value;

            var result = new IcaXmlData();

            // Status is matched case-insensitively, so Retry and RETRY both take the retry branch.
            // Any unlisted value becomes Failure rather than an error.
            switch (statusValue.ToLower())
            {
                case "success":
                    result.Status = IcaStatus.Success;
                    // ICAContent stays null when the result/ica node is absent; that case is not
                    // treated as an error here.
                    result.ICAContent = GetNodeText(launchNode, "result/x:ica", xmlNsMgr);
                    break;
                case "retry":
                    result.Status = IcaStatus.Retry;
                    // If the retry node is missing, GetNodeText gives null and the url check
                    // reports it.
                    XmlNode retryNode = launchNode.SelectSingleNode("./x:result/x:retry", xmlNsMgr);
                    // The url and after children are read relative to the retry node.
                    var url = GetNodeText(retryNode, "url", xmlNsMgr);

                    if (url == null)
                    {
                        throw _errorHandler.ThrowError(ResultCode.StoreDataError, "url", "xml nodes");
                    }

                    result.RetryUrl = url;

                    // The after value is optional; when it is absent or not an integer,
                    // RetryTimeout stays 0.
                    var timeout = GetNodeText(retryNode, "after", xmlNsMgr);
                    if ((timeout != null) && (int.TryParse(timeout, out var parsedTimeout)))
                    {
                        result.RetryTimeout = parsedTimeout;
                    }
                    break;
                default:
                    _logger.Log($"Got unknow status: '{statusValue}', returning failure");
                    result.Status = IcaStatus.Failure;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Parse Xml Data recieved from StoreFront, and return KeyValue pair 
        /// </summary>
        /// <param name="xmlData">Raw data recieved</param>
        /// <returns>Form data</returns>
        public virtual Dictionary<string, string> ParseForms(string xmlData)
        {
            _logger.Log("Started parsing xml form data");

            XmlDocument xmlDoc = GetXMLDoc(xmlData);
            XmlNamespaceManager xmlNsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
            // Form responses use a different namespace from launch data, bound to the same x
            // prefix.
            xmlNsMgr.AddNamespace("x", "http://citrix.com/authentication/response/1");

            // Keys are case-insensitive, so a later key that differs only in case overwrites an
            // earlier one.
            var result = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            string[] fastKeysData = 
            {
                "StateContext",
                "AuthenticationRequirements/x:PostBack",
                "AuthenticationRequirements/x:CancelPostBack"
            };

            // StateContext and the two postback nodes are taken from anywhere in the document and
            // stored under the node's name. When several nodes match, the last one wins.
            foreach (string fastKey in fastKeysData)
            {
                XmlNodeList xmlNodes = xmlDoc.SelectNodes("//x:" + fastKey, xmlNsMgr);
                if ((xmlNodes == null) || (xmlNodes.Count == 0)) continue;
                foreach (XmlNode node in xmlNodes)
                {
                    result[node.Name] = node.InnerText;
                }
            }

            // now process all usual data
            var nodes = xmlDoc.SelectNodes("/x:AuthenticateResponse/x:AuthenticationRequirements/x:Requirements/x:Requirement", xmlNsMgr);

            // Without requirements, only the postback data is returned, which may be an empty
            // dictionary.
            if ((nodes == null) || (nodes.Count == 0))
            {
                _logger.Log($"Requirement node was not found. {result.Count} form data were returned");
                return result;
            }

            var keysData = GetDataTypesMap();

            foreach (XmlNode node in nodes)
            {
                // The requirement is stored under its credential ID as written, while the type
                // lookup uses the lower-cased form: an ID of Username finds Text/x:InitialValue
                // and reads Input/Text/InitialValue.
                var key = GetNodeText(node, "Credential/x:ID", xmlNsMgr);

                if (key == null)
                {
                    continue;
                }

                // IDs not in the map, and requirements with no credential ID, add nothing to the
                // result.
                var valueType = keysData.TryGetValue(key.ToLower(), out var dataType) ? dataType : null;

                if (valueType == null)
                {
                    continue;
                }
            
                // A requirement whose input lacks the value node is skipped, so its key is absent
                // rather than mapped to null.
                var val = GetNodeText(node, "Input/x:" + valueType, xmlNsMgr);

                if (val != null)
                {
                    result[key] = val;
                }
            }

            _logger.Log($"{result.Count} form data were returned");

            return result;
        }

        /// <summary>
        /// Parse Xml Data recieved from StoreFront, and return resource data 
        /// </summary>
        /// <param name="xmlData">Raw data recieved</param>
        /// <returns>Resource data</returns>
        public virtual List<AvailableResource> ParseResources(string xmlData)
        {
            XmlDocument xmlDoc = GetXMLDoc(xmlData);

            // Finds elements whose qualified name is exactly resource at any depth, with no
            // namespace handling.
            XmlNodeList resources = xmlDoc.GetElementsByTagName("resource");

            var result = new List<AvailableResource>(resources.Count);

            foreach (XmlNode node in resources)
            {
                // mandatory data
                var launchICA = GetChildNodeText(node, "launchica");

                // launchica is the only required child; id and title may end up null.
                if (string.IsNullOrEmpty(launchICA))
                {
                    _logger.Log("Cannot create a valid resource based on data in current XML: 'launchica' is missed");
                    continue;
                }

                result.Add(new AvailableResource
                {
                    ICAAddress = launchICA,
                    ID = GetChildNodeText(node, "id"),
                    Title = GetChildNodeText(node, "title")
                });
            }

            // This runs after all resources are collected, so duplicate numbering sees the whole
            // list.
            AvailableResource.SetStorewebTitles(result);

            return result;
        }

        /// <summary>
        /// Parse Xml Response recieved from StoreFarm, and return token 
        /// </summary>
        /// <param name="xmlData"> Pre-requisite token xml responce data </param>
        /// <returns>Pre-requiste token</returns>
        public virtual ServiceToken ParseToken(string xmlData)
        {
            XmlDocument xmlDoc = GetXMLDoc(xmlData);
            // The response element is the document element, with or without an XML declaration.
            XmlNode reqTokenResponse = xmlDoc.DocumentElement;

            // Only direct children of the root are searched. A missing token or for-service is an
            // error that carries the whole response.
            string tokenValue = GetChildNodeText(reqTokenResponse, "token");

            if (tokenValue == null)
            {
                throw _errorHandler.ThrowError(ResultCode.StoreDataError, "token", xmlData);
            }

            string appValue = GetChildNodeText(reqTokenResponse, "for-service");
            if (appValue == null)
            {
                throw _errorHandler.ThrowError(ResultCode.StoreDataError, "for-service", xmlData);
            }
            _logger.Log("Token is created successfully");
            return new ServiceToken(appValue, tokenValue);
        }

        /// <summary>
        /// Parse Protocol Xml recieved from StoreWeb Server
        /// </summary>
        /// <param name="xmlData">Xml Data recieved from the accept protocols responce </param>
        /// <returns>Dict of type string, string having accepted protocols </returns>
        public virtual Dictionary<string, string> ParseProtocols(string xmlData)
        {
            XmlDocument xmlDoc = GetXMLDoc(xmlData);

            // For each choice element, the first child is the protocol key and the second its
            // value. Choices with fewer than two child nodes are skipped.
            var protocols = xmlDoc.GetElementsByTagName("choice");

            var result = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            foreach (XmlNode node in protocols)
            {
                XmlNodeList values = node.ChildNodes;
                if (values.Count < 2)
                {
                    continue;
                }

                // A later choice with the same key, ignoring case, overwrites an earlier one.
                result[values[0].InnerText] = values[1].InnerText;
            }
            return result;
        }

        /// <summary>
        /// Parse authentication header to fetch specific authentication headers 
        /// </summary>
        /// <param name="wwwHeader">complete WWW header</param>
        /// <returns>AuthHeader, the specific authentication headers</returns>
        public virtual AuthHeader ParseAuthHeader(string wwwHeader)
        {
            // check header
            if (!wwwHeader.StartsWith("CitrixAuth"))
            {
                throw _errorHandler.ThrowError(ResultCode.BadFormat, wwwHeader, "Citrix auth format");
            }

            // Replace removes every occurrence of CitrixAuth, not just the leading scheme name,
            // before the key=value pairs are matched.
            wwwHeader = wwwHeader.Replace("CitrixAuth", "");

            // A key runs up to '=' and contains no commas. A value is either a double-quoted
            // string, which may contain commas, or text up to the next comma or quote. For
            // realm="Store", locations=x the pairs are ( realm, "Store") and ( locations, x), and
            // the keys are trimmed later.
            var regex = new Regex(@"([^=,]*)=(""[^""]*""|[^,""]*)");

            if (!regex.IsMatch(wwwHeader))
            {
                throw _errorHandler.ThrowError(ResultCode.BadFormat, wwwHeader, "Citrix auth format");
            }

            var collections = regex.Matches(wwwHeader).OfType<Match>().Select(m => m.Groups).ToArray();

            // All four keys are required, and the first one missing throws StoreDataError.
            // Location is read from the plural key locations.
            var result = new AuthHeader
            {
                Realm = GetAuthValue(collections, "realm"),
                ReqTokenTemplate = GetAuthValue(collections, "reqtokentemplate"),
                Location = GetAuthValue(collections, "locations"),
                ServiceRootHint = GetAuthValue(collections, "serviceroot-hint")
            };

            _logger.Log("Authentication data is successfully parsed");

            return result;
        }

        #endregion

        #endregion
    }
}
