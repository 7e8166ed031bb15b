/*
 * Exercises the REST API plug-in end to end. The static constructor reuses the add-in that
 * RalraRaTests sets up and adds the field definitions the endpoints read. It then picks a free
 * loopback port and hands it to the plug-in through a registry value that exists only while
 * Initialize runs. Tests drop shapes from the core stencil onto the shared active page and call
 * the API over HTTP through Call. Call sends the request from a worker thread and lets Visio idle
 * on the test thread until the request ends. Get adds the 200 check and JSON parsing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ApiPlugin;
using Microsoft.Office.Interop.Visio;
using Newtonsoft.Json.Linq;
using RalraRa;
using RalraRa.Plugins;
using RalraRa.Shapes;
using WelnoVex.Models;
using Xunit;

namespace VASCO.Tests
{
    /// <summary>
    /// The REST API plug-in started on the add-in of RalraRaTests, on a free port set through its
    /// registry value, and called over HTTP on localhost.
    /// </summary>
    public class ApiPluginTests
    {
        /// <summary>
        /// Visio application of the shared add-in, read once the RalraRaTests setup has run.
        /// </summary>
        private static readonly Application App;
        private static readonly string Url;
        /// <summary>
        /// The core stencil next to the test binaries; Add loads it for shapes and the NewDocument
        /// test copies it.
        /// </summary>
        private static readonly string Stencil = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", "CoreStencil.vss");

        static ApiPluginTests()
        {
            // Forces RalraRaTests' static constructor to run first, so Globals holds an
            // application and add-in before anything here reads them; if it already ran, this does
            // nothing.
            RuntimeHelpers.RunClassConstructor(typeof(RalraRaTests).TypeHandle);
            App = Globals.Application;
            // The databox reads WelviDor's field definitions.
            Field(typeof(CustomerModel), "ListShiftModel", "LIST_ShiftModel", "");
            // The listing test sets InternalFlowNumber on a transport, so the field is defined
            // here before any model reads its config.
            Field(typeof(InternalFlowModel), "MaterialSpreading", "double", "1");
            Field(typeof(InternalFlowModel), "InternalFlowNumber", "string", "");

            // Port 0 lets the system choose a free loopback port; the listener is stopped at once
            // so the plug-in can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The value exists only around Initialize; the finally block deletes it even when
            // Initialize throws.
            Utilities.WriteRegistryKey("RESTApiPort", port.ToString());
            try
            {
                new ThisPlugin().Initialize(new VascoPluginVisioParameters { vascoAddIn = Globals.VascoAddIn });
            }
            finally
            {
                Utilities.DeleteRegistryKey("RESTApiPort");
            }
            Url = $"http://localhost:{port}/vasco/";
        }

        /// <summary>
        /// Stores a definition under the id in the type's Vasco config, replacing any with that id;
        /// the text columns are empty, the field is visible and it is kept out of the databox.
        /// </summary>
        private static void Field(Type type, string id, string fieldType, string def)
        {
            var config = ModelBase.GetConfig(type, "Vasco");
            config.Fields[id] = new WelviDor.Config.VsmFieldDefinition(config)
            {
                Id = id, Type = fieldType, Default = def, LocalC = "", GraphC = "", DefaultC = "", ValueRangeC = "", IsVisible = true,
                Databox = new WelviDor.Config.DataBoxFieldDefinition { AvailableInDatabox = false }
            };
        }

        /// <summary>
        /// Read on each use, so it follows the active page controller; every test here adds to that
        /// page, so shapes from other tests may be on it.
        /// </summary>
        private static PageController Page => Globals.VascoAddIn.ActivePageController;

        /// <summary>
        /// A shape dropped from the shipped core stencil; the other tests' stencil is put back.
        /// </summary>
        private static ZenmerexShape Add(Type modelType, double x, double y)
        {
            // Path of the stencil now under ZENMEREX, so the finally block can reload it even if
            // creating the shape throws.
            string previous = Utilities.StencilDocuments["ZENMEREX"].FullName;
            Utilities.StencilDocuments.LoadStencil(Stencil, "ZENMEREX", false);
            try
            {
                var shape = Globals.ShapeFactory.Create(modelType, x, y);
                Page.AddShape(shape);
                return shape;
            }
            finally
            {
                Utilities.StencilDocuments.LoadStencil(previous, "ZENMEREX", false);
            }
        }

        /// <summary>
        /// Sends the request from another thread while this one plays Visio's, which runs the
        /// queued marker events when idle; returns the status and the body.
        /// </summary>
        private static (int Status, string Body) Call(string method, string path, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.Method = method;
            var task = Task.Run(() =>
            {
                // Only non-GET requests carry a body; a null body goes out as empty text/plain.
                if (method != "GET")
                {
                    request.ContentType = "text/plain";
                    using (var writer = new StreamWriter(request.GetRequestStream()))
                        writer.Write(body ?? "");
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    // Error statuses such as 404 come as a WebException carrying the response,
                    // which is read so the status can be asserted; a failure with no response
                    // still throws and surfaces through task.Result.
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return ((int)response.StatusCode, reader.ReadToEnd());
            });
            // Polls every 10 ms and lets Visio idle between polls, which runs the queued marker
            // events; blocking on the task alone would leave them pending while the request waits.
            while (!task.Wait(10))
                App.Idle();
            return task.Result;
        }

        private static JToken Get(string path)
        {
            var (status, body) = Call("GET", path);
            // Any status other than 200 fails the test before parsing.
            Assert.Equal(200, status);
            return JToken.Parse(body);
        }

        [Fact]
        public void VersionNamesThePluginAndVisio()
        {
            var version = Get("v1/version");

            Assert.Equal(typeof(ThisPlugin).Assembly.GetName().Version.ToString(), (string)version["Version"]);
            Assert.Equal(App.ProductName + " " + App.Version, (string)version["Product"]);
            // The response's key is spelled Plattform, as read here.
            Assert.Contains((string)version["Plattform"], new[] { "x86", "x64" });
            // StartsWith lets the response add text after the runtime's OS version string.
            Assert.StartsWith(Environment.OSVersion.ToString(), (string)version["OS"]);
        }

        [Fact]
        public void SwaggerDocumentListsTheEndpoints()
        {
            var doc = Get("api-doc/swagger.json");

            Assert.Equal("VascoApi", (string)doc["info"]["title"]);
            var paths = ((JObject)doc["paths"]).Properties().ToDictionary(p => p.Name, p => (JObject)p.Value);
            // Counts each property of a path object as one operation, so 15 is the operation total
            // over all paths.
            Assert.Equal(15, paths.Values.Sum(p => p.Count));
            Assert.Equal("Version info", (string)paths["/vasco/v1/version"]["get"]["summary"]);
            Assert.NotNull(paths["/vasco/v1/Shapes/{shapeId}/{nameSpace}/{property}"]["put"]);
            Assert.Equal("Operation timed out", (string)paths["/vasco/v1/Shapes/{source}/ConnectTo/{target}"]["post"]["responses"]["408"]["description"]);
            // NewDocument is served, as a test below shows, but is left out of the document.
            Assert.DoesNotContain("/vasco/v1/NewDocument", paths.Keys);
        }

        [Fact]
        public void ListsNameTheShapesOfTheActivePage()
        {
            var supplier = Add(typeof(SupplierModel), 1, 12);
            var process = Add(typeof(ProcessModel), 3, 12);
            var buffer = Add(typeof(BufferModel), 5, 12);
            var flow = Add(typeof(InternalFlowModel), 6, 12);
            var customer = Add(typeof(CustomerModel), 8, 12);
            process.Model.GetPropertiesByNamespace("Vasco").ProcessName.Value = "Press";
            buffer.Model.GetPropertiesByNamespace("Vasco").StorageNumber.Value = "B7";
            flow.Model.GetPropertiesByNamespace("Vasco").InternalFlowNumber.Value = "T1";

            // Contains rather than Equal, since the page may also hold shapes from other tests;
            // suppliers and customers are named by shape name, the others by the field set above.
            Assert.Contains(Get("v1/Suppliers"), i => (string)i["Id"] == supplier.Shape.Name && (string)i["Name"] == supplier.Shape.Name);
            Assert.Contains(Get("v1/Processes"), i => (string)i["Id"] == process.Shape.Name && (string)i["Name"] == "Press");
            Assert.Contains(Get("v1/Buffers"), i => (string)i["Id"] == buffer.Shape.Name && (string)i["Name"] == "B7");
            Assert.Contains(Get("v1/InternalTransports"), i => (string)i["Id"] == flow.Shape.Name && (string)i["Name"] == "T1");
            Assert.Contains(Get("v1/Customers"), i => (string)i["Id"] == customer.Shape.Name && (string)i["Name"] == customer.Shape.Name);
        }

        [Fact]
        public void ShapePropertiesAreReadAndSetThroughTheCommand()
        {
            var supplier = Add(typeof(SupplierModel), 1, 14);
            // The API addresses a shape by its Visio shape name.
            string id = supplier.Shape.Name;
            dynamic fields = supplier.Model.GetPropertiesByNamespace("Vasco");
            fields.Name.Value = "North";

            Assert.Equal(supplier.Model.GetPropertiesNamespaces(), Get($"v1/Shapes/{id}")["GetNamespacesResult"].Select(n => (string)n));
            var all = Get($"v1/Shapes/{id}/Vasco")["GetPropertiesInNamespaceResult"];
            Assert.Equal("North", (string)all["Name"]);
            // Lead is not set here, so 3 is the value a new supplier starts with; values come back
            // as JSON strings.
            Assert.Equal("3", (string)all["Lead"]);
            var lead = Get($"v1/Shapes/{id}/Vasco/Lead");
            Assert.Equal("Lead", (string)lead["Name"]);

            // Only the body's first line counts: 2.5 is taken, the line after it dropped, and the
            // field then holds the double 2.5.
            Assert.Equal(200, Call("PUT", $"v1/Shapes/{id}/Vasco/Lead", "2.5\nignored").Status);
            Assert.Equal(2.5, (double)fields.Lead.Value);
            Call("PUT", $"v1/Shapes/{id}/Vasco/Name", "South");
            Assert.Equal("South", (string)Get($"v1/Shapes/{id}/Vasco/Name")["Value"]);
        }

        [Fact]
        public void APathPropertyWithoutValueIsReadAsNull()
        {
            var supplier = Add(typeof(SupplierModel), 1, 18);
            string id = supplier.Shape.Name;
            // A path field is created without a value.
            supplier.Model.AddNewPropertyModelToModel("Vasco", new WelviDor.Config.VsmFieldDefinition(ModelBase.GetConfig(typeof(SupplierModel), "Vasco")) { Id = "Route", Type = "VSMPath" });

            // The path field has no value, so both the namespace listing and the single-property
            // read give JSON null.
            Assert.Equal(JTokenType.Null, Get($"v1/Shapes/{id}/Vasco")["GetPropertiesInNamespaceResult"]["Route"].Type);
            Assert.Equal(JTokenType.Null, Get($"v1/Shapes/{id}/Vasco/Route")["Value"].Type);
        }

        [Fact]
        public void NewDocumentOpensTheFileNamedInTheBodysFirstLine()
        {
            // A stencil opens without a window, so the add-in's active drawing stays.
            string file = Path.Combine(Path.GetTempPath(), "ApiPluginNew.vss");
            // A copy, so opening and closing it leaves the shared stencil untouched.
            File.Copy(Stencil, file, true);
            int count = App.Documents.Count;

            // The body's first line names the file; the second is ignored.
            Assert.Equal(200, Call("POST", "v1/NewDocument", file + "\nignored").Status);

            Assert.Equal(count + 1, App.Documents.Count);
            var doc = App.Documents[file];
            Assert.Equal("Customer", doc.Masters["Customer"].NameU);
            // Closed so later tests do not meet the extra document.
            doc.Close();
        }

        [Fact]
        public void AutoLayoutPutsTheCustomersRightOfTheLastProcess()
        {
            // x = 40 puts this process right of those other tests place at x = 3, so its right
            // edge is where the customers must start.
            var process = Add(typeof(ProcessModel), 40, 10);
            var customers = new[] { Add(typeof(CustomerModel), 2, 16), Add(typeof(CustomerModel), 4, 16) };
            Page.UpdateCache();

            Assert.Equal(200, Call("PUT", "v1/Customers/AutoLayout").Status);

            // Every customer on the page, other tests' ones included, sorted left to right.
            var all = Page.GetShapes<CustomerModel>().Select(c => c.Shape).OrderBy(s => s.Left()).ToList();
            // If the process's right edge were 41, the first customer would start at 41.1 and each
            // next one 0.1 right of the previous one's right edge; precision 6 absorbs rounding.
            Assert.Equal(process.Shape.Right() + 0.1, all[0].Left(), 6);
            for (int i = 1; i < all.Count; i++)
                Assert.Equal(all[i - 1].Right() + 0.1, all[i].Left(), 6);
            Assert.All(customers, c => Assert.True(c.Shape.Left() > process.Shape.Right()));
        }
    }
}
