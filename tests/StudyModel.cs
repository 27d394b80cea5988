/*
 * Builds studies in a HostModel and runs them through EnergyAggregationEngineAdapter as the host
 * would. The builder methods add elements to the host and return their ids, while the scenario,
 * meter and other-cost rows gather in field collections. RunEngine wraps those rows and the
 * numeric settings into a study element only at run time, so they can still be changed before a
 * run. Calls must come in order: scenarios before pumps, since a pump gets power only for
 * scenarios already added, and pricings and patterns before the meters and loads that name them.
 * Run, Errors and Warnings each run the engine once, then read its file or its exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.Support.User;
using Syrofen.Water.EnergyAggregation.Calculations;
using Syrofen.Water.EnergyAggregation.Calculations.Support;
using Syrofen.Water.EnergyAggregation.Example;
using Xunit;

namespace Syrofen.Water.EnergyAggregation.Calculations.Tests
{
    /// <summary>A study in the host's stand-in, run through the engine as the host runs it. Scenarios are 24 hours in hourly steps.</summary>
    public class StudyModel
    {
        /// <summary>
        /// The analysis start of any scenario not given one; tests also start their patterns and
        /// clock-time windows from it.
        /// </summary>
        public static readonly DateTime Midnight = new DateTime(2026, 1, 1);

        public readonly HostModel Host = new HostModel();
        /// <summary>
        /// Row calls elsewhere pass their values in this column order.
        /// </summary>
        public readonly FieldCollection Scenarios = new FieldCollection("EAScenarios_ScenarioID", "EAScenarios_IncludeInCostCalc", "EAScenarios_UseForPeak", "EAScenarios_PercentOfBillingPeriod", "ComputeType");
        public readonly FieldCollection PowerMeters = new FieldCollection("EAPowerMeters_PowerMeterID", "EAPowerMeters_IncludeInEnergyCalc", "EAPowerMeters_EnergyPricingID");
        public readonly FieldCollection OtherCosts = new FieldCollection("EAMiscCosts_Label", "EAMiscCosts_Factor", "CostType");
        /// <summary>
        /// A fresh GUID name in the temp folder, so the file exists only if this model's run wrote
        /// it; the fatal-error and warning checks rely on that.
        /// </summary>
        public readonly string ResultsFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
        /// <summary>
        /// Days per billing period; the tests' per-period figures multiply a day by this 30.
        /// </summary>
        public double BillingPeriod = 30;
        /// <summary>
        /// The loader accepts these defaults, whereas 150 percent interest or zero periods make it
        /// fail.
        /// </summary>
        public double InterestRate = 5;
        public int NumberOfPeriods = 10;

        /// <summary>
        /// Scenario ids in the order added, so Pump can set power in each one.
        /// </summary>
        private List<int> m_scenarioIDs = new List<int>();
        /// <summary>
        /// The pumps added so far, used for the PMP-n labels.
        /// </summary>
        private int m_pumpCount;

        /// <summary>One scenario, the whole billing period, one meter with a pump drawing a constant power at a constant price.</summary>
        public static StudyModel OnePump(double kW = 100, double price = 0.1)
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100);
            model.Meter(model.ConstantPrice(price), model.Pump((scenario, hour) => kW));
            return model;
        }

        public int Scenario(string label, double percent, bool useForPeak = true, EAComputeType computeType = EAComputeType.None, bool hasResults = true, DateTime? analysisStart = null, TimeAnalysisType timeAnalysisType = TimeAnalysisType.Extended, bool include = true)
        {
            // The 25 times, 0 to 86400 s, bound the 24 hourly steps.
            double[] hourlySteps = Enumerable.Range(0, 25).Select(hour => hour * 3600.0).ToArray();
            // hasResults fills both result flags the host takes for the scenario.
            int id = Host.AddScenario(label, analysisStart ?? Midnight, Midnight, hourlySteps, hasResults, hasResults, timeAnalysisType);
            Scenarios.Row(id, include, useForPeak, percent, (int)computeType);
            m_scenarioIDs.Add(id);
            return id;
        }

        /// <summary>A pump whose wire power in each scenario so far is kW(scenario id, hour).</summary>
        public int Pump(Func<int, int, double> kW, params (string Name, object Value)[] values)
        {
            // The pre-increment makes the first pump PMP-1.
            int id = Host.AddPump("PMP-" + ++m_pumpCount, HostModel.StandardPumpTypeID, values);
            foreach (int scenario in m_scenarioIDs)
            {
                // kW is called for each scenario and each of the 25 times, hours 0 to 24;
                // scenarios added after this pump get no power for it.
                Host.SetWirePower(id, scenario, Enumerable.Range(0, 25).Select(hour => kW(scenario, hour)).ToArray());
            }
            return id;
        }

        public int Pricing(TariffType tariffType, params (string Name, object Value)[] fields)
        {
            List<(string Name, object Value)> allFields = fields.ToList();
            allFields.Add(("TariffType", (int)tariffType));
            // IncludePeakDemandCharge defaults to false, so only callers that pass it get peak
            // charges; the check by name keeps the caller's value from being added twice.
            if (!allFields.Any(field => field.Name == "EnergyPricing_IncludePeakDemandCharge"))
            {
                allFields.Add(("EnergyPricing_IncludePeakDemandCharge", false));
            }
            return Host.AddSupportElement("EnergyPricing", "Pricing", allFields.ToArray());
        }

        public int ConstantPrice(double price, params (string Name, object Value)[] fields)
        {
            // The price follows the caller's fields, and Pricing then adds the tariff as its int.
            return Pricing(TariffType.Constant, fields.Append(("EnergyPricing_EnergyPrice", price)).ToArray());
        }

        public int Pattern(bool stepwise, bool periodic, DateTime start, double startingMultiplier, params (double Hours, double Multiplier)[] points)
        {
            FieldCollection curve = new FieldCollection("PatternCurve_TimeFromStart", "PatternCurve_Multiplier");
            foreach (var point in points)
            {
                // Points go in as given, without sorting, so out-of-order times reach the engine's
                // check.
                curve.Row(point.Hours, point.Multiplier);
            }
            return Host.AddSupportElement("Pattern", "Pattern", ("Pattern_StartTime", start), ("Pattern_StartingMultiplier", startingMultiplier),
                ("Pattern_IsStepwise", stepwise), ("Pattern_IsPeriodic", periodic), ("PatternCurve", curve));
        }

        /// <summary>An empty collection of simulation-time peak charge windows (start s, end s, charge a kW).</summary>
        public static FieldCollection SimulationTimeWindows()
        {
            return new FieldCollection("SimulationTimePeakCharges_StartTimeFromStart", "SimulationTimePeakCharges_EndTimeFromStart", "SimulationTimePeakCharges_PeakDemandCharge");
        }

        /// <summary>A power meter labelled PM-n, included in the study, with pumps and non-pumping loads (label, base kW, pattern id or null).</summary>
        public int Meter(object pricingID, int pump, params (string Label, double BasePower, object PatternID)[] loads)
        {
            // Wraps the pump id as the only entry in the pump list.
            return Meter(pricingID, new object[] { pump }, loads);
        }

        /// <summary>
        /// pumps is object[] so callers can pass an empty list or null entries, and pricingID is
        /// object so a null or unknown id reaches the loader.
        /// </summary>
        public int Meter(object pricingID, object[] pumps, params (string Label, double BasePower, object PatternID)[] loads)
        {
            FieldCollection pumpRows = new FieldCollection("EnergyElementsCollection_PumpID");
            foreach (object pump in pumps)
            {
                pumpRows.Row(pump);
            }
            FieldCollection loadRows = new FieldCollection("NonEnergyElementsCollection_EnergyLabel", "NonEnergyElementsCollection_BaseEnergyUse", "NonEnergyElementsCollection_EnergyPattern");
            foreach (var load in loads)
            {
                loadRows.Row(load.Label, load.BasePower, load.PatternID);
            }
            // The label counts the rows already in PowerMeters, so the first meter is PM-1, the
            // name the result keys use.
            int id = Host.AddSupportElement("PowerMeter", "PM-" + (PowerMeters.Count + 1), ("EnergyElementsCollection", pumpRows), ("NonEnergyElementsCollection", loadRows));
            // Each meter row marks the meter as included and names its pricing.
            PowerMeters.Row(id, true, pricingID);
            return id;
        }

        public void RunEngine()
        {
            // Builds a new study element on every call from the current settings, with net present
            // value switched off.
            int study = Host.AddSupportElement("EnergyAggregationStudy", "Study",
                ("EnergyAggregationStudy_BillingPeriod", BillingPeriod), ("EnergyAggregationStudy_CalculateNetPresentValue", false),
                ("EnergyAggregationStudy_InterestRate", InterestRate), ("EnergyAggregationStudy_NumberOfPeriods", NumberOfPeriods),
                ("EAScenarios", Scenarios), ("EAPowerMeters", PowerMeters), ("EAMiscCosts", OtherCosts));
            // The adapter takes the host both when built and as the run's first argument, and
            // writes its figures to ResultsFileName.
            new EnergyAggregationEngineAdapter(Host).Run(Host, Host.Element(study), ResultsFileName);
        }

        /// <summary>Runs the engine and reads back the results file it wrote.</summary>
        public Dictionary<string, double> Run()
        {
            RunEngine();
            // ResultsFile.Read returns the figures keyed as the tests' assertions use them.
            return ResultsFile.Read(ResultsFileName);
        }

        /// <summary>The map ids of the errors (then the warnings) of the EngineFatalErrorException the run throws.</summary>
        public int[] Errors()
        {
            // Assert.Throws fails the test if the run ends without an EngineFatalErrorException.
            return MapIDs(Assert.Throws<EngineFatalErrorException>(RunEngine).UserNotifications);
        }

        /// <summary>The map ids of the EngineWarningsException the run throws, after it wrote the results file.</summary>
        public int[] Warnings()
        {
            int[] warnings = MapIDs(Assert.Throws<EngineWarningsException>(RunEngine).UserNotifications);
            // The warnings exception must come after the file is written, so a missing file fails
            // the test.
            Assert.True(File.Exists(ResultsFileName));
            return warnings;
        }

        private static int[] MapIDs(IUserNotification[] userNotifications)
        {
            // Each notification is cast to UserNotification; one of any other type would make the
            // cast throw InvalidCastException.
            return userNotifications.Select(userNotification => ((UserNotification)userNotification).MessageKeyMapId).ToArray();
        }
    }
}
