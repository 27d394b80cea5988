/*
 * Turns block thresholds into kWh by multiplying each one by the billing demand in kW passed to
 * the constructor, so a threshold of 200 with a billing demand of 50 kW becomes 10,000 kWh; all
 * pricing is inherited unchanged.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
  public class BlockRateEnergyManagementTariffBasedOnBillingDemand : BlockRateEnergyManagementTariff
  {
    #region Fields

    private double m_billingDemandInkW;

    #endregion

    #region Constructor

    public BlockRateEnergyManagementTariffBasedOnBillingDemand(EnergyManagementScenario energyManagementScenario, double aboveRangeEnergyPrice, double billingDemandInkW)
      : base(energyManagementScenario, aboveRangeEnergyPrice)
    {
      m_billingDemandInkW = billingDemandInkW;
    }

    #endregion

    #region Protected Properties

    protected override double BlockRateTokWhConversionFactor
    {
      get
      {
        return BillingDemandInkW;
      }
    }

    #endregion

    #region Private Properties

    private double BillingDemandInkW
    {
      get
      {
        return m_billingDemandInkW;
      }
    }

    #endregion
  }
}
