/*
 * Loads field definitions for eleven model types from an Excel workbook, one worksheet per type,
 * into the configs returned by ModelBase.GetConfig, and can write those configs back in the same
 * layout. Read optionally checks the file's SHA-256 hash, then calls createDefinitionFromExcel per
 * sheet; that method first numbers the categories in column P, keeping them in the shared
 * CategoryOrders field, and then builds one VsmFieldDefinition per row from row 3 down, replacing
 * any field with the same id. Write calls createWorkSheetFromDefinition per type, which emits two
 * header rows and one row per field, so a written file can be read again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using OfficeOpenXml;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;
using Visio = Microsoft.Office.Interop.Visio;
using WelnoVex;
using WelnoVex.Models;
using WelviDor.Config;

/* The configuration file contains field definitions for all objects in ZENMEREX.
   The class content of the classes is defined based on the config file.
*/

namespace RalraRa.Config
{
    public sealed class Configuration
    {
        /// <summary>
        /// Single instance built by the static initializer; the private constructor keeps other
        /// code from creating one.
        /// </summary>
        private static readonly Configuration _instance = new Configuration();
        /// <summary>
        /// Stays null until the first assignment to requiresHash.
        /// </summary>
        private static bool? _requiresHash = null;

        public static string Path
        {
            // Folder of the executing assembly, taken from its CodeBase URI converted to a local
            // path.
            get => System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            set { }
        }

        public static string PluginPath
        {
            // Plugins subfolder of that assembly folder.
            get => System.IO.Path.Combine(Path, "Plugins");
            set { }
        }

        /// <summary>
        /// Maps each category text in column P to its 1-based order of first appearance; it is
        /// refilled for every sheet read, so GetNastyCategory only works after the first pass of
        /// createDefinitionFromExcel.
        /// </summary>
        private Dictionary<string, int> CategoryOrders = new Dictionary<string, int>();

        private Configuration()
        {
        }

        public static Configuration Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Reads as true while unset; only the first assignment is kept. Example: setting false and
        /// then true leaves it false.
        /// </summary>
        public static bool requiresHash
        {
            get { return _requiresHash != null ? _requiresHash.Value : true; }
            set
            {
                if (_requiresHash == null)
                {
                    _requiresHash = value;
                }
            }
        }

        /// <summary>
        /// Column letters for the model section, A to J; PrivateVar is the column headed HiddenVar.
        /// </summary>
        private const string ModelName = "A",
            ModelId = "A",
            ModelType = "B",
            ModelUnit = "C",
            ModelDefault = "D",
            ModelCalculated = "E",
            ModelLocalC = "F",
            ModelGraphC = "G",
            DefaultC = "H",
            ValueRangeC = "I",
            PrivateVar = "J";

        private const string DataboxName = "K",
            DataboxAvailableInDatabox = "K",
            DataboxToggleVisibility = "L",
            DataboxDefault = "M",
            DataboxLabel = "N",
            DataboxFormat = "O";

        private const string PropertyDialogName = "P",
            PropertyCategory = "P",
            PropertyLabel = "Q",
            PropertyFormat = "R";

