/*
 * An energy-use element whose power at each scenario time is a fixed base value scaled by an
 * operational pattern's multiplier at that time. ScenarioEnergyUseElement builds the resulting
 * pattern only when it first needs it, then reuses it.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    using Syrofen.Support.Library;
    using Syrofen.Calculations.Support;

    public class NonPumpingEnergyUseElement : ScenarioEnergyUseElement
    {
        #region Fields (2) 

        private IdahoPattern m_operationalPattern;
        private double m_basePowerValue;

        #endregion Fields 

        #region Constructors (1) 

        public NonPumpingEnergyUseElement(IdahoPattern operationalPattern, double basePowerValue, int elementID, string elementLabel, EnergyManagementScenario energyManagementScenario) : base(elementID, elementLabel, energyManagementScenario)
        {
            m_operationalPattern = operationalPattern;
            m_basePowerValue = basePowerValue;
        }

        #endregion Constructors 

        #region Properties (3) 

        protected override ScenarioEnergyUseElementType ScenarioEnergyUseElementType
        {
            get { return ScenarioEnergyUseElementType.NonPumping; }
        }

        private IdahoPattern OperationalPattern
        {
            get { return m_operationalPattern; }
        }

        private double BasePowerValue
        {
            get { return m_basePowerValue; }
        }

        #endregion Properties 

        #region Methods (1) 

        // Protected Methods (1) 

        protected override IdahoPattern BuildEnergyUsePattern()
        {
            // Builds a new pattern sampled at exactly the scenario's times. For example, a base of
            // 15 kW with a multiplier of 0.5 at some time gives 7.5 kW there.
            IdahoPattern idahoPattern = new IdahoPattern(true, EnergyManagementScenario.AnalysisStartTime, EnergyManagementScenario.AnalysisStartTime, EnergyManagementScenario.AnalysisBaseDate);
            int[] times = Times;
            for (int i = 0; i < times.Length; i++)
            {
                idahoPattern.AddPoint(times[i], BasePowerValue*OperationalPattern.GetMultiplierForTime(times[i]));
            }
            return idahoPattern;
        }

        #endregion Methods 
    }
}
