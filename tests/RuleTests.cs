/*
 * Checks the engine's input checks and several of its rules through StudyModel. Each LoaderErrors
 * case builds a study that must fail with its map id among the fatal notifications. Each
 * LoaderWarnings case builds one whose run must write the results file and then warn with that id
 * alone. The cases are functions, so every theory row builds a fresh model with its own host and
 * results file name. The facts cover patterned loads, the cross-scenario summary and the flat peak
 * charge used when the advanced field is absent.
 */
using System;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Xunit;

namespace Syrofen.Water.EnergyAggregation.Calculations.Tests
{
    /// <summary>The checks, branches and rules the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Each entry changes one input of a study that otherwise runs: billing period 0, interest
        /// rate 150, zero periods, the only scenario excluded or steady-state, a scenario row with
        /// id 999 the host lacks, no meter, a meter with nothing on it, a 0 kW load without a
        /// pattern, and unknown or null pattern and pricing ids. Others use empty, descending or
        /// negative-priced block curves, a zero above-range price, billing demand or flat charge, a
        /// pricing id as a pattern, and patterns with no points, points out of order, or
        /// non-periodic and starting at 06:00.
        /// </summary>
        public static TheoryData<int, Func<StudyModel>> LoaderErrors = new TheoryData<int, Func<StudyModel>>
        {
            { 67000, () => Changed(StudyModel.OnePump(), model => model.BillingPeriod = 0) },
            { 67014, () => Changed(StudyModel.OnePump(), model => model.InterestRate = 150) },
            { 67005, () => Changed(StudyModel.OnePump(), model => model.NumberOfPeriods = 0) },
            { 67004, () => Changed(new StudyModel(), model => model.Scenario("Day", 100, include: false)) },
            { 67006, () => Changed(new StudyModel(), model => model.Scenario("Day", 100, timeAnalysisType: TimeAnalysisType.SteadyState)) },
            { 67001, () => Changed(StudyModel.OnePump(), model => model.Scenarios.Row(999, true, true, 0.0, (int)EAComputeType.Energy)) },
            { 67003, () => Changed(new StudyModel(), model => model.Scenario("Day", 100)) },
            { 67011, () => OneMeter(model => model.Meter(model.ConstantPrice(0.1), new object[0])) },
            { 67015, () => OneMeter(model => model.Meter(model.ConstantPrice(0.1), new object[0], ("Lights", 0.0, null))) },
            { 67016, () => OneMeter(model => model.Meter(model.ConstantPrice(0.1), new object[0], ("Lights", 10.0, 999))) },
            { 67018, () => OneMeter(model => model.Meter(999, model.Pump((scenario, hour) => 100))) },
            { 67019, () => OneMeter(model => model.Meter(null, model.Pump((scenario, hour) => 100))) },
            { 67025, () => BlockRate(new FieldCollection("BlockRateCurve_EnergyUse", "BlockRateCurve_EnergyPrice"), 0.05) },
            { 67024, () => BlockRate(new FieldCollection("BlockRateCurve_EnergyUse", "BlockRateCurve_EnergyPrice").Row(2000.0, 0.1).Row(1000.0, 0.1), 0.05) },
            { 67013, () => BlockRate(new FieldCollection("BlockRateCurve_EnergyUse", "BlockRateCurve_EnergyPrice").Row(1000.0, -0.1), 0.05) },
            { 67022, () => BlockRate(new FieldCollection("BlockRateCurve_EnergyUse", "BlockRateCurve_EnergyPrice").Row(1000.0, 0.1), 0) },
            { 67023, () => OneMeter(model => model.Meter(model.Pricing(TariffType.BlockRateBasedOnDemand, ("EnergyPricing_AboveRangeEnergyPrice", 0.05), ("EnergyPricing_BillingDemand", 0.0),
                ("BlockRateBasedOnDemandCurve", new FieldCollection("BlockRateBasedOnDemandCurve_EnergyUsePerDemand", "BlockRateBasedOnDemandCurve_EnergyPrice").Row(100.0, 0.1))), model.Pump((scenario, hour) => 100))) },
            { 67026, () => OneMeter(model => model.Meter(model.ConstantPrice(0.1, ("EnergyPricing_IncludePeakDemandCharge", true), ("EnergyPricing_UseAdvancedPeakCharges", false), ("EnergyPricing_PeakDemandCharge", 0.0)), model.Pump((scenario, hour) => 100))) },
            { 67028, () => OneMeter(model => model.Meter(model.ConstantPrice(0.1), new object[0], ("Lights", 10.0, model.ConstantPrice(0.2)))) },
            { 67029, () => OnePatternedLoad(model => model.Pattern(true, true, StudyModel.Midnight, 1.0)) },
            { 67027, () => OnePatternedLoad(model => model.Pattern(true, true, StudyModel.Midnight, 1.0, (12, 2.0), (6, 1.0))) },
            { 67031, () => OnePatternedLoad(model => model.Pattern(true, false, StudyModel.Midnight.AddHours(6), 1.0, (24, 1.0))) },
        };

