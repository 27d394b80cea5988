/*
 * Reads the results and scenario settings that an energy aggregation study needs from the domain
 * data set. The scenarios taken into account are the study's listed scenarios whose
 * include-in-cost flag is true. From them the adapter builds, on first request, a map of each
 * scenario's sorted time steps and a map of each scenario's analysis start time and base date. The
 * active IDs, both maps and the wire power field are each fetched once and cached, so later
 * changes to the data set are not seen by the same instance.
 */
using System;
using System.Collections.Generic;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.Support;
using Syrofen.Support.Units;

namespace Syrofen.Water.EnergyAggregation.Calculations.Support
{
  public class PrerequisiteResultsAdapter
  {
    #region Fields

    private IDomainDataSet m_domainDataSet;
    private int m_energyAggregationStudyID;
    private HmIDCollection m_activeScenarioIds;
    private IDictionary<int, int[]> m_scenarioTimesMap;
    private IDictionary<int, StartTimeBaseDatePair> m_analysisStartTimeAndBaseDateMap;

    private IResultTimeVariantField m_wirePowerField;

    #endregion

    #region Constructor

    public PrerequisiteResultsAdapter(IDomainDataSet domainDataSet, int energyAggregationStudyID)
    {
      m_domainDataSet = domainDataSet;
      m_energyAggregationStudyID = energyAggregationStudyID;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns the stored wire power for one element, scenario and time step index, or 0 when the
    /// field holds no value, so missing results count as no power.
    /// </summary>
    public double GetPowerFor(int elementId, int scenarioId, int timeStepIndex)
    {
      object wirePower = WirePowerField.GetValue(elementId, scenarioId, timeStepIndex);

      if (wirePower != null)
      {
        return (double)wirePower;
      }
      else
      {
        return 0;
      }
    }

    #endregion

    #region Private Methods

    private HmIDCollection GetActiveScenarioIDs()
    {
      // The study's scenario list is a collection field whose rows are separate elements; the
      // scenario ID is a column of each row, not the row's own ID.
      var energyAggregationScenariosFieldListManager = DomainDataSet.SupportElementManager((int)StudyType.EnergyAggregation).SupportElementField("EAScenarios").GetValue(EnergyAggregationStudyID) as ICollectionFieldListManager;

      var scenarioIDField = energyAggregationScenariosFieldListManager.Field("EAScenarios_ScenarioID");
      var includeInCostCalcField = energyAggregationScenariosFieldListManager.Field("EAScenarios_IncludeInCostCalc");

      var filterContextCollection = new FilterContextCollection(1);
      // Keeps only rows whose include-in-cost flag equals true; the empty sort context leaves the
      // row order as the manager returns it.
      filterContextCollection.Add(includeInCostCalcField, ComparisonOperator.Equals, true);

      var selectedEnergyAggregationScenarioIDs = (HmIDCollection) ((ISelectableManager)energyAggregationScenariosFieldListManager).SelectElementIDs(new SortContextCollection(), filterContextCollection);

      var activeScenarioIDs = new HmIDCollection(selectedEnergyAggregationScenarioIDs.Count);

      for (int i = 0; i < selectedEnergyAggregationScenarioIDs.Count; i++)
      {
        // Maps each selected row to the scenario it names.
        var scenarioID = (int)scenarioIDField.GetValue(selectedEnergyAggregationScenarioIDs[i]);
        activeScenarioIDs.Add(scenarioID);
      }

      return activeScenarioIDs;
    }

    private IDictionary<int, int[]> BuildScenarioTimesMap()
    {
      IDictionary<int, int[]> tmpScenarioTimesMap = new Dictionary<int, int[]>(ActiveScenarioIds.Count);

      for (int i = 0; i < ActiveScenarioIds.Count; i++)
      {
        var scenario = (ScenarioBase)DomainDataSet.ScenarioManager.Element(ActiveScenarioIds[i]);
        // Time steps are requested in seconds and sorted ascending, so each scenario's first entry
        // is its earliest time and its last entry is the latest.
        var scenarioTimes = scenario.ResultManager("EpaNetEngine").TimeSteps(TimeUnit.Seconds);
        Array.Sort(scenarioTimes);

        int[] intScenarioTimes = new int[scenarioTimes.Length];

        for (int j = 0; j < scenarioTimes.Length; j++)
        {
          // Convert.ToInt32 rounds a fractional second to the nearest integer, with ties to even,
          // and throws OverflowException beyond the int range.
          intScenarioTimes[j] = Convert.ToInt32(scenarioTimes[j]);
        }

        // Dictionary.Add throws ArgumentException if the same scenario ID appears twice among the
        // active IDs.
        tmpScenarioTimesMap.Add(scenario.Id, intScenarioTimes);
      }

      return tmpScenarioTimesMap;
    }

    private IDictionary<int, StartTimeBaseDatePair> BuildAnalysisStartTimeAndBaseDateMap()
    {
      var calculationOptionsManager = DomainDataSet.ScenarioManager.CalculationOptionsManager("EpaNetEngine");

      var analysisStartTimeField = calculationOptionsManager.CalculationOptionsField("EpaNetEngine_AnalysisStartTime");
      var baseDateField = calculationOptionsManager.CalculationOptionsField("EpaNetEngine_BaseDate");

      IDictionary<int, StartTimeBaseDatePair> tmpAnalysisStartTimeAndBaseDateMap =
          new Dictionary<int, StartTimeBaseDatePair>(ActiveScenarioIds.Count);

      for (int i = 0; i < ActiveScenarioIds.Count; i++)
      {
        var scenario = (ScenarioBase)DomainDataSet.ScenarioManager.Element(ActiveScenarioIds[i]);

        var calculationOptionsID = scenario.CalculationOptionsID("EpaNetEngine");

        var analysisStartTime = (DateTime)analysisStartTimeField.GetValue(calculationOptionsID);
        // Keeps only the time of day, as seconds since midnight: 06:30:15 gives 6×3600 + 30×60 +
        // 15 = 23415. The date part is carried separately by the base date.
        int startTime = analysisStartTime.Hour * 3600 + analysisStartTime.Minute * 60 + analysisStartTime.Second;

        var baseDate = (DateTime)baseDateField.GetValue(calculationOptionsID);

        var startTimeAndBaseDatePair = new StartTimeBaseDatePair(startTime, baseDate);

        tmpAnalysisStartTimeAndBaseDateMap.Add(scenario.Id, startTimeAndBaseDatePair);
      }

      return tmpAnalysisStartTimeAndBaseDateMap;
    }

    #endregion

    #region Properties

    public IDictionary<int, int[]> ScenarioTimesMap
    {
      get
      {
        if (m_scenarioTimesMap == null)
        {
          m_scenarioTimesMap = BuildScenarioTimesMap();
        }

        return m_scenarioTimesMap;
      }
    }

    public IDictionary<int, StartTimeBaseDatePair> AnalysisStartTimeAndBaseDateMap
    {
      get
      {
        if (m_analysisStartTimeAndBaseDateMap == null)
        {
          m_analysisStartTimeAndBaseDateMap = BuildAnalysisStartTimeAndBaseDateMap();
        }

        return m_analysisStartTimeAndBaseDateMap;
      }
    }

    private IDomainDataSet DomainDataSet
    {
      get
      {
        return m_domainDataSet;
      }
    }

    private int EnergyAggregationStudyID
    {
      get
      {
        return m_energyAggregationStudyID;
      }
    }

    /// <summary>
    /// Computed once from the study's rows at first access; both maps are built from this list.
    /// </summary>
    private HmIDCollection ActiveScenarioIds
    {
      get
      {
        if (m_activeScenarioIds == null)
        {
          m_activeScenarioIds = GetActiveScenarioIDs();
        }

        return m_activeScenarioIds;
      }
    }

    private IResultTimeVariantField WirePowerField
    {
      get
      {
        if (m_wirePowerField == null)
        {
          m_wirePowerField = (IResultTimeVariantField)DomainDataSet.FieldManager.ResultField("IdahoPumpEnergyCostResults_WirePower", "EnergyCostEngine", "IdahoPumpEnergyCostResults");
        }

        return m_wirePowerField;
      }
    }

    #endregion
  }

  /// <summary>
  /// Immutable pairing of a scenario's analysis start time, in seconds since midnight as built
  /// above, and its base date.
  /// </summary>
  public class StartTimeBaseDatePair
  {
    #region Fields

    private int m_startTime;

    private DateTime m_baseDate;

    #endregion

    #region Constructor

    public StartTimeBaseDatePair(int startTime, DateTime baseDate)
    {
      m_startTime = startTime;
      m_baseDate = baseDate;
    }

    #endregion

    #region Public Properties

    public int StartTime
    {
      get
      {
        return m_startTime;
      }
    }

    public DateTime BaseDate
    {
      get
      {
        return m_baseDate;
      }
    }

    #endregion
  }
}
