using ApiPlugin.Commands;
using ApiPlugin.V1;
using Newtonsoft.Json;
using SwaggerWcf;
using SwaggerWcf.Attributes;
using SwaggerWcf.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using WelnoVex;
using WelnoVex.Data;
using WelnoVex.Models;
using RalraRa;
using RalraRa.Commands;
using RalraRa.Shapes;

namespace ApiPlugin
{
    #region Service Host

    public static class VascoApiService
    {
        /// <summary>
        /// Default port used when ServiceHostPort is not set before Start.
        /// </summary>
        private static int serviceHostPort = 4711;
        /// <summary>
        /// Stays null until StartServiceHost runs, and is replaced each time it runs; Close calls
        /// it without a null check.
        /// </summary>
        private static ServiceHost serviceHost = null;
        /// <summary>
        /// Only read when Start runs, so changing it while the host is open does not move the
        /// listener until Start is called again.
        /// </summary>
        public static int ServiceHostPort
        {
            get { return serviceHostPort; }
            set { serviceHostPort = value; }
        }

        public static void Start()
        {
            LOG.Info("VascoApiService starting...");
            LOG.Info($"VascoApiService Port={ServiceHostPort}");
            StartServiceHost(ServiceHostPort);
            LOG.Info("VascoApiService started!");
        }

        /// <summary>
        /// Closes only the main API host; the Swagger host made in StartSwaggerWCF is held in a
        /// local variable and is not closed here.
        /// </summary>
        public static void Close()
        {
            LOG.Info("VascoApiService closing...");
            serviceHost.Close();
            LOG.Info("VascoApiService closed!");
        }

        /// <summary>
        /// Configures the static Swagger endpoint and opens its own host; any exception is logged
        /// and swallowed so the main API can still start.
        /// </summary>
        private static void StartSwaggerWCF(int port)
        {
            try
            {
                var info = new SwaggerWcf.Models.Info();
                info.Description = "Sample Service to test SwaggerWCF";
                info.Version = "0.0.1";

                // Initialize the swagger endpoint with the new info
                var endPoint = new SwaggerWcfEndpoint();
                // The static Configure call comes before the host is built and opened, so the
                // served description carries this Info.
                SwaggerWcfEndpoint.Configure(info, null, null);

                // Create a new WCF service for the swagger endpoint
                var webHost = new WebServiceHost(typeof(SwaggerWcfEndpoint), new Uri[] { });

                // Add the interface we want to show in swagger as a service point
                webHost.AddServiceEndpoint(typeof(ISwaggerWcfEndpoint), new WebHttpBinding(), $"http://localhost:{port}/vasco/api-doc")
                       .EndpointBehaviors.Add(new WebHttpBehavior());

                // Open our new swagger host
                webHost.Open();
            }
            catch (Exception e)
            {
                LOG.Error($"[Plugin RESTApi] Cannot create Swagger service!", e);
            }
        }

        /// <summary>
        /// Closes any earlier host first, so calling Start again replaces the listener instead of
        /// adding a second one on the same address.
        /// </summary>
        private static void StartServiceHost(int port)
        {
            if (serviceHost != null)
            {
                serviceHost.Close();
            }

            serviceHost = new WebServiceHost(typeof(VascoApiV1), new Uri[] { });
            // WebHttpBehavior makes WCF dispatch by the WebInvoke verbs and URI templates instead
            // of SOAP messages.
            serviceHost.AddServiceEndpoint(typeof(V1.IVascoApiV1), new WebHttpBinding(), $"http://localhost:{port}/vasco/").EndpointBehaviors.Add(new WebHttpBehavior());

            // Runs before the main host opens; a Swagger failure is only logged and does not stop
            // the Open below.
            StartSwaggerWCF(port);
            try
            {
                serviceHost.Open();
            }
            catch (Exception e)
            {
                var user = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                System.Windows.Forms.MessageBox.Show(
                    $"User ({user}) needs to have the right to create a servicehost for a\n" +
                    $" specific port:  netsh http add urlacl url=http://+:{port}/vasco user=DOMAIN\\user " +
                    $"\n\nDetails:\n\nDetails:\n"
                    + e.ToString(),
                    "Cannot initialize VASCO REST API!");
            }
        }
    }

    #endregion
}

namespace ApiPlugin.V1
{
    #region REST Service
    #region Data Objects

    /// <summary>
    /// Only members marked DataMember are written to the JSON response.
    /// </summary>
    [DataContract]
    public class VersionInfo
    {
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public string Plattform { get; set; }

        [DataMember]
        public string OS { get; set; }
    }

