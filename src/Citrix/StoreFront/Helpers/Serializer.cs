/*
 * Builds XML request bodies as UTF-8 bytes without a byte-order mark. Serialize writes the
 * declaration and a root element in the given namespace, lets a callback write the child elements,
 * then closes the root. The two public methods supply only the root name, namespace and children.
 * GenerateIcaXml writes the client name and each connector parameter, expanding displayAbsolute
 * into width and height, while GenerateTokenXml writes the service, URL, template and lifetime.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Xml;
using MideZa.Connectors.Model.Citrix.StoreFront.Helpers.Interfaces;
using MideZa.Connectors.Services.Errors;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Helpers
{
    public class Serializer : ISerializer
    {

        #region Constants

        private const string RequestTokenXmlns = "http://citrix.com/delivery-services/1-0/auth/requesttoken";
        private const string LaunchParamsXmlns = "http://citrix.com/delivery-services/1-0/launchparams";

        #endregion

        #region Fields and Properties

        private readonly IErrorHandler _errorHandler;

        #endregion

        #region Constructors

        public Serializer(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The writer is disposed before ToArray, so its buffered output is flushed into the stream
        /// first; reading the stream earlier could miss bytes.
        /// </summary>
        private static byte[] Serialize(string rootElement, string xmlns, Action<XmlWriter> callback)
        {
            var settings = new XmlWriterSettings
            {
                Indent = true,
                // otherwise is will be X-16
                Encoding = new UTF8Encoding(false),
                ConformanceLevel = ConformanceLevel.Document
            };

            using (var ms = new MemoryStream())
            {
                using (var xmlDataWriter = XmlWriter.Create(ms, settings))
                {
                    xmlDataWriter.WriteStartDocument();

                    // http://msdn.microsoft.com/en-us/library/ms256042(v=vs.110).aspx
                    xmlDataWriter.WriteStartElement(rootElement, xmlns);
                    // The explicit xmlns attribute repeats the element's own namespace; because
                    // the two values match, the writer accepts it.
                    xmlDataWriter.WriteAttributeString("xmlns", xmlns);
                    // If the callback throws, the exception propagates after the writer and the
                    // stream are disposed, and no bytes are returned.
                    callback(xmlDataWriter);

                    xmlDataWriter.WriteEndElement();
                    xmlDataWriter.WriteEndDocument();
                }
                return ms.ToArray();
            }
        }

        #region ISerializer

        /// <summary>
        /// Generate Xml that is in Citrix supported format.
        /// </summary>
        /// <param name="settings">Custom settings of User that are required for ICA Connectivity</param>
        /// <returns>Custom settings in Xml format</returns>
        public virtual byte[] GenerateIcaXml(Settings settings)
        {
            return Serialize("launchparams", LaunchParamsXmlns, xmlDataWriter =>
            {
                xmlDataWriter.WriteElementString("clientName", Environment.GetEnvironmentVariable("COMPUTERNAME"));

                // Parameters are written in enumeration order, with each key used as an element
                // name, so keys must be valid XML names.
                foreach (var parameter in settings.ConnectorParameters)
                {
                    // displayAbsoluteセクションを処理するための追加
                    // displayAbsoluteの場合は解像度なので分析して<width><height>に格納する
                    if (parameter.Key == "displayAbsolute")
                    {
                        // For example, 1920x1080 gives width 1920 and height 1080. The split is on
                        // lowercase x only, so a value with no x or more than one x is a BadFormat
                        // error, and the parts are not checked as numbers.
                        var dimensions=parameter.Value.Split('x');
                        if (dimensions.Length != 2)
                        {
                            throw _errorHandler.ThrowError(ResultCode.BadFormat, parameter.Value, parameter.Key);
                        }
                        xmlDataWriter.WriteStartElement(parameter.Key);
                        xmlDataWriter.WriteElementString("width", dimensions[0]);
                        xmlDataWriter.WriteElementString("height", dimensions[1]);
                        xmlDataWriter.WriteEndElement();

                    }
                    else
                    {
                        xmlDataWriter.WriteElementString(parameter.Key, parameter.Value);
                    }
                }
            });
        }

        /// <summary>
        /// Generate Token Xml
        /// </summary>
        /// <param name="service">Name of the service for which we require token</param>
        /// <param name="serviceUrl">Url of that specific service</param>
        /// <param name="tokenTemplate">Token Template which is raw data that we recieve from the Storefront</param>
        /// <param name="lifetime">Lifetime of the Token</param>
        /// <returns>Xml for the Token</returns>
        public virtual byte[] GenerateTokenXml(string service, string serviceUrl, string tokenTemplate, TimeSpan lifetime)
        {
            return Serialize("requesttoken", RequestTokenXmlns, xmlDataWriter =>
            {
                xmlDataWriter.WriteElementString("for-service", service);
                xmlDataWriter.WriteElementString("for-service-url", serviceUrl);
                xmlDataWriter.WriteElementString("reqtokentemplate", tokenTemplate);

                // Lifetime is written as days.hh:mm:ss, so 1 day, 2 hours and 30 minutes gives
                // 1.02:30:00; milliseconds are dropped.
                xmlDataWriter.WriteElementString("requested-lifetime", $"{lifetime.Days}.{lifetime.Hours:00}:{lifetime.Minutes:00}:{lifetime.Seconds:00}");
            });
        }

        #endregion

        #endregion

    }
}
