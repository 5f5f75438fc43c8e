using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using IPManager;
using Xunit;

namespace SecurityManager.Tests {
    // IPManagement is static: every test lives in this one class, so none runs in parallel with another.
    public class AuthorizePermissionsTests : IDisposable {
        /// <summary>
        /// Static initializers run in textual order, so BaseAddress is set before Host uses it.
        /// </summary>
        static readonly Uri BaseAddress = new Uri("http://127.0.0.1:" + FreePort() + "/");
        /// <summary>
        /// All tests share this one host, and this class never closes it.
        /// </summary>
        static readonly ServiceHost Host = Example.Program.Start(BaseAddress);
        /// <summary>
        /// The {0} placeholder receives header XML, and the body calls Echo with "hola".
        /// </summary>
        const string Envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Header>{0}</s:Header><s:Body><Echo xmlns=\"http://tempuri.org/\"><text>hola</text></Echo></s:Body></s:Envelope>";

        readonly TextWriter error = Console.Error;
        readonly StringWriter log = new StringWriter();

        public AuthorizePermissionsTests() {
            Console.SetError(log);
            // The statics keep their values from one test to the next, so each test starts from
            // this state.
            IPManagement.boolSecurity = true;
            IPManagement.whiteList = new List<string> { "127.0.0.1" };
        }

        public void Dispose() { Console.SetError(error); }

        [Fact]
        public void Soap_call_is_served_from_a_white_listed_address_and_refused_from_another() {
            var served = Soap();
            Assert.Equal(HttpStatusCode.OK, served.Key);
            Assert.Contains("<EchoResult>hola</EchoResult>", served.Value);
            // A ReplyTo header does not change the outcome, and the call is still served.
            Assert.Equal(HttpStatusCode.OK, Soap("<ReplyTo xmlns=\"http://www.w3.org/2005/08/addressing\"><Address>http://127.0.0.1/</Address></ReplyTo>").Key);

            IPManagement.whiteList = new List<string> { "127.0.0.2" };
            var refused = Soap();
            // SOAP replies carry a MessageVersion, so WebFaultErrorHandler leaves them alone. The
            // refusal therefore arrives as a fault with status 500, and its fault string is the
            // status name "Unauthorized".
            Assert.Equal(HttpStatusCode.InternalServerError, refused.Key);
            Assert.Contains("Unauthorized</faultstring>", refused.Value);
            Assert.Contains("Acceso Denegado. La dirección 127.0.0.1 no se encuentra", log.ToString());
            // Naming a white-listed address in an ipConsumer header does not get the call served.
            Assert.Contains("Unauthorized</faultstring>", Soap("<ipConsumer xmlns=\"\">127.0.0.2</ipConsumer>").Value);
        }

        [Fact]
        public void Rest_call_is_served_from_a_white_listed_address_and_refused_with_401_from_another() {
            var served = Rest();
            Assert.Equal(HttpStatusCode.OK, served.Key);
            Assert.Contains(">hola</string>", served.Value);

            IPManagement.whiteList = new List<string> { "127.0.0.2" };
            // The REST channel uses MessageVersion.None, so the error handler replies with an
            // empty message carrying status 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Rest().Key);
            Assert.Equal(HttpStatusCode.Unauthorized, Rest("ipConsumer", "127.0.0.2").Key);
        }

        [Fact]
        public void Any_address_is_served_when_IPSecurity_is_off() {
            IPManagement.boolSecurity = false;
            IPManagement.whiteList = new List<string>();
            Assert.Equal(HttpStatusCode.OK, Rest().Key);
        }

        [Fact]
        public void Black_listed_clients_are_refused_unless_an_exception_lets_them_through() {
            Assert.Equal(HttpStatusCode.Unauthorized, Rest("User-Agent", "RestSharp/105.2.3.0").Key);
            Assert.Equal(HttpStatusCode.Unauthorized, Rest("ApplicationType", "customapplication").Key);
            Assert.Equal(HttpStatusCode.OK, Rest("User-Agent", "RestSharp/106.15.0.0").Key);
            Assert.Equal(HttpStatusCode.OK, Rest("User-Agent", "RestSharp/105.2.3.0", "ApplicationType", "comercial").Key);
        }

        static KeyValuePair<HttpStatusCode, string> Soap(string header = "") {
            // The SOAPAction value is the default namespace followed by the contract name and the
            // operation name.
            return Post("soap", "text/xml; charset=utf-8", string.Format(Envelope, header), "SOAPAction", "\"http://tempuri.org/IEchoService/Echo\"");
        }

        static KeyValuePair<HttpStatusCode, string> Rest(params string[] headers) {
            // The text travels in the URI, so the body is empty.
            return Post("rest/echo/hola", "text/plain", string.Empty, headers);
        }

        // Mono's host needs a Content-Type on every POST, and WebClient drops it after each request.
        static KeyValuePair<HttpStatusCode, string> Post(string path, string contentType, string body, params string[] headers) {
            using (var client = new WebClient()) {
                client.Headers[HttpRequestHeader.ContentType] = contentType;
                // Headers come as name and value pairs, so an odd count would read past the end of
                // the array.
                for (int i = 0; i < headers.Length; i += 2)
                    client.Headers[headers[i]] = headers[i + 1];
                try {
                    // UploadString only returns on success, so OK is recorded without reading the
                    // actual status.
                    return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.OK, client.UploadString(new Uri(BaseAddress, path), body));
                }
                catch (WebException e) {
                    // The error status and body are read from the response attached to the
                    // exception.
                    var response = (HttpWebResponse)e.Response;
                    using (var reader = new StreamReader(response.GetResponseStream()))
                        return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, reader.ReadToEnd());
                }
            }
        }

        static int FreePort() {
            // Port 0 lets the system pick a free port, and the listener is stopped so that the
            // host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
