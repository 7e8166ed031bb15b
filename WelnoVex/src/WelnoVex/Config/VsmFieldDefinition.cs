/*
 * Describes one configured field of a model type and finds the script methods that compute its
 * range, default, local and graph values. Each Script*Calculation getter opens an AsmHelper over
 * the assembly compiled for the config's namespace. It then looks up a static method whose name
 * joins the model type name, Id and a CalculationType member, and keeps the delegate in a field.
 * Setting LocalC, GraphC or ValueRangeC empties the matching field. Id and the config are both
 * read when a getter runs, so they must be set before then.
 */
using System;
using CSScriptLibrary;
using WelnoVex.Graph;
using WelnoVex.Models;
using System.Xml.Serialization;

namespace WelnoVex.Config
{
    /// <summary>
    /// Calculation delegates are looked up lazily and cached. Each is the static script method
    /// named "&lt;TypeName&gt;_&lt;Id&gt;_&lt;CalculationType&gt;".
    /// </summary>
    public class VsmFieldDefinition
    {

        /// <summary>
        /// The member names, not their numbers, become the method-name suffix, so renaming a member
        /// breaks the lookup.
        /// </summary>
        public enum CalculationType
        {
            Local = 1,
            Graph = 2,
            Range = 3,
            Default = 4
        }

        /// <summary>
        /// Two parts of the lookup come from here: the model type, whose Name starts each script
        /// method name, and the namespace, whose compiled assembly is searched.
        /// </summary>
        private ModelConfig _currentConfig { get; set; }

        public System.Type ModelConfigType
        {
            // A null config passed to the constructor makes this getter throw
            // NullReferenceException.
            get { return _currentConfig.Type; }
        }

        public VsmFieldDefinition(ModelConfig config)
        {
            this._currentConfig = config;
        }

        /// <summary>
        /// The middle part of every script method name, for example "Cycle" in
        /// "Machine_Cycle_Local".
        /// </summary>
        public String Id { get; set; }
        public String Type { get; set; }
        public String Unit { get; set; }
        public String Default { get; set; }

        public bool IsCalculated { get; set; }

        public bool IsVisible { get; set; }
        public bool PrivateVar { get; set; }

        private string _valueRangeC;

        public string ValueRangeC
        {
            get { return _valueRangeC; }
            // Clearing the cached delegate makes the next read look the method up again.
            set
            {
                _valueRangeC = value;
                _scriptValueRangeCalculation = null;
            }
        }

        private CSScriptLibrary.MethodDelegate _scriptValueRangeCalculation;

        public MethodDelegate ScriptValueRangeCalculation
        {
            get
            {
                // The lookup runs only while the field is null; once a delegate is stored, later
                // reads return it without opening the assembly.
                if (this._scriptValueRangeCalculation == null)
                {
                    // The AsmHelper exists only for the lookup and is disposed when the using
                    // block ends; only the resolved delegate is kept in the field.
                    using (var asm = new AsmHelper(ModelBase.getAssemblyForNameSpace(this._currentConfig.NameSpace)))
                    {
                        // For example, type Machine with Id "Cycle" resolves
                        // "*.Machine_Cycle_Range(ModelBase, string)"; "*." matches the method in
                        // any class.
                        this._scriptValueRangeCalculation = asm.GetStaticMethodWithArgs("*." + this._currentConfig.Type.Name + "_" + this.Id + "_" + VsmFieldDefinition.CalculationType.Range, typeof(ModelBase), typeof(string));
                    }
                }

                return this._scriptValueRangeCalculation;
            }
        }

        public string DefaultC { get; set; }
        public MethodDelegate _scriptDefaultCalculation;

        public MethodDelegate ScriptDefaultCalculation
        {
            get
            {
                if (this._scriptDefaultCalculation == null)
                {
                    using (var asm = new AsmHelper(ModelBase.getAssemblyForNameSpace(this._currentConfig.NameSpace)))
                    {
                        // Same pattern as the range lookup, with the "_Default" suffix and the
                        // (ModelBase, string) argument list.
                        this._scriptDefaultCalculation = asm.GetStaticMethodWithArgs("*." + this._currentConfig.Type.Name + "_" + this.Id + "_" + VsmFieldDefinition.CalculationType.Default, typeof(ModelBase), typeof(string));
                    }
                }

                return this._scriptDefaultCalculation;
            }
        }

        private string _localC;

        public string LocalC
        {
            get { return _localC; }
            set
            {
                _localC = value;
                // Empties the cached local delegate, so the next ScriptLocalCalculation read looks
                // the method up again.
                _scriptLocalCalculation = null;
            }
        }

        public MethodDelegate _scriptLocalCalculation;

        public MethodDelegate ScriptLocalCalculation
        {
            get
            {
                if (this._scriptLocalCalculation == null)
                {
                    using (var asm = new AsmHelper(ModelBase.getAssemblyForNameSpace(this._currentConfig.NameSpace)))
                    {
                        // For example, type Machine with Id "Cycle" resolves
                        // "*.Machine_Cycle_Local". The string concatenation turns the enum member
                        // into its name, not its number.
                        this._scriptLocalCalculation = asm.GetStaticMethodWithArgs("*." + this._currentConfig.Type.Name + "_" + this.Id + "_" + VsmFieldDefinition.CalculationType.Local, typeof(ModelBase), typeof(string));
                    }
                }
                return this._scriptLocalCalculation;
            }
        }

        private string _graphC;
        public string GraphC
        {
            get { return _graphC; }
            set
            {
                _graphC = value;
                // Empties the cached graph delegate; setting GraphC to null also makes
                // ScriptGraphCalculation return null from then on.
                _scriptGraphCalculation = null;
            }
        }
        public MethodDelegate _scriptGraphCalculation;

        public MethodDelegate ScriptGraphCalculation
        {
            get
            {
                // A graph calculation is optional: when GraphC is null this returns null without
                // loading the assembly.
                if (this.GraphC == null)
                    return null;

                if (this._scriptGraphCalculation == null)
                {
                    using (var asm = new AsmHelper(ModelBase.getAssemblyForNameSpace(this._currentConfig.NameSpace)))
                    {
                        // Graph scripts take a VsmCalculation as an extra first argument, unlike
                        // the other three kinds.
                        this._scriptGraphCalculation = asm.GetStaticMethodWithArgs("*." + this._currentConfig.Type.Name + "_" + this.Id + "_" + VsmFieldDefinition.CalculationType.Graph, typeof(VsmCalculation), typeof(ModelBase), typeof(string));
                    }
                }
                // Holds the delegate whose first parameter is the VsmCalculation, so a caller has
                // to pass the calculation object ahead of the model and the string.
                return this._scriptGraphCalculation;
            }
        }
    }

}
