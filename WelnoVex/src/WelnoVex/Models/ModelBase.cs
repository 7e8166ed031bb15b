/*
 * Gives each model instance a set of dynamic, script-calculated fields, grouped by namespace,
 * alongside its normal properties. A static registry maps each concrete model type and namespace
 * to a ModelConfig whose field definitions carry small C# snippets. recompileNameSpace turns every
 * snippet registered for a namespace into a static method and compiles them with CS-Script into
 * one assembly per namespace. The constructor builds one PropertyModel per configured field, so
 * configuration must be registered before instances are created. SetupLocalCalculations and
 * SetupGraphCalculations then run the snippets through the field definitions' script delegates,
 * and the Fields string carries the dynamic values through XML serialization as JSON.
 */
using CSScriptLibrary;
using JsonFx.Json;
using JsonFx.Serialization;
using JsonFx.Xml.Resolvers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using WelnoVex.Config;
using WelnoVex.Data;
using WelnoVex.Graph;
using WelnoVex.Plugin;

namespace WelnoVex.Models
{
    /// <summary>
    /// Tells XmlSerializer about the derived type CustomerShiftModel, so members declared as
    /// ModelBase can hold it when serialized and deserialized.
    /// </summary>
    [XmlInclude(typeof(CustomerShiftModel))]
    public abstract class ModelBase : INotifyPropertyChanged
    {
        #region additional calculation script support
        /// <summary>
        /// Per-instance map from namespace to an ExpandoObject whose members are PropertyModel
        /// instances keyed by field Id; the constructor fills it and GetPropertiesByNamespace adds
        /// namespaces on demand.
        /// </summary>
        private Dictionary<string, ExpandoObject> VsmFields = new Dictionary<string, ExpandoObject>();

        /// <summary>
        /// A fresh GUID string for every instance; it is separate from the ID attribute below, and
        /// CopyFrom never copies it.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();

        [XmlIgnore]
        public VascoModel ZenmerexModel {
            // Lazy fallback: while the backing value is null, the getter takes
            // CoreGlobals.vascoModel, so assigning null makes the next read pick up the global
            // again.
            get {
                if (_ZenmerexModel == null)
                    _ZenmerexModel = CoreGlobals.vascoModel;
                return _ZenmerexModel;
            }
            set {
                _ZenmerexModel = value;
            }
        }
        [XmlIgnore]
        private VascoModel _ZenmerexModel { get; set; }

        #region additional calculation script metadata

        /// <summary>
        /// Static registry shared by every instance, keyed first by concrete runtime type and then
        /// by namespace; entries are only ever created through GetConfig.
        /// </summary>
        [XmlIgnore]
        private static Dictionary<Type, Dictionary<string, ModelConfig>> VsmFieldsConfig = new Dictionary<Type, Dictionary<string, ModelConfig>>();

        /// <summary>
        /// Returns null, not an empty collection, for a type that was never registered, so callers
        /// must test for null.
        /// </summary>
        public static Dictionary<string,ModelConfig>.KeyCollection GetConfigNamespaces(Type type)
        {
            if (!VsmFieldsConfig.ContainsKey(type))
                return null;
            return VsmFieldsConfig[type].Keys;
        }

        /// <summary>
        /// Returns the live key view, so it also reflects types that GetConfig registers later.
        /// </summary>
        public static Dictionary<Type, Dictionary<string, ModelConfig>>.KeyCollection GetConfigTypes()
        {
            return VsmFieldsConfig.Keys;
        }

        /// <summary>
        /// Get-or-create: the first call for an unknown type, for example GetConfig(typeof(X)),
        /// stores {X: {"Vasco": new ModelConfig(X, "Vasco")}} and every later call returns that
        /// same object.
        /// </summary>
        public static ModelConfig GetConfig(Type type, string nameSpace = "Vasco")
        {
            if (!VsmFieldsConfig.ContainsKey(type))
                VsmFieldsConfig.Add(type, new Dictionary<string, ModelConfig>());

            if (!VsmFieldsConfig[type].ContainsKey(nameSpace))
                VsmFieldsConfig[type].Add(nameSpace, new ModelConfig(type, nameSpace));

            return VsmFieldsConfig[type][nameSpace];
        }