    /// <summary>
    /// Id and name pair returned by the list endpoints and by the shape and connection creation
    /// calls.
    /// </summary>
    [DataContract]
    public class VascoItemInfo
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Name and value both travel as strings whatever the property's real type.
    /// </summary>
    [DataContract]
    public class Property
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }
    }


    #endregion
    #endregion
}

namespace ApiPlugin.V1
{
    [ServiceContract]
    public interface IVascoApiV1
    {
        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("Version info", "Retrieve the version information of Windows and Visio")]
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "v1/version")]
        VersionInfo Version();

        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("All processes", "Get all processes from the active VASCO document")]
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "v1/Processes")]
        VascoItemInfo[] Processes();

        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("All buffers", "Get all processes from the active VASCO document")]
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "v1/Buffers")]
        VascoItemInfo[] Buffers();

        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("All internal transports", "Get all internal transports from the active VASCO document")]
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "v1/InternalTransports")]
        VascoItemInfo[] InternalTransports();

        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("All customers", "Get all customers from the active VASCO document")]
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "v1/Customers")]
        VascoItemInfo[] Customers();

        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("All suppliers", "Get all suppliers from the active VASCO document")]
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "v1/Suppliers")]
        VascoItemInfo[] Suppliers();

        /// <summary>
        /// Returns a raw Stream, so the implementation writes the JSON body itself instead of going
        /// through data contract serialization.
        /// </summary>
        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("All datalines", "Get all datalines from the active VASCO document")]
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "v1/DataLines")]
        Stream GetDataLines();

        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("Plugin data", "Get all plugin data for the active VASCO document")]
        [OperationContract]
        [WebInvoke(
                Method = "GET",
                RequestFormat = WebMessageFormat.Json,
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare,
                UriTemplate = "v1/Plugins/{pluginNamespace}")]
        Stream GetPluginData(string pluginNamespace);

        /// <summary>
        /// The Wrapped style puts the array inside a JSON object named after the operation rather
        /// than returning a bare array.
        /// </summary>
        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("All namespaces", "Get all available namespaces for the given shape")]
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Wrapped,
            UriTemplate = "v1/Shapes/{shapeId}")]
        string[] GetNamespaces(string shapeId);

        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("All properties", "Get all properties - name and value - for the given namespace and shape")]
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Wrapped,
            UriTemplate = "v1/Shapes/{shapeId}/{nameSpace}")]
        Stream GetPropertiesInNamespace(string shapeId, string nameSpace);

        /// <summary>
        /// The new value arrives as the raw request body in the Stream; shape, namespace and
        /// property come from the path.
        /// </summary>
        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("Set properties", "Set a new value for the given property of the specified shape")]
        [OperationContract]
        [WebInvoke(
            Method = "PUT",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Wrapped,
            UriTemplate = "v1/Shapes/{shapeId}/{nameSpace}/{property}")]
        void SetVascoProperty(string shapeId, string nameSpace, string property, Stream value);

        /// <summary>
        /// Shares its URI template with SetVascoProperty; WCF tells the two apart only by the HTTP
        /// method, GET here and PUT there.
        /// </summary>
        [SwaggerWcfTag("Stable")]
        [SwaggerWcfPath("Get properties", "Get the value of the given property for the given namespace and shape")]
        [OperationContract]
        [WebInvoke(
            Method = "GET", 
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "v1/Shapes/{shapeId}/{nameSpace}/{property}")]
        Property GetVascoProperty(string shapeId, string nameSpace, string property);

        [SwaggerWcfTag("Experimental")]
        [SwaggerWcfPath("Layout customer", "Make all customer the leftmost value stream elements")]
        [OperationContract]
        [WebInvoke(
            Method = "PUT",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Wrapped,
            UriTemplate = "v1/Customers/AutoLayout")]
        void AutoLayoutCustomer();

        [SwaggerWcfTag("Experimental")]
        [SwaggerWcfPath("Add serial shape", "Adds a new VASCO shape to the given shape")]
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Wrapped,
            UriTemplate = "v1/Shapes/{shapeId}/AddSerial/{shapeType}")]
        VascoItemInfo AddSerialShape(string shapeId, string shapeType);

        [SwaggerWcfTag("Experimental")]
        [SwaggerWcfPath("Add connection", "Adds a connection (transport) between the given shape")]
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Wrapped,
            UriTemplate = "v1/Shapes/{source}/ConnectTo/{target}")]
        VascoItemInfo AddConnection(string source, string target);

        /// <summary>
        /// SwaggerWcfHidden keeps this operation out of the Swagger description while it still
        /// stays callable on the service.
        /// </summary>
        [SwaggerWcfTag("Experimental")]
        [SwaggerWcfPath("Add connection", "Adds a connection (transport) between the given shape")]
        [SwaggerWcfHidden]
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Wrapped,
            UriTemplate = "v1/NewDocument")]
        void NewVascoDocument(Stream value);
    }
}

