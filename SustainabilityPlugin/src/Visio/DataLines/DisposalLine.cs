/*
 * Draws a dashed Visio data line that sums disposal values along the value stream. InitData
 * rebuilds the path, then for each branch adds up the Disposal property of every primary resource
 * model on its shapes, keeping a text per branch process and running totals. LabelSummary prints
 * the totals, and LabelProcessSink prints a branch's text on carbon sinks. UnregisterObservers
 * runs before new change callbacks are added on each InitData call.
 */
using SustainabilityPlugin.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using WelnoVex.Graph;
using WelnoVex.Models;
using RalraRa;
using RalraRa.Model.DataLines;
using RalraRa.Shapes;
using VISIO = Microsoft.Office.Interop.Visio;

namespace SustainabilityPlugin.Visio.DataLines
{
  public class DisposalLine : DataLine
  {
    /// <summary>
    /// Keyed by each branch's first process; filled in InitData and read in LabelProcessSink.
    /// </summary>
    private Dictionary<ProcessModel, string> processData = new Dictionary<ProcessModel, string>();
    private string nameSpace = "";
    /// <summary>
    /// Both totals are reset and raised by the same branch sums in InitData, so they always hold
    /// the same value.
    /// </summary>
    private double cumulatedTDisp;
    private double cumulatedDisp;

    public DisposalLine(VISIO.Page page, string nameSpace)
        : base(page, "VASCO.DisposalLine", "Disposal Line")
    {
      this.nameSpace = nameSpace;
      var controller = Globals.VascoAddIn.ActivePageController;
      this.dashedConnection = true;
    }

    /// <summary>
    /// Runs UnregisterObservers at collection time, on the finalizer thread.
    /// </summary>
    ~DisposalLine()
    {
      UnregisterObservers();
    }

    protected override void SetPath()
    {
      PageController controller = Globals.VascoAddIn.ActivePageController;
      var path = new VSMPath();
      // Needs at least one supplier and one customer; First() throws on an empty sequence.
      path.Add(controller.VSM.Suppliers.First());
      path.Add(new InternalFlowModel());
      // Each branch adds only its first shape's model and a flow, so two branches give supplier,
      // flow, P1, flow, P2, flow, customer.
      foreach (var branch in controller.ProcessesEx)
      {
        path.Add(branch.First().Model);
        path.Add(new InternalFlowModel());
      }
      path.Add(controller.VSM.Customers.First());

      Path = path;
    }

    protected override void InitData()
    {
      SetPath();

      PageController controller = Globals.VascoAddIn.ActivePageController;

      // Create new dictionary because of the latest results
      processData = new Dictionary<ProcessModel, string>();

      // Runs before the loop, which registers a new callback for every disposal model on each
      // call.
      UnregisterObservers();

      this.cumulatedTDisp = 0.0;
      this.cumulatedDisp = 0.0;

      foreach (var branch in controller.ProcessesEx)
      {
        ProcessModel process = null;
        var csum = 0.0;
        foreach (var visioShape in branch)
        {
          var processModel = visioShape.Model as ProcessModel;

          // The first shape that is a ProcessModel becomes the branch process, and every disposal
          // value of the branch is booked under it.
          if (process == null)
          {
            process = processModel;
          }

          dynamic resourceManagementProps = visioShape.Model.GetPropertiesByNamespace(nameSpace);
          var resourceManagementModels = resourceManagementProps.PrimaryResources as PropertyModel<List<ResourceManagement>>;  

          foreach (var resourceManagementModel in resourceManagementModels.Value)
          {
            dynamic disposalProps = resourceManagementModel.GetPropertiesByNamespace(nameSpace);
            var disposalModel = disposalProps.Disposal as PropertyModel<double>;
            csum += disposalModel.Value;
            // Any change to a disposal value triggers a recompute; the callback is tied to the
            // branch's process, under which its sink is drawn.
            AddProcessChangedCallback(disposalModel, process);            
          }
        }
        cumulatedDisp += csum;
        cumulatedTDisp += csum;

        // A non-zero sum gets a unit and line break, e.g. 2.5 gives "2.5 kg/ok-p.", while 0 is
        // stored as "0"; Add throws if two branches share one process.
        if (csum != 0)
          processData.Add(process, $"{csum} kg/ok-p.\n");
        else
          processData.Add(process, $"{csum}");

      }
    }

    protected override void LabelSummary(VISIO.Shape shape)
    {
      // Totals print with two decimals, e.g. 3.456 shows as 3.46, while branch texts use default
      // number formatting.
      AddLineText(shape, $"T-DISP: {cumulatedTDisp:0.00} kg/ok-p.\nDISP: {cumulatedDisp:0.00} kg/ok-p.", 0);
    }

    public override void LabelConnection(VISIO.Shape line, int index)
    {

    }

    public override void LabelProcessSink(VISIO.Shape line, ProcessModel process, Sinktype sinkType)
    {
      try
      {
        // Only carbon sinks get text; the empty catch hides a process missing from the last
        // InitData and any failure in AddLineText.
        if (sinkType == Sinktype.Carbon)
        {
          AddLineText(line, processData[process], 0);
        }
      }
      catch (Exception)
      {
      }
    }
  }
}
