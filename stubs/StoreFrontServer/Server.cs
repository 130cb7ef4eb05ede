// Stand-in for a Citrix StoreFront server, which can't be had here. It serves one store on 127.0.0.1 with
// its users and resources from a data file: the CitrixAuth challenges, the token services, the
// authentication service's protocol choices, the ExplicitForms sign-in and the resources' ICA launches.
// Tokens are issued at sign-in and checked on every later request.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace StoreFrontServer
{
    public class Server : IDisposable
    {
        private const string StorePath = "/Citrix/Store/";
        private const string AuthPath = "/Citrix/Authentication/";
        private const string StoreRealm = "Store";
        private const string AuthRealm = "Authentication";
        private const string FormsPath = AuthPath + "ExplicitForms/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;
        private readonly XmlDocument _data = new XmlDocument();
        private readonly HashSet<string> _storeTokens = new HashSet<string>();
        private readonly HashSet<string> _authTokens = new HashSet<string>();
        private readonly HashSet<string> _stateContexts = new HashSet<string>();
        private readonly HashSet<string> _startedResources = new HashSet<string>();

        public string StoreUrl => _root + StorePath.TrimEnd('/');

        public Server(int port, string dataFile)
        {
            _root = $"http://127.0.0.1:{port}";
            _data.Load(dataFile);
            _listener.Prefixes.Add(_root + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                using (context.Response)
                {
                    Answer(context.Request, context.Response);
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            string token = request.Headers["Authorization"]?.Replace("CitrixAuth ", "");

            if (path == StorePath + "resources/v2")
            {
                if (!_storeTokens.Contains(token ?? ""))
                {
                    Challenge(response, StoreRealm, StorePath);
                    return;
                }
                // Every valid store token sees all resources in the data file, unlike StoreFront,
                // which lists only those the signed-in user is given.
                Write(response, 200, "application/vnd.citrix.resources+xml",
                    "<resources xmlns=\"http://citrix.com/delivery-services/1-0/resources\">" +
                    string.Concat(Resources().Select(r =>
                        $"<resource><id>{Escape(r.GetAttribute("id"))}</id><title>{Escape(r.GetAttribute("title"))}</title>" +
                        $"<launchica>{_root}{StorePath}resources/v2/{Uri.EscapeDataString(r.GetAttribute("id"))}/launch/ica</launchica></resource>")) +
                    "</resources>");
            }
            else if (path == StorePath + "auth/v1/token")
            {
                if (!_authTokens.Contains(token ?? ""))
                {
                    Challenge(response, AuthRealm, AuthPath);
                    return;
                }
                WriteToken(response, StoreRealm, _storeTokens);
            }
            else if (path == AuthPath + "auth/v1/token")
            {
                Write(response, 300, "application/vnd.citrix.requesttokenchoices+xml",
                    $"<choices><choice><protocol>ExplicitForms</protocol><location>{_root}{FormsPath}Start</location></choice></choices>");
            }
            else if (path == FormsPath + "Start")
            {
                WriteForm(response);
            }
            else if (path == FormsPath + "AuthenticateAttempt")
            {
                var form = body.Split('&').Select(x => x.Split(new[] { '=' }, 2))
                    .ToDictionary(x => x[0], x => x.Length > 1 ? Uri.UnescapeDataString(x[1]) : "", StringComparer.OrdinalIgnoreCase);

                if (form.TryGetValue("StateContext", out var state) && _stateContexts.Remove(state) && IsUser(form))
                {
                    WriteToken(response, AuthRealm, _authTokens);
                }
                else
                {
                    WriteForm(response);
                }
            }
            else if (path.StartsWith(StorePath + "resources/v2/") && path.EndsWith("/launch/ica"))
            {
                if (!_storeTokens.Contains(token ?? ""))
                {
                    Challenge(response, StoreRealm, StorePath);
                    return;
                }
                Launch(request, response, body, Uri.UnescapeDataString(path.Split('/')[5]));
            }
            else
            {
                Write(response, 404, "text/plain", "Not found");
            }
        }

        private IEnumerable<XmlElement> Resources() => _data.DocumentElement.GetElementsByTagName("resource").OfType<XmlElement>();

        /// <summary>
        /// The user is named as DOMAIN\user, or as user with the domain in a field of its own.
        /// </summary>
        private bool IsUser(Dictionary<string, string> form)
        {
            form.TryGetValue("username", out var username);
            form.TryGetValue("password", out var password);
            form.TryGetValue("domain", out var domain);

            string[] parts = (username ?? "").Split('\\');
            if (parts.Length == 2)
            {
                domain = parts[0];
            }

            return _data.DocumentElement.GetElementsByTagName("user").OfType<XmlElement>().Any(u =>
                string.Equals(u.GetAttribute("name"), parts.Last(), StringComparison.OrdinalIgnoreCase) &&
                string.Equals(u.GetAttribute("domain"), domain, StringComparison.OrdinalIgnoreCase) &&
                u.GetAttribute("password") == password);
        }

        /// <summary>
        /// A starting resource answers its first launch with a retry; the ICA file carries the
        /// resource's address and the launch parameters that were sent.
        /// </summary>
        private void Launch(HttpListenerRequest request, HttpListenerResponse response, string body, string id)
        {
            var resource = Resources().FirstOrDefault(r => r.GetAttribute("id") == id);
            if (resource == null)
            {
                Write(response, 404, "text/plain", "No such resource");
                return;
            }

            const string launchNamespace = "http://citrix.com/delivery-services/1-0/launch";
            if (resource.GetAttribute("starting") == "true" && _startedResources.Add(id))
            {
                Write(response, 200, "application/vnd.citrix.launchdata+xml",
                    $"<launch xmlns=\"{launchNamespace}\" status=\"retry\"><result><retry><url>{request.Url}</url><after>1</after></retry></result></launch>");
                return;
            }

            var parameters = new XmlDocument();
            parameters.LoadXml(body);
            string title = resource.GetAttribute("title");
            var lines = new List<string>
            {
                "[Encoding]", "InputEncoding=UTF8", "", "[ApplicationServers]", title + "=", "", $"[{title}]",
                "Address=" + resource.GetAttribute("address"), "InitialProgram=#" + title
            };
            lines.AddRange(parameters.DocumentElement.ChildNodes.OfType<XmlElement>().Select(x =>
                x.Name + "=" + (x.HasChildNodes && x.FirstChild is XmlElement ? string.Join("x", x.ChildNodes.OfType<XmlElement>().Select(c => c.InnerText)) : x.InnerText)));

            Write(response, 200, "application/vnd.citrix.launchdata+xml",
                $"<launch xmlns=\"{launchNamespace}\" status=\"success\"><result><ica>{Escape(string.Join("\r\n", lines) + "\r\n")}</ica></result></launch>");
        }

        private void Challenge(HttpListenerResponse response, string realm, string servicePath)
        {
            response.AddHeader("WWW-Authenticate",
                $"CitrixAuth realm=\"{realm}\", reqtokentemplate=\"http\", locations=\"{_root}{servicePath}auth/v1/token\", serviceroot-hint=\"{_root}{servicePath}\"");
            Write(response, 401, "text/plain", "Unauthorized");
        }

        private static void WriteToken(HttpListenerResponse response, string service, HashSet<string> tokens)
        {
            string token = Guid.NewGuid().ToString("N");
            // Issued tokens stay valid until the server is disposed, unlike StoreFront, whose
            // tokens expire after their lifetime.
            tokens.Add(token);
            Write(response, 200, "application/vnd.citrix.requesttokenresponse+xml",
                $"<requesttokenresponse xmlns=\"http://citrix.com/delivery-services/1-0/auth/requesttokenresponse\"><for-service>{service}</for-service><token>{token}</token></requesttokenresponse>");
        }

        private void WriteForm(HttpListenerResponse response)
        {
            string state = Guid.NewGuid().ToString("N");
            _stateContexts.Add(state);

            string Requirement(string id, string input) =>
                $"<Requirement><Credential><ID>{id}</ID></Credential><Input>{input}</Input></Requirement>";

            Write(response, 200, "application/vnd.citrix.authenticateresponse-1+xml",
                "<AuthenticateResponse xmlns=\"http://citrix.com/authentication/response/1\">" +
                $"<Status>success</Status><Result>more-info</Result><StateContext>{state}</StateContext>" +
                $"<AuthenticationRequirements><PostBack>{FormsPath}AuthenticateAttempt</PostBack>" +
                $"<CancelPostBack>{FormsPath}CancelAuthentication</CancelPostBack><Requirements>" +
                Requirement("username", "<Text><InitialValue></InitialValue></Text>") +
                Requirement("password", "<Text><Secret>true</Secret><InitialValue></InitialValue></Text>") +
                Requirement("saveCredentials", "<CheckBox><InitialValue>false</InitialValue></CheckBox>") +
                Requirement("loginBtn", "<Button>Log On</Button>") +
                "</Requirements></AuthenticationRequirements></AuthenticateResponse>");
        }

        /// <summary>
        /// Each connection carries one request: the listener may drop a kept-alive connection that
        /// the client still means to reuse.
        /// </summary>
        private static void Write(HttpListenerResponse response, int status, string contentType, string body)
        {
            response.KeepAlive = false;
            byte[] data = Encoding.UTF8.GetBytes(status == 200 ? "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + body : body);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Carriage returns are kept as references, so the ICA file's CRLF lines survive the XML.
        /// </summary>
        private static string Escape(string text) => SecurityElement.Escape(text).Replace("\r", "&#13;");
    }
}
