/*
 * Keeps seven KPI values (head counts, productivity, flow rate, lead time and total production
 * time) as properties of the active page model under this plugin's namespace, computes them from
 * the page's processes, buffers, internal flows and customers, and shows them on one Visio info
 * box shape. Initialize creates the properties and info box through AddKPIToActivePage and
 * subscribes to document-open and mode-change events. Switching a document into CalculationMode
 * runs OnCalculationsEnabled, where each Calculate method gathers its input properties, registers
 * a closure with SetGraphCalculation and hooks PropertyChanged to SetKPIEntryText, so every
 * recalculation rewrites that KPI's label. Any other mode clears the calculations, and
 * Uninitialize unsubscribes, removes the properties and deletes the info box. All shape lookups
 * share visioShapeKey, and all property lookups share the Namespace key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalraRa.Plugins;
using WelnoVex.Plugin;
using System.ComponentModel.Composition;
using WelnoVex.Models;
using RalraRa;
using WelnoVex.Graph;
using RalraRa.Shapes;
using WelnoVex.Data;
using WelnoVex.Config;
using System.Dynamic;
using Microsoft.Office.Interop.Visio;

namespace KPIPlugin
{
	/// <summary>
	/// The MEF Export attribute publishes this class under the VascoPlugin contract, so a
	/// composition container that imports VascoPlugin can create it.
	/// </summary>
	[Export(typeof(VascoPlugin))]
	public class KPIPlugin : RalraRaPlugins, IDisposable
	{
		/// <summary>
		/// Key of the single info box this plugin owns on a page; GetInfoBox, AddInfoBox and
		/// DeleteInfoBox all receive it, so changing it orphans shapes created under the old key.
		/// </summary>
		private string visioShapeKey = "KPIPlugin_Info";

		/// <summary>
		/// Set only in Initialize, and read by every other member to reach the active page
		/// controller, so those members need Initialize to have run first.
		/// </summary>
		private ZenmerexAddIn VascoAddIn { get; set; }

		public override string Description => "This plugin adds a KPI on the page.";

		public override string Name => "KPI Plugin";

		/// <summary>
		/// Key of the page-model property group that holds the KPI properties; it is also passed as
		/// the stencil namespace and the info box namespace.
		/// </summary>
		public override string Namespace => "Plugin_KPI";

		/// <summary>
		/// Parsed from a constant string on every read, so every read returns the same Guid.
		/// </summary>
		public override Guid PluginGuid => Guid.Parse("FCD8092C-F75D-4731-927E-FFC862170840");

		public override void Initialize(object VascoPluginParameters)
		{
			// Initialize expects VascoPluginVisioParameters; with any other argument type the as
			// cast yields null and the next line throws.
			var ralraRaParameters = VascoPluginParameters as VascoPluginVisioParameters;
			VascoAddIn = ralraRaParameters.vascoAddIn;

			// KPIs are only added right away when a page is open; otherwise the document-opened
			// handler adds them later.
			if (RalraRa.Globals.Application.ActivePage != null)
			{
				AddKPIToActivePage();
			}

			// Both subscriptions are undone in Uninitialize. VascoModeChanged is reached through
			// the type name, so it is a static event shared by all documents.
			VascoAddIn.OnDocumentOpened += OnDocumentOpened;
			VascoDocument.VascoModeChanged += VascoDocument_VascoModeChanged;

			// The enabled flag is set only after the properties exist and both handlers are
			// attached.
			IsEnabled = true;
		}

		/// <summary>
		/// Senders that are not a VascoDocument are ignored. Every mode change either registers the
		/// calculations (CalculationMode) or clears them (any other mode), both on the sender's
		/// page model.
		/// </summary>
		private void VascoDocument_VascoModeChanged(object sender, EventArgs e)
		{
			VascoDocument vascoDocument = sender as VascoDocument;

			if (vascoDocument != null)
			{
				if (vascoDocument.Mode == VascoDocument.ModeType.CalculationMode)
				{
					OnCalculationsEnabled(vascoDocument.PageController.Model);
				}
				else
				{
					OnCalculationsDisabled(vascoDocument.PageController.Model);
				}
			}
		}

		/// <summary>
		/// Each opened document gets the KPI properties and info box; existing ones are reused, not
		/// duplicated.
		/// </summary>
		private void OnDocumentOpened(object sender, OnDocumentOpenedArgs args)
		{
			AddKPIToActivePage();
		}

		/// <summary>
		/// Does nothing unless the info box exists. It registers one graph calculation per KPI and
		/// then writes all seven current values to the shape, so the labels are filled even before
		/// any PropertyChanged event fires.
		/// </summary>
		private void OnCalculationsEnabled(VascoModel model)
		{
			Shape shape = VascoAddIn.ActivePageController.GetInfoBox(visioShapeKey);


			if (shape != null)
			{
				// Each member read below is one of the keys that AddKPIToActivePage adds, so the
				// names must stay in step with it and with GetData.
				dynamic dynModelProperty = model.GetPropertiesByNamespace(Namespace);

				// The as casts yield null when a stored property has a different generic type than
				// the one named here.
				var flowRate = dynModelProperty.flowRate as PropertyModel<double>;

				CalculateFlowRate(flowRate);

				var totalEmployees = dynModelProperty.totalEmployees as PropertyModel<double>;

				CalculateTotalWorkers(totalEmployees);

				var logisticEmployees = dynModelProperty.logisticEmployees as PropertyModel<double>;

				calculateLogisticWorkers(logisticEmployees);

				var productionEmployees = dynModelProperty.productionEmployees as PropertyModel<double>;

				CalculateProductionWorkers(productionEmployees);

				var totalProductionTime = dynModelProperty.totalProductionTime as PropertyModel<ZenmerexTimeSpan>;

				calculateTotalProductionTime(totalProductionTime);

				var leadTime = dynModelProperty.leadTime as PropertyModel<double>;

				CalculateLeadTime(leadTime);

				var employeeProductivity = dynModelProperty.employeeProductivity as PropertyModel<double>;
				CalculateEmployeeProductivity(employeeProductivity);

				// These seven calls show the values present at registration; later changes reach
				// the shape through the PropertyChanged handlers added in each Calculate method.
				SetKPIEntryText(employeeProductivity);

				SetKPIEntryText(totalProductionTime);
				SetKPIEntryText(leadTime);
				SetKPIEntryText(logisticEmployees);
				SetKPIEntryText(productionEmployees);
				SetKPIEntryText(totalEmployees);
				SetKPIEntryText(flowRate);
			}
		}

		/// <summary>
		/// Calls ClearCalculation on every value under this namespace; the cast to PropertyModel
		/// holds for the seven entries this class adds.
		/// </summary>
		private void OnCalculationsDisabled(VascoModel model)
		{
			VascoAddIn.ActivePageController.GetInfoBox(visioShapeKey);

			foreach (var property in ((IDictionary<string, object>)model.GetPropertiesByNamespace(Namespace)).Values)
			{
				((PropertyModel)property).ClearCalculation();
			}
		}

		/// <summary>
		/// Employee productivity is the summed customer net demand divided by a weighted head
		/// count. Each process adds shiftsPerDay × (production + logistics operators) ×
		/// utilisation, and each buffer and internal flow adds (production + logistics) ×
		/// utilisation with no shift factor. Example: one process with 2 shifts, 3 production, 1
		/// logistics and 0.5 utilisation adds 4, and one buffer with 1 + 1 operators at 1.0 adds 2,
		/// for a total of 6; a demand of 120 gives 20.
		/// </summary>
		private void CalculateEmployeeProductivity(PropertyModel<double> employeeProductivity)
		{
			List<PropertyModel> dependsOnModelList = new List<PropertyModel>();
			var someSpecificProcess = VascoAddIn.ActivePageController.ProcessesEx.LastOrDefault()?.First().Model;
			// The shift model list is read inside the closure on every run, so edits to the page's
			// shifts are picked up without registering again.
			PropertyModel<List<ShiftModel>> currentShiftModels = VascoAddIn.ActivePageController.Model.PageShiftModels;
			dependsOnModelList.Add(currentShiftModels);


			// The lists are filled in the same loop iteration, so index i in productionProcess,
			// logisticProcess, processEff and shiftsOnProcess always refers to the same process.
			List<PropertyModel<double>> productionProcess = new List<PropertyModel<double>>();
			List<PropertyModel<double>> logisticProcess = new List<PropertyModel<double>>();
			
			List<PropertyModel<double>> processEff = new List<PropertyModel<double>>();
			List<PropertyModel<MySelectedList>> shiftsOnProcess = new List<PropertyModel<MySelectedList>>();
			foreach (ProcessModel processModel in VascoAddIn.ActivePageController.VSM.Processes)
			{
				dynamic dynProcessModel = processModel.GetPropertiesByNamespace("Vasco");
				var productionEmployee = dynProcessModel.ProductionOperators as PropertyModel<double>;
				var logisticEmployee = dynProcessModel.LogisticsOperators as PropertyModel<double>;
				var efficiency = dynProcessModel.UtilisationProcess as PropertyModel<double>;
				// The process's selected shift model; its SelectedItem.Value is matched against
				// each page shift model's ShiftModelID to find the shifts per day.
				var shiftsOnThisProcess = dynProcessModel.ListShiftModel as PropertyModel<MySelectedList>;
				productionProcess.Add(productionEmployee);
				logisticProcess.Add(logisticEmployee);
				processEff.Add(efficiency);
				shiftsOnProcess.Add(shiftsOnThisProcess);
				dependsOnModelList.Add(productionEmployee);
				dependsOnModelList.Add(logisticEmployee);
				dependsOnModelList.Add(efficiency);
				dependsOnModelList.Add(shiftsOnThisProcess);
			}
			List<PropertyModel<double>> productionBuffer = new List<PropertyModel<double>>();
			List<PropertyModel<double>> logisticBuffer = new List<PropertyModel<double>>();
			
			List<PropertyModel<double>> bufferEff = new List<PropertyModel<double>>();
			// Buffers contribute operator counts and utilisation but no shift lookup, so their
			// terms are never multiplied by shifts.
			foreach (BufferModel bufferModel in VascoAddIn.ActivePageController.VSM.Buffers)
			{
				dynamic dynBufferModel = bufferModel.GetPropertiesByNamespace("Vasco");
				var productionEmployee = dynBufferModel.ProductionOperators as PropertyModel<double>;
				var logisticEmployee = dynBufferModel.LogisticsOperators as PropertyModel<double>;
				var efficiency = dynBufferModel.UtilisationBuffer as PropertyModel<double>;
				productionBuffer.Add(productionEmployee);
				logisticBuffer.Add(logisticEmployee);
				bufferEff.Add(efficiency);
				dependsOnModelList.Add(productionEmployee);
				dependsOnModelList.Add(logisticEmployee);
				dependsOnModelList.Add(efficiency);
			}
			List<PropertyModel<double>> productionFlow = new List<PropertyModel<double>>();
			List<PropertyModel<double>> logisticFlow = new List<PropertyModel<double>>();
			
			List<PropertyModel<double>> FlowEff = new List<PropertyModel<double>>();
			foreach (InternalFlowModel internalFlowModel in VascoAddIn.ActivePageController.VSM.InternalFlows)
			{
				dynamic dynInternalFlowModel = internalFlowModel.GetPropertiesByNamespace("Vasco");
				var productionEmployee = dynInternalFlowModel.ProductionOperators as PropertyModel<double>;
				var logisticEmployee = dynInternalFlowModel.LogisticsOperators as PropertyModel<double>;
				var efficiency = dynInternalFlowModel.UtilisationInternalFlow as PropertyModel<double>;
				productionFlow.Add(productionEmployee);
				logisticFlow.Add(logisticEmployee);
				FlowEff.Add(efficiency);
				dependsOnModelList.Add(productionEmployee);
				dependsOnModelList.Add(logisticEmployee);
				dependsOnModelList.Add(efficiency);
			}
			List<PropertyModel<double>> allNetDemand = new List<PropertyModel<double>>();
			// Customer demand is a dependency too, so a change of demand alone recalculates.
			foreach (ModelBase customerModel in VascoAddIn.ActivePageController.VSM.Customers)
			{
				dynamic dynCustomerModel = customerModel.GetPropertiesByNamespace("Vasco");
				var netDemand = dynCustomerModel.NetDemandPerDay as PropertyModel<double>;
				allNetDemand.Add(netDemand);
				dependsOnModelList.Add(netDemand);
			}
			
			dependsOnModelList.Add(currentShiftModels);
			// Every recalculation raises PropertyChanged, and this handler rewrites the matching
			// label on the info box.
			PropertyChangedEventHandler employeeProductivityEventHandler = (o, e) => SetKPIEntryText(o as PropertyModel);
			employeeProductivity.PropertyChanged += employeeProductivityEventHandler;

			// The closure captures the lists built above, so only the processes, buffers, flows
			// and customers that existed at registration are counted. Elements added later are
			// counted only after the next switch into CalculationMode registers the calculation
			// again.
			employeeProductivity.SetGraphCalculation(() =>
			{
				double TotalEmployeeOnThisProcess = 0;

				for (int i = 0; i < productionProcess.Count; i++)
				{
					// Defaults to one shift when no page shift model's ID equals the process's
					// selection; with several matches the break keeps the first.
					double noOfShiftsOnThisProcess = 1;
					foreach (ShiftModel sm in currentShiftModels.Value)
					{
						dynamic dynShiftModel = sm.GetPropertiesByNamespace("Vasco");
						if ((dynShiftModel.ShiftModelID as PropertyModel<string>).Value == shiftsOnProcess[i].Value.SelectedItem.Value)
						{
							noOfShiftsOnThisProcess = (dynShiftModel.ShiftsPerDay as PropertyModel<double>).Value;
							break;
						}
					}
					// Example: 2 shifts, 3 production and 1 logistics operators at 0.5 utilisation
					// give 2·3·0.5 + 2·1·0.5 = 4.
					TotalEmployeeOnThisProcess += (noOfShiftsOnThisProcess * productionProcess[i].Value * processEff[i].Value) + (noOfShiftsOnThisProcess * logisticProcess[i].Value * processEff[i].Value);
				}
				for (int i = 0; i < productionBuffer.Count; i++)
				{
					TotalEmployeeOnThisProcess += productionBuffer[i].Value * bufferEff[i].Value + logisticBuffer[i].Value * bufferEff[i].Value;
				}
				for (int i = 0; i < productionFlow.Count; i++)
				{
					TotalEmployeeOnThisProcess += productionFlow[i].Value * FlowEff[i].Value + logisticFlow[i].Value * FlowEff[i].Value;
				}
				var sumAllProducedUnits = allNetDemand.Select(x => x.Value).Sum();
				// This is double division, so a zero head count gives Infinity, or NaN when demand
				// is also zero, and does not throw.
				var result = sumAllProducedUnits / TotalEmployeeOnThisProcess;
				// Rounded to two decimals before storing, e.g. 20.456 becomes 20.46.
				employeeProductivity.CalcSetValue(Math.Round(result, 2));
			}, dependsOnModelList);
		}

		/// <summary>
		/// Flow rate is the sum of ProcessTimeFD over the processes on the critical path divided by
		/// the summed longest buffer stock before each of those processes, times 100. Example: the
		/// path Buffer(A,2), Buffer(B,5), Process(10), Buffer(A,3), Process(20) gives times 10 + 20
		/// = 30 and longest stocks 5 + 3 = 8, so 30 / 8 = 3.75, stored as 375.
		/// </summary>
		private void CalculateFlowRate(PropertyModel<double> flowRate)
		{
			// The closure reads the critical path each time it runs, so it walks the current
			// VSMPath.
			dynamic dynModelProperty = Globals.VascoAddIn.ActivePageController.Model.GlobalProperties.GetPropertiesByNamespace("Vasco");

			var criticalPathProperty = dynModelProperty.CriticalPath as PropertyModel<VSMPath>;

			List<PropertyModel> dependsOnModelList = new List<PropertyModel>();


			// Dependencies are the ProcessTimeFD of every process and the RangeOfBuffer of every
			// buffer on the page, not only those on the current path.
			foreach (ProcessModel processModel in VascoAddIn.ActivePageController.VSM.Processes)
			{
				dynamic dynProcessPropertyModel = processModel.GetPropertiesByNamespace("Vasco");
				var processTimeFD = dynProcessPropertyModel.ProcessTimeFD as PropertyModel<double>;
				dependsOnModelList.Add(processTimeFD);
			}
			foreach (BufferModel bufferModel in VascoAddIn.ActivePageController.VSM.Buffers)
			{
				dynamic dynBufferPropertyModel = bufferModel.GetPropertiesByNamespace("Vasco");
				var rangeOfBuffer = dynBufferPropertyModel.RangeOfBuffer as PropertyModel<double>;
				dependsOnModelList.Add(rangeOfBuffer);
			}
			PropertyChangedEventHandler flowRateEventHandler = (o, e) => SetKPIEntryText(o as PropertyModel);
			flowRate.PropertyChanged += flowRateEventHandler;
			flowRate.SetGraphCalculation(() =>
			{
				VSMPath path = criticalPathProperty.Value;
				var wipsPerPart = new Dictionary<string, double>();
				double sumOfLongestWips = 0;
				double sumTotalProcessTimeOfCriticalPath = 0;
				// Path elements are visited in order; anything that is neither a ProcessModel nor
				// a BufferModel is skipped.
				for (int i = 0; i < path.Count; i++)
				{
					var obj = path[i];
					if (obj is ProcessModel)
					{
						dynamic dynProcessModel = (obj as ProcessModel).GetPropertiesByNamespace("Vasco");
						var processTimeFD = dynProcessModel.ProcessTimeFD as PropertyModel<double>;
						sumTotalProcessTimeOfCriticalPath += processTimeFD.Value;
						// Starts at 0, so a process with no buffers since the previous process
						// adds nothing to the stock sum.
						double maxiWip = 0;
						foreach (var wip in wipsPerPart.Values)
							maxiWip = Math.Max(maxiWip, wip);
						sumOfLongestWips += maxiWip;
						// Clearing after each process makes each stock group cover only the
						// buffers between two processes. Buffers after the last process on the
						// path are never counted.
						wipsPerPart.Clear();
					}
					else if (obj is BufferModel)
					{
						dynamic dynBufferModel = (obj as BufferModel).GetPropertiesByNamespace("Vasco");
						var rangeOfBuffer = dynBufferModel.RangeOfBuffer as PropertyModel<double>;
						var partIdentifier = dynBufferModel.PartIdentifier as PropertyModel<string>;
						// Buffers with a null part identifier all share the "" key, so their
						// ranges are summed together. Buffers with the same identifier also add
						// up, e.g. A=2 and A=4 give 6.
						string key = partIdentifier.Value ?? "";
						if (!wipsPerPart.ContainsKey(key))
							wipsPerPart.Add(key, 0);
						wipsPerPart[key] += rangeOfBuffer.Value;
						// Add Wip to the Dictionary
					}
				}

				// With no buffer stock before any process, the divisor is 0 and the double result
				// becomes Infinity or NaN.
				var result = sumTotalProcessTimeOfCriticalPath / sumOfLongestWips;

				// Scaled by 100 and rounded to three decimals, e.g. 3.75 becomes 375.
				flowRate.CalcSetValue(Math.Round(result * 100, 3));
			}, dependsOnModelList);
		}

		/// <summary>
		/// Sums production operators only, using the same weighting as the total head count:
		/// shiftsPerDay × operators × utilisation for processes, and operators × utilisation for
		/// buffers and internal flows.
		/// </summary>
		private void CalculateProductionWorkers(PropertyModel<double> totalProductionWorkers)
		{
			List<PropertyModel> dependsOnModelList = new List<PropertyModel>();
			var someSpecificProcess = VascoAddIn.ActivePageController.ProcessesEx.LastOrDefault()?.First().Model as ProcessModel;
			PropertyModel<List<ShiftModel>> currentShiftModels = VascoAddIn.ActivePageController.Model.PageShiftModels;
			dynamic dynProcessPropertyModel = someSpecificProcess?.GetPropertiesByNamespace("Vasco");
			dependsOnModelList.Add(currentShiftModels);

			List<PropertyModel<double>> productionProcess = new List<PropertyModel<double>>();
			List<PropertyModel<double>> processEff = new List<PropertyModel<double>>();
			List<PropertyModel<MySelectedList>> shiftsOnProcess = new List<PropertyModel<MySelectedList>>();

			// Each process adds three dependencies, so a change to its operators, utilisation or
			// selected shift model recalculates the figure.
			foreach (ProcessModel processModel in VascoAddIn.ActivePageController.VSM.Processes)
			{
				dynamic dynProcessModel = processModel.GetPropertiesByNamespace("Vasco");
				var productionWorkingForce = dynProcessModel.ProductionOperators as PropertyModel<double>;
				var efficiency = dynProcessModel.UtilisationProcess as PropertyModel<double>;
				var shiftsOnThisProcess = dynProcessModel.ListShiftModel as PropertyModel<MySelectedList>;
				shiftsOnProcess.Add(shiftsOnThisProcess);
				productionProcess.Add(productionWorkingForce);
				processEff.Add(efficiency);
				dependsOnModelList.Add(productionWorkingForce);
				dependsOnModelList.Add(efficiency);
				dependsOnModelList.Add(shiftsOnThisProcess);
			}
			List<PropertyModel<double>> productionBuffer = new List<PropertyModel<double>>();
			List<PropertyModel<double>> bufferEff = new List<PropertyModel<double>>();
			foreach (BufferModel bufferModel in VascoAddIn.ActivePageController.VSM.Buffers)
			{
				dynamic dynBufferModel = bufferModel.GetPropertiesByNamespace("Vasco");
				var productionWorkingForce = dynBufferModel.ProductionOperators as PropertyModel<double>;
				var efficiency = dynBufferModel.UtilisationBuffer as PropertyModel<double>;
				productionBuffer.Add(productionWorkingForce);
				bufferEff.Add(efficiency);
				dependsOnModelList.Add(productionWorkingForce);
				dependsOnModelList.Add(efficiency);
			}
			List<PropertyModel<double>> productionFlow = new List<PropertyModel<double>>();
			List<PropertyModel<double>> FlowEff = new List<PropertyModel<double>>();
			foreach (InternalFlowModel internalFlowModel in VascoAddIn.ActivePageController.VSM.InternalFlows)
			{
				dynamic dynInternalFlowModel = internalFlowModel.GetPropertiesByNamespace("Vasco");
				var productionWorkingForce = dynInternalFlowModel.ProductionOperators as PropertyModel<double>;
				var efficiency = dynInternalFlowModel.UtilisationInternalFlow as PropertyModel<double>;
				productionFlow.Add(productionWorkingForce);
				FlowEff.Add(efficiency);
				dependsOnModelList.Add(productionWorkingForce);
				dependsOnModelList.Add(efficiency);
			}
			dependsOnModelList.Add(currentShiftModels);
			PropertyChangedEventHandler totalProductionWorkersDependingOnProcessEventHandler = (o, e) => SetKPIEntryText(o as PropertyModel);
			totalProductionWorkers.PropertyChanged += totalProductionWorkersDependingOnProcessEventHandler;

			totalProductionWorkers.SetGraphCalculation(() =>
			{
				double TotalEmployeeOnThisProcess = 0;

				for (int i = 0; i < productionProcess.Count; i++)
				{
					double noOfShiftsOnThisProcess = 1;
					foreach (ShiftModel sm in currentShiftModels.Value)
					{
						dynamic dynShiftModel = sm.GetPropertiesByNamespace("Vasco");
						if ((dynShiftModel.ShiftModelID as PropertyModel<string>).Value == shiftsOnProcess[i].Value.SelectedItem.Value)
						{
							noOfShiftsOnThisProcess = (dynShiftModel.ShiftsPerDay as PropertyModel<double>).Value;
							break;
						}
					}
					// Example: 3 shifts per day, 4 production operators and 0.8 utilisation add 3
					// × 4 × 0.8 = 9.6.
					TotalEmployeeOnThisProcess += noOfShiftsOnThisProcess * productionProcess[i].Value * processEff[i].Value;
				}

				for (int i = 0; i < productionBuffer.Count; i++)
				{
					TotalEmployeeOnThisProcess += productionBuffer[i].Value * bufferEff[i].Value;
				}
				for (int i = 0; i < productionFlow.Count; i++)
				{
					TotalEmployeeOnThisProcess += productionFlow[i].Value * FlowEff[i].Value;
				}
				// Stored unrounded, unlike productivity, flow rate and lead time.
				totalProductionWorkers.CalcSetValue(TotalEmployeeOnThisProcess);
			}, dependsOnModelList);
		}

		/// <summary>
		/// Mirrors CalculateProductionWorkers but reads LogisticsOperators, so the same element
		/// sets and weighting apply to logistics staff.
		/// </summary>
		private void calculateLogisticWorkers(PropertyModel<double> totalLogisticWorkers)
		{
			List<PropertyModel> dependsOnModelList = new List<PropertyModel>();
			var someSpecificProcess = VascoAddIn.ActivePageController.ProcessesEx.LastOrDefault()?.First().Model as ProcessModel;
			PropertyModel<List<ShiftModel>> currentShiftModels = VascoAddIn.ActivePageController.Model.PageShiftModels;
			dynamic dynProcessPropertyModel = someSpecificProcess?.GetPropertiesByNamespace("Vasco");
			dependsOnModelList.Add(currentShiftModels);

			List<PropertyModel<double>> logisticProcess = new List<PropertyModel<double>>();
			List<PropertyModel<double>> ProcessEff = new List<PropertyModel<double>>();
			List<PropertyModel<MySelectedList>> shiftsOnProcess = new List<PropertyModel<MySelectedList>>();

			foreach (ProcessModel processModel in VascoAddIn.ActivePageController.VSM.Processes)
			{
				dynamic dynProcessModel = processModel.GetPropertiesByNamespace("Vasco");
				var logisticWorkingForce = dynProcessModel.LogisticsOperators as PropertyModel<double>;
				var efficiency = dynProcessModel.UtilisationProcess as PropertyModel<double>;
				var shiftsOnThisProcess = dynProcessModel.ListShiftModel as PropertyModel<MySelectedList>;
				shiftsOnProcess.Add(shiftsOnThisProcess);
				logisticProcess.Add(logisticWorkingForce);
				ProcessEff.Add(efficiency);
				dependsOnModelList.Add(logisticWorkingForce);
				dependsOnModelList.Add(efficiency);
				dependsOnModelList.Add(shiftsOnThisProcess);
			}
			List<PropertyModel<double>> logisticBuffer = new List<PropertyModel<double>>();
			List<PropertyModel<double>> bufferEff = new List<PropertyModel<double>>();
			foreach (BufferModel bufferModel in VascoAddIn.ActivePageController.VSM.Buffers)
			{
				dynamic dynBufferModel = bufferModel.GetPropertiesByNamespace("Vasco");
				var logisticWorkingForce = dynBufferModel.LogisticsOperators as PropertyModel<double>;
				var efficiency = dynBufferModel.UtilisationBuffer as PropertyModel<double>;
				logisticBuffer.Add(logisticWorkingForce);
				bufferEff.Add(efficiency);
				dependsOnModelList.Add(logisticWorkingForce);
				dependsOnModelList.Add(efficiency);
			}
			List<PropertyModel<double>> logisticFlow = new List<PropertyModel<double>>();
			List<PropertyModel<double>> FlowEff = new List<PropertyModel<double>>();
			foreach (InternalFlowModel internalFlowModel in VascoAddIn.ActivePageController.VSM.InternalFlows)
			{
				dynamic dynInternalFlowModel = internalFlowModel.GetPropertiesByNamespace("Vasco");
				var logisticWorkingForce = dynInternalFlowModel.LogisticsOperators as PropertyModel<double>;
				var efficiency = dynInternalFlowModel.UtilisationInternalFlow as PropertyModel<double>;
				logisticFlow.Add(logisticWorkingForce);
				FlowEff.Add(efficiency);
				dependsOnModelList.Add(logisticWorkingForce);
				dependsOnModelList.Add(efficiency);
			}
			dependsOnModelList.Add(currentShiftModels);
			PropertyChangedEventHandler totalLogisticWorkersDependingOnProcessEventHandler = (o, e) => SetKPIEntryText(o as PropertyModel);
			totalLogisticWorkers.PropertyChanged += totalLogisticWorkersDependingOnProcessEventHandler;

			totalLogisticWorkers.SetGraphCalculation(() =>
			{
				double TotalEmployeeOnThisProcess = 0;

				for (int i = 0; i < logisticProcess.Count; i++)
				{
					double noOfShiftsOnThisProcess = 1;
					foreach (ShiftModel sm in currentShiftModels.Value)
					{
						dynamic dynShiftModel = sm.GetPropertiesByNamespace("Vasco");
						if ((dynShiftModel.ShiftModelID as PropertyModel<string>).Value == shiftsOnProcess[i].Value.SelectedItem.Value)
						{
							noOfShiftsOnThisProcess = (dynShiftModel.ShiftsPerDay as PropertyModel<double>).Value;
							break;
						}
					}
					// Example: 2 shifts, 1.5 logistics operators and 1.0 utilisation add 3.
					TotalEmployeeOnThisProcess += noOfShiftsOnThisProcess * logisticProcess[i].Value * ProcessEff[i].Value;
				}
				for (int i = 0; i < logisticBuffer.Count; i++)
				{
					TotalEmployeeOnThisProcess += logisticBuffer[i].Value * bufferEff[i].Value;
				}
				for (int i = 0; i < logisticFlow.Count; i++)
				{
					TotalEmployeeOnThisProcess += logisticFlow[i].Value * FlowEff[i].Value;
				}

				// Stored unrounded, like the production count.
				totalLogisticWorkers.CalcSetValue(TotalEmployeeOnThisProcess);
			}, dependsOnModelList);
		}

		/// <summary>
		/// Total head count adds the production and logistics terms for each element with the same
		/// weighting, so it matches the sum of the two separate counts up to double rounding.
		/// </summary>
		private void CalculateTotalWorkers(PropertyModel<double> totalEmployees)
		{
			List<PropertyModel> dependsOnModelList = new List<PropertyModel>();
			var someSpecificProcess = VascoAddIn.ActivePageController.ProcessesEx.LastOrDefault()?.First().Model as ProcessModel;
			PropertyModel<List<ShiftModel>> currentShiftModels = VascoAddIn.ActivePageController.Model.PageShiftModels;
			dynamic dynProcessPropertyModel = someSpecificProcess?.GetPropertiesByNamespace("Vasco");
			dependsOnModelList.Add(currentShiftModels);

			List<PropertyModel<double>> productionProcess = new List<PropertyModel<double>>();
			List<PropertyModel<double>> logisticProcess = new List<PropertyModel<double>>();
			List<PropertyModel<double>> processEff = new List<PropertyModel<double>>();
			List<PropertyModel<MySelectedList>> shiftsOnProcess = new List<PropertyModel<MySelectedList>>();
			// The parallel lists are filled in one iteration per process, which keeps index i
			// aligned across all four lists used in the closure.
			foreach (ProcessModel processModel in VascoAddIn.ActivePageController.VSM.Processes)
			{
				dynamic dynProcessModel = processModel.GetPropertiesByNamespace("Vasco");
				var productionWorkingForce = dynProcessModel.ProductionOperators as PropertyModel<double>;
				var logisticWorkingForce = dynProcessModel.LogisticsOperators as PropertyModel<double>;
				var efficiency = dynProcessModel.UtilisationProcess as PropertyModel<double>;
				var shiftsOnThisProcess = dynProcessModel.ListShiftModel as PropertyModel<MySelectedList>;
				shiftsOnProcess.Add(shiftsOnThisProcess);
				productionProcess.Add(productionWorkingForce);
				logisticProcess.Add(logisticWorkingForce);
				processEff.Add(efficiency);
				dependsOnModelList.Add(productionWorkingForce);
				dependsOnModelList.Add(logisticWorkingForce);
				dependsOnModelList.Add(efficiency);
				dependsOnModelList.Add(shiftsOnThisProcess);
			}
			List<PropertyModel<double>> productionBuffer = new List<PropertyModel<double>>();
			List<PropertyModel<double>> logisticBuffer = new List<PropertyModel<double>>();
			List<PropertyModel<double>> bufferEff = new List<PropertyModel<double>>();
			foreach (BufferModel bufferModel in VascoAddIn.ActivePageController.VSM.Buffers)
			{
				dynamic dynBufferModel = bufferModel.GetPropertiesByNamespace("Vasco");
				var productionWorkingForce = dynBufferModel.ProductionOperators as PropertyModel<double>;
				var logisticWorkingForce = dynBufferModel.LogisticsOperators as PropertyModel<double>;
				var efficiency = dynBufferModel.UtilisationBuffer as PropertyModel<double>;
				productionBuffer.Add(productionWorkingForce);
				logisticBuffer.Add(logisticWorkingForce);
				bufferEff.Add(efficiency);
				dependsOnModelList.Add(productionWorkingForce);
				dependsOnModelList.Add(logisticWorkingForce);
				dependsOnModelList.Add(efficiency);
			}
			List<PropertyModel<double>> productionFlow = new List<PropertyModel<double>>();
			List<PropertyModel<double>> logisticFlow = new List<PropertyModel<double>>();
			List<PropertyModel<double>> flowEff = new List<PropertyModel<double>>();
			foreach (InternalFlowModel internalFlowModel in VascoAddIn.ActivePageController.VSM.InternalFlows)
			{
				dynamic dynInternalFlowModel = internalFlowModel.GetPropertiesByNamespace("Vasco");
				var productionWorkingForce = dynInternalFlowModel.ProductionOperators as PropertyModel<double>;
				var logisticWorkingForce = dynInternalFlowModel.LogisticsOperators as PropertyModel<double>;
				var efficiency = dynInternalFlowModel.UtilisationInternalFlow as PropertyModel<double>;
				productionFlow.Add(productionWorkingForce);
				logisticFlow.Add(logisticWorkingForce);
				flowEff.Add(efficiency);
				dependsOnModelList.Add(productionWorkingForce);
				dependsOnModelList.Add(logisticWorkingForce);
				dependsOnModelList.Add(efficiency);
			}
			dependsOnModelList.Add(currentShiftModels);
			PropertyChangedEventHandler totalWorkersDependingOnProcessEventHandler = (o, e) => SetKPIEntryText(o as PropertyModel);
			totalEmployees.PropertyChanged += totalWorkersDependingOnProcessEventHandler;

			totalEmployees.SetGraphCalculation(() =>
			{
				double TotalEmployeeOnThisProcess = 0;

				for (int i = 0; i < productionProcess.Count; i++)
				{
					double noOfShiftsOnThisProcess = 1;
					foreach (ShiftModel sm in currentShiftModels.Value)
					{
						dynamic dynShiftModel = sm.GetPropertiesByNamespace("Vasco");
						if ((dynShiftModel.ShiftModelID as PropertyModel<string>).Value == shiftsOnProcess[i].Value.SelectedItem.Value)
						{
							noOfShiftsOnThisProcess = (dynShiftModel.ShiftsPerDay as PropertyModel<double>).Value;
							break;
						}
					}
					// Example: 2 shifts, 3 production and 1 logistics operators at 0.5 utilisation
					// add 3 + 1 = 4.
					TotalEmployeeOnThisProcess += (noOfShiftsOnThisProcess * productionProcess[i].Value * processEff[i].Value) + (noOfShiftsOnThisProcess * logisticProcess[i].Value * processEff[i].Value);
				}
				for (int i = 0; i < productionBuffer.Count; i++)
				{
					TotalEmployeeOnThisProcess += productionBuffer[i].Value * bufferEff[i].Value + logisticBuffer[i].Value * bufferEff[i].Value;
				}
				for (int i = 0; i < productionFlow.Count; i++)
				{
					TotalEmployeeOnThisProcess += productionFlow[i].Value * flowEff[i].Value + logisticFlow[i].Value * flowEff[i].Value;
				}
				totalEmployees.CalcSetValue(TotalEmployeeOnThisProcess);
			}, dependsOnModelList);
		}

		/// <summary>
		/// Lead time is the summed longest buffer stock before each process on the critical path,
		/// the same stock walk as the flow rate but without process times. Example: Buffer(A,2),
		/// Buffer(B,5), Process, Buffer(A,3), Process gives 5 + 3 = 8.
		/// </summary>
		private void CalculateLeadTime(PropertyModel<double> leadTime)
		{
			dynamic dynModelProperty = Globals.VascoAddIn.ActivePageController.Model.GlobalProperties.GetPropertiesByNamespace("Vasco");

			var criticalPathProperty = dynModelProperty.CriticalPath as PropertyModel<VSMPath>;

			List<PropertyModel> dependsOnModelList = new List<PropertyModel>();
			// Here the critical path property itself is a dependency besides the buffer ranges,
			// unlike the flow rate calculation, which depends on process times and buffer ranges.
			dependsOnModelList.Add(criticalPathProperty);
			List<PropertyModel<double>> bufferPropertyModels = new List<PropertyModel<double>>();

			foreach (BufferModel bufferModel in VascoAddIn.ActivePageController.VSM.Buffers)
			{
				dynamic dynBufferModel = bufferModel.GetPropertiesByNamespace("Vasco");
				var rangeOfBuffer = dynBufferModel.RangeOfBuffer as PropertyModel<double>;
				bufferPropertyModels.Add(rangeOfBuffer);
				dependsOnModelList.Add(rangeOfBuffer);
			}
			PropertyChangedEventHandler leadTimeEventHandler = (o, e) => SetKPIEntryText(o as PropertyModel);
			leadTime.PropertyChanged += leadTimeEventHandler;
			leadTime.SetGraphCalculation(() =>
			{
				// The path is read on each run, so a new critical path is the one walked.
				VSMPath path = criticalPathProperty.Value;
				var wipsPerPart = new Dictionary<string, double>();
				double sumOfLongestWips = 0;

				// A process closes the current stock group and adds its largest part total, while
				// a buffer adds its range to its part's total.
				for (int i = 0; i < path.Count; i++)
				{
					var obj = path[i];
					if (obj is ProcessModel)
					{
						dynamic dynProcessModel = (obj as ProcessModel).GetPropertiesByNamespace("Vasco");
						double maxiWip = 0;
						foreach (var wip in wipsPerPart.Values)
							maxiWip = Math.Max(maxiWip, wip);
						sumOfLongestWips += maxiWip;
						wipsPerPart.Clear();
					}
					else if (obj is BufferModel)
					{
						dynamic dynBufferModel = (obj as BufferModel).GetPropertiesByNamespace("Vasco");
						var rangeOfBuffer = dynBufferModel.RangeOfBuffer as PropertyModel<double>;
						var partIdentifier = dynBufferModel.PartIdentifier as PropertyModel<string>;
						// A null part identifier is grouped under the "" key with every other
						// unidentified buffer.
						string key = partIdentifier.Value ?? "";
						if (!wipsPerPart.ContainsKey(key))
							wipsPerPart.Add(key, 0);
						wipsPerPart[key] += rangeOfBuffer.Value;
						// Add Wip to the Dictionary
					}
				}
				// Rounded to two decimals before storing.
				leadTime.CalcSetValue(Math.Round(sumOfLongestWips, 2));
			}, dependsOnModelList);
		}

		/// <summary>
		/// Sums the ProcessTime seconds of every process on the critical path. Buffers and other
		/// path elements add nothing. The double sum is converted back to ZenmerexTimeSpan for
		/// storage.
		/// </summary>
		private void calculateTotalProductionTime(PropertyModel<ZenmerexTimeSpan> totalProductionTime)
		{
			// The dependencies are the ProcessTime of every process on the page, and the critical
			// path property is not among them, unlike the lead time calculation.
			List<PropertyModel<ZenmerexTimeSpan>> dependsOnModelList = new List<PropertyModel<ZenmerexTimeSpan>>();
			dynamic dynModelProperty = Globals.VascoAddIn.ActivePageController.Model.GlobalProperties.GetPropertiesByNamespace("Vasco");

			var criticalPathProperty = dynModelProperty.CriticalPath as PropertyModel<VSMPath>;

			foreach (ProcessModel processModel in VascoAddIn.ActivePageController.VSM.Processes)
			{
				dynamic dynProcessPropertyModel = processModel.GetPropertiesByNamespace("Vasco");
				var processTime = dynProcessPropertyModel.ProcessTime as PropertyModel<ZenmerexTimeSpan>;
				dependsOnModelList.Add(processTime);
			}

			PropertyChangedEventHandler totalProductionTimeEventHandler = (o, e) => SetKPIEntryText(o as PropertyModel);
			totalProductionTime.PropertyChanged += totalProductionTimeEventHandler;
			totalProductionTime.SetGraphCalculation(() =>
			{
				// The path is read on each run, so the run walks whichever path is current at that
				// moment.
				VSMPath path = criticalPathProperty.Value;
				double sumOfTheProcessTimeOfTheCriticalPath = 0;
				for (int i = 0; i < path.Count; i++)
				{
					if (path[i] is ProcessModel)
					{
						dynamic dynProcessModel = (path[i] as ProcessModel).GetPropertiesByNamespace("Vasco");
						var processTime = dynProcessModel.ProcessTime as PropertyModel<ZenmerexTimeSpan>;
						sumOfTheProcessTimeOfTheCriticalPath += processTime.Value.Seconds;
					}
				}
				totalProductionTime.CalcSetValue((ZenmerexTimeSpan)sumOfTheProcessTimeOfTheCriticalPath);
			}, dependsOnModelList);
		}

		/// <summary>
		/// Returns when no page is active. Otherwise it loads the KPI stencil, reuses the info box
		/// found under visioShapeKey or adds one titled "KPI", marks it active, and adds each of
		/// the seven KPI properties only when its key is absent, so repeated calls keep the
		/// existing property objects and values.
		/// </summary>
		private void AddKPIToActivePage()
		{
			if (VascoAddIn.ActivePageController == null)
			{
				return;
			}
			// The stencil path is built as PluginPath\KPIPlugin\Template\KPIStencil.vssx.
			Utilities.StencilDocuments.LoadStencil(System.IO.Path.Combine(RalraRa.Config.Configuration.PluginPath, "KPIPlugin", "Template", @"KPIStencil.vssx"), Namespace, true);

			Microsoft.Office.Interop.Visio.Shape shape = VascoAddIn.ActivePageController.GetInfoBox(visioShapeKey);


			if (shape == null)
			{
				shape = VascoAddIn.ActivePageController.AddInfoBox(Namespace, visioShapeKey, "KPI");
			}

			shape.MarkActive();

			var pageModel = VascoAddIn.ActivePageController.Model;

			var total_employees = new PropertyModel<double>();
			// OnCalculationsEnabled, GetData and deleteValuesFromActivePage reach the KPI
			// properties through this same namespace lookup on the page model.
			IDictionary<string, object> globalVasco = pageModel.GetPropertiesByNamespace(Namespace);
			// These key strings must match the dynamic member names read in OnCalculationsEnabled
			// and GetData and the names removed in deleteValuesFromActivePage.
			total_employees.Name = "totalEmployees";
			if (!globalVasco.ContainsKey(total_employees.Name))
			{
				globalVasco.Add(total_employees.Name, total_employees);
			}
			var production_employees = new PropertyModel<double>();
			production_employees.Name = "productionEmployees";
			if (!globalVasco.ContainsKey(production_employees.Name))
			{
				globalVasco.Add(production_employees.Name, production_employees);
			}

			var logistic_employees = new PropertyModel<double>();
			logistic_employees.Name = "logisticEmployees";
			if (!globalVasco.ContainsKey(logistic_employees.Name))
			{
				globalVasco.Add(logistic_employees.Name, logistic_employees);
			}
			var flowRate = new PropertyModel<double>();
			flowRate.Name = "flowRate";
			if (!globalVasco.ContainsKey(flowRate.Name))
			{
				globalVasco.Add(flowRate.Name, flowRate);
			}
			// This is the only KPI stored as a ZenmerexTimeSpan; SetKPIEntryText formats it with a
			// separate unit label.
			var totalProductionTime = new PropertyModel<ZenmerexTimeSpan>();
			totalProductionTime.Name = "totalProductionTime";
			if (!globalVasco.ContainsKey(totalProductionTime.Name))
			{
				globalVasco.Add(totalProductionTime.Name, totalProductionTime);
			}
			var leadTime = new PropertyModel<double>();
			leadTime.Name = "leadTime";
			if (!globalVasco.ContainsKey(leadTime.Name))
			{
				globalVasco.Add(leadTime.Name, leadTime);
			}
			var employeeProductivity = new PropertyModel<double>();
			employeeProductivity.Name = "employeeProductivity";

			if (!globalVasco.ContainsKey(employeeProductivity.Name))
			{
				globalVasco.Add(employeeProductivity.Name, employeeProductivity);
			}

		}

		/// <summary>
		/// Writes one KPI to the info box label named after the property's Name, and does nothing
		/// when the info box is missing. Name and Value are read by reflection because the
		/// parameter is the non-generic PropertyModel, and the model passed in must not be null.
		/// </summary>
		private void SetKPIEntryText(PropertyModel propertyModel)
		{

			Shape shape = VascoAddIn.ActivePageController.GetInfoBox(visioShapeKey);

			if (shape != null)
			{
				string text = "";
				var key = propertyModel.GetType().GetProperty("Name").GetValue(propertyModel).ToString();
				// This is an exact type comparison, so only PropertyModel<ZenmerexTimeSpan> itself
				// takes the time branch and a derived type is formatted by ToString.
				if (propertyModel.GetType() == typeof(PropertyModel<ZenmerexTimeSpan>))
				{
					var timeSpanModel = propertyModel as PropertyModel<ZenmerexTimeSpan>;
					string unit = "";
					// ToHumanString returns the number text and its unit; the unit goes to a
					// second label named key + "Unit", e.g. totalProductionTimeUnit gets "[" +
					// unit + "]".
					text = timeSpanModel.Value.ToHumanString(out unit);
					Utilities.SetValueOnShapeLabel(shape, key + "Unit", "[" + unit + "]");
				}
				else
				{
					// Other KPIs use the boxed Value's ToString, so a double is shown in the
					// current culture's format.
					text = propertyModel.GetType().GetProperty("Value").GetValue(propertyModel).ToString();
					if (text == "NaN")
						text = "NaN";
				}

				Utilities.SetValueOnShapeLabel(shape, key, text);
			}
		}

		/// <summary>
		/// Undoes Initialize: the handlers are removed before the properties are deleted, so a
		/// later mode change or document open no longer reaches OnCalculationsEnabled or
		/// AddKPIToActivePage.
		/// </summary>
		public override void Uninitialize()
		{
			VascoDocument.VascoModeChanged -= VascoDocument_VascoModeChanged;
			VascoAddIn.OnDocumentOpened -= OnDocumentOpened;

			// Only the active page's model is touched here.
			deleteValuesFromActivePage();

			// With no active page, the null-conditional call skips the delete.
			VascoAddIn.ActivePageController?.DeleteInfoBox(visioShapeKey);

			IsEnabled = false;
		}

		/// <summary>
		/// Removes the listed KPI properties from the page model's properties of this namespace.
		/// </summary>
		private void deleteValuesFromActivePage()
		{
			// Without an active page there is no model to clean, so it returns early.
			if (VascoAddIn.ActivePageController == null)
			{
				return;
			}
			IDictionary<string, object> pageConfig = VascoAddIn.ActivePageController.Model.GetPropertiesByNamespace(Namespace);
			// These property objects only carry the key name, and each key is removed only when
			// present, so missing entries are skipped.
			var total_employees = new PropertyModel<double>();
			total_employees.Name = "totalEmployees";
			if (pageConfig.ContainsKey(total_employees.Name))
			{
				pageConfig.Remove(total_employees.Name);
			}
			var production_employees = new PropertyModel<double>();
			production_employees.Name = "productionEmployees";
			if (pageConfig.ContainsKey(production_employees.Name))
			{
				pageConfig.Remove(production_employees.Name);
			}

			var logistic_employees = new PropertyModel<double>();
			logistic_employees.Name = "logisticEmployees";
			if (pageConfig.ContainsKey(logistic_employees.Name))
			{
				pageConfig.Remove(logistic_employees.Name);
			}
			var flowRate = new PropertyModel<double>();
			flowRate.Name = "flowRate";
			if (pageConfig.ContainsKey(flowRate.Name))
			{
				pageConfig.Remove(flowRate.Name);
			}
			var totalProductionTime = new PropertyModel<ZenmerexTimeSpan>();
			totalProductionTime.Name = "totalProductionTime";
			if (pageConfig.ContainsKey(totalProductionTime.Name))
			{
				pageConfig.Remove(totalProductionTime.Name);
			}
			var leadTime = new PropertyModel<double>();
			leadTime.Name = "leadTime";
			if (pageConfig.ContainsKey(leadTime.Name))
			{
				pageConfig.Remove(leadTime.Name);
			}
			var employeeProductivity = new PropertyModel<double>();
			employeeProductivity.Name = "employeeProductivity";

			if (pageConfig.ContainsKey(employeeProductivity.Name))
			{
				pageConfig.Remove(employeeProductivity.Name);
			}
		}

		/// <summary>
		/// Copies the current seven KPI values into an ExpandoObject. It needs an active page and
		/// the properties added by AddKPIToActivePage, because a missing or differently typed entry
		/// leaves a null whose Value read throws.
		/// </summary>
		public override object GetData()
		{
			dynamic data = new ExpandoObject();
			dynamic p = VascoAddIn.ActivePageController.Model.GetPropertiesByNamespace(Namespace);
			var flowRate = p.flowRate as PropertyModel<double>;
			var totalEmployees = p.totalEmployees as PropertyModel<double>;
			var logisticEmployees = p.logisticEmployees as PropertyModel<double>;
			var productionEmployees = p.productionEmployees as PropertyModel<double>;
			var totalProductionTime = p.totalProductionTime as PropertyModel<ZenmerexTimeSpan>;
			var leadTime = p.leadTime as PropertyModel<double>;
			var employeeProductivity = p.employeeProductivity as PropertyModel<double>;
			data.FlowRate = flowRate.Value;
			data.TotalEmployees = totalEmployees.Value;
			data.LogisticEmployees = logisticEmployees.Value;
			data.ProductionEmployees = productionEmployees.Value;
			// The time KPI is exported as its Seconds value followed by " s", e.g. "42 s".
			data.TotalProductionTime = totalProductionTime.Value.Seconds + " s";
			data.LeadTime = leadTime.Value;
			// This member is named employeeProductivity with a lower-case first letter, unlike the
			// others, so readers of the data must use that exact name.
			data.employeeProductivity = employeeProductivity.Value;

			return data;
		}

		/// <summary>
		/// Holds nothing to release here; event and shape cleanup happens in Uninitialize.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