        /// <summary>   Reads the file. </summary>
        ///
        /// <exception cref="Exception">    Thrown when an exception error condition occurs. </exception>
        ///
        /// <param name="filename"> Filename of the file. </param>
        /// <param name="hash"> Hash string </param>
        /// <param name="nameSpace">          The namespace. </param>
        /// <param name="suppressMessage">   True to suppress the message. </param>
        ///
        /// <returns>   True if it succeeds, false if it fails. </returns>
        ///
        public bool Read(string filename, string hash, string nameSpace="Vasco", bool suppressMessage = false)
        {
            try
            {
                // With no value set, requiresHash is true, so the hash is checked by default; a
                // mismatch returns false before the file is opened as a workbook.
                if (requiresHash)
                {
                    if (!checkHash(filename, hash))
                    {
                        LOG.Info("Hash check failed");
                        return false;
                    }
                }

                // The stream and package are disposed when reading ends, also when a sheet throws.
                using (var input = File.OpenRead(filename))
                using (var excel = new ExcelPackage(input))
                {
                    // Each GetConfig result is filled in place by createDefinitionFromExcel, which
                    // returns the same object; Write uses these same sheet names.
                    var processDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(ProcessModel), nameSpace);
                    processDefinition = createDefinitionFromExcel(excel, processDefinition, "Process");

                    var bufferDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(BufferModel), nameSpace);
                    bufferDefinition = createDefinitionFromExcel(excel, bufferDefinition, "Buffer");

                    var internalFlowDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(InternalFlowModel), nameSpace);
                    internalFlowDefinition = createDefinitionFromExcel(excel, internalFlowDefinition, "InternalFlow");

                    var externalFlowDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(ExternalFlowModel), nameSpace);
                    externalFlowDefinition = createDefinitionFromExcel(excel, externalFlowDefinition, "ExternalFlow");

