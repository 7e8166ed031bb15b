// Stand-in for JsonFx: JsonWriter writes objects as JSON and JsonReader reads JSON into
// ExpandoObjects and arrays, both handing on to Newtonsoft.Json.
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Reflection;
using System.Xml.Serialization;

namespace JsonFx.Serialization
{
    public interface IResolverStrategy { }

    public class DataWriterSettings
    {
        public DataWriterSettings(IResolverStrategy resolverStrategy) { ResolverStrategy = resolverStrategy; }
        internal IResolverStrategy ResolverStrategy { get; }
    }
}


namespace JsonFx.Xml.Resolvers
{
    public class XmlResolverStrategy : JsonFx.Serialization.IResolverStrategy { }
}

namespace JsonFx.Json
{
    public class JsonWriter
    {
        // NaN and infinities are written as the bare symbols, which JsonReader reads back as doubles.
        private readonly JsonSerializerSettings settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, FloatFormatHandling = FloatFormatHandling.Symbol };

        public JsonWriter() { }

        /// <summary>The XML resolver strategy leaves out the members marked [XmlIgnore].</summary>
        public JsonWriter(JsonFx.Serialization.DataWriterSettings settings)
        {
            if (settings.ResolverStrategy is JsonFx.Xml.Resolvers.XmlResolverStrategy)
                this.settings.ContractResolver = new XmlIgnoreResolver();
        }

        public string Write(object value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        private class XmlIgnoreResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Ignored |= member.IsDefined(typeof(XmlIgnoreAttribute), true);
                return property;
            }
        }
    }

    public class JsonReader
    {
        public dynamic Read(string value)
        {
            return ToDynamic(JToken.Parse(value));
        }

        private static object ToDynamic(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    IDictionary<string, object> result = new ExpandoObject();
                    foreach (var p in o.Properties())
                        result[p.Name] = ToDynamic(p.Value);
                    return result;
                case JArray a:
                    return a.Select(ToDynamic).ToArray();
                case JValue v:
                    return v.Value;
            }
            return null;
        }
    }
}
