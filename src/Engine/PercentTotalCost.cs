/*
 * An extra cost item priced as its factor times the run's annual total cost.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    public class PercentTotalCost : OtherCostBase
    {
        #region Fields (1) 

        private EnergyAggregationRun m_energyAggregrationRun;

        #endregion Fields 

        #region Constructors (1) 

        public PercentTotalCost(string label, double factor, EnergyAggregationRun energyAggregrationRun) : base(label, factor)
        {
            m_energyAggregrationRun = energyAggregrationRun;
        }

        #endregion Constructors 

        #region Properties (2) 

        private EnergyAggregationRun EnergyAggregationRun
        {
            get { return m_energyAggregrationRun; }
        }

        protected override int CostType
        {
            get { return 1; }
        }

        #endregion Properties 

        #region Methods (1) 

        // Public Methods (1) 

        public override double GetOtherCost()
        {
            // The factor is used as given, not divided by 100: 0.05 with an annual total of 12175
            // gives 608.75. TotalCostPerAnnum stays 0 until the run's power meter summary has been
            // saved.
            return Factor*EnergyAggregationRun.TotalCostPerAnnum;
        }

        #endregion Methods 
    }
}
