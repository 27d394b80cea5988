/*
 * Runs small studies end to end through StudyModel and checks the engine's figures against numbers
 * worked by hand. Successful runs are read back from the results file as a dictionary keyed by
 * "scenario | meter | quantity" strings. Failing or warning runs are checked by the map ids their
 * exception carries. Each scenario has 24 hourly steps, and a pump's power at hour h holds for the
 * hour that starts there, so in these figures the hour-24 value adds no energy. One theory also
 * checks which of the host's hydraulic and energy-cost engines a compute type makes the adapter
 * run.
 */
using System;
using System.IO;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Xunit;

namespace Syrofen.Water.EnergyAggregation.Calculations.Tests
{
    /// <summary>One test a job of the engine, through EnergyAggregationEngineAdapter.Run, against hand-worked figures.</summary>
    public class JobTests
    {
        [Fact]
        public void TwoScenarioStudy_WritesHandCalculatedEnergyAndCost()
        {
            StudyModel model = new StudyModel();
            model.Scenario("Average", 75);
            // Peak's id is kept so the power function can tell the scenarios apart: Average draws
            // 100 kW before noon and 50 kW after, and Peak draws 200 kW all day.
            int peak = model.Scenario("Peak", 25);
            model.Meter(model.ConstantPrice(0.1), model.Pump((scenario, hour) => scenario == peak ? 200 : hour < 12 ? 100 : 50));

            var figures = model.Run();

            // Average: 12 h at 100 kW and 12 h at 50 kW; Peak: 24 h at 200 kW; 30-day billing period at 0.1 a kWh.
            Assert.Equal(1800, figures["Average | PM-1 | PMP-1 | energy per day (kWh)"], 6);
            // With one meter, the scenario total equals the meter's own 1800.
            Assert.Equal(1800, figures["Average | energy per day (kWh)"], 6);
            Assert.Equal(4800 * 30, figures["Peak | PM-1 | energy per billing period (kWh)"], 6);
            // Weighted figures multiply each scenario's value by its share: 0.75 × 1800 + 0.25 ×
            // 4800 = 2550 kWh a day, which at 0.1 over 30 days costs 7650.
            Assert.Equal(0.75 * 1800 + 0.25 * 4800, figures["PM-1 | weighted energy per day (kWh)"], 6);
            Assert.Equal(0.1 * 1800 * 30, figures["Average | PM-1 | energy cost per billing period"], 6);
            Assert.Equal(0.1 * 2550 * 30, figures["PM-1 | weighted energy cost per billing period"], 6);
        }

        [Fact]
        public void ScenarioSharesNotAddingTo100_ThrowFatalErrorAndWriteNoFile()
        {
            StudyModel model = new StudyModel();
            model.Scenario("A", 60);
            model.Scenario("B", 30);
            model.Meter(model.ConstantPrice(0.1), model.Pump((scenario, hour) => 100));

            // The shares make 60 + 30 = 90, not 100, and 67008 must be the only notification; the
            // results file name is new to this model, so its absence shows the run stopped before
            // writing.
            Assert.Equal(new[] { 67008 }, model.Errors());
            Assert.False(File.Exists(model.ResultsFileName));
        }

        [Fact]
        public void PercentCostAbove100_WritesTheFileThenThrowsWarnings()
        {
            StudyModel model = StudyModel.OnePump();
            // Cost type 1 takes a percent of the total cost, as the Tax rows elsewhere show; 150
            // raises only 67010, and Warnings also checks that the file was written first.
            model.OtherCosts.Row("Surcharge", 150.0, 1);

            Assert.Equal(new[] { 67010 }, model.Warnings());
        }

