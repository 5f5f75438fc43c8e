/*
 * Hosts an echo service that returns its text argument, exposed at two endpoints under one base
 * address: SOAP at "soap" and REST at "rest". Start opens the host and then attaches a
 * WebFaultErrorHandler to each channel dispatcher. Main prints the endpoint addresses, waits for
 * Enter and then closes the host.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using SecurityManager;

namespace Example {
    [ServiceContract]
    public interface IEchoService {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "echo/{text}")]
        string Echo(string text);
    }

    public class EchoService : IEchoService {
        [AuthorizePermissions("echo")]
        public string Echo(string text) { return text; }
    }

    public static class Program {
        public static ServiceHost Start(Uri baseAddress) {
            var host = new ServiceHost(typeof(EchoService), baseAddress);
            host.AddServiceEndpoint(typeof(IEchoService), new BasicHttpBinding(), "soap");
            // WebHttpBehavior applies the UriTemplate, so a POST to rest/echo/hola calls
            // Echo("hola").
            host.AddServiceEndpoint(typeof(IEchoService), new WebHttpBinding(), "rest").Behaviors.Add(new WebHttpBehavior());
            host.Open();
            // The host fills ChannelDispatchers while opening, so these handlers can only be added
            // after Open.
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new WebFaultErrorHandler());
            return host;
        }

        public static void Main(string[] args) {
            // The first argument, if given, replaces the default base address.
            var host = Start(new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/"));
            foreach (var endpoint in host.Description.Endpoints)
                Console.WriteLine(endpoint.Address);
            Console.WriteLine("Pulse Enter para terminar.");
            Console.ReadLine();
            host.Close();
        }
    }
}
