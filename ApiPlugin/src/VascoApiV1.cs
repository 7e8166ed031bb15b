/*
 * Exposes the Visio document that is open in the add-in as a REST service described for
 * SwaggerWcf. Queries read the active page controller directly: they list shapes of one model type
 * or read a shape's properties by namespace. Changes go through Events.FireCommand, which is given
 * an AutoResetEvent; the call then blocks for up to 10 seconds waiting for that handle. Where a
 * new shape is expected, it is then read back from the first item of the active window's
 * selection. Failures become WebFaultException status codes, a 408 status on the response, or a
 * null result when no page controller is active.
 */
using ApiPlugin.V1;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using WelnoVex;
using WelnoVex.Models;
using WelnoVex.Plugin;
using WelnoVex.Plugins;
using RalraRa;
using RalraRa.Model.DataLines;
using RalraRa.Shapes;
using Visio = Microsoft.Office.Interop.Visio;

namespace ApiPlugin
{
    /// <summary>
    /// WCF keeps one service instance for every call, and Single concurrency lets only one call run
    /// at a time. A request blocked in one of the 10-second waits therefore holds back every other
    /// request until it returns.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [SwaggerWcf.Attributes.SwaggerWcfAttribute("/vasco")]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Single, InstanceContextMode = InstanceContextMode.Single)]
    [SwaggerWcf.Attributes.SwaggerWcfServiceInfo("VascoApi", "v1", Description = "RESTful Api Description for VASCO")]
    public class VascoApiV1 : V1.IVascoApiV1
    {
        public VersionInfo Version()
        {
            V1.VersionInfo ret = new VersionInfo();
            ret.Version = ThisPlugin.Instance.Version;
            ret.Product = ThisPlugin.VascoAddIn.Application.ProductName + " " + ThisPlugin.VascoAddIn.Application.Version;
            // Visio reports true as -1, so -1 maps to "x86" and any other value to "x64".
            ret.Plattform = ThisPlugin.VascoAddIn.Application.IsVisio32 == -1 ? "x86" : "x64";
            // Joins the OS version, platform, bitness and service pack with spaces; an empty
            // service pack leaves a trailing space.
            ret.OS = Environment.OSVersion.ToString() + " " + Environment.OSVersion.Platform.ToString() + " " + (Environment.Is64BitOperatingSystem ? "x64" : "x86") + " " + Environment.OSVersion.ServicePack.ToString();
            return ret;
        }

        [SwaggerWcf.Attributes.SwaggerWcfResponse(HttpStatusCode.BadRequest, Description = "No active VASCO document")]
        [SwaggerWcf.Attributes.SwaggerWcfResponse(HttpStatusCode.RequestTimeout, Description = "Operation timed out")]
        public VascoItemInfo AddConnection(string source, string target)
        {
            // This is the only shape-creating call that answers a missing page controller with
            // 400; AddSerialShape returns null instead.
            if (ThisPlugin.VascoAddIn.ActivePageController == null)
            {
                throw new WebFaultException<string>("No active VASCO document!", HttpStatusCode.BadRequest);
            }

            AutoResetEvent waitHandle = new AutoResetEvent(false);
            // The two shape identifiers are passed as command arguments with no parameter object,
            // and the type is named by FullName rather than by assembly-qualified name.
            Events.FireCommand(new string[] { source, target }, typeof(RalraRa.Commands.AddConnection).FullName, null, waitHandle);

            // WaitOne returns false when the handle is not set within 10000 ms, which leads to the
            // 408 fault below.
            if (waitHandle.WaitOne(10000))
            {
                // Visio selections are 1-based, so this reads the first selected shape in the
                // active window and takes it to be the new connector.
                Visio.Shape shape = Globals.Application.ActiveWindow.Selection[1];
                ZenmerexShape newShape = Globals.VascoAddIn.ActivePageController.GetVascoShape(shape.Name);
                newShape.Model.GetPropertiesByNamespace("Vasco");
                // Both Name and Id carry the Visio shape name.
                return new VascoItemInfo() { Name = newShape.Shape.Name.ToString(), Id = newShape.Shape.Name.ToString() };
            }
            else
            {
                throw new WebFaultException<string>("Operation timed out!", HttpStatusCode.RequestTimeout);
            }
        }

