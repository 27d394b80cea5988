/*
 * Turns one energy aggregation study, read field by field from the numerical engine input, into an
 * EnergyAggregationRun of scenarios, power meters, tariffs, demand charges and extra costs, and
 * records validation errors and warnings along the way. Load is the only entry point, and it runs
 * fixed stages in order: run settings, scenarios, power meters, meter pricing associations, other
 * costs, then pattern checks. Each stage reads what the stage before it built, through shared
 * fields. Scenarios feed the meters, meter rows feed the associations, and both meters and pricing
 * add to the pattern list that is checked last. Many reads depend on which scenario is made active
 * on the engine input just before them.
 */
using System;
using System.Collections.Generic;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.Support.Library;
using Syrofen.Support.Support;
using Syrofen.Support.Units;
using Syrofen.Support.User;
using Syrofen.Water.EnergyAggregation.Calculations.Engine;

namespace Syrofen.Water.EnergyAggregation.Calculations.Support {
  /// <summary>
  /// Reads the study through helper methods and records problems through ValidationError and
  /// ValidationWarning, which come from the base validator. All fields hold state for a single Load
  /// call and are reset at its start.
  /// </summary>
  public class EnergyAggregationEngineLoader : EnergyAggregationValidater {
    /// <summary>
    /// Study ID given to the current Load call.
    /// </summary>
    int m_energyAggregationStudyID;
    /// <summary>
    /// Supplies scenario times, analysis start times and per-step power results that were computed
    /// before this load.
    /// </summary>
    PrerequisiteResultsAdapter m_prerequisiteResultsAdapter;
    /// <summary>
    /// Run being filled. Every scenario, association and cost is created through it.
    /// </summary>
    EnergyAggregationRun m_energyAggregationRun;
    /// <summary>
    /// Scenarios flagged for cost calculation, in collection order. LoadPowerMeters iterates this
    /// list, so it must be filled first.
    /// </summary>
    IList<EnergyManagementScenario> m_energyManagementScenarios;
    /// <summary>
    /// Keyed by the row index in the study's power meter collection, not by meter ID. Each value
    /// holds one ScenarioPowerMeter per loaded scenario. LoadPowerMeterAssociations uses the key to
    /// read that same row's pricing ID.
    /// </summary>
    IDictionary<int, IList<ScenarioPowerMeter>> m_scenarioPowerMetersMap;
    /// <summary>
    /// Builds the non-pumping energy patterns. It is created lazily and kept across loads.
    /// </summary>
    IdahoPatternCalculator m_patternCalculator;
    /// <summary>
    /// Builds the energy price patterns for Constant and Pattern tariffs. It is created lazily and
    /// kept across loads.
    /// </summary>
    EnergyPricePatternCalculator m_energyPricePatternCalculator;
    /// <summary>
    /// Patterns waiting to be checked, keyed by pattern or pricing ID. Each ID is checked once,
    /// however many scenarios or meters refer to it.
    /// </summary>
    IDictionary<int, IdahoPattern> m_patternValidationList;
    /// <summary>
    /// Meter IDs that have already received a conflicting-pricing warning. The value is unused, so
    /// the dictionary serves as a set.
    /// </summary>
    IDictionary<int, int> m_validatedEnergyAssignments;
    /// <summary>
    /// Set once the advanced peak charge flag cannot be read. Later pricings then take the simple
    /// peak charge path without trying the read again.
    /// </summary>
    bool m_advancedPeakSchemaMissing;

    public EnergyAggregationEngineLoader(INumericalEngineInput numericalEngineInput)
      : base(numericalEngineInput) {
    }

    public EnergyAggregationRun Load(int energyAggregationStudyID, string resultsFileName, PrerequisiteResultsAdapter prerequisiteResultsAdapter) {
      
      EnergyManagementScenarios.Clear();
      ScenarioPowerMetersMap.Clear();
      ValidationErrorUserNotifications.Clear();
      ValidationWarningUserNotifications.Clear();
      ValidatedEnergyAssignments.Clear();
      PatternValidationList.Clear();
      m_advancedPeakSchemaMissing = false;

      m_energyAggregationStudyID = energyAggregationStudyID;
      m_prerequisiteResultsAdapter = prerequisiteResultsAdapter;

      // The run must exist before LoadScenarios, because scenarios are created through
      // EnergyAggregationRun.
      m_energyAggregationRun = NewEnergyAggregationRun(energyAggregationStudyID, resultsFileName);

      LoadScenarios(energyAggregationStudyID);

      LoadPowerMeters(energyAggregationStudyID);

      LoadPowerMeterAssociations(energyAggregationStudyID);

      LoadOtherCosts(energyAggregationStudyID);

      // Runs after both LoadPowerMeters and LoadPowerMeterAssociations, because each of them adds
      // patterns to PatternValidationList.
      ValidatePatterns();

      ProcessUserNotifications(false);

      return EnergyAggregationRun;
    }


    /// <summary>
    /// Exposes the warning list that the base validator keeps. Load clears that list at its start,
    /// so it holds the warnings of the most recent load.
    /// </summary>
    public IList<IUserNotification> GetWarningUserNotifications() {
      return ValidationWarningUserNotifications;
    }

    
    EnergyAggregationRun NewEnergyAggregationRun(int energyAggregationStudyID, string resultsFileName) {
      double billingPeriod = GetDoubleValueAboveZero("EnergyAggregationStudy", "EnergyAggregationStudy_BillingPeriod", energyAggregationStudyID, MessageKeys.EnergyAggregationEngine_BillingPeriod, 67000);
      bool calculateNetPresentValue = GetBooleanValue("EnergyAggregationStudy", "EnergyAggregationStudy_CalculateNetPresentValue", energyAggregationStudyID);
      double interestRate = GetDoubleValueWithinRange("EnergyAggregationStudy", "EnergyAggregationStudy_InterestRate", energyAggregationStudyID, 0, 100, MessageKeys.EnergyAggregationEngine_InterestRate, 67014);
      int numberOfPeriods = GetInt32ValueAboveZero("EnergyAggregationStudy", "EnergyAggregationStudy_NumberOfPeriods", energyAggregationStudyID, MessageKeys.EnergyAggregationEngine_NumberOfPeriods, 67005);

      return new EnergyAggregationRun(Convert.ToInt32(billingPeriod), calculateNetPresentValue, interestRate, numberOfPeriods, resultsFileName);
    }


