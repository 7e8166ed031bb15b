// Stand-in for CS-Script (CSScriptLibrary): LoadMethod compiles a set of methods with the
// framework's CodeDom C# compiler, and AsmHelper finds a static method in the result.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.CSharp;

namespace CSScriptLibrary
{
    public delegate object MethodDelegate(params object[] paramters);

    public class Settings
    {
        internal List<string> SearchDirs { get; } = new List<string>();

        public void AddSearchDir(string dir)
        {
            if (!SearchDirs.Contains(dir))
                SearchDirs.Add(dir);
        }
    }

    public static class CSScript
    {
        public static Settings GlobalSettings { get; } = new Settings();

        public static bool AssemblyResolvingEnabled { get; set; }

        /// <summary>
        /// Compiles the methods in code (after its using lines) as members of a static class and
        /// loads the assembly. The usings name the assemblies to reference: loaded ones, or files
        /// of that name in the search directories.
        /// </summary>
        public static Assembly LoadMethod(string code, string assemblyFile, bool debugBuild)
        {
            var usings = Regex.Matches(code, @"^\s*using\s+([\w.]+)\s*;", RegexOptions.Multiline).Cast<Match>().ToList();
            int split = usings.Count > 0 ? usings.Last().Index + usings.Last().Length : 0;
            string source = code.Substring(0, split) + Environment.NewLine
                + "public static class Scripting_DynamicClass {" + code.Substring(split) + Environment.NewLine + "}";

            var parameters = new CompilerParameters
            {
                OutputAssembly = assemblyFile,
                IncludeDebugInformation = debugBuild,
                GenerateInMemory = false,
            };
            parameters.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll", "Microsoft.CSharp.dll" });
            foreach (Match u in usings)
            {
                string reference = FindAssembly(u.Groups[1].Value);
                if (reference != null && !parameters.ReferencedAssemblies.Contains(reference))
                    parameters.ReferencedAssemblies.Add(reference);
            }

            using (var compiler = new CSharpCodeProvider())
            {
                var result = compiler.CompileAssemblyFromSource(parameters, source);
                if (result.Errors.HasErrors)
                    throw new ApplicationException(string.Join(Environment.NewLine, result.Errors.Cast<CompilerError>().Where(e => !e.IsWarning)));
                return Assembly.Load(File.ReadAllBytes(assemblyFile));
            }
        }

        private static string FindAssembly(string nameSpace)
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && a.GetName().Name == nameSpace && a.Location != "");
            if (loaded != null)
                return loaded.Location;
            return GlobalSettings.SearchDirs.Select(d => Path.Combine(d, nameSpace + ".dll")).FirstOrDefault(File.Exists);
        }
    }

    public class AsmHelper : IDisposable
    {
        private readonly Assembly assembly;

        public AsmHelper(Assembly assembly)
        {
            this.assembly = assembly;
        }

        /// <summary>
        /// Finds the static method "Type.Method" ("*" for any type) that takes the given argument types.
        /// </summary>
        public MethodDelegate GetStaticMethodWithArgs(string methodName, params Type[] list)
        {
            int dot = methodName.LastIndexOf('.');
            string typeName = methodName.Substring(0, dot), name = methodName.Substring(dot + 1);
            foreach (var type in assembly.GetTypes().Where(t => typeName == "*" || t.FullName == typeName))
            {
                var method = type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, list, null);
                if (method != null)
                    return args => method.Invoke(null, args);
            }
            throw new ApplicationException("Method " + methodName + " cannot be found.");
        }

        public void Dispose() { }
    }
}
