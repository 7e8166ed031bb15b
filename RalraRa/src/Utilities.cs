/*
 * Static helpers that the add-in calls against the Visio object model. Masters are found by local
 * name in a stencil or the active document, then dropped or glued with events switched off through
 * OperationScope, so page handlers do not react to these edits. Shape names of the form
 * Vasco.<type>.<id> are split to get a type key, which the shape factory maps to the model or
 * shape class that is then built through reflection. Values live in User or Prop cells of shapes,
 * User.WelnoVex_ cells of the page sheet, and a per-user registry key.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Visio;
using System.Diagnostics;
using System.Linq;
using WelnoVex;
using RalraRa.Shapes;
using RalraRa.Model.Serialization;
using WelnoVex.Models;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Linq.Expressions;

namespace RalraRa
{
    public static class Utilities
    {
        /// <summary>
        /// Returns the name of a static or instance property
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyLambda)
        {
            // Only a bare member access is accepted: () => obj.Count yields "Count", while a
            // method call or a cast as the lambda body makes the as-cast give null and leads to
            // the ArgumentException.
            MemberExpression me = propertyLambda.Body as MemberExpression;

            if (me == null)
            {
                throw new ArgumentException("You must pass a lambda of the form: '() => Class.Property' or '() => object.Property'");
            }

            return me.Member.Name;
        }


        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that all three registry helpers open.
        /// </summary>
        private static string registryPath = @"Software\Bravavex\VASCO";

        /// <summary>
        /// Shared instance that GetMasterShapeFromStencil indexes by stencil name.
        /// </summary>
        public static RalraRa.StencilManager StencilDocuments = new RalraRa.StencilManager();
        /// <summary>
        /// Copies the window's selection (the active window when none is given) into an array, then
        /// clears it, so the caller works with nothing selected; pass the array to
        /// RestoreSelectionState afterwards.
        /// </summary>
        public static Shape[] SaveSelectionState(Window window = null)
        {
            if (window == null)
            {
                window = Globals.Application.ActiveWindow;
            }
            List<Shape> selectedShapes = new List<Shape>();
            foreach (Shape selectedShape in window.Selection)
            {
                selectedShapes.Add(selectedShape);
            }
            window.DeselectAll();
            return selectedShapes.ToArray();
        }

        public static void RestoreSelectionState(Shape[] selectedShapes, Window window = null)
        {
            if (window == null)
            {
                window = Globals.Application.ActiveWindow;
            }
            // Clearing first makes the result equal the saved set instead of adding to the current
            // selection.
            window.DeselectAll();
            selectedShapes.ToList().ForEach(shape =>
            {
                // A shape that Select rejects is skipped by the empty catch, so the rest of the
                // array is still selected.
                try
                {
                    window.Select(shape, (short)VisSelectArgs.visSelect);
                }
                catch (Exception)
                {

                }
            });
        }

        /// <summary>
        /// Finds a master by local name in the named stencil and fetches it by its universal name.
        /// Any failure, a missing stencil included, is swallowed, and both that and a name with no
        /// match end in the exception after the try, so callers get a master or an exception.
        /// </summary>
        public static Microsoft.Office.Interop.Visio.Master GetMasterShapeFromStencil(string shapeName, string stencilName = "VASCO")
        {
            try
            {
                var doc = Utilities.StencilDocuments[stencilName];
                Array ids = null;
                Array names = null;

                // The loop relies on both arrays listing the masters in the same order, so index i
                // of the local-name match also indexes the matching universal name.
                doc.Masters.GetNamesU(out ids);
                doc.Masters.GetNames(out names);
                for (int i = 0; i < names.Length; i++)
                {
                    if (names.GetValue(i).ToString() == shapeName)
                    {
                        return doc.Masters.get_ItemU(ids.GetValue(i));
                    }
                }
            }
            catch (Exception)
            {

                //shape not found in stencils

            }
            throw new Exception($"[GetMasterShapeFromStencil] Cannot find shape '{shapeName}' in masters!");
        }

        /// <summary>
        /// True when the document sheet has a User.VASCO_VERSION cell, local or inherited; the
        /// cell's value is not read.
        /// </summary>
        public static bool IsVascoDocument(Microsoft.Office.Interop.Visio.Document doc)
        {
            // A null document is not a VASCO document.
            return (doc?.DocumentSheet.CellExistsU["User.VASCO_VERSION", (short)VisExistsFlags.visExistsAnywhere] ?? 0) != 0;
        }


        /// <summary>
        /// Same parallel-array lookup as GetMasterShapeFromStencil but over the active document's
        /// masters; here a missing name is logged and gives null, while COM errors still propagate.
        /// </summary>
        public static Microsoft.Office.Interop.Visio.Master GetMasterShapeFromDocument(string shapeName)
        {
            Array ids = null;
            Array names = null;

            Globals.Application.ActiveDocument.Masters.GetNamesU(out ids);
            Globals.Application.ActiveDocument.Masters.GetNames(out names);
            for (int i = 0; i < names.Length; i++)
            {
                if (names.GetValue(i).ToString() == shapeName)
                {
                    return Globals.Application.ActiveDocument.Masters.get_ItemU(ids.GetValue(i));
                }
            }
            LOG.Info($"[GetMasterShapeFromDocument] Cannot find shape '{shapeName}' in masters!");
            return null;
        }

        /// <summary>
        /// Drops the master named shapeMasterName from the stencil named uniqueName onto the page
        /// (the active page by default) at pinX, pinY; a name the stencil lookup cannot resolve
        /// surfaces as that lookup's exception.
        /// </summary>
        public static Shape DropShapeToPage(string shapeMasterName, double pinX, double pinY, string uniqueName = "VASCO", Page page = null)
        {
            if (page == null) page = Globals.Application.ActivePage;
            Microsoft.Office.Interop.Visio.Master stencilItem = GetMasterShapeFromStencil(shapeMasterName, uniqueName);

            if (stencilItem != null)
            {
                Shape newShape = null;
                // Events are off only around Drop, so shape-added handlers do not see this drop;
                // while open, the scope also sets recalculation, ShowChanges and screen updating
                // to their normal values.
                using (new OperationScope(OperationScope.ScopeType.DisableEvents))
                {
                    newShape = page.Drop(stencilItem, pinX, pinY);
                }
                return newShape;
            }

            LOG.Error($"[WelnoVex.Visio.Utilities.DropShapeToPage] Master shape '{shapeMasterName}' not found!");

            return null;
        }

        /// <summary>
        /// Both shapes must contain a sub-shape named Stencil with ConnectionOut and ConnectionIn
        /// rows in its Connections section; the connector's begin goes to the first shape's out
        /// point and its end to the second shape's in point, and a missing sub-shape or row makes
        /// the COM call throw.
        /// </summary>
        public static void ConnectVisioShapes(Shape firstShape, Shape secondShape, Shape connector)
        {

            using (new OperationScope(OperationScope.ScopeType.DisableEvents))
            {

                Cell firstShapeConOut = firstShape.Shapes["Stencil"].Cells["Connections.ConnectionOut.X"];
                Cell secondShapeConIn = secondShape.Shapes["Stencil"].Cells["Connections.ConnectionIn.X"];

                connector.Cells["BeginX"].GlueTo(firstShapeConOut);
                connector.Cells["EndX"].GlueTo(secondShapeConIn);
            }
            // Runs after the scope is disposed, with the earlier event setting back in place.
            connector.SendToBack();
        }

        /// <summary>
        /// Re-glues just one end: the connector's begin to ConnectionOut when shapeIsSource is
        /// true, otherwise its end to ConnectionIn.
        /// </summary>
        public static void FixVisioConnection(Shape shape, Shape connector, bool shapeIsSource)
        {
            using (new OperationScope(OperationScope.ScopeType.DisableEvents))
            {

                if (shapeIsSource)
                {
                    Cell shapeConOut = shape.Shapes["Stencil"].Cells["Connections.ConnectionOut.X"];
                    connector.Cells["BeginX"].GlueTo(shapeConOut);
                }
                else
                {
                    Cell shapeConIn = shape.Shapes["Stencil"].Cells["Connections.ConnectionIn.X"];
                    connector.Cells["EndX"].GlueTo(shapeConIn);
                }
            }
        }

        /// <summary>
        /// Moves every 1D connector glued to oldShape over to newShape, in Visio and in the page
        /// controller's model. It opens no OperationScope, glues to connection rows on the shapes
        /// themselves rather than a Stencil sub-shape, and updates the model through their parent
        /// shapes.
        /// </summary>
        public static void MoveConnections(Shape oldShape, Shape newShape)
        {

            PageController pageController = Globals.VascoAddIn.ActivePageController;

            // Incoming connectors are those whose end is glued to oldShape; their IDs are resolved
            // on the active page, so oldShape is expected to be on it.
            Array connectorIdsIn = oldShape.GluedShapes(VisGluedShapesFlags.visGluedShapesIncoming1D, "", null);
            foreach (int shapeId in connectorIdsIn)
            {
                Shape connector = Globals.Application.ActivePage.Shapes.get_ItemFromID(shapeId);
                connector.Cells["EndX"].GlueTo(newShape.Cells["Connections.ConnectionIn.X"]);
                pageController.DisconnectShapes(connector, (Shape)oldShape.Parent);
                pageController.ConnectShapes(connector, (Shape)newShape.Parent);
            }

            // Outgoing connectors start at oldShape, so their begin point moves and the connector
            // is the second argument to the model calls.
            Array connectorIdsOut = oldShape.GluedShapes(VisGluedShapesFlags.visGluedShapesOutgoing1D, "", null);
            foreach (int shapeId in connectorIdsOut)
            {
                Shape connector = Globals.Application.ActivePage.Shapes.get_ItemFromID(shapeId);
                connector.Cells["BeginX"].GlueTo(newShape.Cells["Connections.ConnectionOut.X"]);
                pageController.DisconnectShapes((Shape)oldShape.Parent, connector);
                pageController.ConnectShapes((Shape)newShape.Parent, connector);
            }
        }

        /// <summary>
        /// Appends an Action row whose menu caption runs the QueueMarkerEvent add-on with the shape
        /// ID and menuAction, and writes the same call into EventDblClick, so double-clicking runs
        /// the most recently added entry. Any exception is swallowed, leaving the shape as far as
        /// it got.
        /// </summary>
        public static void AddContextMenuEntry(Shape shape, string menuCaption, string menuAction)
        {
            try
            {
                short iRow;
                // Uses the /KEY=VALUE form that ParseContextString splits, e.g. /SOLUTION=WelnoVex
                // /SHAPEID=12 /EVENT=Open.
                string action = $"RUNADDONWARGS(\"QueueMarkerEvent\", \"/SOLUTION=WelnoVex /SHAPEID={shape.ID.ToString()} /EVENT={menuAction}\")";
                iRow = shape.AddRow((short)VisSectionIndices.visSectionAction, (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagDefault);
                shape.CellsSRC[(short)VisSectionIndices.visSectionAction, iRow, (short)VisCellIndices.visActionMenu].FormulaU = $"\"{menuCaption}\"";
                shape.CellsSRC[(short)VisSectionIndices.visSectionAction, iRow, (short)VisCellIndices.visActionAction].FormulaU = action;
                shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowEvent, (short)VisCellIndices.visEvtCellDblClick].FormulaU = action;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Produces names like Vasco.Process.&lt;guid&gt;; the default Guid format has no dots, so
        /// a master name without dots gives the three parts IsVascoShape expects.
        /// </summary>
        public static string GenerateVascoId(string shapeMasterName)
        {
            return $"Vasco.{shapeMasterName}.{Guid.NewGuid()}";
        }

        public static System.Collections.Generic.Dictionary<string, string> ParseContextString(string contextString)
        {
            // Each match is a slash, a key up to the next '=', and a value up to the next space:
            // "/SHAPEID=12 /EVENT=Open" gives SHAPEID to "12" and EVENT to "Open"; values cannot
            // contain spaces.
            Regex reC = new Regex(@"/(?<key>[^=]*)=(?<value>[^ ]*)");
            MatchCollection mC = reC.Matches(contextString);
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (Match item in mC)
            {
                // Add throws ArgumentException when a key repeats.
                result.Add(item.Groups["key"].ToString(), item.Groups["value"].ToString());
            }
            return result;
        }

        /// <summary>
        /// Writes value as a quoted string into the Value cell of every Prop row whose Label equals
        /// label, on the shape and its direct sub-shapes only; deeper shapes are not visited.
        /// </summary>
        public static void SetValueOnShapeLabel(this Shape shape, string label, string value)
        {

            short idx = 0;
            // Rows are walked by index until no row exists at idx; column 2 is the Label cell and
            // column 0 the Value cell.
            while (shape.CellsSRCExists[(short)VisSectionIndices.visSectionProp, idx, 0, 0] != 0)
            {
                if (shape.CellsSRC[(short)VisSectionIndices.visSectionProp, idx, 2].get_ResultStr(VisUnitCodes.visNoCast) == label)
                {
                    shape.CellsSRC[(short)VisSectionIndices.visSectionProp, idx, 0].FormulaU = $"\"{value}\"";
                }
                idx++;
            }

            foreach (Shape childShape in shape.Shapes)
            {
                idx = 0;
                while (childShape.CellsSRCExists[(short)VisSectionIndices.visSectionProp, idx, 0, 0] != 0)
                {
                    if (childShape.CellsSRC[(short)VisSectionIndices.visSectionProp, idx, 2].get_ResultStr(VisUnitCodes.visNoCast) == label)
                    {
                        childShape.CellsSRC[(short)VisSectionIndices.visSectionProp, idx, 0].FormulaU = $"\"{value}\"";
                    }
                    idx++;
                }
            }
        }

        /// <summary>
        /// Stores value in the User section (user.&lt;name&gt;) or, with isUserProperty false, in
        /// Prop (prop.&lt;name&gt;), adding the section and a named row when missing; SetValue goes
        /// to column 0 of a new row or to the existing cell.
        /// </summary>
        public static void SetShapeData(Shape shape, string name, string value, bool isUserProperty = true)
        {
            string prefix = "user.";
            short Section = (short)VisSectionIndices.visSectionUser;
            if (!isUserProperty)
            {
                prefix = "prop.";
                Section = (short)VisSectionIndices.visSectionProp;
            }

            if (shape.SectionExists[Section, (short)VisExistsFlags.visExistsAnywhere] == 0)
            {
                shape.AddSection(Section);
            }

            short iRow = -1;
            if (shape.CellExists[prefix + name, (short)VisExistsFlags.visExistsAnywhere] == 0)
            {
                iRow = shape.AddNamedRow(Section, name, (short)VisRowTags.visTagDefault);
                shape.CellsSRC[Section, iRow, 0].SetValue(value);
            }
            else
            {
                shape.CellsU[prefix + name].SetValue(value);
            }
        }

        /// <summary>
        /// Same naming as SetShapeData; null when the section or cell is absent, otherwise the
        /// cell's Value() result.
        /// </summary>
        public static string GetShapeData(Shape shape, string name, bool isUserProperty = true)
        {
            string prefix = "user.";
            short Section = (short)VisSectionIndices.visSectionUser;
            if (!isUserProperty)
            {
                prefix = "prop.";
                Section = (short)VisSectionIndices.visSectionProp;
            }
            if (shape.SectionExists[Section, (short)VisExistsFlags.visExistsAnywhere] == 0)
            {
                return null;
            }
            if (shape.CellExistsU[prefix + name, (short)VisExistsFlags.visExistsAnywhere] == 0)
            {
                return null;
            }
            Cell cell = shape.CellsU[prefix + name];
            if (cell == null)
            {
                return null;
            }
            return (cell.Value());
        }


        /// <summary>
        /// Writes a fixed set of shadow formulas to the Fill row, then recurses into every
        /// sub-shape at every depth.
        /// </summary>
        public static void Shadow(Shape shape)
        {
            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowFill, (short)VisCellIndices.visFillShdwForegnd].FormulaU =
           @"THEMEGUARD(RGB(0,0,0))";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowFill, (short)VisCellIndices.visFillShdwForegndTrans].FormulaU =
            @"60.000002384186%";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowFill, (short)VisCellIndices.visFillShdwPattern].FormulaU =
            "1";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowFill, (short)VisCellIndices.visFillShdwType].FormulaU =
            "1";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowFill, (short)VisCellIndices.visFillShdwOffsetX].FormulaU =
            "2.1213203435596PT";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowFill, (short)VisCellIndices.visFillShdwOffsetY].FormulaU =
            "-2.1213203435596PT";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowFill, (short)VisCellIndices.visFillShdwScaleFactor].FormulaU =

            "100%";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowFill, (short)VisCellIndices.visFillShdwBlur].FormulaU =
            "4PT";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowFill, (short)VisCellIndices.visFillShdwShow].FormulaU =
            @"2";

            foreach (object childShape in shape.Shapes)
            {
                Shadow((Shape)childShape);
            }
        }

        /// <summary>
        /// Sets glow colour, transparency and size on this shape alone; unlike Shadow it does not
        /// visit sub-shapes.
        /// </summary>
        public static void Glow(Shape shape)
        {
            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowOtherEffectProperties, (short)VisCellIndices.visGlowColor].FormulaU =
           @"THEMEGUARD(THEMEVAL(""AccentColor4""))";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowOtherEffectProperties, (short)VisCellIndices.visGlowColorTrans].FormulaU =
            @"60.000002384186%";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowOtherEffectProperties, (short)VisCellIndices.visGlowSize].FormulaU =
            @"18PT";
        }

        /// <summary>
        /// Writes empty formulas to the three cells Glow sets, on this shape only.
        /// </summary>
        public static void UnGlow(Shape shape)
        {
            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowOtherEffectProperties, (short)VisCellIndices.visGlowColor].FormulaU =
           @"";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowOtherEffectProperties, (short)VisCellIndices.visGlowColorTrans].FormulaU =
            "";

            shape.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowOtherEffectProperties, (short)VisCellIndices.visGlowSize].FormulaU =
            "";
        }

        /// <summary>
        /// Accepts only names of exactly four dot-separated parts starting with "Vasco"
        /// (case-sensitive), e.g. Vasco.Process.&lt;guid&gt;.2; the three-part
        /// Vasco.Process.&lt;guid&gt; gives false here and true in IsVascoShape.
        /// </summary>
        public static bool IsVascoCopiedShape(Shape shape)
        {
            String[] splitArr = shape.Name.Split(new Char[] { '.' });

            if (splitArr.Length != 4)
                return false;

            if (!splitArr[0].Equals("Vasco"))
                return false;
            return true;
        }

        public static bool IsVascoShape(Shape shape)
        {
            string name = "";
            return IsVascoShape(shape, out name);
        }

        /// <summary>
        /// Gives the type key the shape factory uses: the page sheet (NameU "ThePage") maps to
        /// "PageModel", and a local name of exactly three dot-separated parts starting with "Vasco"
        /// yields its middle part, so Vasco.Process.&lt;guid&gt; gives "Process". Any other name,
        /// or a logged exception, leaves name empty and returns false.
        /// </summary>
        public static bool IsVascoShape(Shape shape, out string name)
        {
            try
            {
                if (shape.NameU == "ThePage")
                {
                    name = "PageModel";
                    return true;
                }

                String[] splitArr = shape.Name.Split(new Char[] { '.' });

                if (splitArr.Length != 3)
                {
                    name = "";
                    return false;
                }

                if (!splitArr[0].Equals("Vasco"))
                {
                    name = "";
                    return false;
                }

                name = splitArr[1];
                return true;
            }
            catch (Exception e)
            {
                WelnoVex.LOG.Error("[IsVascoShape] " + $"{e}");
                name = "";
                return false;
            }
        }

        /// <summary>
        /// Matches the "VascoInfoBox." prefix of the local name and returns the whole name.
        /// </summary>
        public static bool IsVascoPluginShape(Shape shape, out string name)
        {
            name = "";
            if (shape.Name.StartsWith("VascoInfoBox."))
            {
                name = shape.Name;
                return true;
            }
            return false;
        }

        /// <summary>
        /// T needs a public constructor taking a VascoModel, called by Activator.CreateInstance;
        /// the new model is then filled from the shape by VisioShapeSerialization.
        /// </summary>
        public static T createVSMDataModelT<T>(Shape baseShape, VascoModel vascoModel) where T : ModelBase
        {
            T dataModel = Activator.CreateInstance(typeof(T), vascoModel) as T;
            VisioShapeSerialization.Deserialize(baseShape, dataModel);
            return dataModel;
        }
        /// <summary>
        /// Gets the type key from IsVascoShape, asks the shape factory for the model type and runs
        /// createVSMDataModelT for it through reflection; non-Vasco names throw at once, and
        /// exceptions inside the generic method arrive wrapped in TargetInvocationException.
        /// </summary>
        public static ModelBase createVSMDataModel(Shape baseShape, VascoModel vascoModel)
        {
            String name;
            if (!IsVascoShape(baseShape, out name))
            {
                throw new Exception("INVALID SHAPE NAME");
            }
            // Found by its name string, so renaming the generic method or overloading it breaks
            // this lookup at run time.
            System.Reflection.MethodInfo method = typeof(Utilities).GetMethod("createVSMDataModelT");
            Type type = Globals.VascoAddIn.ShapeFactory.GetModelType(name);
            var generic = method.MakeGenericMethod(new Type[] { type });
            Object[] par = new Object[] { baseShape, vascoModel };
            return generic.Invoke(null, par) as ModelBase;
        }


        /// <summary>
        /// T must have a parameterless constructor; the new object is bound to the given Visio
        /// shape.
        /// </summary>
        public static T createVSMShapeT<T>(Shape baseShape) where T : ZenmerexShape, new()
        {
            T shape = new T();
            shape.BindToVisioShape(baseShape);
            return shape;
        }
        /// <summary>
        /// Same reflection path as createVSMDataModel, with GetVascoShapeType choosing the class
        /// that createVSMShapeT builds.
        /// </summary>
        public static ZenmerexShape createVSMShape(Shape baseShape)
        {
            String name;
            if (!IsVascoShape(baseShape, out name))
            {
                throw new Exception("INVALID SHAPE NAME");
            }
            System.Reflection.MethodInfo method = typeof(Utilities).GetMethod("createVSMShapeT");
            Type type = Globals.VascoAddIn.ShapeFactory.GetVascoShapeType(name);
            var generic = method.MakeGenericMethod(new Type[] { type });
            Object[] par = new Object[] { baseShape };
            return generic.Invoke(null, par) as ZenmerexShape;

        }

        /// <summary>
        /// intern
        /// </summary>
        public static void SetPageData(Page page, string key, string formula)
        {
            // The User section is added when the page sheet has none of its own.
            if (page.PageSheet.get_SectionExists((short)VisSectionIndices.visSectionUser, (short)VisExistsFlags.visExistsLocally) == 0)
            {
                page.PageSheet.AddSection((short)VisSectionIndices.visSectionUser);
            }
            // Quoting stores the text as a string literal: key "Mode" with "Design" gives
            // User.WelnoVex_Mode the formula "Design" with its quotes.
            formula = "\"" + formula + "\"";
            if (page.PageSheet.get_CellExistsU("User.WelnoVex_" + key, (short)VisExistsFlags.visExistsLocally) == 0)
            {
                page.PageSheet.AddNamedRow((short)VisSectionIndices.visSectionUser, "WelnoVex_" + key, 0);
            }
            page.PageSheet.CellsU["User.WelnoVex_" + key].FormulaU = formula;
        }

        /// <summary>
        /// Returns FormulaU, the formula text with its quotes, so Design stored by SetPageData
        /// reads back as "Design" in quotes; a missing cell is traced as a warning and gives null.
        /// </summary>
        public static string GetPageData(Page page, string key)
        {
            try
            {
                return page.PageSheet.CellsU[$"User.WelnoVex_{key}"].FormulaU;
            }
            catch (Exception)
            {
                Trace.TraceWarning("Visio page does not contain 'User.WelnoVex_{0}'!", key);
                return null;
            }
        }

        /// <summary>
        /// Walks toCheck and its base classes, comparing each open generic definition with generic:
        /// List&lt;int&gt; against typeof(List&lt;&gt;) gives true, as does a type against itself.
        /// Interfaces are not checked, and the walk stops before object, so typeof(object) as
        /// generic gives false.
        /// </summary>
        public static bool IsSubclassOfRawGeneric(Type toCheck, Type generic)
        {

            while (toCheck != null && toCheck != typeof(object))
            {
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }
        /// <summary>
        /// UTF-8 bytes as Base64, e.g. "abc" gives "YWJj".
        /// </summary>
        public static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
            return System.Convert.ToBase64String(toEncodeAsBytes);
        }
        /// <summary>
        /// Null gives null; text that is not valid Base64 makes FromBase64String throw
        /// FormatException.
        /// </summary>
        public static string DecodeFrom64(string encodedData)
        {
            if(encodedData != null)
            {
                byte[] encodedDataAsBytes
                    = System.Convert.FromBase64String(encodedData);
                return System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
            }
            return null;
        }


        //----------------------------------------------------------------
        // WriteRegistryKey
        // Key : Registry key
        // Value : Value to insert
        //----------------------------------------------------------------
        public static void WriteRegistryKey(string Key, object Value)
        {
            // CreateSubKey opens the key for writing or creates it; SetValue picks the registry
            // value kind from Value's type.
            RegistryKey objRegistryKey = Registry.CurrentUser.CreateSubKey(registryPath);

            objRegistryKey.SetValue(Key, Value);
            objRegistryKey.Close();
        }

        //----------------------------------------------------------------
        // DeleteRegistryKey
        // Key : Registry key
        //----------------------------------------------------------------
        public static void DeleteRegistryKey(string Key)
        {
            RegistryKey objRegistryKey = Registry.CurrentUser.CreateSubKey(registryPath);
            // DeleteValue throws ArgumentException when no value named Key exists.
            objRegistryKey.DeleteValue(Key);
            objRegistryKey.Close();
        }

        //----------------------------------------------------------------
        // ReadRegistryKey
        // Key : Registry key
        //----------------------------------------------------------------
        public static object ReadRegistryKey(string Key)
        {
            // Reading also creates the key when absent; GetValue gives null for a missing value.
            RegistryKey objRegistryKey = Registry.CurrentUser.CreateSubKey(registryPath);
            object keyValue = objRegistryKey.GetValue(Key);
            objRegistryKey.Close();
            return keyValue;
        }
    }
}