    /// <summary>
    /// Adds one EnergyManagementScenario for each scenario row that has the include-in-cost flag
    /// set. The percentages of the included rows must add up to 100.
    /// </summary>
    void LoadScenarios(int energyAggregationStudyID) {
      double percentOfBillingPeriodTotal = 0.0;
      ICollectionFieldListManager energyAggregationScenarios = GetCollection("EnergyAggregationStudy", "EAScenarios", energyAggregationStudyID);
      for (int energyAggregationScenarioIndex = 0; energyAggregationScenarioIndex < energyAggregationScenarios.Count; ++energyAggregationScenarioIndex) {
        // The unboxing casts need the stored values to be exactly bool, int and double. A null or
        // a differently boxed value throws.
        bool includeInCostCalculations = (bool)GetValueFromCollection(energyAggregationScenarios, "EAScenarios_IncludeInCostCalc", energyAggregationScenarioIndex);
        if (!includeInCostCalculations) {
          continue;
        }

        int scenarioID = (int)GetValueFromCollection(energyAggregationScenarios, "EAScenarios_ScenarioID", energyAggregationScenarioIndex);
        string scenarioLabel = GetScenarioLabel(scenarioID);
        bool useForPeakCalculations = (bool)GetValueFromCollection(energyAggregationScenarios, "EAScenarios_UseForPeak", energyAggregationScenarioIndex);

        // The percentage is stored as a fraction, so 25 becomes 0.25.
        double percentOfBillingPeriod = (double)GetValueFromCollection(energyAggregationScenarios, "EAScenarios_PercentOfBillingPeriod", energyAggregationScenarioIndex) * 0.01;

        percentOfBillingPeriodTotal += percentOfBillingPeriod;

        // Times, analysis start time and base date are looked up by scenario ID in the
        // prerequisite results, so those results are expected to cover every included scenario.
        EnergyManagementScenarios.Add(EnergyAggregationRun.NewEnergyManagementScenario(scenarioID, scenarioLabel, useForPeakCalculations, percentOfBillingPeriod, PrerequisiteResultsAdapter.ScenarioTimesMap[scenarioID], PrerequisiteResultsAdapter.AnalysisStartTimeAndBaseDateMap[scenarioID].StartTime, PrerequisiteResultsAdapter.AnalysisStartTimeAndBaseDateMap[scenarioID].BaseDate));
      }

      // With no included scenarios, the method returns early and skips the sum check, which would
      // otherwise report a second error for a total of 0.
      if (EnergyManagementScenarios.Count == 0) {
        ValidationError(energyAggregationStudyID, MessageKeys.EnergyAggregationEngine_CostIncludedScenarios, 67004);
        return;
      }

      // The sum is compared to 1 with an absolute tolerance of 0.001. For example, 60 and 40 give
      // 1.0 and pass, while 60 and 39.8 give 0.998, which is 0.002 off and fails.
      if (!MathLibrary.EqualsWithinAbsoluteTolerance(percentOfBillingPeriodTotal, 1, 1E-3)) {
        ValidationError(energyAggregationStudyID, MessageKeys.EnergyAggregationEngine_ScenarioDays, 67008);
      }
    }


