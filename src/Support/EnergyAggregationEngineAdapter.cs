/*
 * Runs an energy aggregation study for one study element, first making sure each included scenario
 * has the hydraulic (EPANET) and energy cost results it needs, then loading the aggregation
 * engine, running it and saving its results. DoPreCalculation either runs the two prerequisite
 * engines or checks that their results already exist, and records validation errors in lists kept
 * by the base class. Those notifications are processed once after pre-calculation, and again with
 * a true flag after saving. The pre-calculation must come before loading, because the loader reads
 * prerequisite results through PrerequisiteResultsAdapter.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Support
{
    using Syrofen.Calculations.Support;
    using Syrofen.Domain;
    using Syrofen.Domain.ModelingObjects;
    using Syrofen.Support.User;

    public class EnergyAggregationEngineAdapter : EnergyAggregationValidater
    {
        public EnergyAggregationEngineAdapter(INumericalEngineInput numericalEngineInput)
            : base(numericalEngineInput)
        {
        }

        public void Run(IDomainDataSet domainDataSet, IModelingElement energyAggregationElement, string outputFileName)
        {
            // Both lists are cleared so that notifications from an earlier run on this instance
            // don't appear in this run.
            ValidationErrorUserNotifications.Clear();
            ValidationWarningUserNotifications.Clear();

            this.DoPreCalculation(domainDataSet, energyAggregationElement.Id);
            // Handles the errors collected by the prerequisite checks and engine runs before the
            // aggregation engine is loaded.
            ProcessUserNotifications(false);

            EnergyAggregationEngineLoader engineLoader = new EnergyAggregationEngineLoader(this.NumericalEngineInput);
            Engine.EnergyAggregationRun energyAggregationRun = engineLoader.Load(energyAggregationElement.Id, outputFileName, new PrerequisiteResultsAdapter(domainDataSet, energyAggregationElement.Id));
            // Loader warnings are added to the shared warning list so that the final
            // ProcessUserNotifications(true) handles them together with the rest.
            CarryOverWarningUserNotifications(engineLoader);

            energyAggregationRun.SaveResults();
            ProcessUserNotifications(true);
        }

        /// <summary>
        /// Makes two passes over the study's EAScenarios rows. The first pass validates each row
        /// and runs EPANET, and the second runs the energy cost engine. Because of this order, a
        /// HydraulicsAndEnergy row gets fresh EPANET results before the energy cost engine is run
        /// for it.
        /// </summary>
        private void DoPreCalculation(IDomainDataSet domainDataSet, int energyAggregationStudyID)
        {
            INumericalEngine epanetEngine = domainDataSet.NumericalEngine("EpaNetEngine");
            INumericalEngine energyCostEngine = domainDataSet.NumericalEngine("EnergyCostEngine");

            // The result is a row list, and each field value is read by row index.
            ICollectionFieldListManager eaScenarios = (ICollectionFieldListManager)domainDataSet.SupportElementManager((int)StudyType.EnergyAggregation).SupportElementField("EAScenarios").GetValue(energyAggregationStudyID);

            ModelingElementCollection epanetScenarioCollection = new ModelingElementCollection(eaScenarios.Count);
            for (int eaScenarioIndex = 0; eaScenarioIndex < eaScenarios.Count; ++eaScenarioIndex)
            {
                // Rows that are not flagged for the cost calculation are skipped in both passes
                // and are never validated.
                if ((bool)eaScenarios.Field("EAScenarios_IncludeInCostCalc").GetValue(eaScenarioIndex))
                {
                    // ScenarioID
                    int scenarioID = (int)eaScenarios.Field("EAScenarios_ScenarioID").GetValue(eaScenarioIndex);
                    if (!domainDataSet.Exists(scenarioID))
                    {
                        // The error is reported against the study, because the scenario ID no
                        // longer resolves. The continue skips the remaining checks for this row.
                        ValidationError(energyAggregationStudyID, MessageKeys.EnergyAggregation_Validate_InvalidScenario_Error, 67001); // scenario no longer exists in project
                        continue;
                    }

                    // Time Analysis Type
                    IScenario scenario = domainDataSet.ScenarioManager.Element(scenarioID);
                    int epanetCalculationOptionsID = scenario.CalculationOptionsID("EpaNetEngine");
                    // A non-extended time analysis records an error, but the row is still
                    // processed, so EPANET may still be queued for it.
                    if ((int)domainDataSet.ScenarioManager.CalculationOptionsManager("EpaNetEngine").CalculationOptionsField("TimeAnalysisType").GetValue(epanetCalculationOptionsID) != (int)TimeAnalysisType.Extended)
                    {
                        ValidationError(scenarioID, MessageKeys.EnergyAggregation_Validate_TimeAnalysisType_Error, 67006); // Time analysis must use simple time extended
                    }

                    // EPANET final results must be available
                    int computeType = (int)eaScenarios.Field("ComputeType").GetValue(eaScenarioIndex);
                    // HydraulicsAndEnergy rows are queued for a new EPANET run. Every other
                    // compute type uses existing EPANET results, and an error is recorded if there
                    // are none.
                    if (computeType == (int)EAComputeType.HydraulicsAndEnergy)
                    {
                        epanetScenarioCollection.Add(domainDataSet.ScenarioManager.Element(scenarioID));
                    }
                    else if (!epanetEngine.ResultDataConnection.HasResults(scenarioID))
                    {
                        ValidationError(scenarioID, MessageKeys.EnergyAggregation_Validate_CheckEPANET_Error, 67007); // EPANET has not been run
                    }
                }
            }
            if (epanetScenarioCollection.Count > 0)
            {
                try
                {
                    // Only EngineFatalErrorException is caught here, and its notifications become
                    // validation errors. Any other exception leaves Run.
                    epanetEngine.Run(epanetScenarioCollection);
                }
                catch (EngineFatalErrorException exception)
                {
                    foreach (IUserNotification userNotification in exception.UserNotifications)
                    {
                        ValidationErrorUserNotifications.Add(userNotification);
                    }
                }
            }

            ModelingElementCollection energyCostScenarioCollection = new ModelingElementCollection(eaScenarios.Count);
            for (int eaScenarioIndex = 0; eaScenarioIndex < eaScenarios.Count; ++eaScenarioIndex)
            {
                if ((bool)eaScenarios.Field("EAScenarios_IncludeInCostCalc").GetValue(eaScenarioIndex))
                {
                    int scenarioID = (int)eaScenarios.Field("EAScenarios_ScenarioID").GetValue(eaScenarioIndex);
                    // Missing scenarios were already reported in the first pass, so here they are
                    // skipped without a second error.
                    if (!domainDataSet.Exists(scenarioID))
                    {
                        continue;
                    }

                    // EnergyCost results must be available
                    int computeType = (int)eaScenarios.Field("ComputeType").GetValue(eaScenarioIndex);
                    // Any compute type other than None queues an energy cost run. For example, a
                    // HydraulicsAndEnergy row runs EPANET in the first pass and the energy cost
                    // engine here. A None row must already have energy cost results.
                    if (computeType != (int)EAComputeType.None)
                    {
                        energyCostScenarioCollection.Add(domainDataSet.ScenarioManager.Element(scenarioID));
                    }
                    else if (!energyCostEngine.ResultDataConnection.HasResults(scenarioID))
                    {
                        ValidationError(scenarioID, MessageKeys.EnergyAggregation_Validate_CheckEnergyCost_Error, 67002); // EnergyCost has not been run
                    }
                }
            }
            if (energyCostScenarioCollection.Count > 0)
            {
                try
                {
                    // Unlike the EPANET run, this run also catches EngineWarningsException and
                    // drops those warnings.
                    energyCostEngine.Run(energyCostScenarioCollection);
                }
                catch (EngineFatalErrorException exception)
                {
                    foreach (IUserNotification userNotification in exception.UserNotifications)
                    {
                        ValidationErrorUserNotifications.Add(userNotification);
                    }
                }
                catch (EngineWarningsException)
                {
                    // EnergyCost has it's own warnings that calcing EnergyAggregation shouldn't worry about
                }
            }
        }

        /// <summary>
        /// Copies each warning from the loader into ValidationWarningUserNotifications.
        /// </summary>
        private void CarryOverWarningUserNotifications(EnergyAggregationEngineLoader energyAggregationEngineLoader)
        {
            foreach (IUserNotification userNotification in energyAggregationEngineLoader.GetWarningUserNotifications())
            {
                ValidationWarningUserNotifications.Add(userNotification);
            }
        }
    }
}
