// Stand-in for System.ServiceModel.Web.WebFaultException, which Mono's System.ServiceModel.Web.dll lacks.
// WebFaultErrorHandler does for it what .NET's web host does: a REST channel (MessageVersion.None) replies
// with an empty message carrying the exception's HTTP status code.
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace System.ServiceModel.Web {
    public class WebFaultException : FaultException {
        public WebFaultException(HttpStatusCode statusCode) : base(statusCode.ToString()) {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }

    public class WebFaultErrorHandler : IErrorHandler {
        // Mono's ChannelDispatcher skips ProvideFault once a handler returns true.
        public bool HandleError(Exception error) { return false; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault) {
            var webFault = error as WebFaultException;
            if (webFault == null || version != MessageVersion.None)
                return;

            var property = new HttpResponseMessageProperty();
            property.StatusCode = webFault.StatusCode;
            fault = Message.CreateMessage(version, null);
            fault.Properties.Add(HttpResponseMessageProperty.Name, property);
        }
    }
}