        /// <summary>
        /// With no stored results, None expects 67007 and 67002 and runs no engine, Energy expects
        /// 67007 and runs only the energy-cost engine, and HydraulicsAndEnergy runs both and
        /// succeeds with 24 × 100 = 2400 kWh.
        /// </summary>
        [Theory]
        [InlineData(EAComputeType.None, new[] { 67007, 67002 }, false, false)]
        [InlineData(EAComputeType.Energy, new[] { 67007 }, false, true)]
        [InlineData(EAComputeType.HydraulicsAndEnergy, new int[0], true, true)]
        public void ComputeType_OnScenarioWithoutResults_RunsItsEnginesOrFailsItsChecks(EAComputeType computeType, int[] errors, bool runsHydraulics, bool runsEnergyCost)
        {
            StudyModel model = new StudyModel();
            int day = model.Scenario("Day", 100, computeType: computeType, hasResults: false);
            model.Meter(model.ConstantPrice(0.1), model.Pump((scenario, hour) => 100));

            if (errors.Length > 0)
            {
                Assert.Equal(errors, model.Errors());
            }
            else
            {
                Assert.Equal(2400, model.Run()["Day | energy per day (kWh)"], 6);
            }
            // Each engine records the scenario ids it ran, so an empty list means the adapter
            // never started it, failing runs included.
            Assert.Equal(runsHydraulics ? new[] { day } : new int[0], model.Host.EpaNetEngine.RanScenarioIDs);
            Assert.Equal(runsEnergyCost ? new[] { day } : new int[0], model.Host.EnergyCostEngine.RanScenarioIDs);
        }

        [Fact]
        public void PatternPrice_PricesEachStepAtThePatternsAverage_WithANonPumpingLoadOnItsDailyPattern()
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100);
            // Both patterns are stepwise and periodic from midnight, each point's multiplier
            // holding from its hour until the next point; every hourly step lies inside one price
            // segment, so the pattern's average over a step is its value there.
            int price = model.Pattern(true, true, StudyModel.Midnight, 0.05, (8, 0.20), (20, 0.05), (24, 0.05));
            int load = model.Pattern(true, true, StudyModel.Midnight, 0.5, (12, 1.5), (24, 0.5));
            model.Meter(model.Pricing(TariffType.Pattern, ("EnergyPricing_EnergyPricePatternID", price)), model.Pump((scenario, hour) => 100), ("Lights", 20.0, load));

            var figures = model.Run();

