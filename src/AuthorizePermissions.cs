/*
 * Gates each WCF service operation marked with this attribute behind request checks before it
 * runs. When the dispatcher is built, the attribute swaps the operation's invoker for a wrapper
 * that keeps the original. On each synchronous call, the wrapper tells SOAP from REST by the
 * message envelope. It then gathers the request headers plus the caller's remote address into one
 * dictionary and runs an IP whitelist check followed by a header blacklist check. The original
 * invoker runs only if both pass; otherwise the call ends with HTTP 401 Unauthorized.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Net;
using System.ServiceModel.Web;
using System.Collections.Generic;
using SaciLog;
using SecurityManager.Validators;

namespace SecurityManager {
    [AttributeUsage(AttributeTargets.Method)]
    public class AuthorizePermissions : Attribute, IOperationBehavior {
        /// <summary>
        /// Holds the names given to the attribute constructor; they are handed to the wrapper
        /// invoker as given.
        /// </summary>
        private readonly string[] _permissionsNeeded;

        public AuthorizePermissions(params string[] permissionsNeeded) {
            _permissionsNeeded = permissionsNeeded;
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation) {
            // Runs once per operation when the dispatcher is set up. The current invoker is kept
            // inside the wrapper so that a call which passes still reaches the real operation.
            dispatchOperation.Invoker = new AuthorizePermissionssInvoker(dispatchOperation.Invoker, _permissionsNeeded);
        }
        /// <summary>
        /// These IOperationBehavior members are empty, so the attribute changes nothing on the
        /// client side, in bindings or in description validation.
        /// </summary>
        public void Validate(OperationDescription operationDescription) { return; }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { return; }
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { return; }
    }

    public class AuthorizePermissionssInvoker : IOperationInvoker {
        private readonly IOperationInvoker _invoker;
        private readonly string[] _permissionsNeeded;

        public AuthorizePermissionssInvoker(IOperationInvoker invoker, string[] permissionsNeeded) {
            _invoker = invoker;
            _permissionsNeeded = permissionsNeeded;
        }

        /// <summary>
        /// Synchronous calls on a marked operation come through here. Only the wrapped invoker
        /// assigns outputs, so the denied path has to leave by throwing rather than by returning.
        /// </summary>
        public object Invoke(object instance, object[] inputs, out object[] outputs) {
            var bValid = false;
            Message requestMessage = OperationContext.Current.RequestContext.RequestMessage;
            // SOAP 1.1 and 1.2 messages carry an envelope version. Web HTTP messages have none, so
            // they fall to the REST branch, which reads HTTP headers instead of SOAP headers.
            var bSoap = requestMessage.Version.Envelope == EnvelopeVersion.Soap11 || requestMessage.Version.Envelope == EnvelopeVersion.Soap12;
            if (bSoap) {
                Console.WriteLine("\nPetición SOAP detectada:");
                bValid = validateSOAPService(requestMessage);
            }

            else {
                Console.WriteLine("\nPetición REST detectada: " + requestMessage.Properties.Via.AbsoluteUri);
                bValid = validateRESTService(requestMessage);
            }

            if (bValid) {
                return _invoker.Invoke(instance, inputs, out outputs);
            }

            else {
                // Reuses the HTTP response property if one is already attached, so an existing
                // entry is updated rather than replaced; it is then set to 401.
                HttpResponseMessageProperty property;
                if (OperationContext.Current.OutgoingMessageProperties.ContainsKey(HttpResponseMessageProperty.Name))
                    property = (HttpResponseMessageProperty)OperationContext.Current.OutgoingMessageProperties[HttpResponseMessageProperty.Name];
                else {
                    property = new HttpResponseMessageProperty();
                    OperationContext.Current.OutgoingMessageProperties.Add(HttpResponseMessageProperty.Name, property);
                }

                property.StatusCode = HttpStatusCode.Unauthorized;

                // The fault also carries 401, so the client sees Unauthorized and the wrapped
                // operation never runs.
                throw new WebFaultException(HttpStatusCode.Unauthorized);
            }
        }

        /// <summary>
        /// Forwards to the wrapped invoker unchanged.
        /// </summary>
        public object[] AllocateInputs() { return _invoker.AllocateInputs(); }
        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) { return _invoker.InvokeBegin(instance, inputs, callback, state); }
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) { return _invoker.InvokeEnd(instance, out outputs, result); }
        public bool IsSynchronous { get { return _invoker.IsSynchronous; } }

        /// <summary>
        /// Builds a map from each SOAP header name to its text content; when two headers share a
        /// name, the later one wins.
        /// </summary>
        bool validateSOAPService(Message requestMessage) {
            var headersDictionary = new Dictionary<string, string>();
            for (int x = 0; x < requestMessage.Headers.Count; x++) {
                var headerValue = requestMessage.Headers.GetReaderAtHeader(x).ReadString();
                headersDictionary[requestMessage.Headers[x].Name] = headerValue;
            }
            // Set after the header loop so the remote address overrides any header that is itself
            // named ipConsumer.
            headersDictionary["ipConsumer"] = getIPConsumer(requestMessage);
            
            return runValidationChecks(headersDictionary);
        }

        /// <summary>
        /// Copies each HTTP request header into the map, then adds the remote address. If the
        /// message has no HTTP request property, the map reaches the checks empty.
        /// </summary>
        bool validateRESTService(Message requestMessage) {
            var headersDictionary = new Dictionary<string, string>();

            var httpRequestMessageProperty = OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;

            if (httpRequestMessageProperty != null) {
                var httpProperty = requestMessage.Properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;

                if (httpRequestMessageProperty != null) {
                    foreach (var strHeader in httpProperty.Headers.AllKeys) {
                        headersDictionary[strHeader] = httpRequestMessageProperty.Headers[strHeader];
                    }
                    headersDictionary["ipConsumer"] = getIPConsumer(requestMessage);
                }
            }
            return runValidationChecks(headersDictionary);
        }


        /// <summary>
        /// The &amp;&amp; operator short-circuits: the blacklist check runs only for callers whose
        /// IP already passed, and a single failure is enough to deny the request.
        /// </summary>
        bool runValidationChecks(Dictionary<string, string> headersDictionary) {
            return IpValidation(headersDictionary) && BlackListValidation(headersDictionary);
        }

        bool IpValidation(Dictionary<string, string> headersDictionary) {

            IValidator validator = new IPValidator();
            validator.inicializeData(headersDictionary);
            var b = validator.validate();
            if (!b) {
                // Only the IP check logs a denial reason here; a blacklist denial returns false
                // without a message.
                var err = "Acceso Denegado. La dirección " + headersDictionary["ipConsumer"] + " no se encuentra en la lista de IP's permitidas para el consumo de servicios";
                Logger.WriteError(err);
            }
            
            return b;
        }

        bool BlackListValidation(Dictionary<string, string> headersDictionary) {

            IValidator validator = new BlackListValidator();
            validator.inicializeData(headersDictionary);
            return validator.validate();
        }


        /// <summary>
        /// Returns the remote endpoint address as WCF recorded it, or an empty string when the
        /// message carries no remote endpoint property.
        /// </summary>
        string getIPConsumer(Message requestMessage) {
            string IP = string.Empty;
            if (requestMessage.Properties.ContainsKey(RemoteEndpointMessageProperty.Name))  {
                var prop = (RemoteEndpointMessageProperty)requestMessage.Properties[RemoteEndpointMessageProperty.Name];
                IP = prop.Address;
            }
            return IP;
        }
    }
}