        /// <summary>
        /// The warnings come from a pump naming its own 0.2 pricing besides its meter's 0.1, a null
        /// entry in a meter's pump list, and a negative percent cost. The rest come from
        /// simulation-time windows that are empty, end before they start (7200 to 3600 s) or reach
        /// 90000 s, past the scenario's 86400.
        /// </summary>
        public static TheoryData<int, Func<StudyModel>> LoaderWarnings = new TheoryData<int, Func<StudyModel>>
        {
            { 67012, () => OneMeter(model => model.Meter(model.ConstantPrice(0.1), model.Pump((scenario, hour) => 100, ("EnergyCost_EnergyPricingID", model.ConstantPrice(0.2))))) },
            { 67021, () => OneMeter(model => model.Meter(model.ConstantPrice(0.1), new object[] { null, model.Pump((scenario, hour) => 100) })) },
            { 67009, () => Changed(StudyModel.OnePump(), model => model.OtherCosts.Row("Rebate", -5.0, 1)) },
            { 67035, () => SimulationTimeWindows(StudyModel.SimulationTimeWindows()) },
            { 67034, () => SimulationTimeWindows(StudyModel.SimulationTimeWindows().Row(7200.0, 3600.0, 1.0)) },
            { 67033, () => SimulationTimeWindows(StudyModel.SimulationTimeWindows().Row(0.0, 90000.0, 1.0)) },
        };

        [Theory]
        [MemberData(nameof(LoaderErrors))]
        public void LoaderChecks_StopTheRunWithTheirError(int mapID, Func<StudyModel> study)
        {
            StudyModel model = study();

            // Contains lets other notifications come with the expected one.
            Assert.Contains(mapID, model.Errors());
        }

        [Theory]
        [MemberData(nameof(LoaderWarnings))]
        public void LoaderWarnings_WriteTheFileThenWarn(int mapID, Func<StudyModel> study)
        {
            // The case must raise exactly its warning and no fatal error, and Warnings has already
            // checked that the file exists.
            Assert.Equal(new[] { mapID }, study().Warnings());
        }

