/*
 * Collects the scenarios, meter-tariff associations and extra cost items of one aggregation run
 * and writes their results to a binary file. NewEnergyManagementScenario passes this run to each
 * scenario it creates, so the scenario can read the billing period and report its meters back
 * through OnPowerMeterAdded. The other New methods add associations and extra costs. SaveResults
 * writes a header, each section in a fixed order and a footer to a temporary file, then copies
 * that file over the results file. The power meter summary step sets TotalCostPerAnnum, which
 * percent-of-total costs read when their section is written, so the section order matters.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class EnergyAggregationRun
    {
        #region Fields (11) 

        private IList<EnergyManagementScenario> m_energyManagementScenarios;
        private IList<ScenarioPowerMeterAssociation> m_scenarioPowerMeterAssociations;
        private IList<ScenarioPowerMeter> m_scenarioPowerMeters;
        private IList<OtherCostBase> m_otherCosts;

        /// <summary>
        /// Maps each power meter ID to the set of scenario IDs it has been added to. The inner
        /// values are always 0 and only the keys are used; the outer count is the number of
        /// distinct meter IDs written in the header.
        /// </summary>
        private IDictionary<int, IDictionary<int, int>> m_powerMeterIDs;
        
        private int m_billingPeriodInDays;
        private bool m_calculateNPV;
        private double m_interestRate;
        private int m_numberOfYears;
        private string m_resultsFileName;

        /// <summary>
        /// Set only as a side effect of SavePowerMeterSummaryResults, so it stays 0 until
        /// SaveResults has reached that step.
        /// </summary>
        private double m_totalCostPerAnnum;

        /// <summary>
        /// Written as both the first and the last value of the results file.
        /// </summary>
        private const int MAGIC_NUMBER = 47895348;
        private const int FILE_VERSION = 1;

        #endregion Fields 

        #region Constructors (1) 

        public EnergyAggregationRun(int billingPeriodInDays, bool calculateNPV, double interestRate, int numberOfYears, string resultsFileName)
        {
            m_billingPeriodInDays = billingPeriodInDays;
            m_calculateNPV = calculateNPV;
            m_interestRate = interestRate;
            m_numberOfYears = numberOfYears;
            m_resultsFileName = resultsFileName;

            m_powerMeterIDs = new Dictionary<int, IDictionary<int, int>>();
        }

        #endregion Constructors 

        #region Properties (7) 

        public double TotalCostPerAnnum
        {
            get { return m_totalCostPerAnnum; }
        }

        public int BillingPeriodInDays
        {
            get { return m_billingPeriodInDays; }
        }

        public bool CalculateNPV
        {
            get { return m_calculateNPV; }
        }

        public double InterestRate
        {
            get { return m_interestRate; }
        }

        public int NumberOfYears
        {
            get { return m_numberOfYears; }
        }

        /// <summary>
        /// Each of these list properties creates its backing list on first access, so when nothing
        /// was added the header counts are 0 and the section loops write nothing.
        /// </summary>
        private IList<EnergyManagementScenario> EnergyManagementScenarios
        {
            get { if (m_energyManagementScenarios == null)
                    m_energyManagementScenarios = new List<EnergyManagementScenario>();
                  return m_energyManagementScenarios; }
        }
        
        private IList<ScenarioPowerMeterAssociation> ScenarioPowerMeterAssociations
        {
            get { if (m_scenarioPowerMeterAssociations == null)
                    m_scenarioPowerMeterAssociations = new List<ScenarioPowerMeterAssociation>();
                  return m_scenarioPowerMeterAssociations; }
        }

        private IList<ScenarioPowerMeter> ScenarioPowerMeters
        {
            get { if (m_scenarioPowerMeters == null)
                    m_scenarioPowerMeters = new List<ScenarioPowerMeter>();
                  return m_scenarioPowerMeters; }
        }

        private IList<OtherCostBase> OtherCosts
        {
            get { if (m_otherCosts == null)
                    m_otherCosts = new List<OtherCostBase>();
                  return m_otherCosts; }
        }

        /// <summary>
        /// Counts distinct meter IDs, not meter-scenario pairs: a meter added to three scenarios
        /// counts once.
        /// </summary>
        private int PowerMeterCount
        {
            get { return m_powerMeterIDs.Count; }
        }

        private string ResultsFileName
        {
            get { return m_resultsFileName; }
        }

        #endregion Properties 

        #region Methods (20) 

        // Public Methods (9) 

        public void SaveResults()
        {
            // If the folder of the target file doesn't exist, the method returns without writing
            // anything and without an error.
            if (Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(ResultsFileName))) == false)
                return;
            BinaryWriter binaryWriter = null;
            // Results go to a temporary file first and are copied over the target only after every
            // section and the footer have been written, so an exception part way leaves any
            // earlier results file as it was.
            string tempFileName = Path.GetTempFileName();
            try
            {
                binaryWriter = new BinaryWriter(new FileStream(tempFileName, FileMode.OpenOrCreate));

                // The call order here is the file layout. SavePowerMeterSummaryResults must run
                // before SaveOtherCostResults because it sets m_totalCostPerAnnum, which
                // PercentTotalCost reads when it saves.
                SaveResultsFileHeader(binaryWriter);
                SaveEnergyResults(binaryWriter);
                SaveEnergyCostResults(binaryWriter);
                SavePowerMeterSummaryResults(binaryWriter);
                SaveOtherCostResults(binaryWriter);
                SaveResultsFileFooter(binaryWriter);

                // The writer is closed and set to null before the copy, so the temp file is
                // flushed and released first and the finally block doesn't close it a second time.
                binaryWriter.Close();
                binaryWriter = null;

                System.IO.File.Copy(tempFileName, ResultsFileName, true);
            }
            finally
            {
                if (binaryWriter != null)
                    binaryWriter.Close();
                // Runs on both the success and the failure path, so the temporary file is removed
                // either way.
                System.IO.File.Delete(tempFileName);
            }
        }

        public EnergyManagementScenario NewEnergyManagementScenario(int elementID, string elementLabel, bool useForPeak, double percentOfBillingPeriod, int[] times, int analysisStartTime, DateTime analysisBaseDate)
        {
            EnergyManagementScenario energyManagementScenario = new EnergyManagementScenario(elementID, elementLabel, this, useForPeak, percentOfBillingPeriod, times, analysisStartTime, analysisBaseDate);
            EnergyManagementScenarios.Add(energyManagementScenario);
            return energyManagementScenario;
        }

        public void NewScenarioPowerMeterAssociation(ScenarioPowerMeter scenarioPowerMeter, EnergyManagementTariffBase  energyManagementTariff)
        {
            ScenarioPowerMeterAssociation scenarioPowerMeterAssociation = new ScenarioPowerMeterAssociation(scenarioPowerMeter, energyManagementTariff);
            ScenarioPowerMeterAssociations.Add(scenarioPowerMeterAssociation);
        }

        public void NewLumpSumCost(string label, double lumpSum)
        {
            OtherCosts.Add(new LumpSumCost(label, lumpSum));
        }

        public void NewPercentTotalCost(string label, double percentTotal)
        {
            OtherCosts.Add(new PercentTotalCost(label, percentTotal, this));
        }

        /// <summary>
        /// Registers a meter under a scenario. An unknown meter ID gets a fresh inner map, and a
        /// known ID gains the scenario. Adding the same meter and scenario pair a second time
        /// throws.
        /// </summary>
        public void OnPowerMeterAdded(int powerMeterID, int scenarioID)
        {
            IDictionary<int, int> existingScenarios;
            if (m_powerMeterIDs.ContainsKey(powerMeterID))
            {
                existingScenarios = m_powerMeterIDs[powerMeterID];

                if (existingScenarios.ContainsKey(scenarioID) == false)
                    existingScenarios.Add(scenarioID, 0);
                else
                    throw new Exception("Attempt to add a duplicate power meter.");
            }
            else
            {
                IDictionary<int, int> newSceanrios = new Dictionary<int, int>();
                newSceanrios.Add(scenarioID, 0);
                m_powerMeterIDs.Add(powerMeterID, newSceanrios);
            }
        }

        // Private Methods (11) 

        private void SaveResultsFileHeader(BinaryWriter binaryWriter)
        {
            // Header layout: magic number, version and the four run settings, then the counts of
            // scenarios, associations, other costs and distinct meters.
            binaryWriter.Write(MAGIC_NUMBER);
            binaryWriter.Write(FILE_VERSION);

            binaryWriter.Write(BillingPeriodInDays);
            binaryWriter.Write(CalculateNPV);
            binaryWriter.Write(InterestRate);
            binaryWriter.Write(NumberOfYears);

            binaryWriter.Write(EnergyManagementScenarios.Count);
            binaryWriter.Write(ScenarioPowerMeterAssociations.Count);
            binaryWriter.Write(OtherCosts.Count);
            binaryWriter.Write(PowerMeterCount);
        }

        private void SaveResultsFileFooter(BinaryWriter binaryWriter)
        {
            binaryWriter.Write(MAGIC_NUMBER);
        }

        private void SaveEnergyResults(BinaryWriter binaryWriter)
        {
            for (int i = 0; i < EnergyManagementScenarios.Count; i++)
            {
                EnergyManagementScenarios[i].Save(binaryWriter);
            }
        }

        private void SaveEnergyCostResults(BinaryWriter binaryWriter)
        {
            for (int i = 0; i < ScenarioPowerMeterAssociations.Count; i++)
            {
                ScenarioPowerMeterAssociations[i].Save(binaryWriter);
            }
        }

        private void SaveOtherCostResults(BinaryWriter binaryWriter)
        {
            for (int i = 0; i < OtherCosts.Count; i++)
            {
                OtherCosts[i].Save(binaryWriter);
            }
        }

        private void SavePowerMeterSummaryResults(BinaryWriter binaryWriter)
        {
            CrossScenarioPowerMeterSummarizer crossScenarioPowerMeterSummarizer = new CrossScenarioPowerMeterSummarizer(EnergyManagementScenarios, ScenarioPowerMeterAssociations);

            crossScenarioPowerMeterSummarizer.Save(binaryWriter);

            // Scales the summarizer's billing-period total to a year of 365.25 days. With a 30-day
            // period, a total of 1000 becomes 1000 × 12.175 = 12175.
            m_totalCostPerAnnum = crossScenarioPowerMeterSummarizer.TotalCostBillingPeriod*(365.25/BillingPeriodInDays);
        }

        #endregion Methods 
    }
}