    /// <summary>
    /// For each included meter row and each loaded scenario, builds a ScenarioPowerMeter with its
    /// pump elements and its non-pumping elements. Meters that have no elements are reported once
    /// each after the loop.
    /// </summary>
    void LoadPowerMeters(int energyAggregationStudyID) {
      ICollectionFieldListManager energyAggregationPowerMeters = GetCollection("EnergyAggregationStudy", "EAPowerMeters", energyAggregationStudyID);

      // Used as a set of meter IDs, so that a meter without elements gets one error instead of one
      // per scenario.
      IDictionary<int, int> noElementsMap = new Dictionary<int, int>(energyAggregationPowerMeters.Count);

      for (int energyAggregationPowerMeterIndex = 0; energyAggregationPowerMeterIndex < energyAggregationPowerMeters.Count; ++energyAggregationPowerMeterIndex) {
        bool includeInEnergyCalculations = (bool)GetValueFromCollection(energyAggregationPowerMeters, "EAPowerMeters_IncludeInEnergyCalc", energyAggregationPowerMeterIndex);
        if (!includeInEnergyCalculations) {
          continue;
        }

        int powerMeterID = (int)GetValueFromCollection(energyAggregationPowerMeters, "EAPowerMeters_PowerMeterID", energyAggregationPowerMeterIndex);
        foreach (var energyManagementScenario in EnergyManagementScenarios) {
          // The meter's element collections are read after this call, so they reflect the scenario
          // being processed.
          NumericalEngineInput.SetActiveScenario(energyManagementScenario.ElementID, null);

          ScenarioPowerMeter scenarioPowerMeter = energyManagementScenario.NewScenarioPowerMeter(powerMeterID, GetSupportElementLabel(powerMeterID, 203));
          // Rows that are excluded or skipped leave gaps in the keys. For example, rows 0 and 2
          // included with three scenarios give keys 0 and 2, each holding three meters.
          if (!ScenarioPowerMetersMap.ContainsKey(energyAggregationPowerMeterIndex)) {
            ScenarioPowerMetersMap[energyAggregationPowerMeterIndex] = new List<ScenarioPowerMeter>();
          }
          ScenarioPowerMetersMap[energyAggregationPowerMeterIndex].Add(scenarioPowerMeter);

          ICollectionFieldListManager pumpingEnergyElements = GetCollection("PowerMeter", "EnergyElementsCollection", powerMeterID);
          for (int pumpingEnergyElementsIndex = 0; pumpingEnergyElementsIndex < pumpingEnergyElements.Count; ++pumpingEnergyElementsIndex) {
            // A pump reference that is missing or invalid produces a message and a result of zero
            // or less. That pump is then left out, while the rest of the meter is still loaded.
            int pumpID = ValidateReferencedElement(GetValueFromCollection(pumpingEnergyElements, "EnergyElementsCollection_PumpID", pumpingEnergyElementsIndex), ModelingElementType.DomainElement, powerMeterID, MessageKeys.EnergyAggregationEngine_MissingPumpID, 67020, MessageKeys.EnergyAggregationEngine_InvalidPumpID, 67021, true);
            if (pumpID <= 0) {
              continue;
            }

            string pumpLabel = GetDomainElementLabel(pumpID, 0);

            PumpEnergyUseElement pumpEnergyUseElement = scenarioPowerMeter.NewPumpEnergyUseElement(pumpID, pumpLabel);
            // Power values come from the prerequisite results for this pump in this scenario, one
            // per time step.
            pumpEnergyUseElement.SetPowerUseValues(GetPowersFor(pumpID, energyManagementScenario));
          }

          ICollectionFieldListManager nonPumpingEnergyElements = GetCollection("PowerMeter", "NonEnergyElementsCollection", powerMeterID);
          for (int nonPumpingEnergyElementIndex = 0; nonPumpingEnergyElementIndex < nonPumpingEnergyElements.Count; ++nonPumpingEnergyElementIndex) {
            string nonPumpingEnergyElementLabel = (string)GetValueFromCollection(nonPumpingEnergyElements, "NonEnergyElementsCollection_EnergyLabel", nonPumpingEnergyElementIndex);
            double nonPumpingEnergyElementBaseEnergyUse = (double)GetValueFromCollection(nonPumpingEnergyElements, "NonEnergyElementsCollection_BaseEnergyUse", nonPumpingEnergyElementIndex);
            ValidateGreaterThanZero(nonPumpingEnergyElementBaseEnergyUse, powerMeterID, MessageKeys.EnergyAggregationEngine_NonPumpBaseEnergyUse, 67015);
            object nonPumpingEnergyElementEnergyPatternIDObject = GetValueFromCollection(nonPumpingEnergyElements, "NonEnergyElementsCollection_EnergyPattern", nonPumpingEnergyElementIndex);
            int nonPumpingEnergyElementEnergyPatternID = 0;
            // A row without a pattern reference falls back to pattern ID 1.
            if (nonPumpingEnergyElementEnergyPatternIDObject != null) {
              nonPumpingEnergyElementEnergyPatternID = ValidateReferencedElement(nonPumpingEnergyElementEnergyPatternIDObject, ModelingElementType.Support, powerMeterID, MessageKeys.EnergyAggregationEngine_EnergyPatternID, 67016, MessageKeys.EnergyAggregationEngine_InvalidEnergyPatternID, 67017);
            }
            else {
              nonPumpingEnergyElementEnergyPatternID = 1;
            }

            // The pattern is fetched for each scenario. Only the first instance per ID is kept for
            // validation (see AddPatternToValidationList).
            IdahoPattern nonPumpingEnergyElementPattern = PatternCalculator.GetIdahoPattern(nonPumpingEnergyElementEnergyPatternID);
            AddPatternToValidationList(nonPumpingEnergyElementEnergyPatternID, nonPumpingEnergyElementPattern);

            scenarioPowerMeter.NewNonPumpingEnergyUseElement(nonPumpingEnergyElementPattern, nonPumpingEnergyElementBaseEnergyUse, nonPumpingEnergyElementIndex, nonPumpingEnergyElementLabel);
          }

          // This is tested once per scenario. ContainsKey stops the second and later scenarios
          // from adding the same meter again.
          if (pumpingEnergyElements.Count == 0 && nonPumpingEnergyElements.Count == 0 && !(noElementsMap.ContainsKey(powerMeterID))) {
            noElementsMap.Add(powerMeterID, 0);
          }
        }
      }

      foreach (var kvp in noElementsMap) {
        ValidationError(kvp.Key, MessageKeys.EnergyAggregationEngine_NoCostElements, 67011);
      }

      // Uses the number of meter rows that produced at least one scenario meter. It is zero when
      // no meter is included or when no scenario was loaded.
      ValidateGreaterThanZero(ScenarioPowerMetersMap.Count, energyAggregationStudyID, MessageKeys.EnergyAggregationEngine_NoEnergyPowerMeters, 67003);
    }


    /// <summary>
    /// Returns one power value per scenario time step, fetched by time index. A scenario with 25
    /// times yields indices 0 to 24.
    /// </summary>
    double[] GetPowersFor(int elementID, EnergyManagementScenario energyManagementScenario) {
      double[] powers = new double[energyManagementScenario.Times.Length];
      for (int timeIndex = 0; timeIndex < powers.Length; ++timeIndex) {
        powers[timeIndex] = PrerequisiteResultsAdapter.GetPowerFor(elementID, energyManagementScenario.ElementID, timeIndex);
      }

      return powers;
    }


