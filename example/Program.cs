/*
 * Builds a small water model in a HostModel, runs an energy aggregation study on it through
 * EnergyAggregationEngineAdapter, and prints the figures read back from the results file.
 * BuildStudy registers the scenarios, pumps, patterns, tariffs, power meters and finally the study
 * element that links them, and returns the study's ID. Main runs the adapter on that element and
 * writes to the given file. Exit code 2 means bad usage and 1 means a fatal engine error; after
 * warnings the program still reads and prints the file and returns 0.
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

namespace Syrofen.Water.EnergyAggregation.Example
{
    /// <summary>Plays the host: fills its stand-in with a small model, runs an energy aggregation and prints the results file.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- RESULTS_FILE");
                return 2;
            }
            // The absolute path is passed to the engine, printed and then read back, so all three
            // refer to the same file wherever the process was started.
            string resultsFileName = Path.GetFullPath(args[0]);

            HostModel host = new HostModel();
            int study = BuildStudy(host);
            try
            {
                // The host serves both as the adapter's model and as the argument to Run, and the
                // study is looked up by the ID BuildStudy returned.
                new EnergyAggregationEngineAdapter(host).Run(host, host.Element(study), resultsFileName);
            }
            catch (EngineFatalErrorException exception)
            {
                Print(exception.UserNotifications);
                return 1;
            }
            catch (EngineWarningsException exception)
            {
                Print(exception.UserNotifications);
            }

            Console.WriteLine("Results read back from " + resultsFileName + ":");
            foreach (KeyValuePair<string, double> figure in ResultsFile.Read(resultsFileName))
            {
                // The format keeps at most two decimals and drops trailing zeros, so 104.00 prints
                // as 104 and 0.125 as 0.13.
                Console.WriteLine("  " + figure.Key + ": " + figure.Value.ToString("0.##"));
            }
            return 0;
        }

        private static void Print(IUserNotification[] userNotifications)
        {
            foreach (IUserNotification userNotification in userNotifications)
            {
                Console.WriteLine(userNotification);
            }
        }

        private static int BuildStudy(HostModel host)
        {
            // Hours 0 to 24 give 25 times from 0 to 86400 seconds, one full day including both
            // ends.
            double[] hourlySteps = Enumerable.Range(0, 25).Select(hour => hour * 3600.0).ToArray();
            DateTime midnight = new DateTime(2026, 1, 1);
            int averageDay = host.AddScenario("Average Day", midnight, midnight, hourlySteps, true, true);
            int peakDay = host.AddScenario("Peak Day", midnight, midnight, hourlySteps, false, false);

            int pump1 = host.AddPump("PMP-1", HostModel.StandardPumpTypeID);
            int pump2 = host.AddPump("PMP-2", HostModel.VariableSpeedPumpBatteryTypeID);
            int pump3 = host.AddPump("PMP-3", HostModel.StandardPumpTypeID);
            // Both scenarios get the same power shapes; Peak Day scales them by 1.3, so PMP-1's 80
            // kW becomes 104 kW.
            foreach (var scenario in new[] { (ID: averageDay, Factor: 1.0), (ID: peakDay, Factor: 1.3) })
            {
                // Times 21600 and 79200 seconds are 06:00 and 22:00, and PMP-2's 28800 and 72000
                // are 08:00 and 20:00. PMP-2 draws nothing outside its window, and PMP-3 stays
                // flat at 30 kW.
                host.SetWirePower(pump1, scenario.ID, hourlySteps.Select(time => (time >= 21600 && time < 79200 ? 80.0 : 50.0) * scenario.Factor).ToArray());
                host.SetWirePower(pump2, scenario.ID, hourlySteps.Select(time => (time >= 28800 && time < 72000 ? 40.0 : 0.0) * scenario.Factor).ToArray());
                host.SetWirePower(pump3, scenario.ID, hourlySteps.Select(time => 30.0 * scenario.Factor).ToArray());
            }

            // Each tuple is (hours from start, multiplier) after the starting multiplier. The
            // plant load starts at 0.5 and has points at 6, 18 and 24 hours.
            int loadPattern = AddDailyPattern(host, "Plant Load", 0.5, (6.0, 1.5), (18.0, 1.0), (24.0, 0.5));
            int pricePattern = AddDailyPattern(host, "Day/Night Price", 0.08, (7.0, 0.15), (22.0, 0.08), (24.0, 0.08));
            // The time-of-use tariff takes its prices from the price pattern and adds a flat peak
            // demand charge of 12.0, since advanced peak charges are off.
            int timeOfUse = host.AddSupportElement("EnergyPricing", "Time of Use",
                ("TariffType", (int)TariffType.Pattern), ("EnergyPricing_EnergyPricePatternID", pricePattern),
                ("EnergyPricing_IncludePeakDemandCharge", true), ("EnergyPricing_UseAdvancedPeakCharges", false), ("EnergyPricing_PeakDemandCharge", 12.0));
            // The block-rate curve has rows at 10000 and 20000 energy units with prices 0.10 and
            // 0.12, an above-range price of 0.14, and no peak demand charge.
            int blockRate = host.AddSupportElement("EnergyPricing", "Block Rate",
                ("TariffType", (int)TariffType.BlockRate), ("EnergyPricing_AboveRangeEnergyPrice", 0.14),
                ("BlockRateCurve", new FieldCollection("BlockRateCurve_EnergyUse", "BlockRateCurve_EnergyPrice").Row(10000.0, 0.10).Row(20000.0, 0.12)),
                ("EnergyPricing_IncludePeakDemandCharge", false));

            // PM-1 aggregates PMP-1 and PMP-2 plus a non-pumping Treatment Plant load with base
            // 10.0, shaped by the plant load pattern.
            int meter1 = host.AddSupportElement("PowerMeter", "PM-1",
                ("EnergyElementsCollection", new FieldCollection("EnergyElementsCollection_PumpID").Row(pump1).Row(pump2)),
                ("NonEnergyElementsCollection", new FieldCollection("NonEnergyElementsCollection_EnergyLabel", "NonEnergyElementsCollection_BaseEnergyUse", "NonEnergyElementsCollection_EnergyPattern").Row("Treatment Plant", 10.0, loadPattern)));
            // PM-2 carries only PMP-3; its non-energy collection declares the same columns but has
            // no rows.
            int meter2 = host.AddSupportElement("PowerMeter", "PM-2",
                ("EnergyElementsCollection", new FieldCollection("EnergyElementsCollection_PumpID").Row(pump3)),
                ("NonEnergyElementsCollection", new FieldCollection("NonEnergyElementsCollection_EnergyLabel", "NonEnergyElementsCollection_BaseEnergyUse", "NonEnergyElementsCollection_EnergyPattern")));

            // The two scenario rows split the billing period 70/30, and only Peak Day has
            // UseForPeak set. Each meter is priced by its own tariff.
            return host.AddSupportElement("EnergyAggregationStudy", "Study",
                ("EnergyAggregationStudy_BillingPeriod", 30.0), ("EnergyAggregationStudy_CalculateNetPresentValue", false),
                ("EnergyAggregationStudy_InterestRate", 5.0), ("EnergyAggregationStudy_NumberOfPeriods", 10),
                ("EAScenarios", new FieldCollection("EAScenarios_ScenarioID", "EAScenarios_IncludeInCostCalc", "EAScenarios_UseForPeak", "EAScenarios_PercentOfBillingPeriod", "ComputeType")
                    .Row(averageDay, true, false, 70.0, (int)EAComputeType.None)
                    .Row(peakDay, true, true, 30.0, (int)EAComputeType.HydraulicsAndEnergy)),
                ("EAPowerMeters", new FieldCollection("EAPowerMeters_PowerMeterID", "EAPowerMeters_IncludeInEnergyCalc", "EAPowerMeters_EnergyPricingID")
                    .Row(meter1, true, timeOfUse)
                    .Row(meter2, true, blockRate)),
                ("EAMiscCosts", new FieldCollection("EAMiscCosts_Label", "EAMiscCosts_Factor", "CostType")
                    .Row("Meter rental", 1200.0, 0)
                    .Row("Taxes", 8.0, 1)));
        }

        /// <summary>A stepwise pattern that starts at midnight and repeats daily; each point is (hours from start, multiplier).</summary>
        private static int AddDailyPattern(HostModel host, string label, double startingMultiplier, params (double Hours, double Multiplier)[] points)
        {
            // Each Row call appends one value per declared column, in column order.
            FieldCollection curve = new FieldCollection("PatternCurve_TimeFromStart", "PatternCurve_Multiplier");
            foreach (var point in points)
            {
                curve.Row(point.Hours, point.Multiplier);
            }
            // The pattern starts at the same midnight as the scenarios and is stepwise and
            // periodic.
            return host.AddSupportElement("Pattern", label,
                ("Pattern_StartTime", new DateTime(2026, 1, 1)), ("Pattern_StartingMultiplier", startingMultiplier),
                ("Pattern_IsStepwise", true), ("Pattern_IsPeriodic", true), ("PatternCurve", curve));
        }
    }
}