        /// <summary>
        /// Live view of the namespaces that exist on this instance, which can differ from those
        /// registered in the static config.
        /// </summary>
        public Dictionary<string, ExpandoObject>.KeyCollection GetPropertiesNamespaces()
        {
            return VsmFields.Keys;
        }

        /// <summary>
        /// Get-or-create per instance; the result is typed dynamic, and callers cast it to
        /// IDictionary&lt;string, object&gt; to enumerate it or test keys.
        /// </summary>
        public dynamic GetPropertiesByNamespace(string nameSpace = "Vasco")
        {
            if (!VsmFields.ContainsKey(nameSpace))
                VsmFields.Add(nameSpace, new ExpandoObject());

            return VsmFields[nameSpace];

        }
        #endregion

        #region compile additional calculation scripts

        /// <summary>
        /// The indexer throws KeyNotFoundException for a namespace that has no assembly, either
        /// because it had no snippets or because its last compilation failed.
        /// </summary>
        public static Assembly getAssemblyForNameSpace(string nameSpace = "Vasco")
        {
            return CompiledCalculationAssemblies[nameSpace];
        }

        /// <summary>
        /// Rebuilds the single assembly that holds every snippet of one namespace across all
        /// registered types; the old assembly is dropped first, so a failed build leaves no
        /// assembly for that namespace.
        /// </summary>
        public static void recompileNameSpace(string nameSpace = "Vasco")
        {
            LOG.Info("recompiling namespace " + nameSpace + "...");

            // Times the whole rebuild; the matching Elapsed call at the end reports it.
            Stopwatch sw = new Stopwatch();
            sw.Start("", "recompileNameSpace");

            // remove old version
            if (CompiledCalculationAssemblies.ContainsKey(nameSpace))
                CompiledCalculationAssemblies.Remove(nameSpace);         

            // Each non-empty snippet becomes a static method named Type_FieldId_Kind; for example,
            // a LocalC on field "Cycle" of a type named Station yields
            // Station_Cycle_Local(ModelBase m, string nameSpace), with the enum value's name
            // supplying the suffix.
            var allScripts = new StringBuilder("");
            // GetConfig here also registers an empty config in this namespace for every registered
            // type that lacked one, so instances of those types built afterwards get an empty
            // field set for it.
            foreach (Type t in GetConfigTypes())
                foreach (var c in GetConfig(t, nameSpace).Fields)
                {
                    var fieldDef = c.Value;
                    // Only the empty string counts as "no snippet"; the snippet text is pasted
                    // verbatim as the method body.
                    if (fieldDef.LocalC != "")
                        allScripts.Append(
@"
                            public static void " + t.Name + "_" + fieldDef.Id + "_" + VsmFieldDefinition.CalculationType.Local+@"(WelnoVex.Models.ModelBase m, string nameSpace) { " + fieldDef.LocalC + @"} 
                            "
                            );
                    // Default snippets are wrapped in a method returning string, so their body
                    // must return a string; CreatePropertyModelFromConfigField runs them when it
                    // creates string and LIST fields.
                    if (fieldDef.DefaultC != "")
                        allScripts.Append(
@"
                            public static string " + t.Name + "_" + fieldDef.Id + "_" + VsmFieldDefinition.CalculationType.Default + @"(WelnoVex.Models.ModelBase m, string nameSpace) { " + fieldDef.DefaultC + @"} 
                            "
                            );
                    // Graph snippets additionally receive the VsmCalculation instance as GC, which
                    // SetupGraphCalculations passes through.
                    if (fieldDef.GraphC != "")
                        allScripts.Append(
@"
                            public static void " + t.Name + "_" + fieldDef.Id + "_"+ VsmFieldDefinition.CalculationType.Graph + @"(WelnoVex.Graph.VsmCalculation GC, ModelBase m, string nameSpace) { " + fieldDef.GraphC + @"} 
                            "
                            );
                    // Range snippets use the same signature as local ones and run right after them
                    // in SetupLocalCalculations.
                    if (fieldDef.ValueRangeC != "")
                        allScripts.Append(
@"
                            public static void " + t.Name + "_" + fieldDef.Id + "_" + VsmFieldDefinition.CalculationType.Range + @"(WelnoVex.Models.ModelBase m, string nameSpace) { " + fieldDef.ValueRangeC + @"} 
                            "
                            );
                }

            // With no snippets, nothing is compiled and the namespace stays absent from
            // CompiledCalculationAssemblies.
            if (allScripts.Length > 0)
            {
                // These using directives are prepended so snippet bodies can use these namespaces
                // without qualifying names.
                var namespaceImports = @"
                    using System.Globalization;
                    using System.Dynamic;
                    using System.Collections.Generic;
                    using WelnoVex;
                    using WelnoVex.Models;
                    using WelnoVex.Data;
                    using Microsoft.CSharp;
                    using QuickGraph;
                    ";

                var script = namespaceImports + allScripts.ToString();

                try
                {
                    // register assembly folder as assembly resolving directory
                    Uri u = new Uri(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                    // Adds the running assembly's folder to CS-Script's search directories so the
                    // compiled snippets can resolve project assemblies placed there.
                    CSScriptLibrary.CSScript.GlobalSettings.AddSearchDir(u.LocalPath);
                    CSScriptLibrary.CSScript.AssemblyResolvingEnabled = true;

                    // dll path: appdata
                    var dllPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + @"\AppData\Local\Zenmerex\";
                    // CreateDirectory does nothing if the folder already exists.
                    System.IO.Directory.CreateDirectory(dllPath);

                    // compile
                    Assembly assembly = CSScript.LoadMethod(script, dllPath + nameSpace + "Formulas.dll", false);
                    // The assembly is only stored after compilation succeeds.
                    CompiledCalculationAssemblies.Add(nameSpace, assembly);
                }
                catch (Exception e)
                {
                    // Compilation errors are logged and swallowed, so callers continue without any
                    // assembly for this namespace.
                    LOG.Info("Error in compiling plugin config " + nameSpace + ": " + e.ToString());
                    LOG.Error("...error", e);
                }
            }
            sw.Elapsed("Compiled " + nameSpace, "recompileNameSpace");
            LOG.Info("...compiled");
        }

        /// <summary>
        /// Static cache from namespace to its compiled snippet assembly, filled and emptied only by
        /// recompileNameSpace.
        /// </summary>
        private static Dictionary<string, Assembly> CompiledCalculationAssemblies = new Dictionary<string, Assembly>();

        /// <summary>
        /// The PropertyModel that wraps this model, if any; property changes are forwarded to it
        /// through FirePropertyChanged.
        /// </summary>
        [XmlIgnore]
        public PropertyModel Parent { get; set; }

        [XmlIgnore]
        public ModelBase ParentModel { get; set; }


        // serializer cannot access dynamic types...need to wrap.
        public string Fields
        {
            get
            {
                // Writes the whole namespace-to-fields map as one JSON string so XmlSerializer can
                // store it as an ordinary string property.
                var serialization = new JsonWriter(
                    new DataWriterSettings(new XmlResolverStrategy()));

                return serialization.Write(VsmFields);
            }
            // Merges rather than replaces: only keys that already exist as PropertyModels, usually
            // the ones the constructor created from config, receive values. Unknown keys are
            // logged together with the full JSON, and JSON that is not an object makes the cast
            // yield null, so the loop throws.
            set {
                var serializationReader = new JsonReader();
                var typedModel = serializationReader.Read(value) as IDictionary<string, object>;
                foreach (var nameSpace in typedModel.Keys)
                {
                    var namespaceModel = typedModel[nameSpace] as IDictionary<string, object>;
                    // A namespace missing on this instance is created empty here, so every key
                    // under it is then logged as an error.
                    IDictionary<string, object> propertiesForNameSpace = GetPropertiesByNamespace(nameSpace);

                    foreach (var propertyName in namespaceModel.Keys)
                    {
                        if (propertiesForNameSpace.ContainsKey(propertyName))
                        {
                            var propertyModel = propertiesForNameSpace[propertyName] as PropertyModel;
                            propertyModel.DeserializeValueFromDynamic(namespaceModel[propertyName]);
                        }
                        else
                        {
                            LOG.Error("Cannot deserialize key " + propertyName + " in namespace " + nameSpace + " on " + this.ToString() + "!");
                            LOG.Error("JSON: " + value);
                        }
                    }
                }
            }
        }

        
        #endregion
        #endregion

        /// <summary>
        /// Defaults to the runtime type's name; derived models can override it.
        /// </summary>
        public virtual String ShortDescription
        {
            get
            {
                return this.GetType().Name;
            }
        }
        
        /// <summary>
        /// Static event raised at the end of every constructor, for instances of any derived type.
        /// </summary>
        public static event OnModelBaseCreated ModelBaseCreated; 
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Clears existing local calculations, lets each PropertyModel set up its own, then runs
        /// the local and then the range snippet for every field configured for this exact runtime
        /// type. A failing snippet raises ScriptExecutionFailed and rethrows, so the remaining
        /// fields are skipped.
        /// </summary>
        public virtual void SetupLocalCalculations()
        {
            DisableLocalCalculations();
            foreach (var prop in this.ModelProperties)
                prop.SetupLocalCalculations();

            // The lookup uses the exact runtime type, so a derived type gets no snippets
            // registered for its base type.
            if (VsmFieldsConfig.ContainsKey(GetType()))
            {
                var namespacesConfig = VsmFieldsConfig[GetType()];

                foreach (var kvNamespace in namespacesConfig)
                {
                    var nameSpace = kvNamespace.Key;
                    var modelConfig = kvNamespace.Value;
                   
                    foreach(var kvp in modelConfig.Fields)
                    {
                        if(modelConfig.Fields.ContainsKey(kvp.Key))
                        {
                            VsmFieldDefinition vsmFieldDefinition = modelConfig.Fields[kvp.Key];
                            if (vsmFieldDefinition.LocalC != "")
                            {
                                var scriptCalc = vsmFieldDefinition.ScriptLocalCalculation;
                                try
                                {
                                    // The namespace is passed in so the snippet can look up its
                                    // own fields through GetPropertiesByNamespace.
                                    scriptCalc(this, nameSpace);
                                }
                                catch(Exception c)
                                {
                                    // Subscribers are notified before the wrapped exception
                                    // propagates, so they see which field definition and
                                    // calculation kind failed.
                                    var ex = new CalculationException(c);
                                    if (ScriptExecutionFailed != null)
                                        ScriptExecutionFailed(this, new ScriptExecutionFailedEventArgs { Exception= ex, FieldDefinition = vsmFieldDefinition, Calculation = ScriptExecutionFailedEventArgs.CalculationType.Local });
                                    throw ex;
                                }                                
                            }
                            if (vsmFieldDefinition.ValueRangeC != "")
                            {
                                var scriptCalcValueRange = vsmFieldDefinition.ScriptValueRangeCalculation;
                                try
                                {
                                    scriptCalcValueRange(this, nameSpace);
                                }
                                catch (Exception c)
                                {
                                    var ex = new CalculationException(c);
                                    if (ScriptExecutionFailed != null)
                                        ScriptExecutionFailed(this, new ScriptExecutionFailedEventArgs { Exception = ex, FieldDefinition = vsmFieldDefinition, Calculation = ScriptExecutionFailedEventArgs.CalculationType.Range });
                                    throw ex;
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Hook called from the base constructor before the config-driven fields are built, so an
        /// override runs before the derived constructor's body.
        /// </summary>
        public virtual void SetupVsmFields()
        {
            
        }

        /// <summary>
        /// Lazily yields the values of all namespaces in turn; members that are not PropertyModels
        /// come out as null, and adding fields while enumerating makes the enumeration throw.
        /// </summary>
        public IEnumerable<PropertyModel> ModelProperties
        {
            get
            {
                foreach (string nameSpace in GetPropertiesNamespaces())
                {
                    foreach (var p in GetPropertiesByNamespace(nameSpace))
                    {
                        yield return p.Value as PropertyModel;
                    }
                }
            }
        }

        

        #region graph calculations


        /// <summary>
        /// Runs only if this runtime type is registered, but walks the instance's own namespaces.
        /// Properties holding child models recurse into those children instead of running their own
        /// graph snippet, and only plain-valued properties run their snippet.
        /// </summary>
        public virtual void SetupGraphCalculations(VsmCalculation GC)
        {
            var namespaces = GetPropertiesNamespaces();
            if (VsmFieldsConfig.ContainsKey(GetType()))
            {
                foreach (string nameSpace in namespaces)
                {
                    foreach (var p in GetPropertiesByNamespace(nameSpace))
                    {
                        var propertyModel = p.Value as PropertyModel;
                        var childM = propertyModel.ObjValue as IEnumerable<ModelBase>;
                        var m = propertyModel.ObjValue as ModelBase;
                        // A VSMPath value is kept out of the list branch even if it is enumerable,
                        // and falls through to the single-model or snippet branches.
                        if (childM != null && propertyModel.ObjValue.GetType() != typeof(VSMPath))
                        {
                            foreach (ModelBase listElement in childM)
                            {
                                listElement.SetupGraphCalculations(GC);
                            }
                            continue;
                        }
                        else if (m != null)
                        {
                            m.SetupGraphCalculations(GC);
                        }
                        else
                        {
                            var fieldDef = propertyModel.FieldDefinition;
                            if (fieldDef != null && fieldDef.GraphC != "")
                            {
                                var scriptGraphCal = fieldDef.ScriptGraphCalculation;
                                try
                                {
                                    scriptGraphCal(GC, this, nameSpace);
                                }
                                catch (Exception c)
                                {
                                    var ex = new CalculationException(c);
                                    if (ScriptExecutionFailed != null)
                                        ScriptExecutionFailed(this, new ScriptExecutionFailedEventArgs { Exception = ex, FieldDefinition = fieldDef, Calculation = ScriptExecutionFailedEventArgs.CalculationType.Graph });
                                    throw ex;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recurses into child lists and child models without any registration check, then clears
        /// this property's calculation if it is graph-calculated. A value that is both a model list
        /// and a model is visited both ways.
        /// </summary>
        public virtual void DisableGraphCalculations()
        {
            foreach (var p in ModelProperties)
            {

                var childM = p.ObjValue as IEnumerable<ModelBase>;

                if (childM != null)
                {
                    foreach (ModelBase listElement in childM)
                    {
                        listElement.DisableGraphCalculations();
                    }
                }
                var m = p.ObjValue as ModelBase;
                if (m != null)
                {
                    m.DisableGraphCalculations();
                }
                if (p.CalcType == PropertyModel.PropCalcType.GraphCalculation)
                {
                    p.ClearCalculation();
                }
            }
        }

        #endregion

        /// <summary>
        /// Clears this model's local calculations and the calculation on each list property's
        /// controlled list; it does not recurse into child models.
        /// </summary>
        public virtual void DisableLocalCalculations()
        {
            foreach (var p in ModelProperties)
            {
                if (p.CalcType == PropertyModel.PropCalcType.LocalCalculation)
                {
                    p.ClearCalculation();
                }
                
                // Only fields created with a LIST type are PropertyModel<MySelectedList>, so only
                // those match here.
                PropertyModel<MySelectedList> selectedListProperty = p as PropertyModel<MySelectedList>;
                if(selectedListProperty != null)
                {
                    selectedListProperty.Value.ControlledList.ClearCalculation();
                }
            }
        }

        /// <summary>
        /// Static event shared by all model types; it reports the wrapped exception, the field
        /// definition and whether a local, graph or range snippet failed.
        /// </summary>
        public static event EventHandler<ScriptExecutionFailedEventArgs> ScriptExecutionFailed;
        public class ScriptExecutionFailedEventArgs : EventArgs
        {
            public CalculationException Exception { get; set; }
            public VsmFieldDefinition FieldDefinition { get; set; }
            public CalculationType Calculation { get; set; }

            public enum CalculationType
            {
                Local, Graph, Range
            }
        }

        /// <summary>
        /// Clears local calculations first and then graph calculations, including those of nested
        /// models.
        /// </summary>
        public virtual void DisableAllCalculations()
        {
            DisableLocalCalculations();
            DisableGraphCalculations();
        }

        /// <summary>
        /// Serialized as an XML attribute; CopyFrom copies it, unlike the GUID-based Id.
        /// </summary>
        [XmlAttribute]
        public string ID { get; set; }

        /// <summary>
        /// Stores the context objects, runs the SetupVsmFields hook, builds one PropertyModel per
        /// configured field of this runtime type, and finally raises ModelBaseCreated.
        /// </summary>
        public ModelBase(VascoModel zenmerexModel = null, PropertyModel parent = null, ModelBase parentModel = null)
        {
            this.ZenmerexModel = zenmerexModel;
            this.Parent = parent;
            this.ParentModel = parentModel;


            

            SetupVsmFields();

            if(VsmFieldsConfig?.ContainsKey(GetType()) == true)
            {
                var namespacesConfig = VsmFieldsConfig[GetType()];

                foreach (var kvNamespace in namespacesConfig)
                {
                    var nameSpace = kvNamespace.Key;
                    var modelConfig = kvNamespace.Value;
                    // Replaces any expando already present for this namespace, so fields added to
                    // it earlier, for example by SetupVsmFields, are discarded.
                    VsmFields[nameSpace] = new ExpandoObject();
                    IDictionary<string, object> fieldsForNamespace = VsmFields[nameSpace];

                    foreach (var fieldConfig in modelConfig.Fields)
                    {
                        var propertyModelForField = CreatePropertyModelFromConfigField(nameSpace, fieldConfig.Value);
                        // Keys come from the config's dictionary, so they are unique and Add
                        // cannot hit a duplicate.
                        fieldsForNamespace.Add(fieldConfig.Key, propertyModelForField);
                    }
                }
            }
            FireModelBaseCreated();
        }

        /// <summary>
        /// Adds a field defined after construction; an existing field with the same Id is left
        /// untouched, keeping its value.
        /// </summary>
        public void AddNewPropertyModelToModel(string nameSpace, VsmFieldDefinition vsmDefinition)
        {
            IDictionary<string, object> existingNamespace = GetPropertiesByNamespace(nameSpace);

            if (!existingNamespace.ContainsKey(vsmDefinition.Id))
            {
                var pm = CreatePropertyModelFromConfigField(nameSpace, vsmDefinition);
                existingNamespace.Add(vsmDefinition.Id, pm);
            }
        }

        /// <summary>
        /// Chooses the PropertyModel subtype from the exact, case-sensitive Type string and throws
        /// NotSupportedException for any other value.
        /// </summary>
        private PropertyModel CreatePropertyModelFromConfigField(string nameSpace, VsmFieldDefinition configField)
        {
            PropertyModel pm;
            if (configField.Type == "double")
            {
                var typedPm = new PropertyModel<double>(configField);
                double defVal;
                // TryParse uses the current culture; for example, "2.5" gives 2.5 where '.' is the
                // decimal separator, and anything unparsable gives NaN rather than an error.
                if (double.TryParse(configField.Default, out defVal))
                    typedPm.Value = defVal;
                else
                    typedPm.Value = double.NaN;
                pm = typedPm;
            }
            else if (configField.Type == "int")
            {
                var typedPm = new PropertyModel<int>(configField);
                // int.Parse throws on a null, empty or non-numeric Default, so construction of the
                // whole model fails.
                typedPm.Value = int.Parse(configField.Default); 
                pm = typedPm;
            }
            else if (configField.Type == "string")
            {
                var typedPm = new PropertyModel<string>(configField);
                if (configField.DefaultC != null && configField.DefaultC != "")
                {
                    // A Default snippet is compiled code and runs while the model is still being
                    // constructed, with this model and the namespace as arguments.
                    dynamic script = configField.ScriptDefaultCalculation;
                    typedPm.Value = script(this, nameSpace);
                }
                else typedPm.Value = configField.Default;
                pm = typedPm;
            }
            else if (configField.Type == "VSMPath")
            {
                // VSMPath fields get no default value here.
                var typedPm = new PropertyModel<VSMPath>(configField);
                pm = typedPm;
            }
            else if (configField.Type == "ZenmerexTimeSpan")
            {
                var typedPm = new PropertyModel<ZenmerexTimeSpan>(configField);
                // Starts from an empty time span; a numeric Default then replaces it through
                // conversion from double, while an unparsable one keeps the empty value.
                typedPm.Value = new ZenmerexTimeSpan();

                double defVal;
                if (double.TryParse(configField.Default, out defVal))
                    typedPm.Value = defVal;
          
                pm = typedPm;
            }
            else if (configField.Type?.StartsWith("LIST") == true)
            {              
                var typedPm = new PropertyModel<MySelectedList>(configField);
                typedPm.Value = new MySelectedList();

                var selectedItem = new PropertyModel<String>(configField);
                selectedItem.IsUserInput = !configField.IsCalculated;
                typedPm.Value.SelectedItem = selectedItem;

                if (configField.DefaultC != null && configField.DefaultC != "")
                {
                    var sc = configField.ScriptDefaultCalculation;
                    typedPm.Value.SelectedItem.Value = sc(this, nameSpace).ToString();
                }

                pm = typedPm;
            }
            else
            {
                throw new NotSupportedException("Cannot create PropertyModel for type " + configField.Type);
            }

            // Applied to every subtype; the handler reads Parent when a change happens, so a
            // Parent assigned after construction still gets notified.
            pm.IsVisible = configField.IsVisible;
            pm.IsUserInput = !configField.IsCalculated;
            pm.Name = configField.Id;
            pm.PropertyChanged += (o, e) => {
                if (this.Parent != null)
                    this.Parent.FirePropertyChanged();
            };
            return pm;
        }

        /// <summary>
        /// Virtual so derived models can change or suppress the notification; it runs once per
        /// constructed instance.
        /// </summary>
        protected virtual void FireModelBaseCreated()
        {
            if (ModelBaseCreated != null)
                ModelBaseCreated(this, new OnModelBaseCreatedArgs());
        }

        /// <summary>
        /// Looks up a public property by name, replaces it with a new instance of its declared type
        /// when it has a setter, then names it and applies the default from its VsmFieldAttribute.
        /// </summary>
        public void InitalizePropertyModel(string propertyName)
        {
            PropertyInfo propertyInfo = this.GetType().GetProperty(propertyName);
            if (propertyInfo.SetMethod != null)
                propertyInfo.SetValue(this, Activator.CreateInstance(propertyInfo.PropertyType));

            PropertyModel p = propertyInfo.GetValue(this) as PropertyModel;
            p.Name = propertyName;

            VsmFieldAttribute attr = Attribute.GetCustomAttribute(propertyInfo, typeof(VsmFieldAttribute)) as VsmFieldAttribute;

            System.Diagnostics.Trace.Assert(attr != null);
            System.Diagnostics.Trace.Assert(p != null);
            p.InitializeValue(attr.DefaultValue);

        }
       
        /// <summary>
        /// Raises PropertyChanged for this model and then tells the wrapping Parent PropertyModel,
        /// logging each forwarded change.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
            if (this.Parent != null)
            {
                LOG.Info("Fireing PropertyModel change " + Parent.Name +" !");
                Parent.FirePropertyChanged();
            }
        }

        /// <summary>
        /// Requires the exact same runtime type and copies every property by namespace and key.
        /// Calculations are disabled during the copy, and afterwards only local ones are set up
        /// again, so graph calculations stay off until SetupGraphCalculations runs.
        /// </summary>
        public void CopyFrom(ModelBase other, bool onlyValues = false)
        {
            if(GetType() != other.GetType())
            {
                throw new Exception("cannot transfer state between incompatible types");
            }

            DisableAllCalculations();

            foreach (string nt in other.GetPropertiesNamespaces())
            {
                IDictionary<string, object> otherProperties = other.GetPropertiesByNamespace(nt);
                foreach (var kvP in otherProperties)
                {
                    // The indexer throws KeyNotFoundException if this instance lacks a key that
                    // the other instance has.
                    IDictionary<string, object> myProp = GetPropertiesByNamespace(nt);
                    (myProp[kvP.Key] as PropertyModel).CopyFrom(otherProperties[kvP.Key] as PropertyModel);
                }
            }

            // ID is kept when onlyValues is true or the other model's ID is null.
            if (!onlyValues && other.ID != null)
            {
                ID = other.ID;
            }

            SetupLocalCalculations();
        }
    }
}
