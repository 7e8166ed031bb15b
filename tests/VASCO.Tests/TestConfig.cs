using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using WelnoVex.Config;
using WelnoVex.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VASCO.Tests
{
    /// <summary>
    /// Registers field definitions as the configuration workbook does.
    /// </summary>
    static class TestConfig
    {
        public static void Field(Type type, string nameSpace, string id, string fieldType, string def = "", string local = "", string graph = "")
        {
            var config = ModelBase.GetConfig(type, nameSpace);
            config.Fields[id] = new VsmFieldDefinition(config)
            {
                Id = id, Type = fieldType, Default = def, LocalC = local, GraphC = graph, DefaultC = "", ValueRangeC = "",
                IsCalculated = local != "" || graph != "", IsVisible = true
            };
        }

        /// <summary>
        /// The core fields a page model and its shapes need.
        /// </summary>
        public static void Core()
        {
            Field(typeof(TransportationSystemModel), "Vasco", "Id", "string");
            Field(typeof(TransportationSystemModel), "Vasco", "Label", "string");
            Field(typeof(TransportationSystemModel), "Vasco", "Costs", "double");
            Field(typeof(CustomerModel), "Vasco", "ListShiftModel", "LIST_ShiftModel");
            Field(typeof(InternalFlowModel), "Vasco", "MaterialSpreading", "double", "1");
        }

        /// <summary>
        /// A file's SHA-256, as a licence entry gives it for a workbook.
        /// </summary>
        public static string Hash(string file)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(File.ReadAllBytes(file)).Select(b => b.ToString("x2")));
        }
    }
}
