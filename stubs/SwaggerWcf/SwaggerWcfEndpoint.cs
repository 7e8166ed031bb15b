// Stand-in for SwaggerWcf's documentation endpoint (SwaggerWcf.SwaggerWcfEndpoint and its WCF
// contract ISwaggerWcfEndpoint) and its Info model: GET swagger.json answers a Swagger 2.0 document
// built from the SwaggerWcf attributes of the services in the loaded assemblies. The bundled
// Swagger UI is not part of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Newtonsoft.Json.Linq;
using SwaggerWcf.Attributes;
using SwaggerWcf.Models;

namespace SwaggerWcf.Models
{
    /// <summary>
    /// This stub has only Version and Description; SwaggerWcf's Info also carries a title, contact
    /// and license.
    /// </summary>
    public class Info
    {
        public string Version { get; set; }
        public string Description { get; set; }
    }
}

namespace SwaggerWcf
{
    [ServiceContract]
    public interface ISwaggerWcfEndpoint
    {
        [OperationContract]
        [WebGet(UriTemplate = "/swagger.json", BodyStyle = WebMessageBodyStyle.Bare)]
        Stream GetSwaggerFile();
    }

    public class SwaggerWcfEndpoint : ISwaggerWcfEndpoint
    {
        private static Info info = new Info();
        private static string basePath;

        /// <summary>
        /// securityDefinitions is ignored in this stub, so the document has no security
        /// definitions, unlike SwaggerWcf, which writes the configured ones into it.
        /// </summary>
        public static void Configure(Info info, object securityDefinitions = null, string basePath = null)
        {
            SwaggerWcfEndpoint.info = info ?? new Info();
            SwaggerWcfEndpoint.basePath = basePath;
        }

        public Stream GetSwaggerFile()
        {
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
            return new MemoryStream(Encoding.UTF8.GetBytes(Build().ToString()));
        }

        /// <summary>
        /// The document: one path per operation of each [SwaggerWcf] class's service contracts,
        /// its verb and route from WebInvoke, the rest from the SwaggerWcf attributes on the
        /// contract's or the class's method.
        /// </summary>
        public static JObject Build()
        {
            var doc = new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = new JObject { ["title"] = "", ["version"] = info.Version ?? "", ["description"] = info.Description ?? "" },
                ["basePath"] = basePath ?? "/",
                ["paths"] = new JObject()
            };
            var tags = new SortedSet<string>();
            foreach (Type service in AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                .Where(t => t.IsDefined(typeof(SwaggerWcfAttribute), false)))
            {
                var serviceInfo = service.GetCustomAttribute<SwaggerWcfServiceInfoAttribute>();
                if (serviceInfo != null)
                {
                    doc["info"]["title"] = serviceInfo.Title;
                    doc["info"]["version"] = serviceInfo.Version;
                    doc["info"]["description"] = serviceInfo.Description ?? doc["info"]["description"];
                }
                string servicePath = service.GetCustomAttribute<SwaggerWcfAttribute>().ServicePath.TrimEnd('/');
                foreach (Type contract in service.GetInterfaces().Where(i => i.IsDefined(typeof(ServiceContractAttribute), false)))
                {
                    InterfaceMapping map = service.GetInterfaceMap(contract);
                    for (int i = 0; i < map.InterfaceMethods.Length; i++)
                    {
                        MethodInfo method = map.InterfaceMethods[i];
                        var attributes = method.GetCustomAttributes().Concat(map.TargetMethods[i].GetCustomAttributes()).ToList();
                        if (attributes.OfType<SwaggerWcfHiddenAttribute>().Any())
                            continue;
                        var operation = Operation(method, attributes, out string verb, out string route);
                        foreach (var tag in attributes.OfType<SwaggerWcfTagAttribute>())
                            tags.Add(tag.Name);
                        string path = servicePath + "/" + route.TrimStart('/');
                        var pathItem = (JObject)doc["paths"][path] ?? new JObject();
                        pathItem[verb.ToLowerInvariant()] = operation;
                        doc["paths"][path] = pathItem;
                    }
                }
            }
            doc["tags"] = new JArray(tags.Select(t => new JObject { ["name"] = t }));
            return doc;
        }

        private static JObject Operation(MethodInfo method, List<Attribute> attributes, out string verb, out string route)
        {
            var invoke = attributes.OfType<WebInvokeAttribute>().First();
            verb = invoke.Method;
            route = invoke.UriTemplate;

            var path = new JObject
            {
                ["tags"] = new JArray(attributes.OfType<SwaggerWcfTagAttribute>().Select(t => t.Name)),
                ["operationId"] = method.Name,
                ["produces"] = new JArray(invoke.ResponseFormat == WebMessageFormat.Json ? "application/json" : "application/xml")
            };
            var summary = attributes.OfType<SwaggerWcfPathAttribute>().FirstOrDefault();
            if (summary != null)
            {
                path["summary"] = summary.Summary;
                path["description"] = summary.Description;
            }
            var parameters = new JArray();
            foreach (ParameterInfo parameter in method.GetParameters())
            {
                string place = route.IndexOf("{" + parameter.Name + "}", StringComparison.OrdinalIgnoreCase) >= 0 ? "path" : "body";
                var item = new JObject { ["name"] = parameter.Name, ["in"] = place, ["required"] = true };
                if (place == "body")
                    item["schema"] = Schema(parameter.ParameterType);
                else
                    item["type"] = Schema(parameter.ParameterType)["type"];
                parameters.Add(item);
            }
            path["parameters"] = parameters;
            var ok = new JObject { ["description"] = "OK" };
            if (method.ReturnType != typeof(void))
                ok["schema"] = Schema(method.ReturnType);
            var responses = new JObject { ["200"] = ok };
            foreach (var response in attributes.OfType<SwaggerWcfResponseAttribute>())
                responses[((int)response.Code).ToString()] = new JObject { ["description"] = response.Description ?? response.Code.ToString() };
            path["responses"] = responses;
            return path;
        }

        private static JObject Schema(Type type)
        {
            if (type == typeof(string))
                return new JObject { ["type"] = "string" };
            if (typeof(Stream).IsAssignableFrom(type))
                return new JObject { ["type"] = "string", ["format"] = "binary" };
            if (type.IsArray)
                return new JObject { ["type"] = "array", ["items"] = Schema(type.GetElementType()) };
            var properties = new JObject();
            foreach (PropertyInfo property in type.GetProperties().Where(p => p.IsDefined(typeof(DataMemberAttribute), false)))
                properties[property.Name] = Schema(property.PropertyType);
            return new JObject { ["type"] = "object", ["properties"] = properties };
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
