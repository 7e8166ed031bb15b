/*
 * Loads a Visio page into an in-memory value stream graph and keeps that graph, a set of shape
 * caches and the page's info boxes in step as shapes are added, connected, disconnected or
 * deleted. The constructor reads page-level data into a PageModel, then builds the graph in three
 * passes: it creates nodes, then connects them through glued connectors, then sets up each node's
 * local calculations. A general name-keyed cache sits beside per-type lists. Process shapes are
 * also grouped into columns, and those columns drive the sequence numbers written back into the
 * models. Info boxes are tracked by prefixed key and laid out in a row along the bottom of the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Interop;

using WelnoVex.Models;
using WelnoVex.Graph;

using RalraRa.Model.Serialization;
using RalraRa.Models;
using RalraRa.Shapes;

using System.Windows;
using WelnoVex;
using System.Globalization;
using WelnoVex.Localization;
using WelviDor.Views;

namespace RalraRa
{
    using Visio = Microsoft.Office.Interop.Visio;

    public class PageController
    {
        public PageModel Model { get; private set; }
        public Visio.Page Page { get; private set; }
        public VsmCalculation VSM { get; private set; }

        /// <summary>
        /// Info box shapes keyed by name. Shapes found while loading the page are stored under the
        /// namespace returned by IsVascoPluginShape, while the AddInfoBox, DeleteInfoBox,
        /// UpdateInfoBox and GetInfoBox methods use keys prefixed with "VascoInfoBox.". The
        /// dictionary is rebuilt in a new order on every realignment.
        /// </summary>
        private Dictionary<string, Visio.Shape> InfoBoxShapes = new Dictionary<string, Visio.Shape>();

        // Cache for all/general shapes of the VSM, represented as dictionary ShapeName->ShapeReference.
        private SortedDictionary<string, ZenmerexShape> _shapeCache = new SortedDictionary<string, ZenmerexShape>();
        
        // Caches for specific shape types, containing references to shapes of the specified type.
        private List<ZenmerexShape> _processShapeCache = new List<ZenmerexShape>();
        private List<ZenmerexShape> _internalFlowShapeCache = new List<ZenmerexShape>();
        private List<ZenmerexShape> _externalFlowShapeCache = new List<ZenmerexShape>();
        private List<ZenmerexShape> _customerShapeCache = new List<ZenmerexShape>();
        private List<ZenmerexShape> _inventoryShapeCache = new List<ZenmerexShape>();
        private List<ZenmerexShape> _supermarketShapeCache = new List<ZenmerexShape>();
        private List<ZenmerexShape> _bufferShapeCache = new List<ZenmerexShape>();
        private List<ZenmerexShape> _supplierShapeCache = new List<ZenmerexShape>();

        // Cache for process shapes in an alternative structure: processes aligned in parallel each column in a separate list
        private List<List<ZenmerexShape>> _processShapeCacheEx = new List<List<ZenmerexShape>>();
        /// <summary>
        /// Returns the live column list itself, not a copy. UpdateProcessShapeCacheEx clears and
        /// refills this same instance, so a caller holding the reference sees each rebuild.
        /// </summary>
        public List<List<ZenmerexShape>> ProcessesEx
        {
            get { return _processShapeCacheEx; }
        }


        /// <summary>
        /// Any exception from deserializing or from building the graph is reported in a message box
        /// and not rethrown, so a controller is always returned. If graph building fails, VSM is
        /// never assigned and stays null.
        /// </summary>
        public PageController(Visio.Page page, ProgressForm progressForm)
        {
            Page = page;
            Model = new PageModel();


            try
            {
                // Runs before the graph is built, and the graph build receives this same Model
                // instance.
                VisioShapeSerialization.Deserialize(Page.PageSheet, Model);
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Cannot deserialize PagesSheet: " + e.ToString());
            }

            try
            {
                // The scope defers recalculation, hides changes and stops screen updates while all
                // shapes are read and connected. Because it is a using block, disposal ends the
                // scope even when the build throws.
                using (OperationScope scope = new OperationScope(OperationScope.ScopeType.DeferRecalc | OperationScope.ScopeType.HideChanges | OperationScope.ScopeType.DisableScreenUpdating))
                {
                    Model.VSMGraph = CreateGraphFromVisioPage(Page, Model, progressForm);
                }
                // Built only after VSMGraph has been assigned to the model, because the
                // calculation is constructed from the model that holds it.
                VSM = new VsmCalculation(Model);
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Cannot deserialize VSM graph: " + e.ToString());
            }
        }
       
        /// <summary>
        /// Each pass reports progress through the same counter. Pass one reads every page shape.
        /// Pass two walks only the recognized shapes, and pass three walks the graph's nodes. All
        /// caches are cleared first and re-sorted at the end, so calling this again rebuilds the
        /// caches from scratch rather than appending to them.
        /// </summary>
        protected VsmGraph CreateGraphFromVisioPage(Visio.Page page, VascoModel vascoModel, ProgressForm progressForm)
        {
            VsmGraph vsmGraph = new VsmGraph();


            // 1. Iterate all VascoShapes (i.e. CNV, IF, etc.)
            // - create a new node for each vascoShape
            int n = page.Shapes.Count*3; // number of shapes to iterate over (needs to match the number of 'progressForm.InvokeProgress')
            int pos = 0;
            string nameSpace = "";
            List<Visio.Shape> vascoShapes = new List<Visio.Shape>();

            // Without this, rebuilding the graph would add duplicate keys to _shapeCache and make
            // Add throw.
            ClearAllCaches();


            // The total allows three ticks per page shape, but passes two and three tick once per
            // recognized shape. With 10 page shapes of which 6 are recognized, the total is 30 and
            // pos ends at 10 + 6 + 6 = 22.
            progressForm.InvokeProgress(this, new ProgressEventArgs(n, 0, LocalizationResourceManager.getLocalizedResource("Text_LoadingShapes"), ""));

            foreach (Visio.Shape shape in page.Shapes)
            {
                LOG.Debug("Loading shape " + shape.NameID + "...");
                progressForm.InvokeProgress(this, new ProgressEventArgs(n, pos++, LocalizationResourceManager.getLocalizedResource("Text_LoadingShapes"), shape.Name));

                // A recognized shape gets both a data model, which becomes the graph node, and a
                // visual wrapper, which goes into the caches. Both are created under the page
                // shape's Name, which links the node to its cache entry.
                if (Utilities.IsVascoShape(shape, out nameSpace))
                {
                    // Model holds the data, ZenmerexShape provides the visualizaion adaption.
                    ModelBase model = Utilities.createVSMDataModel(shape, vascoModel);
                    ZenmerexShape vascoShape = Utilities.createVSMShape(shape);
                    vascoShape.Model = model;

                    vsmGraph.CreateNode(shape.Name, model);
                    // Sorting is deferred while loading, because UpdateCache sorts every list once
                    // after all shapes are in. The process list is the exception, since AddToCache
                    // sorts it even when sorting is deferred.
                    AddToCache(shape.Name, vascoShape, true);
                    vascoShapes.Add(shape);
                }
                else if (Utilities.IsVascoPluginShape(shape, out nameSpace))
                {
                    // Plugin shapes are tracked as info boxes rather than graph nodes, and are
                    // marked inactive instead of being loaded as model data.
                    InfoBoxShapes.Add(nameSpace, shape);
                    shape.MarkInactive();
                }
            }
            
            // 2. iterate all vascoShapes again
            //  - connect the nodes according to the glued connectors
            foreach (Visio.Shape shape in vascoShapes)
            {
                progressForm.InvokeProgress(this, new ProgressEventArgs(n, pos++, LocalizationResourceManager.getLocalizedResource("Text_ConnectingNodes"), shape.Name));

                // Connect incoming
                int[] incoming = (int[])shape.Shapes["Stencil"].GluedShapes(Visio.VisGluedShapesFlags.visGluedShapesIncoming1D, "");
                // Glued connections are read from the subshape named "Stencil" rather than from
                // the outer shape. A glued shape becomes an edge endpoint only if it is itself a
                // recognized shape, so connectors must have been turned into nodes in pass one.
                foreach (int id in incoming)
                {
                    Visio.Shape fromShape = page.Shapes.get_ItemFromID(id);

                    if (fromShape != null && Utilities.IsVascoShape(fromShape))
                    {
                        if (Utilities.IsVascoShape(shape))
                        {
                            vsmGraph.ConnectNodes(fromShape.Name, shape.Name);
                        }
                    }
                }
                // Connect outgoing
                int[] outgoing = (int[])shape.Shapes["Stencil"].GluedShapes(Visio.VisGluedShapesFlags.visGluedShapesOutgoing1D, "");
                foreach (int id in outgoing)
                {
                    Visio.Shape toShape = page.Shapes.get_ItemFromID(id);
                    if (toShape != null && Utilities.IsVascoShape(toShape))
                    {
                        if (Utilities.IsVascoShape(shape))
                        {
                            vsmGraph.ConnectNodes(shape.Name, toShape.Name);
                        }
                    }
                }
            }
            
            // 3. iterate all nodes
            // - set up the local calculations of each node
            try
            {
                // Stops at the first node that throws, so later nodes keep no local calculations.
                // The graph is still finished and returned either way.
                foreach (ModelBase node in vsmGraph.Nodes<ModelBase>())
                {
                    progressForm.InvokeProgress(this, new ProgressEventArgs(n, pos++, LocalizationResourceManager.getLocalizedResource("Text_SetupCalculations") , node.ID));
                    node.SetupLocalCalculations();
                }
            }
            catch (CalculationException ex)
            {
                // An exception already flagged as handled is swallowed silently. Otherwise the
                // user is told and the error is logged.
                if (!ex.Handled)
                {
                    MessageBox.Show("Cannot activate Calculation mode!", "Calculation Failed!");
                    LOG.Error("Cannot activate Calculation mode!", ex);
                }                
            }
            catch (Exception ex)
            {
                LOG.Fatal("CreateGraphFromVisioPage failed!", ex);
            }

            // Must run after all nodes exist. It builds the process columns, numbers the shapes
            // and sorts the remaining type lists.
            UpdateCache();

            return vsmGraph;
        }

        /// <summary>
        /// The shape is cached only if the graph accepts the new node. When CreateNode returns
        /// false, the graph and the caches stay unchanged. Sorting is not deferred here, so the
        /// type list is ordered at once. Numbering is not refreshed until UpdateCache is called.
        /// </summary>
        public void AddShape(ZenmerexShape vascoShape)
        {
            var shape = vascoShape.Shape;
            var model = vascoShape.Model;
            var id = shape.Name;
            if(Model.VSMGraph.CreateNode(id, model))
                this.AddToCache(id, vascoShape, deferSorting: false);
        }
        /// <summary>
        /// The node is removed from the graph before its cache entries. RemoveFromCache returns
        /// quietly when the name was never cached.
        /// </summary>
        public void DeleteShape(Visio.Shape deletedShape)
        {
            var id = deletedShape.Name;

            Model.VSMGraph.DeleteNode(id);

            RemoveFromCache(id);
        }
        /// <summary>
        /// Models a connection through a connector node: it adds an edge from the source to the
        /// connector and another from the connector to the target. Only the connector has to be
        /// cached already. The source and target names are passed on to the graph unchecked.
        /// </summary>
        public void ConnectShapes(Visio.Shape source, Visio.Shape target, Visio.Shape connector)
        {
            // Throws if the connector's name is not in the shape cache, because the connector must
            // already be a node in the graph.
            if(!this._shapeCache.ContainsKey(connector.Name))
            {
                throw new Exception("Connector '" + connector.Name + "' needs to be added to the graph!");
            }

            string sourceId = source.Name;
            string targetId = target.Name;
            string connectorId = connector.Name;
            Model.VSMGraph.ConnectNodes(sourceId, connectorId);
            Model.VSMGraph.ConnectNodes(connectorId, targetId);
        }
        /// <summary>
        /// Adds a single direct edge from source to target. Both shapes must already be cached, or
        /// an exception is thrown before the graph is touched.
        /// </summary>
        public void ConnectShapes(Visio.Shape source, Visio.Shape target)
        {
            if (!_shapeCache.ContainsKey(source.Name))
            {
                throw new Exception("Shape '" + source.Name + "' needs to be added to the graph!");
            }
            if (!_shapeCache.ContainsKey(target.Name))
            {
                throw new Exception("Shape '" + target.Name + "' needs to be added to the graph!");
            }

            string sourceId = source.Name;
            string targetId = target.Name;
            Model.VSMGraph.ConnectNodes(sourceId, targetId);
        }
        /// <summary>
        /// Removes only the direct edge from source to target. Edges that run through a connector
        /// node are not touched.
        /// </summary>
        public void DisconnectShapes(Visio.Shape source, Visio.Shape target)
        {
            if (!_shapeCache.ContainsKey(source.Name))
            {
                throw new Exception("Shape '" + source.Name + "' needs to be part of the graph!");
            }
            if (!_shapeCache.ContainsKey(target.Name))
            {
                throw new Exception("Shape '" + target.Name + "' needs to be part of the graph!");
            }

            string sourceId = source.Name;
            string targetId = target.Name;
            Model.VSMGraph.RemoveConnection(sourceId, targetId);
        }

        /// <summary>
        /// Returns the cached shapes of the requested model type, sorted by position.
        /// For unsupported types null is returned.
        /// </summary>
        /// <typeparam name="T">The desired type to retrieve</typeparam>
        /// <returns>The list of shapes of the requested type</returns>
        public List<ZenmerexShape> GetShapes<T>() where T : ModelBase
        {
            {
                // Types are matched by their full type name. The buffer list also holds inventory
                // and supermarket shapes, so asking for BufferModel returns all three kinds.
                // InventoryModel and SupermarketModel have no branch of their own and fall through
                // to null.
                if (typeof(T).ToString() == typeof(ProcessModel).ToString())
                    return _processShapeCache;
                else if (typeof(T).ToString() == typeof(InternalFlowModel).ToString())
                    return _internalFlowShapeCache;
                else if (typeof(T).ToString() == typeof(ExternalFlowModel).ToString())
                    return _externalFlowShapeCache;
                else if (typeof(T).ToString() == typeof(CustomerModel).ToString())
                    return _customerShapeCache;
                else if (typeof(T).ToString() == typeof(BufferModel).ToString())
                    return _bufferShapeCache;
                else if (typeof(T).ToString() == typeof(SupplierModel).ToString())
                    return _supplierShapeCache;
            }

            return null;
        }

        /// <summary>
        /// Yields shapes lazily in the sorted order of their names. Adding or removing shapes while
        /// a caller is still enumerating makes the enumeration throw.
        /// </summary>
        public IEnumerable<ZenmerexShape> GetShapes()
        {
            foreach (ZenmerexShape shape in _shapeCache.Values)
            {
                yield return shape;
            }
        }


        /// <summary>
        /// Retrieves a visio shape identified by its Name 
        /// if no such shape exists it returns null
        /// </summary>
        /// <param name="shapeId"></param>
        /// <returns></returns>
        public ZenmerexShape GetVascoShape(string shapeId)
        {
            ZenmerexShape shape = null;
            _shapeCache.TryGetValue(shapeId, out shape);
            return shape;
        }
        public ZenmerexShape GetVascoShape(Visio.Shape shape)
        {
            return GetVascoShape(shape.Name);

        }

        /// <summary>
        /// Retrieves a visio Model identified by its Name 
        /// if no such shape exists it returns null
        /// </summary>
        /// <param name="shapeId"></param>
        /// <returns></returns>
        public ModelBase GetVascoModel(string shapeId)
        {
            // Looks the name up in the graph rather than the shape cache, so it finds nodes added
            // to the graph by any route.
            ModelBase model = null;
            Model.VSMGraph.tryGetNode(shapeId, out model);
            return model;
        }


        /// <summary>
        /// Adds a new ZenmerexShape to the cache of all shapes and to the cache of its type.
        /// Unless sorting is deferred, the type cache is sorted; for process shapes the column structure is rebuilt.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="vascoShape"></param>
        private void AddToCache(string id, ZenmerexShape vascoShape, bool deferSorting = false)
        {
            // Throws on a duplicate name before any type list is touched.
            _shapeCache.Add(id, vascoShape);

            string modelName = null;
            // The model type name comes back through the out parameter, and the return value is
            // ignored. A shape that is not recognized leaves modelName null and ends in the
            // exception at the bottom.
            Utilities.IsVascoShape(vascoShape.Shape, out modelName);
            if (modelName != null)
            {
                switch (modelName)
                {
                    // Supermarket shapes go into the buffer list, as inventories do, where
                    // RemoveFromCache removes them.
                    case "SupermarketModel":
                        _bufferShapeCache.Add(vascoShape);
                        if (!deferSorting) _bufferShapeCache.Sort(CompareShapesByPos);
                        break;
                    case "ProcessModel":
                        _processShapeCache.Add(vascoShape);
                        // The process list is sorted even when sorting is deferred; only the
                        // column rebuild waits. After loading, UpdateCache rebuilds the columns
                        // once.
                        _processShapeCache.Sort(CompareShapesByPos);
                        if (!deferSorting) UpdateProcessShapeCacheEx();
                        break;
                    case "InternalFlowModel":
                        _internalFlowShapeCache.Add(vascoShape);
                        if (!deferSorting) _internalFlowShapeCache.Sort(CompareShapesByPos);
                        break;
                    case "ExternalFlowModel":
                        _externalFlowShapeCache.Add(vascoShape);
                        if (!deferSorting) _externalFlowShapeCache.Sort(CompareShapesByPos);
                        break;
                    case "CustomerModel":
                        _customerShapeCache.Add(vascoShape);
                        if (!deferSorting) _customerShapeCache.Sort(CompareShapesByPos);
                        break;
                    case "InventoryModel":
                        _bufferShapeCache.Add(vascoShape);
                        if (!deferSorting) _bufferShapeCache.Sort(CompareShapesByPos);
                        break;
                    case "BufferModel":
                        _bufferShapeCache.Add(vascoShape);
                        if (!deferSorting) _bufferShapeCache.Sort(CompareShapesByPos);
                        break;
                    case "SupplierModel":
                        _supplierShapeCache.Add(vascoShape);
                        if (!deferSorting) _supplierShapeCache.Sort(CompareShapesByPos);
                        break;
                    default:
                        throw new NotSupportedException("Cannot add ZenmerexShape for type " + modelName);
                }
            }
            else
                throw new NotSupportedException("Cannot add ZenmerexShape for type " + modelName);
        }

        /// <summary>
        /// Removes a ZenmerexShape from the cache.
        /// See 'AddToCache' for more details.
        /// </summary>
        /// <param name="id"></param>
        private void RemoveFromCache(string id)
        {
            if (!_shapeCache.ContainsKey(id)) return; // just in case

            // The shape is looked up before removal, because its Visio shape is needed to find out
            // which type list holds it.
            ZenmerexShape vascoShape = _shapeCache[id];

            string modelName = null;
            Utilities.IsVascoShape(vascoShape.Shape, out modelName);
            if (modelName != null)
            {
                switch (modelName)
                {
                    // Removing a process changes the column grouping, so the columns are rebuilt
                    // at once. Removing other types leaves the remaining lists in order, so they
                    // need no re-sort.
                    case "ProcessModel":
                        _processShapeCache.Remove(vascoShape);
                        UpdateProcessShapeCacheEx();
                        break;
                    case "InternalFlowModel":
                        _internalFlowShapeCache.Remove(vascoShape);
                        break;
                    case "ExternalFlowModel":
                        _externalFlowShapeCache.Remove(vascoShape);
                        break;
                    case "CustomerModel":
                        _customerShapeCache.Remove(vascoShape);
                        break;
                    case "InventoryModel":
                        _bufferShapeCache.Remove(vascoShape);
                        break;
                    case "SupermarketModel":
                        _bufferShapeCache.Remove(vascoShape);
                        break;
                    case "BufferModel":
                        _bufferShapeCache.Remove(vascoShape);
                        break;
                    case "SupplierModel":
                        _supplierShapeCache.Remove(vascoShape);
                        break;
                    default:
                        throw new NotSupportedException("Cannot remove ZenmerexShape for type " + modelName);
                }
            }
            else
                throw new NotSupportedException("Cannot remove ZenmerexShape for type " + modelName);

            // The general entry is dropped only after the type list has been updated. If the type
            // name is not supported, the exception above leaves the entry in the cache.
            _shapeCache.Remove(id);
        }
        
        /// <summary>
        /// Clears all caches.
        /// </summary>
        private void ClearAllCaches()
        {
            // Every list is cleared in place, so references handed out earlier, such as
            // ProcessesEx or the lists from GetShapes<T>, stay valid but become empty.
            _shapeCache.Clear();
            _processShapeCache.Clear();
            _internalFlowShapeCache.Clear();
            _externalFlowShapeCache.Clear();
            _customerShapeCache.Clear();
            _inventoryShapeCache.Clear();
            _supermarketShapeCache.Clear();
            _bufferShapeCache.Clear();
            _processShapeCacheEx.Clear();
            _supplierShapeCache.Clear();
        }

        /// <summary>
        /// Updates all caches and the numbering of the shapes.
        /// </summary>
        public void UpdateCache()
        {
            // Columns must be rebuilt before numbering, because UpdateVsmNumbering walks the
            // column structure. Customer and supplier lists are only sorted in the steps below.
            UpdateProcessShapeCacheEx();
            UpdateVsmNumbering();

            _internalFlowShapeCache.Sort(CompareShapesByPos);
            _externalFlowShapeCache.Sort(CompareShapesByPos);
            _customerShapeCache.Sort(CompareShapesByPos);
            _bufferShapeCache.Sort(CompareShapesByPos);
            _supplierShapeCache.Sort(CompareShapesByPos);
        }

        /// <summary>
        /// Rebuilds the alternative process shape cache: the process shapes are sorted by position
        /// and grouped into columns of shapes sharing the same left position.
        /// </summary>
        private void UpdateProcessShapeCacheEx()
        {
            // Grouping relies on this order. Shapes in one column must be adjacent, and that holds
            // because the comparer orders by x before y.
            _processShapeCache.Sort(CompareShapesByPos);

            _processShapeCacheEx.Clear();
            // No real shape's left edge falls within tolerance of -1, so the first shape always
            // opens a new column and column is set before it is used.
            double lastLeftPosition = -1.0;
            List<ZenmerexShape> column = null;
            foreach (var shape in _processShapeCache)
            {
                // Each shape is compared with the previous shape only, not with the column's first
                // shape. With left edges of 1.0, 1.0 and 3.0 inches this gives two columns,
                // holding two shapes and one shape.
                if (Math.Abs(lastLeftPosition - shape.Left("inch")) > delta)
                {
                    column = new List<ZenmerexShape>();
                    _processShapeCacheEx.Add(column);
                }
                column.Add(shape);
                lastLeftPosition = shape.Left("inch");
            }
        }


        /// <summary>
        /// Assigns sequence numbers to the process shapes column by column; parallel processes with the same name
        /// get sub numbers (e.g. "2.1"). Internal flows, external flows and buffers are numbered by their position.
        /// </summary>                                   
        private void UpdateVsmNumbering()
        {

            
            // Counts columns and name changes. The counter is a double, but whole values format
            // without a fraction, so 2 prints as "2".
            double processCountOrder = 0;
            int contPrevCount = 0;
            string prevValue = null;
            foreach (var column in _processShapeCacheEx) // from left to right
            {

                // Each column starts a new main number and resets the sub number. prevValue
                // carries over from the previous column, but it is only checked when i > 0.
                processCountOrder++;
                contPrevCount = 0;
                for (int i = 0; i < column.Count; i++) // from top to bottom
                {
                    var prop = (column[i].Model as ProcessModel).GetPropertiesByNamespace("Vasco");


                    var processNameModel = prop.ProcessName as PropertyModel<string>;
                    var processNumberModel = prop.ProcessNumber as PropertyModel<string>;
                    var processNumberNext = "";

                    var processNameValue = processNameModel.Value as string;
                    var valProcessNumber = processNumberModel.Value as string;


                    // Inside a column, a shape named like the one above it continues the sub
                    // numbering. A different name takes the next main number. For example, if the
                    // previous column was "1", a column with names A, A, B gets "2.1", "2.2" and
                    // "3".
                    if (i > 0) // step size for coninously consecutive order numbering 
                        if (prevValue == processNameValue)
                            contPrevCount++;
                        else
                        {
                            processCountOrder++;
                            contPrevCount = 0;
                        }
                    // Looks ahead so the first shape of a run of equal names gets ".1" instead of
                    // a plain number. A lone shape with no equal neighbor below it keeps a plain
                    // number.
                    if (i < column.Count - 1)
                    {
                        var nextProp = (column[i + 1].Model as ProcessModel).GetPropertiesByNamespace("Vasco");
                        var nextProcessNameModel = nextProp.ProcessName as PropertyModel<string>;

                        var nextProcessNameValue = nextProcessNameModel.Value;

                        if (contPrevCount == 0 && nextProcessNameValue == processNameValue)
                            contPrevCount++;
                    }
                    // The invariant culture keeps the separator a dot whatever the user's locale,
                    // so "2.1" never becomes "2,1".
                    if (contPrevCount > 0)
                    {
                        processNumberNext = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", processCountOrder, contPrevCount); // 1.1 or 2.5;
                    }
                    else
                        processNumberNext = processCountOrder.ToString();

                        // The process number is written, and a change notification fired, only
                        // when it differs from the stored value. Flow and storage numbers below
                        // are written every time.
                        if(valProcessNumber != processNumberNext)
                        {
                            processNumberModel.CalcSetValue(processNumberNext);
                            processNumberModel.FirePropertyChanged();
                        }
                        prevValue = processNameValue;
                }
            }


            // Internal flows are numbered 1, 2, 3 and so on in position order: left to right, and
            // top to bottom within an x tolerance. The same scheme is used for external flows and
            // buffers.
            _internalFlowShapeCache.Sort(CompareShapesByPos);
            processCountOrder = 0;
            foreach (var shape in _internalFlowShapeCache)
            {
                processCountOrder++;
                var prop = (shape.Model as InternalFlowModel).GetPropertiesByNamespace("Vasco");
                var flowNumberModel = prop.InternalFlowNumber as PropertyModel<string>;
                flowNumberModel.CalcSetValue(processCountOrder.ToString());
                flowNumberModel.FirePropertyChanged();
            }

            // Also recalc externalflow order
            _externalFlowShapeCache.Sort(CompareShapesByPos);
            processCountOrder = 0;
            foreach (var shape in _externalFlowShapeCache)
            {
                processCountOrder++;
                var prop = (shape.Model as ExternalFlowModel).GetPropertiesByNamespace("Vasco");
                var flowNumberModel = prop.ExternalFlowNumber as PropertyModel<string>;
                flowNumberModel.CalcSetValue(processCountOrder.ToString());
                flowNumberModel.FirePropertyChanged();
            }


            // The buffer list also holds inventory and supermarket shapes, so all three kinds
            // share one storage number sequence.
            _bufferShapeCache.Sort(CompareShapesByPos);
            processCountOrder = 0;
            foreach (var shape in _bufferShapeCache)
            {
                processCountOrder++;
                var prop = (shape.Model as BufferModel).GetPropertiesByNamespace("Vasco");
                var flowNumberModel = prop.StorageNumber as PropertyModel<string>;
                flowNumberModel.CalcSetValue(processCountOrder.ToString());
                flowNumberModel.FirePropertyChanged();
            }
        }
        #region Plugin functionality
        /// <summary>
        /// Returns the existing box when the prefixed key is already present. Otherwise it drops a
        /// new box to the right of the live ones, 0.25 inch above the page bottom. In both cases
        /// every box is then realigned, so the position chosen here is not final.
        /// </summary>
        public Visio.Shape AddInfoBox(string nameSpace, string key, string visioRectName)
        {
            Visio.Shape rectangle = null;
            // The prefix keeps these keys apart from other shape names and matches the keys used
            // in the fixed ordering list.
            key = "VascoInfoBox." + key;

            if (!InfoBoxShapes.ContainsKey(key))
            {
                double x = GetNextInfoBoxPosition();
                double y = 0.25;

                rectangle = Utilities.DropShapeToPage(visioRectName, x, y, nameSpace, Page);
                // Moves the pin right and up by the shape's local pin offset. This places the
                // corner of the shape, rather than its pin, at the drop point.
                rectangle.SetPinX(rectangle.PinX("inch") + rectangle.LocPinX("inch"), "inch");
                rectangle.SetPinY(rectangle.PinY("inch") + rectangle.LocPinY("inch"), "inch");

                // The shape is renamed to its key, which ties the page shape to its dictionary
                // entry.
                rectangle.Name = key;

                InfoBoxShapes.Add(key, rectangle);
            }
            else
            {
                rectangle = InfoBoxShapes[key];
            }

            UpdateInfoBoxesAlignment();

            return rectangle;
        }

        /// <summary>
        /// Does nothing for an unknown key. The entry is removed from the dictionary before the
        /// shape is deleted, and the remaining boxes then close the gap.
        /// </summary>
        public void DeleteInfoBox(string key)
        {
            key = "VascoInfoBox." + key;
            if (InfoBoxShapes.ContainsKey(key))
            {
                var shape = InfoBoxShapes[key];
                InfoBoxShapes.Remove(key);
                if (shape.ID != 0) // during application exit shape could already be deleted by visio.
                    shape.Delete();

                UpdateInfoBoxesAlignment();
            }

        }

        /// <summary>
        /// Adds the shape or replaces the existing entry under the prefixed key, and renames the
        /// shape to that key.
        /// </summary>
        public void UpdateInfoBox(string key, Visio.Shape s)
        {
            key = "VascoInfoBox." + key;

            InfoBoxShapes[key] = s;
            s.Name = key;

            UpdateInfoBoxesAlignment();
        }

        /// <summary>
        /// Left margin in inches for the first info box, shared by the layout and the next-position
        /// calculation.
        /// </summary>
        double _InfoBoxStartingPosition = 0.3;
        /// <summary>
        /// Prunes boxes whose shapes are gone and sorts the rest by a fixed plugin order. It then
        /// places them left to right from 0.3 inch with their bottoms 0.25 inch above the page
        /// bottom, leaving 0.25 inch between boxes.
        /// </summary>
        public void UpdateInfoBoxesAlignment()
        {

            double delta = 0.25; // space between boxes

            double x = _InfoBoxStartingPosition; // from left side
            double y = 0.25;

            // Remove non existent
            foreach (var shape in InfoBoxShapes.ToList())
            {
                // An ID of 0 is treated as a shape that no longer exists on the page. Such entries
                // are dropped so they are neither moved nor measured.
                if (shape.Value.ID == 0)
                    InfoBoxShapes.Remove(shape.Key);
            }

            List<string> order = new List<string> { "VascoInfoBox.KPIPlugin_Info", "VascoInfoBox.AdvancedKPIPlugin_Info", "VascoInfoBox.OBCPlugin_Info"};
            // Keys missing from the list get index -1 and so sort before the listed ones. OrderBy
            // is stable, so those unlisted keys keep their previous relative order.
            InfoBoxShapes = InfoBoxShapes.OrderBy(entry => order.IndexOf(entry.Key)).ToDictionary(entry => entry.Key, entry => entry.Value);

            for (int i = 0; i < InfoBoxShapes.Count; i++)
            {

                // Adding the local pin offsets puts each box's bottom at y and its left edge at x.
                // For example, a box 2 inches wide placed at 0.3 has its right edge at 2.3, so the
                // next box starts at 2.55.
                InfoBoxShapes.ElementAt(i).Value.SetPinY(y + InfoBoxShapes.ElementAt(i).Value.LocPinY("inch"), "inch");
                InfoBoxShapes.ElementAt(i).Value.SetPinX(x + InfoBoxShapes.ElementAt(i).Value.LocPinX("inch"), "inch");

                // Adjust new x position
                x = InfoBoxShapes.ElementAt(i).Value.Right("inch") + delta;
            }
        }

        /// <summary>
        /// Returns null when the key is unknown or its shape is gone, and removes the stale entry
        /// in the second case.
        /// </summary>
        public Visio.Shape GetInfoBox(string key)
        {
            key = "VascoInfoBox." + key;

            if (InfoBoxShapes.ContainsKey(key))
            {
                if (InfoBoxShapes[key].ID != 0)
                    return InfoBoxShapes[key];
                else
                {
                    InfoBoxShapes.Remove(key);

                }
            }

            return null;
        }

        /// <summary>
        /// Scans the boxes in dictionary order and moves x past any live box whose right edge lies
        /// beyond it. With right edges of 2.3 and 4.0 inches, x goes from 0.3 to 2.55 and then to
        /// 4.25. Dead entries are pruned along the way, which is why the scan runs over a copy.
        /// </summary>
        private double GetNextInfoBoxPosition()
        {
            double x = _InfoBoxStartingPosition; // from left side
            double delta = 0.25; // space between boxes

            foreach (var shape in InfoBoxShapes.ToList())
            {
                if (shape.Value.ID == 0)
                    InfoBoxShapes.Remove(shape.Key);
                else if (shape.Value.Right("inch") > x) x = shape.Value.Right("inch") + delta;
            }
            return x;
        }
        #endregion

        #region Helper Methods

        // Tolerance for comparing coordinates in inches.

        private static double delta = 0.001;
        /// <summary>
        /// Comparer-Method that defines the sorting order by x followed by y.
        /// </summary>
        /// <param name="a">First process shape</param>
        /// <param name="b">Second process shape</param>
        /// <returns></returns>
        private static int CompareShapesByPos(ZenmerexShape a, ZenmerexShape b)
        {
            // sort by x position
            var x1 = a.Shape.PinX("inch");
            var x2 = b.Shape.PinX("inch");

            // Allow for some tolerance at x position
            if (Math.Abs(x1 - x2) < delta)
            {
                // Add a tolerance for the y position
                var y1 = a.Shape.PinY("inch");
                var y2 = b.Shape.PinY("inch");

                if (Math.Abs(y1 - y2) < delta)
                    return 0;
                // Visio's y grows upward, so the higher shape sorts first (top to bottom).
                else if (y1 > y2)
                    return -1;
                return 1;
            }

            // Outside the x tolerance, shapes sort by ascending x. For example, shapes at x =
            // 1.0005 and x = 1.0 count as the same column, and their order then depends on y
            // alone.
            if (x1 < x2)
                return -1;
            return 1;
        }

        #endregion
    }
}
