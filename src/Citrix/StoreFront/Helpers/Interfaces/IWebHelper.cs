/*
 * Contract for HTTP exchanges: a GET with a timeout, accept type and token, a POST of bytes with a
 * content type, and reading a response body as a string.
 */
using System.Net;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Helpers.Interfaces
{
    public interface IWebHelper
    {
        string ReadDataFromStream(WebResponse response);
        HttpWebResponse SendRequestGet(string url, int timeout, string accept, string token);
        HttpWebResponse SendRequestPost(string url, byte[] data, string tmpToken, string contentType, string accept);
    }
}
