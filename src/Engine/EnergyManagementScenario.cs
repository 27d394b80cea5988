/*
 * Represents one scenario of a run: its time points, analysis start and base date, share of the
 * billing period, peak flag and the power meters created through it. NewScenarioPowerMeter adds a
 * meter to this scenario and also reports it to the owning run, which rejects a repeated meter ID
 * within the same scenario. The usage methods sum the matching figures of every meter. Save writes
 * those totals, then the scenario settings, the time points and each meter's own record.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class EnergyManagementScenario : EnergyElementBase
    {
        #region Fields (7) 

        /// <summary>
        /// Owning run: it supplies BillingPeriodInDays and receives meter registrations.
        /// </summary>
        private EnergyAggregationRun m_energyAggregationRun;
        private bool m_useForPeak;
        private double m_percentOfBillingPeriod;
        /// <summary>
        /// Simulation time points in seconds. The first and last entries are used as the start and
        /// end of the analysed span, here and by the tariffs and energy-use elements.
        /// </summary>
        private int[] m_times;
        private int m_analysisStartTime;
        private DateTime m_analysisBaseDate;

        /// <summary>
        /// Created on first access, so a scenario without meters reports 0 for every sum.
        /// </summary>
        private IList<ScenarioPowerMeter> m_powerMeters;

        #endregion Fields 

        #region Constructors (1) 

        public EnergyManagementScenario(int elementID, string elementLabel, EnergyAggregationRun energyAggregationRun, bool useForPeak, double percentOfBillingPeriod, int[] times, int analysisStartTime, DateTime analysisBaseDate) : base(elementID, elementLabel)
        {
            m_energyAggregationRun = energyAggregationRun;
            m_useForPeak = useForPeak;
            m_percentOfBillingPeriod = percentOfBillingPeriod;
            m_times = times;
            m_analysisStartTime = analysisStartTime;
            m_analysisBaseDate = analysisBaseDate;
        }

        #endregion Constructors 

        #region Properties (8) 

        public EnergyAggregationRun EnergyAggregationRun
        {
            get { return m_energyAggregationRun; }
        }

        public bool UseForPeak
        {
            get { return m_useForPeak;}
        }

        /// <summary>
        /// Read from the run on each call rather than stored here.
        /// </summary>
        public int BillingPeriodInDays
        {
            get { return EnergyAggregationRun.BillingPeriodInDays; }
        }

        public double PercentOfBillingPeriod
        {
            get { return m_percentOfBillingPeriod; }
        }

        public int[] Times
        {
            get { return m_times; }
        }

        public int AnalysisStartTime
        {
            get { return m_analysisStartTime; }
        }

        public DateTime AnalysisBaseDate
        {
            get { return m_analysisBaseDate;}
        }
       

        public IList<ScenarioPowerMeter> PowerMeters
        {
            get { if (m_powerMeters == null) 
                      m_powerMeters = new List<ScenarioPowerMeter>();
                  return m_powerMeters;}
        }

        #endregion Properties 

        #region Methods (7) 

        // Public Methods (7) 

        public override void Save(BinaryWriter binaryWriter)
        {
            binaryWriter.Write(ElementID);
            binaryWriter.Write(ElementLabel);

            int[] times = Times;
            // Needs at least one time point; the first and last entries bound every range figure
            // written below.
            int sim_start = times[0];
            int sim_end = times[times.Length-1];
            binaryWriter.Write(GetCumulativeUsageInkWh(sim_start, sim_end));
            double usagePerDay = GetAverageUsagePerDayInkWh();
            binaryWriter.Write(usagePerDay);
            // These two values equal GetBillingPeriodUsageInkWh and
            // GetWeightedBillingPeriodUsageInkWh, computed here from a single usagePerDay value.
            // For example, 240 kWh/day over 30 days at a share of 0.5 gives 7200 and 3600.
            binaryWriter.Write(usagePerDay*BillingPeriodInDays);
            binaryWriter.Write(usagePerDay*BillingPeriodInDays * PercentOfBillingPeriod);
            binaryWriter.Write(GetPeakUsageInkW(sim_start, sim_end));

            binaryWriter.Write(BillingPeriodInDays);
            binaryWriter.Write(PercentOfBillingPeriod);
            binaryWriter.Write(AnalysisStartTime);
            binaryWriter.Write(AnalysisBaseDate.Ticks);
            binaryWriter.Write(UseForPeak);

            // Both counts are written before either list. The times follow, then each meter's
            // record.
            binaryWriter.Write(Times.Length);
            binaryWriter.Write(PowerMeters.Count);
            for (int i = 0; i < Times.Length; i++)
            {
                binaryWriter.Write(Times[i]);
            }

            for (int i = 0; i < PowerMeters.Count; i++)
            {
                PowerMeters[i].Save(binaryWriter);
            }
        }
        
        public ScenarioPowerMeter NewScenarioPowerMeter(int elementID, string elementLabel)
        {
            ScenarioPowerMeter scenarioPowerMeter = new ScenarioPowerMeter(elementID, elementLabel, this);
            PowerMeters.Add(scenarioPowerMeter);

            // The run receives the meter's ID paired with this scenario's ID, so the same meter ID
            // may appear in different scenarios but not twice in one.
            EnergyAggregationRun.OnPowerMeterAdded(elementID, ElementID);

            return scenarioPowerMeter;
        }

        public double GetCumulativeUsageInkWh(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            double cumulativeUsage = 0;
            for (int i = 0; i < PowerMeters.Count; i++)
            {
                cumulativeUsage += PowerMeters[i].GetCumulativeUsageInkWh(startTimeInSecondsInclusive, endTimeInSecondsExclusive);
            }
            return cumulativeUsage;
        }

        public double GetAverageUsagePerDayInkWh()
        {
            double averageUsagePerDay = 0;
            for (int i = 0; i < PowerMeters.Count; i++)
            {
                averageUsagePerDay += PowerMeters[i].GetAverageUsagePerDayInkWh();
            }
            return averageUsagePerDay;
        }

        public double GetBillingPeriodUsageInkWh()
        {
            return GetAverageUsagePerDayInkWh()*BillingPeriodInDays;
        }

        /// <summary>
        /// Scales billing-period usage by this scenario's share of the billing period; 7200 kWh at
        /// 0.25 gives 1800.
        /// </summary>
        public double GetWeightedBillingPeriodUsageInkWh()
        {
            return GetBillingPeriodUsageInkWh() * PercentOfBillingPeriod;
        }

        /// <summary>
        /// Adds each meter's own peak, so meters that peak at different times still add up: peaks
        /// of 50 and 30 kW give 80.
        /// </summary>
        public double GetPeakUsageInkW(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            double peakusageInkW = 0;
            for (int i = 0; i < PowerMeters.Count; i++)
            {
                peakusageInkW += PowerMeters[i].GetPeakUsageInkW(startTimeInSecondsInclusive, endTimeInSecondsExclusive);
            }
            return peakusageInkW;
        }

        #endregion Methods 
    }
}
