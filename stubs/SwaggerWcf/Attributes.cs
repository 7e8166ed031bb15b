// Stand-in for SwaggerWcf's attributes (SwaggerWcf.Attributes), which mark a WCF service and its
// operations for the Swagger document SwaggerWcfEndpoint builds.
using System;
using System.Net;

namespace SwaggerWcf.Attributes
{
    /// <summary>Marks a service class to document; servicePath is put before its UriTemplates.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SwaggerWcfAttribute : Attribute
    {
        public SwaggerWcfAttribute(string servicePath) { ServicePath = servicePath; }
        public string ServicePath { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SwaggerWcfServiceInfoAttribute : Attribute
    {
        public SwaggerWcfServiceInfoAttribute(string title, string version) { Title = title; Version = version; }
        public string Title { get; }
        public string Version { get; }
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerWcfTagAttribute : Attribute
    {
        public SwaggerWcfTagAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SwaggerWcfPathAttribute : Attribute
    {
        public SwaggerWcfPathAttribute(string summary, string description) { Summary = summary; Description = description; }
        public string Summary { get; }
        public string Description { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SwaggerWcfHiddenAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerWcfResponseAttribute : Attribute
    {
        public SwaggerWcfResponseAttribute(HttpStatusCode code) { Code = code; }
        public HttpStatusCode Code { get; }
        public string Description { get; set; }
    }
}
