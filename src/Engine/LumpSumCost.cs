/*
 * An extra cost item whose cost is its factor as given.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    public class LumpSumCost : OtherCostBase
    {
        #region Constructors (1) 

        public LumpSumCost(string label, double factor) : base(label, factor)
        {
        }

        #endregion Constructors 

        #region Properties (1) 

        /// <summary>
        /// Type code written by OtherCostBase.Save; lump sums use 0 and percent-of-total costs use
        /// 1.
        /// </summary>
        protected override int CostType
        {
            get { return 0; }
        }

        #endregion Properties 

        #region Methods (1) 

        // Public Methods (1) 

        public override double GetOtherCost()
        {
            return Factor;
        }

        #endregion Methods 
    }
}