        [Fact]
        public void NonPumpingLoads_UseTheFixedPatternWithoutOne_AndHoldThePatternsValueAtEachStep()
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100);
            // Neither stepwise nor periodic, the multiplier ramps from 0 at midnight to 2.0 at
            // hour 24, so at hour h it is h / 12.
            int ramp = model.Pattern(false, false, StudyModel.Midnight, 0.0, (24, 2.0));
            // A null pattern id leaves Fixed at its base power: 20 kW for 24 hours is 480 kWh.
            model.Meter(model.ConstantPrice(0.1), new object[0], ("Fixed", 20.0, null), ("Ramp", 20.0, ramp));

            // The held ramp values for hours 0 to 23 sum to 276 × 20 / 12 = 460 kWh; integrating
            // the ramp between points would give 480, so this figure tells the two apart.
            var figures = model.Run();

            Assert.Equal(480, figures["Day | PM-1 | Fixed | energy per day (kWh)"], 6);
            // The ramp's value at each hour h, 20 * h / 12 kW, holds for that hour.
            Assert.Equal(20.0 / 12 * 276, figures["Day | PM-1 | Ramp | energy per day (kWh)"], 6);
        }

        [Fact]
        public void CrossScenarioSummary_ChargesThePeakOfTheHighestPeakScenarioUsedForPeak_AndSkipsExcludedScenarios()
        {
            StudyModel model = new StudyModel();
            int a = model.Scenario("A", 50);
            int b = model.Scenario("B", 30);
            int c = model.Scenario("C", 20, useForPeak: false);
            // The run succeeds with 50 + 30 + 20 = 100, so Excluded's 40 does not enter the share
            // check, and its 1000 kW appears nowhere.
            model.Scenario("Excluded", 40, include: false);
            model.Meter(model.ConstantPrice(0.1, ("EnergyPricing_IncludePeakDemandCharge", true), ("EnergyPricing_UseAdvancedPeakCharges", false), ("EnergyPricing_PeakDemandCharge", 10.0)),
                model.Pump((scenario, hour) => scenario == a ? 100 : scenario == b ? 150 : scenario == c ? 300 : 1000));
            model.OtherCosts.Row("Tax", 10.0, 1);

            var figures = model.Run();

            // 1200 + 1080 + 1440 = 3720 kWh a day; C's energy counts even though its power is kept
            // out of the peak.
            double energyPerDay = 2400 * 0.5 + 3600 * 0.3 + 7200 * 0.2;
            Assert.Equal(energyPerDay, figures["PM-1 | weighted energy per day (kWh)"], 6);
            // The peak is B's 150 kW, the highest of the scenarios used for peak, although C draws
            // 300.
            Assert.Equal(150, figures["PM-1 | peak power (kW)"], 6);
            Assert.Equal(1500, figures["PM-1 | peak demand charge"], 6);
            Assert.False(figures.ContainsKey("Excluded | energy per day (kWh)"));
            // The percent cost covers energy and peak charge: (11160 + 1500) × 365.25 / 30 =
            // 154135.5 a year, and 10% of that is 15413.55.
            Assert.Equal(0.1 * (energyPerDay * 0.1 * 30 + 1500) * 365.25 / 30, figures["Tax | cost per annum"], 6);
        }

        [Fact]
        public void PricingWithoutTheAdvancedPeakChargeField_ChargesTheFlatPeakCharge()
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100);
            // Without EnergyPricing_UseAdvancedPeakCharges the flat charge applies: 100 kW × 10 =
            // 1000.
            model.Meter(model.ConstantPrice(0.1, ("EnergyPricing_IncludePeakDemandCharge", true), ("EnergyPricing_PeakDemandCharge", 10.0)), model.Pump((scenario, hour) => 100));

            Assert.Equal(1000, model.Run()["Day | PM-1 | peak demand charge"], 6);
        }

        /// <summary>
        /// Applies the change and returns the same model, so a table entry can build and alter a
        /// study in one expression.
        /// </summary>
        private static StudyModel Changed(StudyModel model, Action<StudyModel> change)
        {
            change(model);
            return model;
        }

        /// <summary>
        /// Adds one Day scenario at its whole share before the caller's meter, so any pump the
        /// caller adds gets power for it.
        /// </summary>
        private static StudyModel OneMeter(Action<StudyModel> addMeter)
        {
            StudyModel model = new StudyModel();
            model.Scenario("Day", 100);
            addMeter(model);
            return model;
        }

        private static StudyModel OnePatternedLoad(Func<StudyModel, int> addPattern)
        {
            // Builds a meter with no pumps and one 10 kW Lights load; addPattern runs while the
            // arguments are built, so the pattern is in the host before the meter names its id.
            return OneMeter(model => model.Meter(model.ConstantPrice(0.1), new object[0], ("Lights", 10.0, addPattern(model))));
        }

        private static StudyModel BlockRate(FieldCollection blockRateCurve, double aboveRangePrice)
        {
            // Puts block-rate pricing with the given curve and above-range price on a 100 kW pump.
            return OneMeter(model => model.Meter(model.Pricing(TariffType.BlockRate, ("EnergyPricing_AboveRangeEnergyPrice", aboveRangePrice), ("BlockRateCurve", blockRateCurve)), model.Pump((scenario, hour) => 100)));
        }

        private static StudyModel SimulationTimeWindows(FieldCollection windows)
        {
            // Puts advanced simulation-time peak charges with the given windows on a steady 100 kW
            // pump.
            return OneMeter(model => model.Meter(JobTests.AdvancedPeakPricing(model, PeakChargeType.SimulationTimeFromStart, ("SimulationTimePeakCharges", windows)), model.Pump((scenario, hour) => 100)));
        }
    }
}