        /// <summary>
        /// Without an active page controller this returns null rather than a fault, so the client
        /// gets an empty result instead of an error status.
        /// </summary>
        public VascoItemInfo AddSerialShape(string shapeId, string shapeType)
        {
            if (ThisPlugin.VascoAddIn.ActivePageController == null)
            {
                return null;
            }

            Type modelType = null;
            string stencil = null;
            // Matching is case-sensitive. For example "Inventory" selects BufferModel and also
            // names the stencil "Inventory", while "Process" leaves the stencil null; "process"
            // falls to the default branch and gets 412.
            switch (shapeType)
            {
                case "Process":
                    modelType = typeof(ProcessModel);
                    break;

                case "Inventory":
                    modelType = typeof(BufferModel);
                    stencil = shapeType;
                    break;

                default:
                    // The content type is set to plain text before throwing, so the fault body is
                    // the bare message.
                    WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";
                    throw new WebFaultException<string>($"Unknown VSM type {shapeType}!", System.Net.HttpStatusCode.PreconditionFailed);
            }

            // The model type travels as an assembly-qualified name string, and Serial placement
            // without a long flow connection is fixed for every call.
            RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter parameter = new RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter()
            {
                LongFlowConnection = false,
                ModelType = modelType.AssemblyQualifiedName,
                Position = RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Serial,
                StencilName = stencil
            };
            AutoResetEvent wait = new AutoResetEvent(false);
            // The existing shape named by shapeId is the only command argument.
            Events.FireCommand(new string[] { shapeId }, typeof(RalraRa.Commands.AddVsmShape).FullName, parameter, wait);
            if (wait.WaitOne(10000))
            {
                // As in AddConnection, the result is taken from the first selected shape after the
                // command has finished.
                Visio.Shape shape = Globals.Application.ActiveWindow.Selection[1];
                ZenmerexShape vascoShape = Globals.VascoAddIn.ActivePageController.GetVascoShape(shape.Name);
                vascoShape.Model.GetPropertiesByNamespace("Vasco");
                return new VascoItemInfo() { Name = shape.Name, Id = shape.Name.ToString() };
            }
            else
            {
                // A timeout is reported as 408 with a plain-text message naming the shape that was
                // passed in.
                WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";
                throw new WebFaultException<string>($"AddSerialProcess for {shapeId} failed!", System.Net.HttpStatusCode.RequestTimeout);
            }
        }

        /// <summary>
        /// Each customer's Name and Id are both its shape name. A page with no customers yields an
        /// empty array, and a missing controller yields null.
        /// </summary>
        public VascoItemInfo[] Customers()
        {
            PageController controller = ThisPlugin.VascoAddIn.ActivePageController;
            if (controller == null)
            {
                return null;

            }
            else
            {
                List<VascoItemInfo> ret = new List<VascoItemInfo>();
                foreach (var customer in controller.GetShapes<CustomerModel>())
                {
                    ret.Add(new VascoItemInfo() { Name = customer.Shape.Name, Id = customer.Shape.Name.ToString() });
                }
                return ret.ToArray();
            }
        }

        public VascoItemInfo[] Suppliers()
        {
            PageController controller = ThisPlugin.VascoAddIn.ActivePageController;
            if (controller == null)
            {
                return null;

            }
            else
            {
                List<VascoItemInfo> ret = new List<VascoItemInfo>();
                foreach (var supplier in controller.GetShapes<SupplierModel>())
                {
                    ret.Add(new VascoItemInfo() { Name = supplier.Shape.Name, Id = supplier.Shape.Name.ToString() });
                }
                return ret.ToArray();
            }
        }

        /// <summary>
        /// Unlike Customers and Suppliers, the Name comes from the ProcessName property in the
        /// "Vasco" namespace.
        /// </summary>
        public VascoItemInfo[] Processes()
        {
            PageController controller = ThisPlugin.VascoAddIn.ActivePageController;
            if (controller == null)
            {
                return null;

            }
            else
            {
                List<VascoItemInfo> ret = new List<VascoItemInfo>();
                foreach (var process in controller.GetShapes<ProcessModel>())
                {
                    // The property bag is an ExpandoObject read through dynamic, so a shape
                    // without ProcessName throws a runtime binder exception and fails the whole
                    // listing.
                    dynamic props = process.Model.GetPropertiesByNamespace("Vasco");
                    ret.Add(new VascoItemInfo() { Name = props.ProcessName.Value, Id = process.Shape.Name.ToString() });
                }
                return ret.ToArray();
            }
        }

        /// <summary>
        /// No page controller check is made here; the body is handed to the command as a string.
        /// </summary>
        public void NewVascoDocument(Stream value)
        {
            string jsonString = null;
            using (StreamReader sr = new StreamReader(value))
            {
                // Only the first line of the body is read, so anything after the first line break
                // is dropped, and an empty body yields null.
                jsonString = sr.ReadLine();
            }
            AutoResetEvent wait = new AutoResetEvent(false);
            // Commands defined in this plugin are named by assembly-qualified name, and the
            // document list is passed as an empty argument array.
            Events.FireCommand(new string[] { }, typeof(Commands.NewVascoDocument).AssemblyQualifiedName, jsonString, wait);
            // A command that does not finish within 10 seconds is answered with 408.
            if (!wait.WaitOne(10000))
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.RequestTimeout;
            }
        }

