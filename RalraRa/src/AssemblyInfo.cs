using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using WelnoVex.Plugin;

// Allgemeine Informationen über eine Assembly werden über die folgenden 
// Attribute gesteuert. Ändern Sie diese Attributwerte, um die Informationen zu ändern,
// die einer Assembly zugeordnet sind.
[assembly: AssemblyTitle("RalraRa")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Northwind Research")]
[assembly: AssemblyProduct("RalraRa")]
[assembly: AssemblyCopyright("Copyright ©  2018")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("1.0.*")]
[assembly: AssemblyFileVersion("1.0.0.0")]

// Durch Festlegen von ComVisible auf FALSE werden die Typen in dieser Assembly
// für COM-Komponenten unsichtbar.  Wenn Sie auf einen Typ in dieser Assembly von
// COM zugreifen müssen, legen Sie das ComVisible-Attribut für diesen Typ auf "True" fest.
[assembly: ComVisible(false)]

[assembly: VascoAddInType(typeof(RalraRa.Globals))]
[assembly: PluginInfo("Vasco", APIVersion = "3.18.0", Title = "Vasco", Namespace = "Vasco",
  Description = "Vascos core functionality", Vendor = "Northwind Research", MaturityLevel = MaturityLevel.TRL7,
  VersionMajor = 3, VersionMinor = 18, VersionBuild = 0, VersionRevision = 0,
  VisioEntityType = typeof(WelnoVex.Models.VascoModel),
  VisioFileExtension = "otvx", VisioName = "Vasco")]

// Die folgende GUID bestimmt die ID der Typbibliothek, wenn dieses Projekt für COM verfügbar gemacht wird
[assembly: Guid("eeb5d253-ca66-4615-882d-89761588f093")]