    /// <summary>
    /// Gives every scenario meter a tariff built from the pricing referenced in its meter row, with
    /// demand charges added. A row with a missing or invalid pricing reference gets no
    /// associations.
    /// </summary>
    void LoadPowerMeterAssociations(int energyAggregationStudyID) {
      // Reads the same collection that LoadPowerMeters read. The map keys are row indexes into it.
      ICollectionFieldListManager energyAggregationPowerMeters = GetCollection("EnergyAggregationStudy", "EAPowerMeters", energyAggregationStudyID);
      foreach (var kvp in ScenarioPowerMetersMap) {
        int associationIndex = kvp.Key;
        IList<ScenarioPowerMeter> scenarioPowerMeters = kvp.Value;
        int energyPricingID = ValidateReferencedElement(GetValueFromCollection(energyAggregationPowerMeters, "EAPowerMeters_EnergyPricingID", associationIndex), ModelingElementType.Support, (int)GetValueFromCollection(energyAggregationPowerMeters, "EAPowerMeters_PowerMeterID", associationIndex), MessageKeys.EnergyAggregationEngine_PowerMeterMissingEnergyPricing, 67018, MessageKeys.EnergyAggregationEngine_PowerMeterInvalidEnergyPricing, 67019);
        if (energyPricingID <= 0) {
          continue;
        }

        // The tariff type is read once per meter row, but a separate tariff object is built for
        // each scenario meter, because tariffs are bound to one scenario.
        TariffType tariffType = (TariffType)GetInt32Value("EnergyPricing", "TariffType", energyPricingID);

        EnergyManagementTariffBase energyManagementTariff = null;
        foreach (var scenarioPowerMeter in scenarioPowerMeters) {
          // Runs before the tariff is built. It may change the active scenario, but it restores it
          // before returning.
          ValidateEnergyPricingAssignment(scenarioPowerMeter, energyPricingID);

          switch (tariffType) {
            case TariffType.Constant:
            case TariffType.Pattern:
              // The price pattern is computed with this meter's scenario active. Constant and
              // Pattern tariffs share this path.
              NumericalEngineInput.SetActiveScenario(scenarioPowerMeter.EnergyManagementScenario.ElementID, null);
              IdahoPattern energyPricingPattern = EnergyPricePatternCalculator.GetIdahoPattern(energyPricingID);
              AddPatternToValidationList(energyPricingID, energyPricingPattern);

              energyManagementTariff = new PatternBasedEnergyManagementTariff(scenarioPowerMeter.EnergyManagementScenario, energyPricingPattern);
              break;
            case TariffType.BlockRate:
              energyManagementTariff = NewBlockRateTariff(energyPricingID, scenarioPowerMeter);
              break;
            case TariffType.BlockRateBasedOnDemand:
              energyManagementTariff = NewBlockRateTariffBasedOnBillingDemand(energyPricingID, scenarioPowerMeter);
              break;
          }

          // Demand charges are added to the tariff just built, so they must follow the switch.
          LoadDemandCharges(energyPricingID, energyManagementTariff, scenarioPowerMeter);

          EnergyAggregationRun.NewScenarioPowerMeterAssociation(scenarioPowerMeter, energyManagementTariff);
        }
      }
    }


    /// <summary>
    /// Warns when a pump on the meter already has its own pricing that differs from the meter's
    /// pricing. A meter is added to ValidatedEnergyAssignments only after a warning, so meters with
    /// no conflict are checked again for each scenario.
    /// </summary>
    void ValidateEnergyPricingAssignment(ScenarioPowerMeter scenarioPowerMeter, int energyPricingID) {
      int powerMeterID = scenarioPowerMeter.ElementID;
      int scenarioID = scenarioPowerMeter.EnergyManagementScenario.ElementID;

      if (ValidatedEnergyAssignments.ContainsKey(powerMeterID)) {
        return;
      }

      // The caller's active scenario is saved here and restored at the end, because the pump
      // pricing has to be read under this meter's scenario.
      int originalScenarioID = NumericalEngineInput.ActiveScenario;

      NumericalEngineInput.SetActiveScenario(scenarioID, null);

      ICollectionFieldListManager pumpingEnergyElements = GetCollection("PowerMeter", "EnergyElementsCollection", powerMeterID);

      for (int pumpingEnergyElementsIndex = 0; pumpingEnergyElementsIndex < pumpingEnergyElements.Count; ++pumpingEnergyElementsIndex) {
        object pumpIDObject = GetValueFromCollection(pumpingEnergyElements, "EnergyElementsCollection_PumpID", pumpingEnergyElementsIndex);
        if (!IsValidElement(pumpIDObject, ModelingElementType.DomainElement)) {
          continue; // already warned of in LoadPowerMeters
        }
        int pumpID = (int)pumpIDObject;

        string costTypeElementName = string.Empty;
        int domainElementTypeID = NumericalEngineInput.GetDomainElementTypeID(pumpID);
        // The domain element type ID selects which cost element holds the pump's pricing. Any
        // other type ID throws.
        if (domainElementTypeID == 68) {
          costTypeElementName = "StandardPump";
        }
        else if (domainElementTypeID == 72) {
          costTypeElementName = "VariableSpeedPumpBattery";
        }
        else {
          throw new Exception("Unknown domain element type in EnergyAggregationEngineLoader::ValidateEnergyPricingAssignment()");
        }

        // A null pricing reads as 0. A value of 0, or the same ID as the meter's pricing, is not a
        // conflict. For example, with meter pricing 12, a pump with 0 or 12 passes, while a pump
        // with 15 triggers the warning.
        int pricingID = SafeGetInt32Value("EnergyCost", costTypeElementName, "EnergyCost_EnergyPricingID", pumpID);
        if (pricingID == 0 || pricingID == energyPricingID) {
          continue;
        }

        ValidatedEnergyAssignments.Add(powerMeterID, 0);
        ValidationWarning(powerMeterID, MessageKeys.EnergyAggregationEngine_ExistingEnergyPricingAssociations, 67012);

        // One conflicting pump is enough to warn about the meter, so the remaining pumps are not
        // read.
        break;
      }

      NumericalEngineInput.SetActiveScenario(originalScenarioID, null);
    }


    /// <summary>
    /// The above-range price must be greater than zero. The block points are then loaded from the
    /// BlockRateCurve collection.
    /// </summary>
    BlockRateEnergyManagementTariff NewBlockRateTariff(int energyPricingID, ScenarioPowerMeter scenarioPowerMeter) {
      double aboveRangecharge = GetDoubleValueAboveZero("EnergyPricing", "EnergyPricing_AboveRangeEnergyPrice", energyPricingID, MessageKeys.EnergyAggregationEngine_BlockRateAboveRangeCharge, 67022);

      BlockRateEnergyManagementTariff blockRateEnergyManagementTariff = new BlockRateEnergyManagementTariff(scenarioPowerMeter.EnergyManagementScenario, aboveRangecharge);

      LoadBlockRate(energyPricingID, blockRateEnergyManagementTariff, "BlockRateCurve", "BlockRateCurve_EnergyUse", "BlockRateCurve_EnergyPrice");

      return blockRateEnergyManagementTariff;
    }


