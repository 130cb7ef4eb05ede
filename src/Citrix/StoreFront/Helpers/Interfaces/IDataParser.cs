/*
 * Contract for parsing StoreFront responses: ICA data, forms, resources, a service token and
 * protocols from XML strings, and an AuthHeader from the wwwHeader string.
 */
using System.Collections.Generic;
using MideZa.Connectors.Model.Citrix.StoreFront.Entities;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Helpers.Interfaces
{
    public interface IDataParser
    {
        IcaXmlData ParseICA(string xmlData);
        Dictionary<string, string> ParseForms(string xmlData);
        List<AvailableResource> ParseResources(string xmlData);
        ServiceToken ParseToken(string xmlData);
        Dictionary<string, string> ParseProtocols(string xmlData);
        AuthHeader ParseAuthHeader(string wwwHeader);
    }
}
