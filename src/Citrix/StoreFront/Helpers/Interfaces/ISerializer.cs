/*
 * Contract for building request bodies as bytes: ICA XML from settings, and token XML with a
 * lifetime.
 */
using System;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Helpers.Interfaces
{
    public interface ISerializer
    {
        byte[] GenerateIcaXml(Settings settings);
        byte[] GenerateTokenXml(string service, string serviceUrl, string tokenTemplate, TimeSpan lifetime);
    }
}