    /// <summary>
    /// Same as NewBlockRateTariff, but it also needs a billing demand above zero and reads the
    /// curve from the demand-based collection. LoadBlockRate accepts the result because it is
    /// passed as a BlockRateEnergyManagementTariff.
    /// </summary>
    BlockRateEnergyManagementTariffBasedOnBillingDemand NewBlockRateTariffBasedOnBillingDemand(int energyPricingID, ScenarioPowerMeter scenarioPowerMeter) {
      double aboveRangecharge = GetDoubleValueAboveZero("EnergyPricing", "EnergyPricing_AboveRangeEnergyPrice", energyPricingID, MessageKeys.EnergyAggregationEngine_BlockRateAboveRangeCharge, 67022);
      double billingDemand = GetDoubleValueAboveZero("EnergyPricing", "EnergyPricing_BillingDemand", energyPricingID, MessageKeys.EnergyAggregationEngine_BlockRateBasedOnBillingDemandBillingDemand, 67023);

      BlockRateEnergyManagementTariffBasedOnBillingDemand blockRateEnergyManagementTariffBasedOnBillingDemand = new BlockRateEnergyManagementTariffBasedOnBillingDemand(scenarioPowerMeter.EnergyManagementScenario, aboveRangecharge, billingDemand);

      LoadBlockRate(energyPricingID, blockRateEnergyManagementTariffBasedOnBillingDemand, "BlockRateBasedOnDemandCurve", "BlockRateBasedOnDemandCurve_EnergyUsePerDemand", "BlockRateBasedOnDemandCurve_EnergyPrice");

      return blockRateEnergyManagementTariffBasedOnBillingDemand;
    }


    /// <summary>
    /// Adds each curve row as a block rate point. The energy use values must rise strictly from row
    /// to row, and prices must not be negative.
    /// </summary>
    void LoadBlockRate(int energyPricingID, BlockRateEnergyManagementTariff blockRateEnergyManagementTariff, string blockRateCollectionFieldName, string energyUseFieldName, string energyPriceFieldName) {
      double previousEnergyUse = 0;

      ICollectionFieldListManager blockRateCurve = GetCollection("EnergyPricing", blockRateCollectionFieldName, energyPricingID);
      // An empty curve is reported, and the loop below then adds no points.
      if (blockRateCurve.Count == 0) {
        ValidationError(energyPricingID, MessageKeys.EnergyAggregationEngine_BlockRateMissingBlockRateCurve, 67025);
      }

      for (int blockRateCurveIndex = 0; blockRateCurveIndex < blockRateCurve.Count; ++blockRateCurveIndex) {
        double energyUse = (double)GetValueFromCollection(blockRateCurve, energyUseFieldName, blockRateCurveIndex);

        // Each row is compared with the row before it, so 100, 200, 200 flags the third row and
        // 100, 50 flags the second. A flagged point is still added.
        if (blockRateCurveIndex > 0 && energyUse <= previousEnergyUse) {
          ValidationError(energyPricingID, MessageKeys.EnergyAggregationEngine_BlockRateEnergyPoints, 67024);
        }

        previousEnergyUse = energyUse;

        double energyCost = (double)GetValueFromCollection(blockRateCurve, energyPriceFieldName, blockRateCurveIndex);
        if (energyCost < 0) {
          ValidationError(energyPricingID, MessageKeys.EnergyAggregationEngine_NegativeEnergyPriceValue, 67013);
        }

        blockRateEnergyManagementTariff.AddBlockRatePoint(energyUse, energyCost);
      }
    }

    
    /// <summary>
    /// Adds no demand charge when the pricing has none. Otherwise it adds either one charge
    /// spanning the whole scenario or the advanced clock-time or simulation-time charges.
    /// </summary>
    void LoadDemandCharges(int energyPricingID, EnergyManagementTariffBase energyManagementTariff, ScenarioPowerMeter scenarioPowerMeter) {
      bool includePeakDemandCharge = GetBooleanValue("EnergyPricing", "EnergyPricing_IncludePeakDemandCharge", energyPricingID);
      if (!includePeakDemandCharge) {
        return;
      }

      if (!GetShouldLoadAdvancedPeakDemandCharges(energyPricingID)) {
        // The simple path covers the scenario from its first time step to its last. Times of 0,
        // 3600 and 7200 give a charge from 0 to 7200.
        int peakEnergyManagementScenarioStartTime = scenarioPowerMeter.EnergyManagementScenario.Times[0];
        int peakEnergyManagementScenarioEndTime = scenarioPowerMeter.EnergyManagementScenario.Times[scenarioPowerMeter.EnergyManagementScenario.Times.Length - 1];

        double peakDemandCharge = GetDoubleValueAboveZero("EnergyPricing", "EnergyPricing_PeakDemandCharge", energyPricingID, MessageKeys.EnergyAggregationEngine_PeakDemandCharge, 67026);
        energyManagementTariff.AddPeakDemandCharge(peakDemandCharge, peakEnergyManagementScenarioStartTime, peakEnergyManagementScenarioEndTime);
        return;
      }

      PeakChargeType peakChargeType = (PeakChargeType)GetInt32Value("EnergyPricing", "PeakChargeType", energyPricingID);
      // Peak charge types without a case here add no charges, but the overlap and range checks
      // below still run.
      switch (peakChargeType) {
        case PeakChargeType.ClockTime:
          LoadClockTimePeakCharges(energyPricingID, energyManagementTariff, scenarioPowerMeter);
          break;
        case PeakChargeType.SimulationTimeFromStart:
          LoadSimulationTimePeakCharges(energyPricingID, energyManagementTariff, scenarioPowerMeter);
          break;
      }

      // Overlap and range problems are reported as warnings only, so the tariff keeps its charges.
      if (!energyManagementTariff.ValidatePeakChargeOverlap()) {
        ValidationWarning(energyPricingID, MessageKeys.EnergyAggregationEngine_PeakChargeOverlap, 67032);
      }
      if (!energyManagementTariff.ValidateWithinScenarioRange()) {
        ValidationWarning(energyPricingID, MessageKeys.EnergyAggregationEngine_PeakChargeRange, 67033);
      }
    }


