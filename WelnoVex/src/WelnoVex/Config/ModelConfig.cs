using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelnoVex.Config
{
    /// <summary>
    /// Holds the field definitions of one model type; NameSpace selects the script assembly
    /// searched for their calculations.
    /// </summary>
    public class ModelConfig
    {


        /// <summary>
        /// list of all VsmFieldDefinition 
        /// </summary>
        public Dictionary<String, VsmFieldDefinition> Fields { get; private set; }

        /// <summary>
        ///  the Namespace in which our plugin and script is defined
        /// </summary>
        public String NameSpace { get; set; }

        public Type Type { get; set; }

        private ModelConfig _currentConfig { get; set; }

        public ModelConfig(Type type, String nameSpace)
        {
            Fields = new Dictionary<string, VsmFieldDefinition>();
            NameSpace = nameSpace;
            Type = type;
        }
    }
}
