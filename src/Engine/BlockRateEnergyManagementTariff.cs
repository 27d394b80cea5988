/*
 * Prices a billing period's energy use against a list of usage thresholds, each with its own
 * per-kWh price, and returns the average cost per day. AddBlockRatePoint appends points and scales
 * each threshold by the virtual BlockRateTokWhConversionFactor at the moment it is added.
 * GetAverageEnergyCostPerDayFor then walks the points in insertion order and charges any usage
 * past the last threshold at the above-range price given to the constructor. At least one point
 * must be added before pricing, because the first point is read without a check.
 */
using System.Collections.Generic;

namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
  public class BlockRateEnergyManagementTariff : EnergyManagementTariffBase
  {
    #region Fields

    /// <summary>
    /// Kept in insertion order and never sorted, so callers must add points with rising thresholds
    /// for the tiering to come out right.
    /// </summary>
    private IList<EnergyUseEnergyPricePoint> m_blockRatePoints;

    private double m_aboveRangeEnergyPrice;

    #endregion

    #region Constructor

    public BlockRateEnergyManagementTariff(EnergyManagementScenario energyManagementScenario, double aboveRangeEnergyPrice)
      : base(energyManagementScenario)
    {
      m_aboveRangeEnergyPrice = aboveRangeEnergyPrice;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Example with points (100 kWh, 0.10) and (300 kWh, 0.08) and an above-range price of 0.05:
    /// 250 kWh costs 100×0.10 + 150×0.08 = 22, and 400 kWh costs 100×0.10 + 200×0.08 + 100×0.05 =
    /// 31. The total is then divided by the scenario's billing period in days.
    /// </summary>
    public override double GetAverageEnergyCostPerDayFor(ScenarioPowerMeter scenarioPowerMeter)
    {
      var scenarioUsageInkWh = scenarioPowerMeter.GetBillingPeriodUsageInkWh();

      double tmpCost = 0;

      if (scenarioUsageInkWh < BlockRatePoints[0].EnergyUsekWh)
      {
        tmpCost = scenarioUsageInkWh * BlockRatePoints[0].EnergyPriceCurrencyPerkWh;
      }
      else
      {
        int blockRateIndex = 0;

        do
        {
          if (blockRateIndex == 0)
          {
            tmpCost += BlockRatePoints[blockRateIndex].EnergyUsekWh * BlockRatePoints[blockRateIndex].EnergyPriceCurrencyPerkWh;
          }
          else
          {
            tmpCost += (BlockRatePoints[blockRateIndex].EnergyUsekWh - BlockRatePoints[blockRateIndex - 1].EnergyUsekWh) * BlockRatePoints[blockRateIndex].EnergyPriceCurrencyPerkWh;
          }

          blockRateIndex = blockRateIndex + 1;
        }
        while (blockRateIndex <= BlockRatePoints.Count - 1 && BlockRatePoints[blockRateIndex].EnergyUsekWh < scenarioUsageInkWh);

        // The loop leaves the index one past the last threshold below the usage; stepping back
        // makes it the highest threshold already fully charged.
        blockRateIndex = blockRateIndex - 1;

        var remainingEnergyUse = scenarioUsageInkWh - BlockRatePoints[blockRateIndex].EnergyUsekWh;

        if (blockRateIndex == BlockRatePoints.Count - 1)
        {
          tmpCost += remainingEnergyUse * AboveRangeEnergyPrice;
        }
        else
        {
          tmpCost += remainingEnergyUse * BlockRatePoints[blockRateIndex + 1].EnergyPriceCurrencyPerkWh;
        }
      }

      return tmpCost / EnergyManagementScenario.BillingPeriodInDays;
    }

    public void AddBlockRatePoint(double energyUse, double energyPriceCurrencyPerkWh)
    {
      // The factor is read here, not at pricing time, so an overriding value must already be set
      // when points are added.
      var blockRatePoint = new EnergyUseEnergyPricePoint(energyUse, BlockRateTokWhConversionFactor, energyPriceCurrencyPerkWh);

      BlockRatePoints.Add(blockRatePoint);
    }

    #endregion

    #region Protected Properties

    protected virtual double BlockRateTokWhConversionFactor
    {
      get
      {
        return 1;
      }
    }

    #endregion

    #region Private Properties

    private IList<EnergyUseEnergyPricePoint> BlockRatePoints
    {
      get
      {
        if (m_blockRatePoints == null)
        {
          m_blockRatePoints = new List<EnergyUseEnergyPricePoint>();
        }

        return m_blockRatePoints;
      }
    }

    private double AboveRangeEnergyPrice
    {
      get
      {
        return m_aboveRangeEnergyPrice;
      }
    }

    #endregion

    #region Private Structures

    private class EnergyUseEnergyPricePoint
    {
      #region Fields

      private double m_energyUse;

      private double m_energyUseTokWhConversionFactor;

      private double m_energyPriceCurrencyPerkWh;

      #endregion

      #region Constructor

      public EnergyUseEnergyPricePoint(double energyUse, double energyUseTokWhConversionFactor, double energyPriceCurrencyPerkWh)
      {
        m_energyUse = energyUse;
        m_energyUseTokWhConversionFactor = energyUseTokWhConversionFactor;
        m_energyPriceCurrencyPerkWh = energyPriceCurrencyPerkWh;
      }

      #endregion

      #region Public Properties

      public double EnergyUsekWh
      {
        get
        {
          return m_energyUse * m_energyUseTokWhConversionFactor;
        }
      }

      public double EnergyPriceCurrencyPerkWh
      {
        get { return m_energyPriceCurrencyPerkWh; }
      }

      #endregion
    }

    #endregion
  }
}
