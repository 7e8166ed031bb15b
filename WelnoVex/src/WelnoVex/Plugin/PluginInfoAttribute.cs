/*
 * Assembly-level attributes that describe an add-in or plug-in. VascoAddInTypeAttribute carries
 * one type, fixed by its constructor. PluginInfoAttribute takes a required name, with the other
 * metadata set as named arguments. AttributeUsage leaves AllowMultiple false, so each attribute
 * can be applied only once per assembly.
 */
using System;

namespace WelnoVex.Plugin
{
    public enum MaturityLevel
    {
        /// <summary>
        /// TRL7 is the only level defined, so it is also the default value of MaturityLevel.
        /// </summary>
        TRL7
    }

    /// <summary>
    /// Names the class that holds an add-in assembly's globals.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class VascoAddInTypeAttribute : Attribute
    {
        public VascoAddInTypeAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    /// <summary>
    /// Describes an add-in or plug-in assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PluginInfoAttribute : Attribute
    {
        public PluginInfoAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string APIVersion { get; set; }
        public string Title { get; set; }
        public string Namespace { get; set; }
        public string Description { get; set; }
        public string Vendor { get; set; }
        public MaturityLevel MaturityLevel { get; set; }
        /// <summary>
        /// The add-in's startup joins these three values as Major.Minor.Build. VersionRevision is
        /// not part of that string.
        /// </summary>
        public int VersionMajor { get; set; }
        public int VersionMinor { get; set; }
        public int VersionBuild { get; set; }
        public int VersionRevision { get; set; }
        public Type VisioEntityType { get; set; }
        public string VisioFileExtension { get; set; }
        public string VisioName { get; set; }
    }
}
