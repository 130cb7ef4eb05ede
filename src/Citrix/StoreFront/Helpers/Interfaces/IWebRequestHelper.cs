/*
 * Contract for the two raw steps of a request: writing POST data and getting the response.
 */
using System.Net;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Helpers.Interfaces
{
    public interface IWebRequestHelper
    {
        HttpWebResponse GetResponse(HttpWebRequest webRequest);
        void WritePostData(HttpWebRequest webRequest, byte[] data);
    }
}