    /// <summary>
    /// Clock-time charges are passed with the scenario's analysis start time and time span, so the
    /// tariff can place each clock window within the scenario.
    /// </summary>
    void LoadClockTimePeakCharges(int energyPricingID, EnergyManagementTariffBase energyManagementTariff, ScenarioPowerMeter scenarioPowerMeter) {
      int peakEnergyManagementScenarioStartTime = scenarioPowerMeter.EnergyManagementScenario.Times[0];
      int peakEnergyManagementScenarioEndTime = scenarioPowerMeter.EnergyManagementScenario.Times[scenarioPowerMeter.EnergyManagementScenario.Times.Length - 1];
      // The span is the last time step minus the first. Times from 0 to 86400 give 86400.
      int peakEnergyManagementScenarioDuration = peakEnergyManagementScenarioEndTime - peakEnergyManagementScenarioStartTime;
      int peakEnergyManagementScenarioAnalysisStart = scenarioPowerMeter.EnergyManagementScenario.AnalysisStartTime;

      ICollectionFieldListManager clockTimePeakCharges = GetCollection("EnergyPricing", "ClockTimePeakCharges", energyPricingID);
      // Missing charges raise only a warning. The tariff is then left without peak charges.
      if (clockTimePeakCharges.Count == 0) {
        ValidationWarning(energyPricingID, MessageKeys.EnergyAggregationEngine_MissingPeakCharges, 67035);
      }

      for (int clockTimePeakChargeIndex = 0; clockTimePeakChargeIndex < clockTimePeakCharges.Count; ++clockTimePeakChargeIndex) {
        DateTime startTime = (DateTime)GetValueFromCollection(clockTimePeakCharges, "ClockTimePeakCharges_StartTime", clockTimePeakChargeIndex);
        DateTime endTime = (DateTime)GetValueFromCollection(clockTimePeakCharges, "ClockTimePeakCharges_EndTime", clockTimePeakChargeIndex);
        double peakDemandCharge = (double)GetValueFromCollection(clockTimePeakCharges, "ClockTimePeakCharges_PeakDemandCharge", clockTimePeakChargeIndex);

        energyManagementTariff.AddClockTimePeakDemandCharge(peakDemandCharge, startTime, endTime, peakEnergyManagementScenarioAnalysisStart, peakEnergyManagementScenarioDuration);
      }
    }


    /// <summary>
    /// Rows whose end comes before their start are skipped with a warning. A start equal to the end
    /// is accepted.
    /// </summary>
    void LoadSimulationTimePeakCharges(int energyPricingID, EnergyManagementTariffBase energyManagementTariff, ScenarioPowerMeter scenarioPowerMeter) {
      ICollectionFieldListManager simulationTimePeakCharges = GetCollection("EnergyPricing", "SimulationTimePeakCharges", energyPricingID);
      if (simulationTimePeakCharges.Count == 0) {
        ValidationWarning(energyPricingID, MessageKeys.EnergyAggregationEngine_MissingPeakCharges, 67035);
      }

      for (int simulationTimePeakChargeIndex = 0; simulationTimePeakChargeIndex < simulationTimePeakCharges.Count; ++simulationTimePeakChargeIndex) {
        double startTimeFromStart = (double)GetValueFromCollection(simulationTimePeakCharges, "SimulationTimePeakCharges_StartTimeFromStart", simulationTimePeakChargeIndex);
        double endTimeFromStart = (double)GetValueFromCollection(simulationTimePeakCharges, "SimulationTimePeakCharges_EndTimeFromStart", simulationTimePeakChargeIndex);
        double peakDemandCharge = (double)GetValueFromCollection(simulationTimePeakCharges, "SimulationTimePeakCharges_PeakDemandCharge", simulationTimePeakChargeIndex);

        if (endTimeFromStart < startTimeFromStart) {
          ValidationWarning(energyPricingID, MessageKeys.EnergyAggregationEngine_InvalidPeakCharge, 67034);
          continue;
        }

        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes 2 and
        // 3.5 becomes 4.
        energyManagementTariff.AddPeakDemandCharge(peakDemandCharge, Convert.ToInt32(startTimeFromStart), Convert.ToInt32(endTimeFromStart));
      }
    }


    bool GetShouldLoadAdvancedPeakDemandCharges(int energyPricingID) {
      if (AdvancedPeakSchemaMissing) { //Already checked once, don't check anymore
        return false;
      }

      bool useAdvancedPeakCharges = false;
      try {
        useAdvancedPeakCharges = GetBooleanValue("EnergyPricing", "EnergyPricing_UseAdvancedPeakCharges", energyPricingID);
      }
      catch {
        useAdvancedPeakCharges = false;
        m_advancedPeakSchemaMissing = true;
      }

      return useAdvancedPeakCharges;
    }
    

    /// <summary>
    /// Each row becomes a lump sum cost or a percentage cost, depending on its cost type.
    /// </summary>
    void LoadOtherCosts(int energyAggregationStudyID) {
      ICollectionFieldListManager miscellaneousCosts = GetCollection("EnergyAggregationStudy", "EAMiscCosts", energyAggregationStudyID);
      for (int miscellaneousCostIndex = 0; miscellaneousCostIndex < miscellaneousCosts.Count; ++miscellaneousCostIndex) {
        string label = (string)GetValueFromCollection(miscellaneousCosts, "EAMiscCosts_Label", miscellaneousCostIndex);
        double factor = (double)GetValueFromCollection(miscellaneousCosts, "EAMiscCosts_Factor", miscellaneousCostIndex);
        int costType = (int)GetValueFromCollection(miscellaneousCosts, "CostType", miscellaneousCostIndex);

        const int lumpSumCostTypeUdfListItemID = 0; // "Lump Sum"
        // Lump sum factors are passed unchanged and are not range checked.
        if (costType == lumpSumCostTypeUdfListItemID) {
          EnergyAggregationRun.NewLumpSumCost(label, factor);

          continue;
        }

        // Factors outside 0 to 100 raise warnings but are still added. For example, 15 is added as
        // 0.15 and 120 as 1.2.
        if (factor < 0) {
          ValidationWarning(energyAggregationStudyID, MessageKeys.EnergyAggregationEngine_MiscellaneousPercentCostFactorBelow0, 67009);
        }
        if (factor > 100) {
          ValidationWarning(energyAggregationStudyID, MessageKeys.EnergyAggregationEngine_MiscellaneousPercentCostFactorAbove100, 67010);
        }

        EnergyAggregationRun.NewPercentTotalCost(label, factor * 0.01);
      }
    }