                    var customerDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(CustomerModel), nameSpace);
                    customerDefinition = createDefinitionFromExcel(excel, customerDefinition, "Customer");

                    var pageShiftDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(PageShiftModel), nameSpace);
                    pageShiftDefinition = createDefinitionFromExcel(excel, pageShiftDefinition, "ShiftModels");

                    var customerShiftDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(CustomerShiftModel), nameSpace);
                    customerShiftDefinition = createDefinitionFromExcel(excel, customerShiftDefinition, "CustomerShiftModels");

                    var costsDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(CostsModel), nameSpace);
                    costsDefinition = createDefinitionFromExcel(excel, costsDefinition, "Costs");

                    var globalPropertiesDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(GlobalProperties), nameSpace);
                    globalPropertiesDefinition = createDefinitionFromExcel(excel, globalPropertiesDefinition, "Global_Properties");

                    var transportationSystemDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(TransportationSystemModel), nameSpace);
                    transportationSystemDefinition = createDefinitionFromExcel(excel, transportationSystemDefinition, "TransportationSystem");

                    var supplierDefinition = WelnoVex.Models.ModelBase.GetConfig(typeof(SupplierModel), nameSpace);
                    supplierDefinition = createDefinitionFromExcel(excel, supplierDefinition, "Supplier");
                    // Rows that failed were reported and skipped inside createDefinitionFromExcel,
                    // so they do not make this return false.
                    return true;
                }
            }
            catch (Exception e)
            {
                // An exception escaping a sheet, such as a missing worksheet or unreadable file,
                // is shown with suppressMessage passed on and gives false; configs filled by
                // earlier sheets keep their new fields.
                RalraRa.Extensions.MessageBoxHelper.Show("Could not load config! \n\n\n " + e.Message, suppressMessage);
                return false;
            }
        }

        public void Write(string filename, string nameSpace = "Vasco")
        {
            // The package starts empty, each call below adds one sheet, and SaveAs writes all
            // eleven to this file.
            var file = new FileInfo(filename);

            using (var package = new ExcelPackage())
            {
                createWorkSheetFromDefinition(package, typeof(ProcessModel), "Process", nameSpace);
                createWorkSheetFromDefinition(package, typeof(BufferModel), "Buffer", nameSpace);
                createWorkSheetFromDefinition(package, typeof(InternalFlowModel), "InternalFlow", nameSpace);
                createWorkSheetFromDefinition(package, typeof(ExternalFlowModel), "ExternalFlow", nameSpace);
                createWorkSheetFromDefinition(package, typeof(CustomerModel), "Customer", nameSpace);
                createWorkSheetFromDefinition(package, typeof(PageShiftModel), "ShiftModels", nameSpace);
                createWorkSheetFromDefinition(package, typeof(CustomerShiftModel), "CustomerShiftModels", nameSpace);
                createWorkSheetFromDefinition(package, typeof(CostsModel), "Costs", nameSpace);
                createWorkSheetFromDefinition(package, typeof(GlobalProperties), "Global_Properties", nameSpace);
                createWorkSheetFromDefinition(package, typeof(TransportationSystemModel), "TransportationSystem",
                    nameSpace);
                createWorkSheetFromDefinition(package, typeof(SupplierModel), "Supplier", nameSpace);

                package.SaveAs(file);
            }
        }

        private ExcelWorksheet createWorkSheetFromDefinition(ExcelPackage excel, Type modelbase, string worksheet,
            string nameSpace)
        {
            // Data rows start at row 3, below the group row and the header row; field i goes to
            // row i + 3.
            int offset = 3;

            var sheet = excel.Workbook.Worksheets.Add(worksheet);

            var definition = WelnoVex.Models.ModelBase.GetConfig(modelbase, nameSpace);

            // Group titles sit in columns A, K and P, the cells checkConfigValidity compares.
            sheet.Cells[1, 1].Value = "Model";
            sheet.Cells[1, 11].Value = "Databox";
            sheet.Cells[1, 16].Value = "Property Dialog";

            // Row 1 groups the columns: A–J for the model, K–O for the databox and P–R for the
            // property dialog.
            sheet.Cells[1, 1, 1, 10].Merge = true;
            sheet.Cells[1, 11, 1, 15].Merge = true;
            sheet.Cells[1, 16, 1, 18].Merge = true;

            // These header texts must stay identical to the ones checkConfigValidity expects.
            sheet.Cells[2, 1].Value = "Id";
            sheet.Cells[2, 2].Value = "Type";
            sheet.Cells[2, 3].Value = "Unit";
            sheet.Cells[2, 4].Value = "Default";
            sheet.Cells[2, 5].Value = "Calculated";
            sheet.Cells[2, 6].Value = "LocalC";
            sheet.Cells[2, 7].Value = "GraphC";
            sheet.Cells[2, 8].Value = "DefaultC";
            sheet.Cells[2, 9].Value = "ValueRangeC";
            sheet.Cells[2, 10].Value = "HiddenVar";

            sheet.Cells[2, 11].Value = "Available in Databox";
            sheet.Cells[2, 12].Value = "Toggle Visiblity";
            sheet.Cells[2, 13].Value = "Default";
            sheet.Cells[2, 14].Value = "Label";
            sheet.Cells[2, 15].Value = "Format";
            sheet.Cells[2, 16].Value = "Category";
            sheet.Cells[2, 17].Value = "Label";
            sheet.Cells[2, 18].Value = "Format";

            for (int i = 0; i < definition.Fields.Count; i++)
            {
                string row = (i + offset).ToString();
                // Fields are written in the dictionary's enumeration order, each cast to
                // VsmFieldDefinition to reach its sheet properties.
                var fc = definition.Fields.ElementAt(i).Value as VsmFieldDefinition;
                sheet.Cells["A" + row].Value = fc.Id;
                sheet.Cells["C" + row].Value = fc.Unit;
                sheet.Cells["D" + row].Value = fc.Default;
                // Booleans go out as "True" or "False", which Boolean.Parse reads back.
                sheet.Cells["E" + row].Value = fc.IsCalculated.ToString();
                sheet.Cells["B" + row].Value = fc.Type;
                sheet.Cells["F" + row].Value = fc.LocalC;
                sheet.Cells["G" + row].Value = fc.GraphC;
                sheet.Cells["H" + row].Value = fc.DefaultC;
                sheet.Cells["I" + row].Value = fc.ValueRangeC;
                // Column M is written again below from Databox.IsVisible, so that later value is
                // what the sheet keeps; on read, column M sets both flags.
                sheet.Cells["M" + row].Value = fc.IsVisible.ToString();
                sheet.Cells["J" + row].Value = fc.PrivateVar.ToString();


                sheet.Cells["K" + row].Value = fc.Databox.AvailableInDatabox.ToString();
                sheet.Cells["L" + row].Value = fc.Databox.ToggleVisibility.ToString();
                sheet.Cells["M" + row].Value = fc.Databox.IsVisible.ToString();
                sheet.Cells["N" + row].Value = fc.Databox.Label;
                sheet.Cells["O" + row].Value = fc.Databox.Format;
                // Column P gets the raw category text, not the numbered form, so reading
                // recomputes the number prefix.
                sheet.Cells["P" + row].Value = fc.PropertyForm.CategoryFromExcel;
                sheet.Cells["R" + row].Value = fc.PropertyForm.Format;
                sheet.Cells["Q" + row].Value = fc.PropertyForm.Label;
            }

            return sheet;
        }

        public WelnoVex.Config.ModelConfig createDefinitionFromExcel(ExcelPackage excel, WelnoVex.Config.ModelConfig definition, string worksheet)
        {
            ExcelWorksheet sheet = excel.Workbook.Worksheets[worksheet];

            int start = 3;

            // Last used row of the sheet.
            int end = sheet.Dimension.End.Row;
            int categoryOrder = 0;
            int propertyOrder = 0;
            
            // First pass numbers categories by first appearance, counting blank ones and rows
            // without an id. Example: P3 General, P4 Costs, P5 General gives General 1, Costs 2.
            CategoryOrders.Clear();
            for (var i = start; i <= end; i++)
            {
                string category = sheet.Cells["P" + i].Text;

                if (!CategoryOrders.ContainsKey(category))
                {
                    categoryOrder++;
                    CategoryOrders.Add(category, categoryOrder);
                }
            }

            for (var i = start; i <= end; i++)
            {
                var id = sheet.Cells["A" + i].Text.Trim();
                try
                {
                    // A blank id skips the row without using a property order number.
                    if (id == "")
                        continue;
                        
                    string category = sheet.Cells["P" + i].Text;

                    var cnf = new VsmFieldDefinition(definition);
                    cnf.Id = id;
                    cnf.Unit = sheet.Cells["C" + i].Text;
                    cnf.Default = sheet.Cells["D" + i].Text;
                    // Boolean.Parse accepts True or False in any case; a null cell Value or other
                    // text throws, and the catch below reports and skips the row.
                    cnf.IsCalculated = Boolean.Parse(sheet.Cells["E" + i].Value.ToString());
                    cnf.Type = sheet.Cells["B" + i].Text;
                    cnf.GraphC = (sheet.Cells["G" + i].Text != "") ? sheet.Cells["G" + i].Text : "";
                    cnf.LocalC = (sheet.Cells["F" + i].Text != "") ? sheet.Cells["F" + i].Text : "";
                    cnf.DefaultC = (sheet.Cells["H" + i].Text != "") ? sheet.Cells["H" + i].Text : "";
                    cnf.IsVisible = Boolean.Parse(sheet.Cells["M" + i].Value.ToString());
                    cnf.ValueRangeC = ((sheet.Cells["I" + i].Text != "") ? sheet.Cells["I" + i].Text : "");
                    // A blank column J means false instead of a parse error.
                    cnf.PrivateVar = (sheet.Cells["J" + i].Text != "") ? Boolean.Parse(sheet.Cells["J" + i].Value.ToString()) : false;
                    cnf.Databox = new DataBoxFieldDefinition
                    {
                        AvailableInDatabox = Boolean.Parse(sheet.Cells["K" + i].Value.ToString()),
                        ToggleVisibility = Boolean.Parse(sheet.Cells["L" + i].Value.ToString()),
                        IsVisible = Boolean.Parse(sheet.Cells["M" + i].Value.ToString()),
                        Label = sheet.Cells["N" + i].Text,
                        Format = sheet.Cells["O" + i].Text
                    };
                    // Category gets the numbered form such as "2. Costs", while CategoryFromExcel
                    // keeps the raw text and CategoryOrder comes from the first pass.
                    cnf.PropertyForm = new PropertyDialogFieldDefinition
                    {
                        Format = sheet.Cells["R" + i].Text,
                        Category = GetNastyCategory(category),
                        CategoryFromExcel = sheet.Cells["P" + i].Text,
                        Label = sheet.Cells["Q" + i].Text,
                        CategoryOrder = CategoryOrders[category],
                        PropertyOrder = propertyOrder
                    };

                    // An id already present, from the GetConfig defaults or an earlier row of this
                    // sheet, is replaced by this row.
                    if (definition.Fields.ContainsKey(id))
                    {
                        definition.Fields.Remove(id);
                    }

                    definition.Fields.Add(id, cnf);
                    // Only rows actually added advance propertyOrder, so skipped or failed rows
                    // leave no gap in the numbering.
                    propertyOrder++;
                }
                catch (Exception ex)
                {
                    // This message is shown with the suppress flag false, whatever Read was given,
                    // and reading continues with the next row.
                    RalraRa.Extensions.MessageBoxHelper.Show("Error on Configline: " + id + "! \n\n\n " + ex.Message + " \n\n" +
                                                   ex.StackTrace, false);
                }
            }

            return definition;
        }

        private string GetNastyCategory(string category)
        {
            // Relies on CategoryOrders from the first pass; order 1 and "General" give "1.
            // General".
            int order = this.CategoryOrders[category];
            return string.Format("{0}. {1}", order, category);
        }

        /// <summary>
        /// Accepts a workbook only with exactly three worksheets and the expected group and header
        /// texts in the worksheet at index 1; the first mismatch returns false.
        /// </summary>
        private bool checkConfigValidity(ExcelPackage excel)
        {
            //1.Model
            if (excel.Workbook.Worksheets.Count != 3)
                return false;

            //Status Controle
            var status = excel.Workbook.Worksheets[1];
            if (status.Cells["A1"].Text != "Model")
                return false;
            if (status.Cells["A2"].Text != "Id")
                return false;
            if (status.Cells["B2"].Text != "Type")
                return false;
            if (status.Cells["C2"].Text != "Unit")
                return false;
            if (status.Cells["D2"].Text != "Default")
                return false;
            if (status.Cells["E2"].Text != "Calculated")
                return false;
            if (status.Cells["F2"].Text != "LocalC")
                return false;
            if (status.Cells["G2"].Text != "GraphC")
                return false;
            if (status.Cells["K1"].Text != "Databox")
                return false;
            if (status.Cells["K2"].Text != "Available in Databox")
                return false;
            if (status.Cells["L2"].Text != "Toggle Visiblity")
                return false;
            if (status.Cells["M2"].Text != "Default")
                return false;
            if (status.Cells["O2"].Text != "Format")
                return false;
            if (status.Cells["P1"].Text != "Property Dialog")
                return false;
            if (status.Cells["Q2"].Text != "Label")
                return false;
            if (status.Cells["R2"].Text != "Format")
                return false;
            return true;
        }

        private bool checkHash(string file, string hash)
        {
            // Hashes the whole file's bytes with SHA-256 and renders the 32-byte digest as 64
            // lowercase hex characters.
            byte[] data = File.ReadAllBytes(file);

            var shaM = new SHA256Managed();

            var result = shaM.ComputeHash(data);

            string result2 = string.Empty;
            foreach (byte b in result)
            {
                // Each byte gives two lowercase digits, e.g. 10 becomes "0a", so the supplied hash
                // must be lowercase too.
                result2 += string.Format("{0:x2}", b);
            }

            // Ordinal comparison, so letter case and any surrounding spaces in the supplied hash
            // make it fail.
            return hash == result2;
        }
    }
}