        /// <summary>
        /// Takes no input. The command gets no arguments and no parameter, and only a timeout
        /// changes the response status.
        /// </summary>
        public void AutoLayoutCustomer()
        {
            AutoResetEvent waitHandle = new AutoResetEvent(false);
            Events.FireCommand(new string[] { }, typeof(Commands.AutoLayoutCustomer).AssemblyQualifiedName, null, waitHandle);
            if (!waitHandle.WaitOne(10000))
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.RequestTimeout;
            }
        }

        /// <summary>
        /// Returns the names of the property namespaces of the shape's model, or null when no page
        /// controller is active.
        /// </summary>
        public string[] GetNamespaces(string shapeId)
        {
            PageController controller = ThisPlugin.VascoAddIn.ActivePageController;
            if (controller == null)
            {
                return null;
            }
            else
            {
                return controller.GetVascoModel(shapeId).GetPropertiesNamespaces().ToArray();
            }
        }

        public Stream GetPropertiesInNamespace(string shapeId, string nameSpace)
        {
            PageController controller = ThisPlugin.VascoAddIn.ActivePageController;
            if (controller == null)
            {
                return null;
            }
            else
            {
                // The named namespace's properties come back as an ExpandoObject whose values are
                // PropertyModel entries.
                ExpandoObject dynamicRet = controller.GetVascoModel(shapeId).GetPropertiesByNamespace(nameSpace);
                // A fresh ExpandoObject, used through its dictionary view, lets Json.NET write
                // each key as a JSON member.
                IDictionary<string, object> ret = new ExpandoObject();
                // Every value is flattened to its ToString() text. The exception is
                // MySelectedList, which is replaced by its JsonData string, so clients receive
                // strings, or null for a value that is not set.
                foreach (var prop in (IEnumerable<KeyValuePair<string, object>>)dynamicRet)
                {
                    // A property entry that is not a PropertyModel makes this line throw; a null
                    // ObjValue goes out as null.
                    object value = (prop.Value as PropertyModel).ObjValue;
                    object retValue = value?.ToString();
                    if (value is MySelectedList)
                    {
                        retValue = (value as MySelectedList).JsonData;
                    }
                    ret.Add(prop.Key, retValue);
                }

                WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
                // The result is returned as a raw stream, so WCF does not serialize it again. The
                // JSON is wrapped by hand under one key, for example {
                // "GetPropertiesInNamespaceResult": {"ProcessName":"Weld"} }.
                return new System.IO.MemoryStream(Encoding.UTF8.GetBytes("{ \"GetPropertiesInNamespaceResult\": " + JsonConvert.SerializeObject(ret) + " }"));
            }
        }

        public V1.Property GetVascoProperty(string shapeId, string nameSpace, string property)
        {
            PageController controller = ThisPlugin.VascoAddIn.ActivePageController;
            if (controller == null)
            {
                return null;
            }
            else
            {
                // The ExpandoObject is read through its dictionary view so the property can be
                // looked up by a runtime name.
                IDictionary<string, object> dynamicRet = controller.GetVascoModel(shapeId).GetPropertiesByNamespace(nameSpace);
                // The dictionary indexer throws KeyNotFoundException for an unknown property name.
                // The value is returned as text, or null when it has none.
                return new V1.Property() { Name = property, Value = ((dynamicRet[property] as WelnoVex.Models.PropertyModel).ObjValue)?.ToString() };
            }
        }

        /// <summary>
        /// No page controller check is made here; the shape, namespace and property name go into
        /// the parameter object unchanged.
        /// </summary>
        public void SetVascoProperty(string shapeId, string nameSpace, string property, Stream value)
        {
            // read value of the stream
            string jsonString = null;
            using (StreamReader sr = new StreamReader(value))
            {
                // As in NewVascoDocument, only the first line of the body is kept and passed on as
                // the raw value string.
                jsonString = sr.ReadLine();
            }

            // async method call
            ApiPlugin.Commands.SetProperty.SetPropertyCommandParameter parameter = new Commands.SetProperty.SetPropertyCommandParameter()
            {
                ShapeName = shapeId,
                Namespace = nameSpace,
                Property = property,
                Value = jsonString
            };
            // Setting the property goes through a command rather than changing the model here. A
            // timeout is answered with 408.
            AutoResetEvent waitHandle = new AutoResetEvent(false);
            Events.FireCommand(new string[] { }, typeof(Commands.SetProperty).AssemblyQualifiedName, parameter, waitHandle);
            if (!waitHandle.WaitOne(10000))
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.RequestTimeout;
            }
        }

        /// <summary>
        /// The Name is the StorageNumber property's value formatted as text, while the Id stays the
        /// shape name.
        /// </summary>
        public VascoItemInfo[] Buffers()
        {
            PageController controller = ThisPlugin.VascoAddIn.ActivePageController;
            if (controller == null)
            {
                return null;

            }
            else
            {
                List<VascoItemInfo> ret = new List<VascoItemInfo>();
                foreach (var buffer in controller.GetShapes<BufferModel>())
                {
                    dynamic props = buffer.Model.GetPropertiesByNamespace("Vasco");
                    ret.Add(new VascoItemInfo() { Name = string.Format("{0}", props.StorageNumber.Value), Id = buffer.Shape.Name.ToString() });
                }
                return ret.ToArray();
            }
        }

        /// <summary>
        /// This works like Buffers but lists internal flow shapes and takes the Name from
        /// InternalFlowNumber.
        /// </summary>
        public VascoItemInfo[] InternalTransports()
        {
            PageController controller = ThisPlugin.VascoAddIn.ActivePageController;
            if (controller == null)
            {
                return null;

            }
            else
            {
                List<VascoItemInfo> ret = new List<VascoItemInfo>();
                foreach (var flow in controller.GetShapes<InternalFlowModel>())
                {
                    dynamic props = flow.Model.GetPropertiesByNamespace("Vasco");
                    ret.Add(new VascoItemInfo() { Name = string.Format("{0}", props.InternalFlowNumber.Value), Id = flow.Shape.Name.ToString() });
                }
                return ret.ToArray();
            }
        }

        [SwaggerWcf.Attributes.SwaggerWcfResponse(HttpStatusCode.ServiceUnavailable, Description = "CalculationMode is not activated on the active VASCO document")]
        public Stream GetDataLines()
        {
            // A missing document and a document outside CalculationMode both give the same 503
            // fault.
            if (ThisPlugin.VascoAddIn.ActiveZenmerexDocument == null || ThisPlugin.VascoAddIn.ActiveZenmerexDocument.Mode != VascoDocument.ModeType.CalculationMode)
            {
                throw new WebFaultException<string>("CalculationMode is not activated on the active VASCO document!", HttpStatusCode.ServiceUnavailable);
            }

            // Each data line contributes its summary under its runtime type's full name, and lines
            // whose summary is null are left out.
            var data = DataLineManager.Instance.getDataLines();

            IDictionary<string, object> dynamicRet = new ExpandoObject();
            foreach (var item in data)
            {
                var summaryData = item.GetSummaryData();
                if (summaryData != null)
                {
                    // Adding through the dictionary view throws ArgumentException if two data
                    // lines share a type, because the key would repeat.
                    dynamicRet.Add(item.GetType().ToString(), summaryData);
                }
            }

            WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
            // Unlike GetPropertiesInNamespace, the object is serialized without a wrapping result
            // key.
            return new System.IO.MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dynamicRet)));
        }

        [SwaggerWcf.Attributes.SwaggerWcfResponse(HttpStatusCode.ServiceUnavailable, Description = "CalculationMode is not activated on the active VASCO document")]
        [SwaggerWcf.Attributes.SwaggerWcfResponse(HttpStatusCode.NotFound, Description = "No plugin with the given name found")]
        [SwaggerWcf.Attributes.SwaggerWcfResponse(System.Net.HttpStatusCode.NoContent, Description = "Plugin contains not data")]
        public Stream GetPluginData(string pluginName)
        {
            // The plugin lookup runs before the mode check, so an unknown name gives 404 even when
            // the document is not in CalculationMode.
            var plugin = PluginManager.Instance.FindVascoPlugin(pluginName);
            if (plugin == null)
            {
                throw new WebFaultException<string>($"Plugin with name '{pluginName}' not found!", HttpStatusCode.NotFound);
            }

            if (ThisPlugin.VascoAddIn.ActiveZenmerexDocument == null || ThisPlugin.VascoAddIn.ActiveZenmerexDocument.Mode != VascoDocument.ModeType.CalculationMode)
            {
                throw new WebFaultException<string>("CalculationMode is not activated on the active VASCO document!", HttpStatusCode.ServiceUnavailable);
            }

            var data = plugin.GetData();
            if (data == null)
            {
                // A plugin that returns null data is answered with 204 and a message.
                throw new WebFaultException<string>("Plugin contains not data!", System.Net.HttpStatusCode.NoContent);
            }

            WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
            // Whatever object the plugin returns is serialized as-is into the UTF-8 JSON body.
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data)));

        }
    }
}