    /// <summary>
    /// The first pattern added under an ID is kept and later ones are ignored. Non-pumping pattern
    /// IDs and energy pricing IDs share this one key space.
    /// </summary>
    void AddPatternToValidationList(int patternID, IdahoPattern idahoPattern) {
      if (PatternValidationList.ContainsKey(patternID)) {
        return;
      }

      PatternValidationList.Add(patternID, idahoPattern);
    }


    /// <summary>
    /// Each stored pattern is checked once. Any message is recorded against the ID it was stored
    /// under.
    /// </summary>
    void ValidatePatterns() {
      foreach (var kvp in PatternValidationList) {
        ValidateIdahoPattern(kvp.Value, kvp.Key);
      }
    }


    void ValidateIdahoPattern(IdahoPattern idahoPattern, int ownerElementID) {
      // Failure types without a case here, including a valid result, record nothing.
      switch (idahoPattern.GetIsValid()) {
        case IdahoPatternValidationFailureType.InvalidPoints:
          ValidationError(ownerElementID, MessageKeys.EnergyAggregationEngine_InvalidPattern, 67027);
          break;
        case IdahoPatternValidationFailureType.NoPattern:
          ValidationError(ownerElementID, MessageKeys.EnergyAggregationEngine_MissingPattern, 67028);
          break;
        case IdahoPatternValidationFailureType.NoPoints:
          ValidationError(ownerElementID, MessageKeys.EnergyAggregationEngine_MissingPatternPoints, 67029);
          break;
        case IdahoPatternValidationFailureType.NotEnoughPoints:
          ValidationError(ownerElementID, MessageKeys.EnergyAggregationEngine_MinimumPatternPoints, 67030);
          break;
        case IdahoPatternValidationFailureType.NotPeriodicAndStartsAfterEndTime:
          ValidationError(ownerElementID, MessageKeys.EnergyAggregationEngine_PeriodicPatternEndTime, 67031);
          break;
      }
    }


    #region Utility functions

    /// <summary>
    /// The unboxing cast needs a boxed double. A boxed int or a null throws.
    /// </summary>
    double GetDoubleValue(string supportElementName, string fieldName, int supportElementID) {
      return (double)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementID);
    }


