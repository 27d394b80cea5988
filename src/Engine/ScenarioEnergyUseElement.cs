/*
 * Base for one element's energy use in one scenario, held as a pattern of power values. A subclass
 * builds the pattern, and this class creates it on first use and caches it. The power series,
 * peak, average power, energy over a span, daily average and billing-period energy are all read
 * from that pattern at or between the scenario's time points. Save writes those figures for the
 * full time span, then the element type code and the power series.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    using Syrofen.Calculations.Support;

    using System;
    using System.IO;

    public abstract class ScenarioEnergyUseElement : EnergyElementBase
    {
        #region Fields (2) 

        /// <summary>
        /// Cached pattern, null until EnergyUsePattern first calls BuildEnergyUsePattern. Because
        /// it is protected, a subclass may also set or clear it directly.
        /// </summary>
        protected IdahoPattern m_energyUsePattern;

        private EnergyManagementScenario m_energyManagementScenario;

        #endregion Fields 

        #region Constructors (1) 

        public ScenarioEnergyUseElement(int elementID, string elementLabel, EnergyManagementScenario energyManagementScenario) : base(elementID, elementLabel)
        {
            // The scenario's analysis start must be a time of day in seconds, from 0 to 86399; any
            // other value throws before the element is created.
            if (energyManagementScenario.AnalysisStartTime < 0 ||
                energyManagementScenario.AnalysisStartTime >= 86400)
                throw new ArgumentException("Invalid analysisStartTime. Must be in seconds and between 0 and 86399.");

            m_energyManagementScenario = energyManagementScenario;
        }

        #endregion Constructors 

        #region Properties (5) 

        public int[] Times
        {
            get { return this.EnergyManagementScenario.Times; }
        }

        /// <summary>
        /// Reads the point count of the energy-use pattern, building the pattern first if needed.
        /// </summary>
        public int Count
        {
            get { return EnergyUsePattern.Count; }
        }
        protected EnergyManagementScenario EnergyManagementScenario
        {
            get { return m_energyManagementScenario; }
        }

        protected IdahoPattern EnergyUsePattern
        {
            get
            {
                if (m_energyUsePattern == null)
                    m_energyUsePattern = BuildEnergyUsePattern();
                return m_energyUsePattern;
            }
        }

        protected abstract ScenarioEnergyUseElementType ScenarioEnergyUseElementType
        {
            get;
        }

        #endregion Properties 

        #region Methods (8) 

        // Public Methods (7) 

        public override void Save(BinaryWriter binaryWriter)
        {
            int[] times = Times;
            double[] powers = GetPowers();

            binaryWriter.Write(ElementID);
            binaryWriter.Write(ElementLabel);

            // Figures cover the scenario's whole span from its first to its last time. Because the
            // end bound is exclusive, the last time point takes no part in the peak.
            int sim_start = times[0];
            int sim_end = times[times.Length - 1];
            binaryWriter.Write(GetPeakUsageInkW(sim_start, sim_end));
            binaryWriter.Write(GetAverageUsageInkW(sim_start, sim_end));
            binaryWriter.Write(GetCumulativeUsageInkWh(sim_start, sim_end));
            binaryWriter.Write(GetAverageUsagePerDayInKWh());
            binaryWriter.Write(GetBillingPeriodUsageInkWh());
            binaryWriter.Write((int)ScenarioEnergyUseElementType);

            binaryWriter.Write(powers.Length);
            for (int i = 0; i < powers.Length; i++)
            {
                binaryWriter.Write(powers[i]);
            }
        }


        /// <summary>
        /// Gets a vector of values corresponding to the multipliers 
        /// at the corresponding times.
        /// </summary>
        public double[] GetPowers()
        {
            int[] times = Times;
            double[] values = new double[times.Length];
            for (int i = 0; i < times.Length; i++)
                values[i] = EnergyUsePattern.GetMultiplierForTime(times[i]);
            return values;
        }

        public double GetPeakUsageInkW(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            // Seeds the maximum with the value at the window start, even when that is not a sample
            // time, then raises it with any sample in [start, end).
            double largest = EnergyUsePattern.GetMultiplierForTime(startTimeInSecondsInclusive);
            int[] times = Times;
            foreach (int time in times)
            {
                if (startTimeInSecondsInclusive <= time && time < endTimeInSecondsExclusive)
                {
                    double v = EnergyUsePattern.GetMultiplierForTime(time);
                    if (largest < v)
                        largest = v;
                }
            }
            return largest;
        }

        public double GetAverageUsageInkW(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            return EnergyUsePattern.GetAverageMultiplierBetweenTimes(startTimeInSecondsInclusive, endTimeInSecondsExclusive);
        }

        public double GetCumulativeUsageInkWh(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            // Energy is the span in hours times the pattern's average over the span; 7200 seconds
            // at an average of 30 kW gives 60 kWh.
            return ((endTimeInSecondsExclusive - startTimeInSecondsInclusive)/3600.0)*EnergyUsePattern.GetAverageMultiplierBetweenTimes(startTimeInSecondsInclusive, endTimeInSecondsExclusive);
        }

        public double GetAverageUsagePerDayInKWh()
        {
            int[] times = Times;
            int startTime = times[0];
            // Gives the full span in days: 172800 seconds is 2 days, so 480 kWh becomes 240 kWh
            // per day.
            double daysUsed = (times[times.Length - 1] - startTime)/(86400.0);
            return GetCumulativeUsageInkWh(Times[0], Times[Times.Length - 1])/daysUsed;
        }

        public double GetBillingPeriodUsageInkWh()
        {
            // Multiplies the daily average by the run's billing period; 240 kWh per day over 30
            // days gives 7200 kWh.
            return GetAverageUsagePerDayInKWh() * this.EnergyManagementScenario.BillingPeriodInDays;
        }
        


        // Protected Methods (1) 

        protected abstract IdahoPattern BuildEnergyUsePattern();

        #endregion Methods 

    }
}
