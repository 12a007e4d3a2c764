// Stand-in for the upload server (see Program.cs), its HTTPS side: an HttpListener on
// https://+:<port>/ (Mono reads the certificate from ~/.config/.mono/httplistener/<port>.cer and
// <port>.pvk, see setup-certificate.sh). Each request is signed in with Basic authentication against
// the one user it was given; the SOAP 1.1 body's operation goes to UploadService, and its answer goes
// back in a SOAP envelope. Requests and answers are the add-in's own message types, through
// XmlSerializer.
namespace UploadServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.Serialization;
    using SharedAddin.MailExpressService;
    using SharedAddin.VersionCompatibilityService;

    internal sealed class SoapHost : IDisposable
    {
        private const string SOAP_NAMESPACE = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string SERVICE_NAMESPACE = "mailexpress.caldavel.com";
        private const string PRIMARY_PATH = "/svc/mailexpress/8.0";
        private const string VERSION_PATH = "/svc/version";

        /// <summary>
        /// The add-in reads these from the Warning header of a 401 (the whole value, any case).
        /// </summary>
        private const string CREDENTIALS_NOT_FOUND_WARNING = "AuthenticationCredentialsNotFoundException";
        private const string BAD_CREDENTIALS_WARNING = "BadCredentialsException";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _credentials;
        private readonly UploadService _service;
        private readonly Dictionary<string, XmlSerializer> _serializers = new Dictionary<string, XmlSerializer>();

        public SoapHost(int pPort, string pUser, string pPassword, UploadService pService)
        {
            _listener.Prefixes.Add(string.Format("https://+:{0}/", pPort));
            _credentials = pUser + ":" + pPassword;
            _service = pService;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;

                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(pContext =>
                {
                    try
                    {
                        Answer((HttpListenerContext)pContext);
                    }
                    catch (Exception e)
                    {
                        // A client that drops its connection mid-request (an aborted upload) leaves
                        // no answer to write; the server goes on with the others.
                        Console.Error.WriteLine(e.Message);
                    }
                }, context);
            }
        }

        private void Answer(HttpListenerContext pContext)
        {
            HttpListenerResponse response = pContext.Response;
            // Each connection closes after its answer: Mono's listener drops a kept-alive
            // connection after 15 idle seconds, the add-in's recovery interval, and a request sent
            // on it just then is reset.
            response.KeepAlive = false;

            try
            {
                // The body is read before anything is answered, so that a refused request does not
                // leave it on the connection that the client reuses.
                var body = new MemoryStream();
                pContext.Request.InputStream.CopyTo(body);
                body.Position = 0;

                if (!SignedIn(pContext.Request, response))
                {
                    return;
                }

                string path = pContext.Request.Url.AbsolutePath.TrimEnd('/');

                if (path != PRIMARY_PATH && path != VERSION_PATH)
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                // The client's body starts with a byte order mark, which XmlDocument reads.
                var request = new XmlDocument();
                request.Load(body);
                XmlElement operation = FirstElement(FirstElement(request.DocumentElement, "Body"), null);
                object answer = operation == null ? null : Dispatch(path, operation, pContext.Request.Url.GetLeftPart(UriPartial.Authority));

                if (answer == null)
                {
                    WriteFault(response, "unknown operation " + (operation == null ? "(none)" : operation.LocalName));
                    return;
                }

                WriteEnvelope(response, pWriter => Serializer(answer.GetType(), answer.GetType().Name, SERVICE_NAMESPACE).Serialize(pWriter, answer));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                WriteFault(response, e.Message);
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// Answers 401 with a Basic challenge unless the request carries the user and password this
        /// server was started with; the Warning header names the refusal as the add-in reads it.
        /// </summary>
        private bool SignedIn(HttpListenerRequest pRequest, HttpListenerResponse pResponse)
        {
            const string scheme = "Basic ";
            string authorization = pRequest.Headers["Authorization"];
            string warning = BAD_CREDENTIALS_WARNING;

            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                warning = CREDENTIALS_NOT_FOUND_WARNING;
            }
            else
            {
                try
                {
                    if (Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(scheme.Length).Trim())) == _credentials)
                    {
                        return true;
                    }
                }
                catch (FormatException)
                {
                }
            }

            pResponse.StatusCode = (int)HttpStatusCode.Unauthorized;
            pResponse.AddHeader("WWW-Authenticate", "Basic realm=\"UploadServer\"");
            pResponse.AddHeader("Warning", warning);
            return false;
        }

        /// <summary>
        /// Runs the operation and wraps its result in the operation's response message; null for an
        /// operation the path does not offer.
        /// </summary>
        private object Dispatch(string pPath, XmlElement pOperation, string pBaseUrl)
        {
            if (pPath == VERSION_PATH)
            {
                return pOperation.LocalName == "checkVersion"
                    ? new checkVersionResponse(_service.CheckVersion(Argument<string>(pOperation, "arg0")))
                    : null;
            }

            switch (pOperation.LocalName)
            {
                case "connect":
                    return new connectResponse { @return = _service.Connect() };
                case "disconnect":
                    return new disconnectResponse { @return = _service.Disconnect() };
                case "getPolicy":
                    return new getPolicyResponse { @return = _service.GetPolicy() };
                case "uploadCreatePackage":
                    return new uploadCreatePackageResponse { @return = _service.CreatePackage(Argument<createPackageRequest>(pOperation, "arg0"), pBaseUrl) };
                case "uploadFileStatus":
                    return new uploadFileStatusResponse { @return = _service.FileStatus(Argument<string>(pOperation, "arg0")) };
                case "uploadFileSegment":
                    return new uploadFileSegmentResponse { @return = _service.FileSegment(Argument<uploadFileSegmentRequest>(pOperation, "arg0")) };
                case "uploadFileComplete":
                    return new uploadFileCompleteResponse { @return = _service.FileComplete(Argument<fileCompleteRequest>(pOperation, "arg0")) };
                case "uploadPackageComplete":
                    return new uploadPackageCompleteResponse { @return = _service.PackageComplete(Argument<packageCompleteRequest>(pOperation, "arg0"), Argument<bool>(pOperation, "arg1")) };
                case "uploadAbortPackage":
                    return new uploadAbortPackageResponse { @return = _service.AbortPackage(Argument<string>(pOperation, "arg0")) };
                default:
                    return null;
            }
        }

        private T Argument<T>(XmlElement pOperation, string pName)
        {
            XmlElement argument = FirstElement(pOperation, pName);

            if (argument == null)
            {
                return default(T);
            }

            return (T)Serializer(typeof(T), pName, argument.NamespaceURI).Deserialize(new XmlNodeReader(argument));
        }

        private static XmlElement FirstElement(XmlElement pParent, string pLocalName)
        {
            if (pParent != null)
            {
                foreach (XmlNode node in pParent.ChildNodes)
                {
                    if (node is XmlElement element && (pLocalName == null || element.LocalName == pLocalName))
                    {
                        return element;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// One serializer per type and element name, kept: each new XmlSerializer with a root
        /// override builds an assembly.
        /// </summary>
        private XmlSerializer Serializer(Type pType, string pElementName, string pNamespace)
        {
            string key = pType.FullName + " " + pElementName + " " + pNamespace;

            lock (_serializers)
            {
                XmlSerializer serializer;

                if (!_serializers.TryGetValue(key, out serializer))
                {
                    serializer = new XmlSerializer(pType, new XmlRootAttribute(pElementName) { Namespace = pNamespace });
                    _serializers.Add(key, serializer);
                }

                return serializer;
            }
        }

        private void WriteFault(HttpListenerResponse pResponse, string pMessage)
        {
            pResponse.StatusCode = (int)HttpStatusCode.InternalServerError;
            WriteEnvelope(pResponse, pWriter =>
            {
                pWriter.WriteStartElement("s", "Fault", SOAP_NAMESPACE);
                pWriter.WriteElementString("faultcode", "s:Client");
                pWriter.WriteElementString("faultstring", pMessage);
                pWriter.WriteEndElement();
            });
        }

        private static void WriteEnvelope(HttpListenerResponse pResponse, Action<XmlWriter> pWriteBody)
        {
            var buffer = new MemoryStream();

            using (XmlWriter writer = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("s", "Envelope", SOAP_NAMESPACE);
                writer.WriteStartElement("s", "Body", SOAP_NAMESPACE);
                pWriteBody(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            pResponse.ContentType = "text/xml; charset=utf-8";
            pResponse.ContentLength64 = buffer.Length;
            buffer.WriteTo(pResponse.OutputStream);
        }
    }
}
