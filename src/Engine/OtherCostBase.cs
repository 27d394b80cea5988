/*
 * Base for extra cost items carried by a run. Each item has a label, a factor and a type code, and
 * the subclass computes its cost.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    using System.IO;

    public abstract class OtherCostBase
    {
        #region Fields (2) 

        private double m_factor;
        private string m_label;

        #endregion Fields 

        #region Constructors (1) 

        public OtherCostBase(string label, double factor)
        {
            m_label = label;
            m_factor = factor;
        }

        #endregion Constructors 

        #region Properties (3) 

        protected double Factor
        {
            get { return m_factor; }
        }

        private string Label
        {
            get { return m_label; }
        }

        protected abstract int CostType
        {
            get;
        }

        #endregion Properties 

        #region Methods (2) 

        // Public Methods (2) 

        public void Save(BinaryWriter binaryWriter)
        {
            // Record layout: label, type code, factor, then the computed cost. GetOtherCost is
            // called at save time, so a cost derived from the run reflects the run's state at that
            // moment.
            binaryWriter.Write(Label);
            binaryWriter.Write(CostType);
            binaryWriter.Write(Factor);
            binaryWriter.Write(GetOtherCost());
        }

        public abstract double GetOtherCost();

        #endregion Methods 
    }
}
