/*
 * A tariff that prices energy with a price pattern: it integrates a meter's power over the
 * scenario's time steps and scales the total to one day.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    using Syrofen.Calculations.Support;

    public class PatternBasedEnergyManagementTariff : EnergyManagementTariffBase
    {
        #region Fields (1) 

        private IdahoPattern m_energyPricePattern;

        #endregion Fields 

        #region Constructors (1) 

        public PatternBasedEnergyManagementTariff(EnergyManagementScenario energyManagementScenario, IdahoPattern energyPricePattern) : base(energyManagementScenario)
        {
            m_energyPricePattern = energyPricePattern;
        }

        #endregion Constructors 

        #region Properties (1) 

        private IdahoPattern EnergyPricePattern
        {
            get { return m_energyPricePattern; }
        }

        #endregion Properties 

        #region Methods (1) 

        // Public Methods (1) 

        public override double GetAverageEnergyCostPerDayFor(ScenarioPowerMeter scenarioPowerMeter)
        {
            int[] times = scenarioPowerMeter.EnergyManagementScenario.Times;
            double[] powerMeterValues = scenarioPowerMeter.GetPowers();

            //First calculate the energy cost over the simulated period...
            double billingPeriodUsage = 0;

            // Each step multiplies the power at its left end by the price pattern's average over
            // the step and by the step length in hours; the last point only closes the final step.
            // Example: times 0, 3600 and 7200, powers 100 and 50 kW, and average prices 0.1 and
            // 0.2 give 10 + 10 = 20, which is then scaled by 86400/7200 = 12 to give 240 per day.
            for (int i = 0; i < times.Length -1; i ++)
            {
                billingPeriodUsage += (times[i+1] - times[i])/3600.0*powerMeterValues[i]*EnergyPricePattern.GetAverageMultiplierBetweenTimes(times[i], times[i+1]);
            }

            //Convert this to the normalized day...
            return (86400.0/(times[times.Length-1] - times[0])) * billingPeriodUsage;
        }

        #endregion Methods 
    }
}
