/*
 * Copies a model's properties, grouped by namespace, to and from a Visio shape's shape data, and
 * links the shape's name to the model's ID. Each property is stored under the key
 * "namespace_propertyName", with a companion "_ShowInDatabox" entry that holds its visibility flag
 * in quotes. The whole-model methods loop over every namespace and property and call the
 * per-property methods. Serialize then renames the shape to the model ID, and Deserialize reads
 * the ID back from the shape name. The quotes added on write are stripped on read, so the two
 * sides must change together.
 */
using Microsoft.Office.Interop.Visio;
using System;
using System.Collections.Generic;
using System.Linq;
using WelnoVex;
using WelnoVex.Models;
using WelnoVex.Models.Serialization;

namespace RalraRa.Model.Serialization
{
    public class VisioShapeSerialization
    {
        /// <summary>
        /// Properties are written before the rename, so a rename failure leaves the written data in
        /// place; that failure is logged and shown in a message box but not rethrown.
        /// </summary>
        public static void Serialize(ModelBase model, Shape shape)
        {
            foreach (string nSpace in model.GetPropertiesNamespaces())
            {
                foreach (KeyValuePair<string, object> pair in model.GetPropertiesByNamespace(nSpace))
                {
                    VisioShapeSerialization.Serialize(nSpace, pair.Value as PropertyModel, shape);
                }
            }
            // Only the shape whose universal name is "ThePage" keeps its name; every other shape
            // gets the model ID as its name.
            if (!shape.NameU.Equals("ThePage"))
            {
                try
                {
                    shape.Name = model.ID;
                }
                catch (Exception e)
                {

                    LOG.Error("Cannot set shape.Name (" + shape.Name + ") to " + model.ID + "!", e);
                    System.Windows.Forms.MessageBox.Show("Cannot set shape.Name (" + shape.Name + ") to " + model.ID + "!");
                }
            }
        }

        /// <summary>
        /// Mirrors Serialize, reading every namespaced property back from the shape before taking
        /// the ID.
        /// </summary>
        public static void Deserialize(Shape shape, ModelBase model)
        {
            foreach (string nSpace in model.GetPropertiesNamespaces())
            {
                foreach (KeyValuePair<string, object> pair in model.GetPropertiesByNamespace(nSpace))
                {
                    VisioShapeSerialization.Deserialize(nSpace, shape, pair.Value as PropertyModel, model);
                }
            }
            // Unlike Serialize there is no "ThePage" check, so the ID always comes from the shape
            // name.
            model.ID = shape.Name;
        }



        /// <summary>
        /// Example: namespace "Vasco" and property "Cycle" write keys "Vasco_Cycle" and
        /// "Vasco_Cycle_ShowInDatabox", the second holding "True" or "False" wrapped in double
        /// quotes.
        /// </summary>
        public static void Serialize(string nameSpace, PropertyModel model, Shape shape)
        {
            string serializedModel = model.SerializeValueToString();
            Utilities.SetShapeData(shape, nameSpace + "_" + model.Name, serializedModel, true);
            Utilities.SetShapeData(shape, nameSpace + "_" + model.Name + "_ShowInDatabox", "\"" + model.IsVisible.ToString() + "\"", true);
        }

        /// <summary>
        /// Ignores nameSpace and returns only the value string, without the visibility entry.
        /// </summary>
        public static string Serialize(string nameSpace, PropertyModel model)
        {
            return model.SerializeValueToString();
        }

        public static void Deserialize(string nameSpace, Shape shape, PropertyModel propModel, ModelBase parent)
        {
            string serializedModel = null;
            serializedModel = Utilities.GetShapeData(shape, nameSpace + "_" + propModel.Name, true);

            // A missing value entry leaves propModel untouched, including its IsVisible.
            if (serializedModel != null)
            {
                propModel.DeserializeValueFromString(serializedModel, parent);
                serializedModel = Utilities.GetShapeData(shape, nameSpace + "_" + propModel.Name + "_ShowInDatabox", true);

                // A stored string of two characters or fewer, such as just the quotes, becomes
                // empty, fails to parse and hides the property; "\"True\"" becomes "True".
                if (serializedModel.Length > 2)
                {
                    serializedModel = serializedModel.Substring(1, serializedModel.Length - 2); //remove surrounding quotes from serialized string
                }
                else
                {
                    serializedModel = "";
                }

                bool result;
                // Boolean.TryParse ignores case, so it accepts the "True"/"False" text that
                // Serialize writes; any other text sets IsVisible to false.
                if (Boolean.TryParse(serializedModel, out result))
                {
                    propModel.IsVisible = result;
                }
                else
                {
                    propModel.IsVisible = false;
                }
            }   
        }
    }
}
