/*
 * Merges each power meter's results across the energy management scenarios into one weighted
 * summary record per meter and writes those records to a binary stream. Save first groups every
 * scenario's meters by element ID. For each group it sums usage and energy cost, weighted by each
 * scenario's share of the billing period, and finds the highest peak among scenarios marked for
 * peak use. Tariffs are found through the first matching scenario-meter association. Save also
 * accumulates the totals that TotalCostBillingPeriod reads, so that property is only meaningful
 * after Save has run.
 */
using System.Collections.Generic;
using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
  public class CrossScenarioPowerMeterSummarizer
  {
    #region Fields

    private IList<EnergyManagementScenario> m_energyManagementScenarios;

    private IList<ScenarioPowerMeterAssociation> m_scenarioPowerMeterAssociations;

    /// <summary>
    /// Maps an element ID to that meter's entries, one per scenario in which it appears, in
    /// scenario order.
    /// </summary>
    private IDictionary<int, IList<ScenarioPowerMeter>> m_scenarioPowerMeterMap;

    private double m_energyCostBillingPeriodTotal;

    private double m_peakCost;

    #endregion

    #region Constructor

    public CrossScenarioPowerMeterSummarizer(IList<EnergyManagementScenario> energyManagementScenarios, IList<ScenarioPowerMeterAssociation> scenarioPowerMeterAssociations)
    {
      m_energyManagementScenarios = energyManagementScenarios;
      m_scenarioPowerMeterAssociations = scenarioPowerMeterAssociations;
    }

    #endregion

    #region Public Methods

    public void Save(BinaryWriter binaryWriter)
    {
      // The running totals are reset so each Save reports only the records it writes.
      m_energyCostBillingPeriodTotal = 0;
      m_peakCost = 0;

      BuildCrossScenarioPowerMeterLists();

      foreach (var powerMeterId in ScenarioPowerMeterMap.Keys)
      {
        double aveWirePowerWeighted = 0;
        double totalWirePowerWeighted = 0;
        double aveEnergyCostWeighted = 0;
        double totalEnergyCostWeighted = 0;
        double peakWirePower = 0;
        double peakCost = 0;

        var scenarioPowerMeters = ScenarioPowerMeterMap[powerMeterId];

        for (int i = 0; i < scenarioPowerMeters.Count; i++)
        {
          // Each record starts with the ID and label taken from the meter's first scenario entry,
          // followed by the six doubles written after the loop; a reader must consume them in that
          // order.
          if (i == 0)
          {
            binaryWriter.Write(scenarioPowerMeters[i].ElementID);
            binaryWriter.Write(scenarioPowerMeters[i].ElementLabel);
          }

          // Acts as a weight: a scenario covering 0.25 of the billing period contributes a quarter
          // of its usage and cost to the sums.
          double scenarioAsPercentOfBillingPeriodDecimal = scenarioPowerMeters[i].EnergyManagementScenario.PercentOfBillingPeriod;

          aveWirePowerWeighted = aveWirePowerWeighted + scenarioPowerMeters[i].GetAverageUsagePerDayInkWh() * scenarioAsPercentOfBillingPeriodDecimal;
          totalWirePowerWeighted = totalWirePowerWeighted + scenarioPowerMeters[i].GetBillingPeriodUsageInkWh() * scenarioAsPercentOfBillingPeriodDecimal;

          var tmpEnergyManagementTariff = EnergyTariffFor(scenarioPowerMeters[i]);

          // A meter with no matching association still contributes usage, but adds nothing to
          // energy cost or peak cost.
          if (tmpEnergyManagementTariff != null)
          {
            aveEnergyCostWeighted = aveEnergyCostWeighted + tmpEnergyManagementTariff.GetAverageEnergyCostPerDayFor(scenarioPowerMeters[i]) * scenarioAsPercentOfBillingPeriodDecimal;
            totalEnergyCostWeighted = totalEnergyCostWeighted + tmpEnergyManagementTariff.GetBillingPeriodEnergyCostFor(scenarioPowerMeters[i]) * scenarioAsPercentOfBillingPeriodDecimal;
          }

          if (scenarioPowerMeters[i].EnergyManagementScenario.UseForPeak)
          {
            int scenarioStartTimeInSeconds = scenarioPowerMeters[i].EnergyManagementScenario.Times[0];
            // The peak is searched between the scenario's first and last time entry.
            int scenarioEndTimeInSeconds = scenarioPowerMeters[i].EnergyManagementScenario.Times[scenarioPowerMeters[i].EnergyManagementScenario.Times.Length - 1];

            var tmpPeak = scenarioPowerMeters[i].GetPeakUsageInkW(scenarioStartTimeInSeconds, scenarioEndTimeInSeconds);

            // Only a strictly higher peak replaces the current one, so on a tie the earlier
            // scenario's peak and demand charge stay. The demand charge comes from the scenario
            // holding the highest peak and is not summed over scenarios.
            if (tmpPeak > peakWirePower)
            {
              peakWirePower = tmpPeak;

              if (tmpEnergyManagementTariff != null)
              {
                peakCost = tmpEnergyManagementTariff.GetPeakDemandChargeFor(scenarioPowerMeters[i]);
              }
            }
          }
        }

        m_energyCostBillingPeriodTotal = m_energyCostBillingPeriodTotal + totalEnergyCostWeighted;
        m_peakCost = m_peakCost + peakCost;

        binaryWriter.Write(aveWirePowerWeighted);
        binaryWriter.Write(totalWirePowerWeighted);
        binaryWriter.Write(aveEnergyCostWeighted);
        binaryWriter.Write(totalEnergyCostWeighted);
        binaryWriter.Write(peakWirePower);
        binaryWriter.Write(peakCost);
      }
    }

    #endregion

    #region Private Methods

    private void BuildCrossScenarioPowerMeterLists()
    {
      foreach (var energyManagementScenario in EnergyManagementScenarios)
      {
        foreach (var scenarioPowerMeter in energyManagementScenario.PowerMeters)
        {
          if (ScenarioPowerMeterMap.ContainsKey(scenarioPowerMeter.ElementID) == false)
          {
            IList<ScenarioPowerMeter> tmpPowerMeters = new List<ScenarioPowerMeter>();
            tmpPowerMeters.Add(scenarioPowerMeter);
            ScenarioPowerMeterMap.Add(scenarioPowerMeter.ElementID, tmpPowerMeters);
          }
          else
          {
            ScenarioPowerMeterMap[scenarioPowerMeter.ElementID].Add(scenarioPowerMeter);
          }
        }
      }
    }

    /// <summary>
    /// Returns the tariff of the first association matching the meter, or null when none matches.
    /// </summary>
    private EnergyManagementTariffBase EnergyTariffFor(ScenarioPowerMeter scenarioPowerMeter)
    {
      foreach (var scenarioPowerMeterAssociation in ScenarioPowerMeterAssociations)
      {
        if (scenarioPowerMeterAssociation.GetIsSameScenarioPowerMeter(scenarioPowerMeter))
        {
          return scenarioPowerMeterAssociation.EnergyManagementTariff;
        }
      }

      return null;
    }

    #endregion

    #region Public Properties

    public double TotalCostBillingPeriod
    {
      get
      {
        // Sum of the weighted energy cost and the per-meter peak charges from the last Save; zero
        // before Save runs.
        return EnergyCostBillingPeriodTotal + PeakCost;
      }
    }

    #endregion

    #region Private Properties

    private IList<EnergyManagementScenario> EnergyManagementScenarios
    {
      get
      {
        return m_energyManagementScenarios;
      }
    }

    private IList<ScenarioPowerMeterAssociation> ScenarioPowerMeterAssociations
    {
      get
      {
        return m_scenarioPowerMeterAssociations;
      }
    }

    private IDictionary<int, IList<ScenarioPowerMeter>> ScenarioPowerMeterMap
    {
      get
      {
        if (m_scenarioPowerMeterMap == null)
        {
          m_scenarioPowerMeterMap = new Dictionary<int, IList<ScenarioPowerMeter>>();
        }

        return m_scenarioPowerMeterMap;
      }
    }

    private double EnergyCostBillingPeriodTotal
    {
      get
      {
        return m_energyCostBillingPeriodTotal;
      }
    }

    private double PeakCost
    {
      get
      {
        return m_peakCost;
      }
    }

    #endregion
  }
}
