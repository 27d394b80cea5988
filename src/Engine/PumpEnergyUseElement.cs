using System;
using Syrofen.Calculations.Support;

namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    /// <summary>
    /// An energy use element representing power use from a pump.
    /// </summary>
    public class PumpEnergyUseElement : ScenarioEnergyUseElement
    {
        /// <summary>
        /// The array of calculated power values (kW) at the corresponding time step
        /// in EnergyManagementScenario.Times.
        /// 
        /// Use accessor property.
        /// </summary>
        double[] m_powers;

        /// <summary>
        /// Public for testing only.
        /// </summary>
        public PumpEnergyUseElement(int elementID, string elementLabel, EnergyManagementScenario energyManagementScenario)
            : base(elementID, elementLabel, energyManagementScenario)
        {
        }

        /// <summary>
        /// Without this call, all computations will fail
        /// with an exception.
        /// </summary>
        public void SetPowerUseValues(double[] powersInkW)
        {
            // Powers are paired with Times by index, so lengths must match. A null array throws
            // here on Length.
            if (powersInkW.Length != Times.Length)
            {
                throw new Exception("Length of powers must match length of Times array.");
            }

            // The array is kept as passed, not copied.
            m_powers = powersInkW;
            // Resets the inherited pattern so it is rebuilt from these powers rather than from
            // earlier ones.
            m_energyUsePattern = null;
        }
        
        /// <summary>
        /// The energy use pattern for a pumping element.
        /// </summary>
        protected override IdahoPattern BuildEnergyUsePattern()
        {
            // Powers stays null until SetPowerUseValues runs. Failing here avoids building an
            // empty pattern.
            if (Powers == null)
            {
                throw new Exception("Must call SetPowerUseValues before trying to access calculated values.");
            }

            IdahoPattern energyUsePattern = new IdahoPattern(true, EnergyManagementScenario.AnalysisStartTime, EnergyManagementScenario.AnalysisStartTime, EnergyManagementScenario.AnalysisBaseDate);
            int[] scenarioTimes = Times;
            double[] powers = Powers;
            // Each scenario time step becomes one pattern point holding that step's power in kW.
            for (int i = 0; i < scenarioTimes.Length; ++i)
            {
                energyUsePattern.AddPoint(scenarioTimes[i], powers[i]);
            }
            return energyUsePattern;
        }

        /// <summary>
        /// See EnergyUseElement.
        /// </summary>
        protected override ScenarioEnergyUseElementType ScenarioEnergyUseElementType
        {
            get
            {
                return Engine.ScenarioEnergyUseElementType.Pumping;
            }
        }

        /// <summary>
        /// The array of powers that is computed from the technical pump operation lookup.
        /// 
        /// See class notes.
        /// 
        /// Returns null if power hasn't been computed yet.
        /// </summary>
        double[] Powers
        {
            get
            {
                return m_powers;
            }
        }
    }
}