namespace ApiPlugin.Commands
{
    using WelnoVex.Models;
    using RalraRa;
    using RalraRa.Shapes;

    /// <summary>
    /// Common base type for the commands run through the API; it adds nothing to BaseCommand.
    /// </summary>
    public abstract class ApiCommand: BaseCommand
    {
    }

    public class AutoLayoutCustomer : ApiCommand
    {
        /// <summary>
        /// Lines the customers up left to right, starting 0.1 inch to the right of the process
        /// taken from ProcessesEx.Last().First(), each 0.1 inch apart.
        /// </summary>
        public override void Execute(object parameter)
        {
            var pageController = Globals.VascoAddIn.ActivePageController;

            // first process (leftmost value stream)
            var firstProcess = pageController.ProcessesEx.Last().First();

            // get all customers
            List<ZenmerexShape> customers = pageController.GetShapes<CustomerModel>();

            // compute the distance
            double space = 0.1;

            // get the rightmost position of the first process
            double pos = firstProcess.Shape.Right("inch");

            // goes thru all customers
            foreach (var customer in customers)
            {
                // Worked example: process right edge at 5, customer width 1 with LocPinX 0.5; pos
                // becomes 5.1, PinX is set to 5.6 so the left edge sits at 5.1, then pos moves to
                // 6.1 for the next one.
                pos += space;

                // set the new position
                customer.Shape.SetPinX(pos + customer.Shape.LocPinX("inch"), "inch");

                // Adding the width moves pos to this customer's right edge, so the next gap is
                // measured from there.
                pos += customer.Shape.Width("inch");

            }

        }
    }

    public class NewVascoDocument : ApiCommand
    {
        /// <summary>
        /// Always allows execution; no document or argument checks are made.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // A parameter that is not a string turns into null through the as cast before it is
            // passed to Documents.Add.
            var body = parameter as string;
            RalraRa.Globals.Application.Documents.Add(body);

        }
    }
    
    public class SetProperty : ApiCommand
    {
        /// <summary>
        /// Every field is a string; Execute converts Value to the target property's type.
        /// </summary>
        public class SetPropertyCommandParameter
        {
            public string ShapeName { get; set; }
            public string Namespace { get; set; }
            public string Property { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Needs the base check to pass and a shape with this name on the active page; with no
        /// active page controller the null-conditional yields null and the result is false.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (base.CanExecute(parameter) == false)
            {
                return false;
            }
            var param = parameter as SetPropertyCommandParameter;
            var shape = RalraRa.Globals.VascoAddIn.ActivePageController?.GetVascoShape(param.ShapeName);
            if (shape != null)
            {
                return true;
            }
            return false;
        }

        public override void Execute(object parameter)
        {
            var pageController = Globals.VascoAddIn.ActivePageController;
            var param = parameter as SetPropertyCommandParameter;

            // Repeats the check because Execute can be called directly without CanExecute.
            if(CanExecute(parameter) == false)
            {
                // cannot execute
                return;
            }

            // Null-conditionals return early if the page controller, the shape or its model is
            // missing.
            var model = pageController?.GetVascoShape(param.ShapeName)?.Model;
            if (model == null)
            {
                return;
            }

            // Looks up the property by name in the namespace's property dictionary; the as cast
            // gives null when the entry is not a PropertyModel.
            var prop = ((IDictionary<string, object>)model.GetPropertiesByNamespace(param.Namespace))[param.Property] as PropertyModel;
            var type = prop.PropType;
            
            var value = param.Value;
            // Only string, double and ZenmerexTimeSpan are handled; a property of any other type
            // is left unchanged without any error.
            if (type == typeof(string))
            {
                prop.SetObjValue(value);
            }
            else if (type == typeof(Double))
            {
                // Invariant culture with NumberStyles.Number means "1,234.5" parses to 1234.5 on
                // any system locale; if parsing fails the property keeps its old value.
                if (Double.TryParse(value, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out double dValue))
                {
                    prop.SetObjValue(dValue);
                }
            }
            else if (type == typeof(ZenmerexTimeSpan))
            {
                // ParseFromString gets "s" as its third argument; if it returns false the property
                // is not changed.
                if (ZenmerexTimeSpan.ParseFromString(value, out ZenmerexTimeSpan time, "s"))
                {
                    prop.SetObjValue(time);
                }
            }
        }
    }
}