            // Lights: 12 h at 10 kW, 12 h at 30 kW. Meter: 110 kW to 12:00, 130 kW after; 0.05 to 08:00 and from 20:00, 0.20 between.
            Assert.Equal(480, figures["Day | PM-1 | Lights | energy per day (kWh)"], 6);
            // The four terms come to 44 + 88 + 208 + 26 = 366.
            Assert.Equal(8 * 110 * 0.05 + 4 * 110 * 0.2 + 8 * 130 * 0.2 + 4 * 130 * 0.05, figures["Day | PM-1 | energy cost per day"], 6);
        }

        [Fact]
        public void PatternPrice_PricesEachScenarioByTheClockFromItsOwnAnalysisStart()
        {
            StudyModel model = new StudyModel();
            model.Scenario("Winter", 50, analysisStart: StudyModel.Midnight.AddHours(6));
            model.Scenario("Summer", 50);
            int price = model.Pattern(true, true, StudyModel.Midnight, 0.05, (8, 0.20), (20, 0.05), (24, 0.05));
            // Summer starts at midnight and would be priced 100 × 1.2 + 50 × 1.8 = 210; Winter's
            // expected 210 + 45 = 255 only holds if its prices run from its own 06:00 start.
            model.Meter(model.Pricing(TariffType.Pattern, ("EnergyPricing_EnergyPricePatternID", price)), model.Pump((scenario, hour) => hour < 12 ? 100 : 50));

            // Winter from 06:00: 100 kW 06:00-18:00 (2 h at 0.05, 10 h at 0.20), 50 kW 18:00-06:00 (2 h at 0.20, 10 h at 0.05).
            Assert.Equal(100 * (2 * 0.05 + 10 * 0.20) + 50 * (2 * 0.20 + 10 * 0.05), model.Run()["Winter | PM-1 | energy cost per day"], 6);
        }

        /// <summary>
        /// The curve's energies are cumulative bounds: the first 1000 kWh at 0.10, up to 2000 kWh
        /// at 0.08, and the rest at 0.05. At 1 kW a 30-day period uses 720 kWh, all in the first
        /// block; 2 kW uses 1440, putting 440 in the second; 5 kW uses 3600, filling both and
        /// pricing 1600 above the range for a total of 260.
        /// </summary>
        [Theory]
        [InlineData(1, 720 * 0.10)]
        [InlineData(2, 1000 * 0.10 + 440 * 0.08)]
        [InlineData(5, 1000 * 0.10 + 1000 * 0.08 + 1600 * 0.05)]
        public void BlockRate_PricesTheBillingPeriodsEnergyByBlock_AndAboveTheRange(double kW, double billingPeriodCost)
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100);
            model.Meter(model.Pricing(TariffType.BlockRate, ("EnergyPricing_AboveRangeEnergyPrice", 0.05),
                ("BlockRateCurve", new FieldCollection("BlockRateCurve_EnergyUse", "BlockRateCurve_EnergyPrice").Row(1000.0, 0.10).Row(2000.0, 0.08))),
                model.Pump((scenario, hour) => kW));

            Assert.Equal(billingPeriodCost, model.Run()["Day | PM-1 | energy cost per billing period"], 6);
        }

        [Fact]
        public void BlockRateBasedOnBillingDemand_SizesTheBlocksByTheDemand()
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100);
            // The expected 135.2 is the block-rate figure for 2 kW, since 10 kW of demand scales
            // the per-demand rows to the same 1000 and 2000 kWh bounds.
            model.Meter(model.Pricing(TariffType.BlockRateBasedOnDemand, ("EnergyPricing_AboveRangeEnergyPrice", 0.05), ("EnergyPricing_BillingDemand", 10.0),
                ("BlockRateBasedOnDemandCurve", new FieldCollection("BlockRateBasedOnDemandCurve_EnergyUsePerDemand", "BlockRateBasedOnDemandCurve_EnergyPrice").Row(100.0, 0.10).Row(200.0, 0.08))),
                model.Pump((scenario, hour) => 2));

            // 10 kW of billing demand: blocks of 1000 and 2000 kWh; 1440 kWh in the period.
            Assert.Equal(1000 * 0.10 + 440 * 0.08, model.Run()["Day | PM-1 | energy cost per billing period"], 6);
        }

        [Fact]
        public void FlatPeakDemandCharge_ChargesThePeakPower()
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100);
            // Only hour 10 rises, to 150 kW, so the flat charge is 150 × 10 = 1500; with one
            // scenario at its whole share, the cross-scenario figure is the same.
            model.Meter(model.ConstantPrice(0.1, ("EnergyPricing_IncludePeakDemandCharge", true), ("EnergyPricing_UseAdvancedPeakCharges", false), ("EnergyPricing_PeakDemandCharge", 10.0)),
                model.Pump((scenario, hour) => hour == 10 ? 150 : 100));

            var figures = model.Run();

            Assert.Equal(1500, figures["Day | PM-1 | peak demand charge"], 6);
            Assert.Equal(1500, figures["PM-1 | peak demand charge"], 6);
        }

        [Fact]
        public void ClockTimePeakCharges_ChargeEachWindowsPeak_ByTheClockFromTheAnalysisStart()
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100, analysisStart: StudyModel.Midnight.AddHours(6));
            DateTime clock = StudyModel.Midnight;
            // The second window runs from 22:00 past midnight to 02:00, so a window may wrap the
            // clock.
            FieldCollection windows = new FieldCollection("ClockTimePeakCharges_StartTime", "ClockTimePeakCharges_EndTime", "ClockTimePeakCharges_PeakDemandCharge")
                .Row(clock.AddHours(10), clock.AddHours(14), 5.0)
                .Row(clock.AddHours(22), clock.AddHours(2), 3.0)
                .Row(clock.AddHours(4), clock.AddHours(8), 2.0);
            // A step counts when it starts inside a window: 10:00-14:00 takes hours 4 to 7
            // (104-107) but not hour 8, and 04:00-08:00 never sees hour 24's 124. The charges
            // total 535 + 357 + 246 = 1138.
            model.Meter(AdvancedPeakPricing(model, PeakChargeType.ClockTime, ("ClockTimePeakCharges", windows)), model.Pump((scenario, hour) => 100 + hour));

            // Hours from the 06:00 start: 10-14 is 4-8 (peak 107); 22-02 is 16-20 (119); 04-08 is 0-2 and 22-24 (123).
            Assert.Equal(107 * 5 + 119 * 3 + 123 * 2, model.Run()["Day | PM-1 | peak demand charge"], 6);
        }

        [Fact]
        public void SimulationTimePeakCharges_ChargeEachWindowsPeak()
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100);
            // These windows are seconds from the analysis start: the first 12 hours peak at 111
            // (hour 11) and the last 12 at 123 (hour 23), giving 222 + 492 = 714.
            FieldCollection windows = StudyModel.SimulationTimeWindows()
                .Row(0.0, 43200.0, 2.0)
                .Row(43200.0, 86400.0, 4.0);
            model.Meter(AdvancedPeakPricing(model, PeakChargeType.SimulationTimeFromStart, ("SimulationTimePeakCharges", windows)), model.Pump((scenario, hour) => 100 + hour));

            Assert.Equal(111 * 2 + 123 * 4, model.Run()["Day | PM-1 | peak demand charge"], 6);
        }

        [Fact]
        public void OverlappingPeakChargeWindows_WriteTheFileThenWarn()
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100);
            // The windows share 40000-50000 s, which raises warning 67032 after the file is
            // written.
            FieldCollection windows = StudyModel.SimulationTimeWindows()
                .Row(0.0, 50000.0, 1.0)
                .Row(40000.0, 86400.0, 1.0);
            model.Meter(AdvancedPeakPricing(model, PeakChargeType.SimulationTimeFromStart, ("SimulationTimePeakCharges", windows)), model.Pump((scenario, hour) => 100));

            Assert.Equal(new[] { 67032 }, model.Warnings());
        }

        [Fact]
        public void OtherCosts_AddALumpSumAndAPercentOfTheTotalCostPerAnnum()
        {
            StudyModel model = StudyModel.OnePump(100, 0.1);
            // Cost type 0 adds its factor as a yearly lump sum, and type 1 takes that percent of
            // the yearly cost. For Tax, 2400 kWh × 0.1 × 30 = 7200 a period becomes 7200 × 365.25
            // / 30 = 87660 a year, and 10% of that is 8766.
            model.OtherCosts.Row("Rental", 500.0, 0).Row("Tax", 10.0, 1);

            var figures = model.Run();

            Assert.Equal(500, figures["Rental | cost per annum"], 6);
            Assert.Equal(0.10 * (2400 * 0.1 * 30) * 365.25 / 30, figures["Tax | cost per annum"], 6);
        }

        /// <summary>
        /// Builds a constant 0.1 pricing with peak charges and their advanced kind switched on,
        /// stores the charge type as its int, and adds the caller's windows as one more field;
        /// RuleTests uses it too.
        /// </summary>
        internal static int AdvancedPeakPricing(StudyModel model, PeakChargeType peakChargeType, (string Name, object Value) windows)
        {
            return model.ConstantPrice(0.1, ("EnergyPricing_IncludePeakDemandCharge", true), ("EnergyPricing_UseAdvancedPeakCharges", true), ("PeakChargeType", (int)peakChargeType), windows);
        }
    }
}
