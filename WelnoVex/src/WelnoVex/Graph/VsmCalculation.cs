/*
 * Checks a value-stream graph and switches model calculations on or off depending on the outcome.
 * Each check first rebuilds cached sets of node kinds and every route from the supplier to the
 * customers, but only when the graph reports a change, and turns exceptions thrown by the route
 * search into failure results. Structural rules then run in a fixed order and the first failure is
 * returned. Every result passes through a tracker that records validity transitions, and enabling
 * calculations requires that tracker to be in the valid state, so a successful check must come
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuickGraph;
using WelnoVex.Models;

namespace WelnoVex.Graph
{
    /// <summary>
    /// Result of one graph check: a message and the ID of the offending node, with both null
    /// meaning the graph passed.
    /// </summary>
    public class VsmGraphCheckResult
    {
        private string msg = null;
        private string node = null;

        public string Msg
        {
            get
            {
                return msg;
            }
        }

        public string Node
        {
            get
            {
                return node;
            }
        }

        public VsmGraphCheckResult()
        {
            this.msg = null;
            this.node = null;
        }

        public VsmGraphCheckResult(string m, string n)
        {
            this.msg = m;
            this.node = n;
        }

        public bool isValid()
        {
            // Failures such as a wrong supplier count pass an empty node string, which still
            // counts as invalid because only null means no problem.
            return msg == null && node == null;
        }
    }

    /**
     * This class provides methods to calculate values which depend on an @see VsmGraph instance.
     *
     * - @see isValidVSMGraph(): checks that the graph is valid
     * - @see EnableGraphCalculations(): enables the calculation feature
     * - @see DisableGraphCalculations(): disables the calculation feature
     *
     * Calculations use the following properties from the graph within valid graphs:
     * - Suppliers
     * - Customers
     * - Processes
     * - Buffers
     * - InternalFlows
     * - ExternalFlows
     */
    public class VsmCalculation
    {
        private HashSet<ModelBase> _suppliers;
        private HashSet<ModelBase> _customers;
        private HashSet<BufferModel> _buffers;
        private HashSet<ProcessModel> _processes;
        private HashSet<InternalFlowModel> _internalFlows;
        private HashSet<ExternalFlowModel> _externalFlows;
        /// <summary>
        /// Routes from the supplier to the customers; null before the first rebuild, after a
        /// rebuild with no supplier, and after a rebuild whose route search threw.
        /// </summary>
        private List<VSMPath> _allPaths;
        /// <summary>
        /// Handed to the route search, which adds every node it reaches; cleared on each rebuild.
        /// </summary>
        private HashSet<ModelBase> _visited;
        /// <summary>
        /// Last result whose validity differed from the one before it; null until the first check.
        /// </summary>
        private VsmGraphCheckResult _lastResult;
        /// <summary>
        /// True between a successful enable and the next disable, so a second enable does not set
        /// up calculations again.
        /// </summary>
        private bool _calculationsConnected;

        public VascoModel _dm { get; private set; }
        public VsmGraph G { get { return _dm.VSMGraph; } }

        public List<VSMPath> AllPaths
        {
            get
            {
                return _allPaths;
            }
        }

        public IEnumerable<ModelBase> Suppliers => _suppliers;
        public IEnumerable<ModelBase> Customers => _customers;
        public IEnumerable<BufferModel> Buffers => _buffers;
        public IEnumerable<ProcessModel> Processes => _processes;
        public IEnumerable<InternalFlowModel> InternalFlows => _internalFlows;

        public VsmCalculation(VascoModel dm)
        {
            _dm = dm;

            _suppliers = new HashSet<ModelBase>();
            _customers = new HashSet<ModelBase>();
            _buffers = new HashSet<BufferModel>();
            _processes = new HashSet<ProcessModel>();
            _internalFlows = new HashSet<InternalFlowModel>();
            _externalFlows = new HashSet<ExternalFlowModel>();

            _visited = new HashSet<ModelBase>();

            _calculationsConnected = false;
        }

        /**
         * cache the graph elements to store all Suppliers, Customers, Buffers, Processes, Internal/External Flows,
         * and paths (suppliers to all customers)
         */
        private void updateCache()
        {
            // When the graph has not been mutated since the last rebuild, the cached sets and
            // routes are reused as they are.
            if (G.HasChanged)
            {
                _suppliers.Clear();
                _customers.Clear();
                _processes.Clear();
                _buffers.Clear();
                _visited.Clear();
                _internalFlows.Clear();
                _externalFlows.Clear();
                _allPaths = null;

                G.doForNodes<ModelBase>(
                    n =>
                    {
                        // These are independent ifs, so a type matching more than one test lands
                        // in each matching set.
                        if (n is SupplierModel) { _suppliers.Add(n); }
                        if (n is CustomerModel) { _customers.Add(n); }
                        if (n is BufferModel) { _buffers.Add(n as BufferModel); }
                        if (n is ProcessModel) { _processes.Add(n as ProcessModel); }
                        if (n is InternalFlowModel) { _internalFlows.Add(n as InternalFlowModel); }
                        if (n is ExternalFlowModel) { _externalFlows.Add(n as ExternalFlowModel); }
                    });

                // With several suppliers the routes start from whichever one comes first; the
                // checker later rejects any count other than one. With no supplier no search runs
                // and the routes stay null.
                if (_suppliers.Count > 0)
                {
                    // This call may throw a path or cycle exception, which leaves before
                    // setUnchanged, so the graph still reports a change and the next check
                    // rebuilds again.
                    _allPaths = G.getAllPaths(_suppliers.First(), _customers, _visited);
                }

                G.setUnchanged();
            }
        }

        /**
         * Enables graph calculation for the associated VascoModel.
         */
        public void EnableGraphCalculations()
        {
            // Calling this while already connected does nothing.
            if (!_calculationsConnected)
            {
                Stopwatch watch = new Stopwatch();
                // A graph never checked has a null last result, counts as invalid and ends in the
                // exception below.
                if (this._lastResult != null && this._lastResult.isValid())
                {
                    watch.Start("", "EnableGraphCalculations");
                    _dm.SetupGraphCalculations(this);
                    watch.Stop("", "EnableGraphCalculations");
                    LOG.Info(string.Format("*** connected graph calculations: {0} ms.", watch.ElapsedMilliseconds));

                    watch.Start("", "EnableGraphCalculations");
                    // Notification starts only after setup has returned for the whole model, so no
                    // property is notified before calculations are connected.
                    foreach (var node in _dm.AllModels)
                    {
                        foreach (var prop in node.ModelProperties)
                        {
                            if (prop.CalcType != PropertyModel.PropCalcType.NotCalculated)
                            {
                                prop.NotifyValidValue();
                            }
                        }
                    }
                    watch.Stop("", "EnableGraphCalculations");
                    LOG.Info(string.Format("*** notify valid value: {0} ms.", watch.ElapsedMilliseconds));

                    _calculationsConnected = true;
                }
                else
                {
                    throw new Exception("Tried to connect an invalid graph!");
                }
            }
        }

        /**
         * Disables graph calculation for the associated VascoModel.
         */
        public void DisableGraphCalculations()
        {
            LOG.Info("** Disconnecting graph calculations **");

            // Every model is disconnected before any property is notified, so notifications run
            // with the whole model set disconnected. Unlike enabling, this runs even when nothing
            // is connected.
            foreach (var node in _dm.AllModels)
            {
                node.DisableGraphCalculations();
            }

            foreach (var node in _dm.AllModels)
            {
                foreach(PropertyModel property in node.ModelProperties)
                {
                    if (property.CalcType != PropertyModel.PropCalcType.NotCalculated)
                    {
                        property.NotifyValidValue();
                    }
                }
            }

            _calculationsConnected = false;
        }

        private VsmGraphCheckResult changeGraphState(VsmGraphCheckResult result)
        {
            // The stored result changes only on a validity flip: valid after valid, or invalid
            // after invalid, keeps the older object, so _lastResult can hold an earlier failure's
            // message while the returned result carries the newest one.
            bool lastValid = _lastResult != null && _lastResult.isValid();
            if (lastValid != result.isValid())
            {
                if (result.isValid())
                {
                    LOG.Info("############ GRAPH FROM INVALID => VALID");
                }
                else
                {
                    LOG.Info("############ GRAPH FROM VALID => INVALID");
                }

                _lastResult = result;
            }

            return result;
        }

        public VsmGraphCheckResult isValidVSMGraph()
        {
            try
            {
                //Update the model cache
                updateCache();
            }
            catch (VSMGraphException vGraphException)
            {
                if (vGraphException is VSMInvalidPathException)
                {
                    return changeGraphState(new VsmGraphCheckResult("Invalid Path configuration detected.", ((VSMInvalidPathException)vGraphException).node.ID));
                }
                else if (vGraphException is VSMGraphCycleException)
                {
                    return changeGraphState(new VsmGraphCheckResult("Graph Cycle detected.", ((VSMGraphCycleException)vGraphException).node.ID));
                }
                LOG.Error("VSMGraphException not handled.", vGraphException);
                // This result is returned without passing through the tracker, so the recorded
                // validity stays as it was.
                return new VsmGraphCheckResult("Unhandled Exception Problem.", "");
            }

            // Counts come from the cache; with zero suppliers no routes were searched, and with
            // two or more they came from only one of them.
            if (_suppliers.Count != 1)
            {
                return changeGraphState(new VsmGraphCheckResult("Must have exactly one Supplier.", ""));
            }

            if (_customers.Count == 0)
            {
                return changeGraphState(new VsmGraphCheckResult("No Customer.", ""));
            }

            foreach (var node in G.Nodes<ModelBase>())
            {
                var properties = node.GetPropertiesByNamespace("Vasco");

                //General checks of indegree/outdegree
                if (node is ProcessModel || node is BufferModel || node is FlowModelBase)
                {
                    if (G.InDegree(node) == 0)
                    {
                        string msg = "";

                        if (node is ProcessModel)
                        {
                            msg = "Missing incoming connection at";
                        }
                        else if (node is BufferModel)
                        {
                            msg = "Missing incoming connection at ";
                        }
                        else if (node is FlowModelBase)
                        {
                            msg = "Missing soure process/buffer for";
                        }
                        else
                        {
                            LOG.Fatal("[isValidVSMGraph] Unexspected node type: " + node.ShortDescription);
                        }

                        return changeGraphState(new VsmGraphCheckResult(msg, node.ID));
                    }

                    else if (G.OutDegree(node) == 0)
                    {
                        string msg = "";

                        if (node is ProcessModel)
                        {
                            msg = "Missing outgoing connection at";
                        }
                        else if (node is BufferModel)
                        {
                            msg = "Missing outgoing connection at ";
                        }
                        else if (node is FlowModelBase)
                        {
                            msg = "Missing target process/buffer for";
                        }

                        return changeGraphState(new VsmGraphCheckResult(msg, node.ID));
                    }
                }

                if (node is ProcessModel || node is BufferModel)
                {

                    //Material spreading
                    var outs = G.getSuccessors<InternalFlowModel>(node);
                    // Example: two internal flows with spreading 0.5 and 0.3 sum to 0.8, which
                    // fails and is reported as 80 %.
                    double accu = 0.0;
                    foreach (var o in outs)
                    {
                        dynamic flowProps = o.GetPropertiesByNamespace("Vasco");
                        accu += flowProps.MaterialSpreading.Value;
                    }

                    // Compared with a small tolerance, so rounding in splits such as 0.1+0.2+0.7
                    // passes. A node without internal-flow successors is not checked.
                    if (outs.Count > 0 && Math.Abs(accu - 1.0) > 1e-9)
                    {
                        return changeGraphState(
                            new VsmGraphCheckResult(String.Format("Outgoing Material spreading is not 100% ({0} %) at ", accu * 100),
                            node.ID));
                    }
                }
            }
            // Every rule passed; this valid result flips the tracker back to valid when the
            // previous state was invalid.
            return changeGraphState(new VsmGraphCheckResult());
        }
    }
}
