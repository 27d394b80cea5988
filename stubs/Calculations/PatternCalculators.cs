// Stand-in for the host application's framework: builds the patterns of the host's pattern and energy pricing
// elements for the active scenario's analysis. The field names are the stand-in's own (see README.md).
using System;
using Syrofen.Domain;

namespace Syrofen.Calculations.Support
{
    public class IdahoPatternCalculator
    {
        /// <summary>The host's fixed pattern: multiplier 1 at every time.</summary>
        public const int FixedPatternID = 1;

        private INumericalEngineInput m_numericalEngineInput;

        public IdahoPatternCalculator(INumericalEngineInput numericalEngineInput)
        {
            m_numericalEngineInput = numericalEngineInput;
        }

        public IdahoPattern GetIdahoPattern(int patternID)
        {
            if (patternID == FixedPatternID)
            {
                return NewConstantPattern(1);
            }

            object startTime = PatternValue("Pattern_StartTime", patternID);
            if (startTime == null)
            {
                IdahoPattern missingPattern = NewConstantPattern(0);
                missingPattern.IsMissing = true;
                return missingPattern;
            }

            IdahoPattern pattern = new IdahoPattern((bool)PatternValue("Pattern_IsStepwise", patternID), SecondsOfDay((DateTime)startTime), AnalysisStartTime, AnalysisBaseDate, (bool)PatternValue("Pattern_IsPeriodic", patternID));
            ICollectionFieldListManager curve = (ICollectionFieldListManager)PatternValue("PatternCurve", patternID);
            if (curve.Count > 0)
            {
                pattern.AddPoint(0, (double)PatternValue("Pattern_StartingMultiplier", patternID));
            }
            for (int i = 0; i < curve.Count; i++)
            {
                double hoursFromStart = (double)curve.Field("PatternCurve_TimeFromStart").GetValue(i);
                pattern.AddPoint(Convert.ToInt32(hoursFromStart * 3600), (double)curve.Field("PatternCurve_Multiplier").GetValue(i));
            }
            return pattern;
        }

        internal IdahoPattern NewConstantPattern(double value)
        {
            IdahoPattern pattern = new IdahoPattern(true, AnalysisStartTime, AnalysisStartTime, AnalysisBaseDate);
            pattern.AddPoint(0, value);
            return pattern;
        }

        private int AnalysisStartTime
        {
            get { return SecondsOfDay((DateTime)ActiveScenarioValue("EpaNetEngine_AnalysisStartTime")); }
        }

        private DateTime AnalysisBaseDate
        {
            get { return (DateTime)ActiveScenarioValue("EpaNetEngine_BaseDate"); }
        }

        private object ActiveScenarioValue(string fieldName)
        {
            return m_numericalEngineInput.GetModelingElementFieldValue(fieldName, ModelingElementType.Scenario, 0, m_numericalEngineInput.ActiveScenario);
        }

        private object PatternValue(string fieldName, int patternID)
        {
            return m_numericalEngineInput.GetSupportElementValue("Pattern", fieldName, patternID);
        }

        private static int SecondsOfDay(DateTime time)
        {
            return (int)time.TimeOfDay.TotalSeconds;
        }
    }

    public class EnergyPricePatternCalculator
    {
        private INumericalEngineInput m_numericalEngineInput;

        public EnergyPricePatternCalculator(INumericalEngineInput numericalEngineInput)
        {
            m_numericalEngineInput = numericalEngineInput;
        }

        /// <summary>The energy price over time: the one price of a Constant tariff, the price pattern of a Pattern tariff.</summary>
        public IdahoPattern GetIdahoPattern(int energyPricingID)
        {
            IdahoPatternCalculator patternCalculator = new IdahoPatternCalculator(m_numericalEngineInput);
            if ((TariffType)(int)PricingValue("TariffType", energyPricingID) == TariffType.Pattern)
            {
                object pricePatternID = PricingValue("EnergyPricing_EnergyPricePatternID", energyPricingID);
                return patternCalculator.GetIdahoPattern(pricePatternID == null ? 0 : (int)pricePatternID);
            }
            return patternCalculator.NewConstantPattern((double)PricingValue("EnergyPricing_EnergyPrice", energyPricingID));
        }

        private object PricingValue(string fieldName, int energyPricingID)
        {
            return m_numericalEngineInput.GetSupportElementValue("EnergyPricing", fieldName, energyPricingID);
        }
    }
}