    /// <summary>
    /// Same as the overload above, but the unit index is passed to the engine input with the
    /// request.
    /// </summary>
    double GetDoubleValue(string supportElementName, string fieldName, int supportElementID, UnitConversionManager.UnitIndex unitIndex) {
      return (double)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementID, unitIndex);
    }


    /// <summary>
    /// Returns the value read after passing it to the greater-than-zero check along with the
    /// message key and its map ID.
    /// </summary>
    double GetDoubleValueAboveZero(string supportElementName, string fieldName, int supportElementID, MessageKeys errorMessageKey, int errorMessageKeyMapID) {
      double value = GetDoubleValue(supportElementName, fieldName, supportElementID);
      ValidateGreaterThanZero(value, supportElementID, errorMessageKey, errorMessageKeyMapID);
      return value;
    }


    double GetDoubleValueAboveZero(string supportElementName, string fieldName, int supportElementID, UnitConversionManager.UnitIndex unitIndex, MessageKeys errorMessageKey, int errorMessageKeyMapID) {
      double value = GetDoubleValue(supportElementName, fieldName, supportElementID, unitIndex);
      ValidateGreaterThanZero(value, supportElementID, errorMessageKey, errorMessageKeyMapID);
      return value;
    }


    /// <summary>
    /// The minimum and maximum are passed to ValidateWithinRange together with the value read.
    /// </summary>
    double GetDoubleValueWithinRange(string supportElementName, string fieldName, int supportElementID, double minimumValue, double maximumValue, MessageKeys errorMessageKey, int errorMessageKeyMapID) {
      double value = GetDoubleValue(supportElementName, fieldName, supportElementID);
      ValidateWithinRange(value, minimumValue, maximumValue, supportElementID, errorMessageKey, errorMessageKeyMapID);
      return value;
    }


    double GetDoubleValueWithinRange(string supportElementName, string fieldName, int supportElementID, double minimumValue, double maximumValue, UnitConversionManager.UnitIndex unitIndex, MessageKeys errorMessageKey, int errorMessageKeyMapID) {
      double value = GetDoubleValue(supportElementName, fieldName, supportElementID, unitIndex);
      ValidateWithinRange(value, minimumValue, maximumValue, supportElementID, errorMessageKey, errorMessageKeyMapID);
      return value;
    }


    int GetInt32Value(string supportElementName, string fieldName, int supportElementID) {
      return (int)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementID);
    }


    /// <summary>
    /// A null field reads as 0, which callers can test for instead of catching a failed cast.
    /// </summary>
    int SafeGetInt32Value(string supportElementName, string fieldName, int supportElementID) {
      object value = NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementID);
      return value == null ? 0 : (int)value;
    }

    /// <summary>
    /// Reads a domain element field by alternative and element type names. A null reads as 0, as in
    /// the overload above.
    /// </summary>
    int SafeGetInt32Value(string alternativeTypeName, string domainElementTypeName, string fieldName, int domainElementID) {
      object value = NumericalEngineInput.GetDomainElementValue(alternativeTypeName, domainElementTypeName, fieldName, domainElementID);
      return value == null ? 0 : (int)value;
    }

    /// <summary>
    /// Integer form of GetDoubleValueAboveZero.
    /// </summary>
    int GetInt32ValueAboveZero(string supportElementName, string fieldName, int supportElementID, MessageKeys errorMessageKey, int errorMessageKeyMapID) {
      int value = GetInt32Value(supportElementName, fieldName, supportElementID);
      ValidateGreaterThanZero(value, supportElementID, errorMessageKey, errorMessageKeyMapID);
      return value;
    }


    int GetInt32ValueWithinRange(string supportElementName, string fieldName, int supportElementID, int minimumValue, int maximumValue, MessageKeys errorMessageKey, int errorMessageKeyMapID) {
      int value = GetInt32Value(supportElementName, fieldName, supportElementID);
      ValidateWithinRange(value, minimumValue, maximumValue, supportElementID, errorMessageKey, errorMessageKeyMapID);
      return value;
    }


    /// <summary>
    /// The unboxing cast throws if the field is null or not a bool.
    /// GetShouldLoadAdvancedPeakDemandCharges catches that case.
    /// </summary>
    bool GetBooleanValue(string supportElementName, string fieldName, int supportElementID) {
      return (bool)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementID);
    }


    /// <summary>
    /// Collection-valued fields come back from the engine input as objects, so they are cast to the
    /// collection manager here.
    /// </summary>
    ICollectionFieldListManager GetCollection(string supportElementName, string fieldName, int supportElementID) {
      return (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementID);
    }


    /// <summary>
    /// Looks up the field by name and then reads the row at the given index.
    /// </summary>
    object GetValueFromCollection(ICollectionFieldListManager collection, string fieldName, int index) {
      return collection.Field(fieldName).GetValue(index);
    }


    /// <summary>
    /// Reads the raw reference stored at the given row and hands it, with both message keys and
    /// their map IDs, to ValidateReferencedElement, whose result is returned.
    /// </summary>
    int GetReferencedValueFromCollection(ICollectionFieldListManager collection, string fieldName, int index, ModelingElementType modelingElementType, int ownerElementId, MessageKeys invalidMessageKey, int invalidMessageKeyMapId, MessageKeys undefinedMessageKey, int undefinedMessageKeyMapID) {
      IField field = collection.Field(fieldName);
      object referencedElementIdObject = field.GetValue(index);

      return ValidateReferencedElement(referencedElementIdObject, modelingElementType, ownerElementId, invalidMessageKey, invalidMessageKeyMapId, undefinedMessageKey, undefinedMessageKeyMapID);
    }


    string GetDomainElementLabel(int elementID, int domainElementTypeID) {
      return (string)NumericalEngineInput.GetModelingElementFieldValue("Label", ModelingElementType.DomainElement, domainElementTypeID, elementID);
    }


    string GetSupportElementLabel(int elementID, int supportElementTypeId) {
      return (string)NumericalEngineInput.GetModelingElementFieldValue("Label", ModelingElementType.Support, supportElementTypeId, elementID);
    }


    /// <summary>
    /// Scenario labels are read with type ID 0.
    /// </summary>
    string GetScenarioLabel(int elementID) {
      return (string)NumericalEngineInput.GetModelingElementFieldValue("Label", ModelingElementType.Scenario, 0, elementID);
    }

    #endregion

    #region Properties

    int EnergyAggregationStudyID {
      get { return m_energyAggregationStudyID; }
    }

    PrerequisiteResultsAdapter PrerequisiteResultsAdapter {
      get { return m_prerequisiteResultsAdapter; }
    }

    EnergyAggregationRun EnergyAggregationRun {
      get { return m_energyAggregationRun; }
    }

    /// <summary>
    /// Created lazily, so the Clear calls at the start of Load are safe on the first call.
    /// </summary>
    IList<EnergyManagementScenario> EnergyManagementScenarios {
      get {
        if (m_energyManagementScenarios == null) {
          m_energyManagementScenarios = new List<EnergyManagementScenario>();
        }
        return m_energyManagementScenarios;
      }
    }

    IDictionary<int, IList<ScenarioPowerMeter>> ScenarioPowerMetersMap {
      get {
        if (m_scenarioPowerMetersMap == null) {
          m_scenarioPowerMetersMap = new Dictionary<int, IList<ScenarioPowerMeter>>();
        }
        return m_scenarioPowerMetersMap;
      }
    }


    /// <summary>
    /// Built on the engine input and reused. The patterns it returns depend on the scenario made
    /// active just before each call.
    /// </summary>
    IdahoPatternCalculator PatternCalculator {
      get {
        if (m_patternCalculator == null) {
          m_patternCalculator = new IdahoPatternCalculator(NumericalEngineInput);
        }
        return m_patternCalculator;
      }
    }


    EnergyPricePatternCalculator EnergyPricePatternCalculator {
      get {
        if (m_energyPricePatternCalculator == null) {
          m_energyPricePatternCalculator = new EnergyPricePatternCalculator(NumericalEngineInput);
        }
        return m_energyPricePatternCalculator;
      }
    }


    /// <summary>
    /// Created lazily, like the other collections, so Load can clear it on its first call.
    /// </summary>
    IDictionary<int, IdahoPattern> PatternValidationList {
      get {
        if (m_patternValidationList == null) {
          m_patternValidationList = new Dictionary<int, IdahoPattern>();
        }
        return m_patternValidationList;
      }
    }


    IDictionary<int, int> ValidatedEnergyAssignments {
      get {
        if (m_validatedEnergyAssignments == null) {
          m_validatedEnergyAssignments = new Dictionary<int, int>();
        }
        return m_validatedEnergyAssignments;
      }
    }


    /// <summary>
    /// Read-only view of the flag. Only GetShouldLoadAdvancedPeakDemandCharges sets it, and Load
    /// resets it.
    /// </summary>
    bool AdvancedPeakSchemaMissing {
      get { return m_advancedPeakSchemaMissing; }
    }
    #endregion
  }
}
