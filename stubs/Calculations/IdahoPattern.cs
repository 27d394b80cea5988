// Stand-in for the host application's framework: a pattern of values over time (a multiplier, a power, a price),
// read at times in seconds from the analysis start.
using System;
using System.Collections.Generic;

namespace Syrofen.Calculations.Support
{
    public enum IdahoPatternValidationFailureType
    {
        Valid,
        InvalidPoints,
        NoPattern,
        NoPoints,
        NotEnoughPoints,
        NotPeriodicAndStartsAfterEndTime
    }

    public class IdahoPattern
    {
        private bool m_isStepwise;
        private bool m_isPeriodic;
        private int m_patternStartTime;
        private int m_analysisStartTime;
        private List<int> m_times = new List<int>();
        private List<double> m_values = new List<double>();

        /// <param name="isStepwise">true: each value holds until the next point; false: values run linearly between points.</param>
        /// <param name="patternStartTime">The pattern's start, in seconds of the day.</param>
        /// <param name="analysisStartTime">The analysis start, in seconds of the day.</param>
        /// <param name="baseDate">The analysis' base date; the stand-in's patterns do not vary by date.</param>
        /// <param name="isPeriodic">true: the pattern repeats after its last point.</param>
        public IdahoPattern(bool isStepwise, int patternStartTime, int analysisStartTime, DateTime baseDate, bool isPeriodic = false)
        {
            m_isStepwise = isStepwise;
            m_patternStartTime = patternStartTime;
            m_analysisStartTime = analysisStartTime;
            m_isPeriodic = isPeriodic;
        }

        public int Count
        {
            get { return m_times.Count; }
        }

        // Set by the pattern calculators where the id they were given names no pattern.
        internal bool IsMissing { get; set; }

        private int Period
        {
            get { return m_times[m_times.Count - 1]; }
        }

        /// <param name="time">Seconds from the pattern's start.</param>
        public void AddPoint(int time, double value)
        {
            m_times.Add(time);
            m_values.Add(value);
        }

        /// <param name="time">Seconds from the analysis start.</param>
        public double GetMultiplierForTime(int time)
        {
            return ValueAt(time);
        }

        /// <summary>The time-weighted average between two times in seconds from the analysis start.</summary>
        public double GetAverageMultiplierBetweenTimes(int startTime, int endTime)
        {
            if (endTime <= startTime)
            {
                return ValueAt(startTime);
            }

            // Between two neighbouring points the pattern is constant or linear, so its value at the middle
            // of each piece is that piece's average.
            SortedSet<double> cuts = new SortedSet<double> { startTime, endTime };
            double offset = m_analysisStartTime - m_patternStartTime;
            bool repeats = m_isPeriodic && Period > 0;
            double firstRepeat = repeats ? Math.Floor((startTime + offset) / Period) : 0;
            double lastRepeat = repeats ? Math.Floor((endTime + offset) / Period) : 0;
            for (double repeat = firstRepeat; repeat <= lastRepeat; repeat++)
            {
                foreach (int time in m_times)
                {
                    double cut = time + repeat * (repeats ? Period : 0) - offset;
                    if (startTime < cut && cut < endTime)
                    {
                        cuts.Add(cut);
                    }
                }
            }

            double sum = 0;
            double previousCut = startTime;
            foreach (double cut in cuts)
            {
                sum += (cut - previousCut) * ValueAt((previousCut + cut) / 2);
                previousCut = cut;
            }
            return sum / (endTime - startTime);
        }

        public IdahoPatternValidationFailureType GetIsValid()
        {
            if (IsMissing)
            {
                return IdahoPatternValidationFailureType.NoPattern;
            }
            if (Count == 0)
            {
                return IdahoPatternValidationFailureType.NoPoints;
            }
            for (int i = 0; i < Count; i++)
            {
                if (m_times[i] < 0 || (i > 0 && m_times[i] <= m_times[i - 1]))
                {
                    return IdahoPatternValidationFailureType.InvalidPoints;
                }
            }
            if ((m_isPeriodic || !m_isStepwise) && Count < 2)
            {
                return IdahoPatternValidationFailureType.NotEnoughPoints;
            }
            if (!m_isPeriodic && m_patternStartTime > m_analysisStartTime)
            {
                return IdahoPatternValidationFailureType.NotPeriodicAndStartsAfterEndTime;
            }
            return IdahoPatternValidationFailureType.Valid;
        }

        private double ValueAt(double analysisTime)
        {
            double time = analysisTime + m_analysisStartTime - m_patternStartTime;
            if (m_isPeriodic && Period > 0)
            {
                time -= Math.Floor(time / Period) * Period;
            }

            int index = m_times.Count - 1;
            while (index >= 0 && m_times[index] > time)
            {
                index--;
            }
            if (index < 0)
            {
                return m_values[0];
            }
            if (index == m_times.Count - 1 || m_isStepwise)
            {
                return m_values[index];
            }
            return m_values[index] + (m_values[index + 1] - m_values[index]) * (time - m_times[index]) / (m_times[index + 1] - m_times[index]);
        }
    }
}
