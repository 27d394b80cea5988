/*
 * A list of energy-use elements with sums over all its members. GetAverageUsageInkW and
 * GetCumulativeUsageInkWh add up each element's result. GetPeakUsageInkW instead adds the
 * elements' power series point by point and takes the peak of that combined series. Every member
 * is read against the time points of the first element.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    using System.Collections.Generic;
    using System.IO;

    public class EnergyUseElementCollection : List<ScenarioEnergyUseElement>
    {
        #region Methods (5) 
        // Public Methods (5) 

        public double GetPeakUsageInkW(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            if (Count == 0)
                return 0;

            // The first element's times index all members, so each member's power series must be
            // at least as long as that time array.
            int[] times = this[0].Times;
            double[][] powers = new double[Count][];
            for (int i = 0; i < Count; i++)
                powers[i] = this[i].GetPowers();

            //sum across all of the values...
            double[] values = new double[times.Length];
            for (int i = 0; i < powers.Length; i++)
            {
                for (int k = 0; k < values.Length; k++)
                {
                    values[k] += powers[i][k];
                }
            }

            // Starts from 0, so if every combined value in the window is negative, or no time
            // falls inside the window, the result is 0.
            double peak = 0;
 
            for (int k = 0; k < times.Length; k++)
            {
                int time = times[k];
                if (startTimeInSecondsInclusive <= time && time < endTimeInSecondsExclusive)
                {
                    double v = values[k];
                    if (peak < v)
                        peak = v;
                }
            }
            return peak;
        }

        public double GetAverageUsageInkW(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            double averageUse = 0;
            for (int i = 0; i < Count; i ++)
            {
                averageUse += this[i].GetAverageUsageInkW(startTimeInSecondsInclusive, endTimeInSecondsExclusive);
            }
            return averageUse;
        }

        public double GetCumulativeUsageInkWh(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            double cumulativeUse = 0;
            for (int i = 0; i < Count; i++)
            {
                cumulativeUse += this[i].GetCumulativeUsageInkWh(startTimeInSecondsInclusive, endTimeInSecondsExclusive);
            }
            return cumulativeUse;
        }

        public double GetAverageUsagePerDayInkWh()
        {
            if (Count == 0)
                return 0;
            int[] times = this[0].Times;
            int startTime = times[0];
            int endTime = times[times.Length - 1];
            int secondsUsed = endTime - startTime;
            // Scales the total over the first element's full span to 86400 seconds; 480 kWh over
            // 172800 seconds gives 240 kWh per day.
            return GetCumulativeUsageInkWh(startTime, endTime)*(86400.0/secondsUsed);
        }

        public void Save(BinaryWriter binaryWriter)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].Save(binaryWriter);
            }
        }
        #endregion Methods 
    }
}
