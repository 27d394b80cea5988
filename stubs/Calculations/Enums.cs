// Stand-in for the host application's framework: the Syrofen.Calculations.Support enumerations the engine names.
namespace Syrofen.Calculations.Support
{
    public enum MessageKeys
    {
        EnergyAggregationEngine_BillingPeriod,
        EnergyAggregationEngine_BlockRateAboveRangeCharge,
        EnergyAggregationEngine_BlockRateBasedOnBillingDemandBillingDemand,
        EnergyAggregationEngine_BlockRateEnergyPoints,
        EnergyAggregationEngine_BlockRateMissingBlockRateCurve,
        EnergyAggregationEngine_CostIncludedScenarios,
        EnergyAggregationEngine_EnergyPatternID,
        EnergyAggregationEngine_ExistingEnergyPricingAssociations,
        EnergyAggregationEngine_InterestRate,
        EnergyAggregationEngine_InvalidEnergyPatternID,
        EnergyAggregationEngine_InvalidPattern,
        EnergyAggregationEngine_InvalidPeakCharge,
        EnergyAggregationEngine_InvalidPumpID,
        EnergyAggregationEngine_MinimumPatternPoints,
        EnergyAggregationEngine_MiscellaneousPercentCostFactorAbove100,
        EnergyAggregationEngine_MiscellaneousPercentCostFactorBelow0,
        EnergyAggregationEngine_MissingPattern,
        EnergyAggregationEngine_MissingPatternPoints,
        EnergyAggregationEngine_MissingPeakCharges,
        EnergyAggregationEngine_MissingPumpID,
        EnergyAggregationEngine_NegativeEnergyPriceValue,
        EnergyAggregationEngine_NoCostElements,
        EnergyAggregationEngine_NoEnergyPowerMeters,
        EnergyAggregationEngine_NonPumpBaseEnergyUse,
        EnergyAggregationEngine_NumberOfPeriods,
        EnergyAggregationEngine_PeakChargeOverlap,
        EnergyAggregationEngine_PeakChargeRange,
        EnergyAggregationEngine_PeakDemandCharge,
        EnergyAggregationEngine_PeriodicPatternEndTime,
        EnergyAggregationEngine_PowerMeterInvalidEnergyPricing,
        EnergyAggregationEngine_PowerMeterMissingEnergyPricing,
        EnergyAggregationEngine_ScenarioDays,
        EnergyAggregation_Validate_CheckEPANET_Error,
        EnergyAggregation_Validate_CheckEnergyCost_Error,
        EnergyAggregation_Validate_InvalidScenario_Error,
        EnergyAggregation_Validate_TimeAnalysisType_Error
    }

    public enum ModelingElementType
    {
        DomainElement,
        Support,
        Scenario
    }

    public enum TariffType
    {
        Constant,
        Pattern,
        BlockRate,
        BlockRateBasedOnDemand
    }

    public enum PeakChargeType
    {
        ClockTime,
        SimulationTimeFromStart
    }
}
