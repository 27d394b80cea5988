/*
 * Base for tariffs tied to one scenario: each subclass prices energy per day, and this class adds
 * peak demand charges. Charges are stored as windows in simulation seconds, each with an
 * identifier and a rate. Windows that share an identifier must share the rate and are billed once,
 * on their highest window. AddClockTimePeakDemandCharge turns a clock-time window into repeated
 * daily windows across the simulation. The Validate methods check the stored windows against the
 * scenario's time span and against each other.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    using System;
    using System.Collections.Generic;
    using Syrofen.Support.Library;

    public abstract class EnergyManagementTariffBase
    {
        #region Fields (3) 

        private EnergyManagementScenario m_energyManagementScenario;

        /// <summary>
        /// Every window added, in insertion order; one identifier may own several entries.
        /// </summary>
        private IList<PeakDemandCharge> m_demandCharges;
        /// <summary>
        /// First rate seen for each identifier. A later window with the same identifier whose rate
        /// differs by more than 0.01 is rejected.
        /// </summary>
        private IDictionary<string, double> m_peakChargeValues;

        #endregion Fields 

        #region Constructors (1) 

        public EnergyManagementTariffBase(EnergyManagementScenario energyManagementScenario)
        {
            m_energyManagementScenario = energyManagementScenario;
        }

        #endregion Constructors 

        #region Properties (3) 

        private IList<PeakDemandCharge> DemandCharges
        {
            get { if (m_demandCharges == null)
                      m_demandCharges = new List<PeakDemandCharge>();
                  return m_demandCharges;
            }
        }

        protected EnergyManagementScenario EnergyManagementScenario
        {
            get { return m_energyManagementScenario; }
        }

        private IDictionary<string, double> PeakChargeValues
        {
            get
            {
                if (m_peakChargeValues == null)
                    m_peakChargeValues = new Dictionary<string, double>();
                return m_peakChargeValues;
            }
        } 

        #endregion Properties 

        #region Methods (11) 

        // Public Methods (8) 

        public double GetBillingPeriodEnergyCostFor(ScenarioPowerMeter scenarioPowerMeter)
        {
            // Scales the subclass's per-day cost by the scenario's billing period; 12 per day over
            // 30 days gives 360.
            return GetAverageEnergyCostPerDayFor(scenarioPowerMeter)*this.EnergyManagementScenario.BillingPeriodInDays;
        }

        public abstract double GetAverageEnergyCostPerDayFor(ScenarioPowerMeter scenarioPowerMeter);
        
        public void AddPeakDemandCharge(double peakChargePerkW, int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            // A fresh GUID gives this window its own identifier, so it is billed independently of
            // every other window.
            PeakDemandCharge peakDemandCharge = new PeakDemandCharge(Guid.NewGuid().ToString(), peakChargePerkW, startTimeInSecondsInclusive, endTimeInSecondsExclusive);
            AddDemandCharge(peakDemandCharge);
        }

        public void AddPeakDemandCharge(string identifier, double peakChargePerkW, int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            PeakDemandCharge peakDemandCharge = new PeakDemandCharge(identifier, peakChargePerkW, startTimeInSecondsInclusive, endTimeInSecondsExclusive);
            AddDemandCharge(peakDemandCharge);
        }

        public void AddClockTimePeakDemandCharge(double peakChargePerkW, DateTime startTime, DateTime endTime, int analysisStartTime, int simulationDuration)
        {
            string identifier = Guid.NewGuid().ToString();
            // Converts each clock time to seconds after midnight and shifts it by the analysis
            // start, giving offsets into the simulation. With the analysis starting at 06:00
            // (21600), 08:00–12:00 becomes 7200–21600.
            int peakChargeStart = (startTime.Hour * 3600 + startTime.Minute * 60 + startTime.Second) - analysisStartTime;
            int peakChargeEnd = (endTime.Hour * 3600 + endTime.Minute * 60 + endTime.Second) - analysisStartTime;
            // The window lies wholly before the analysis start that day, so its first occurrence
            // is the next day. For example, 02:00–04:00 with a 06:00 start moves from
            // -14400..-7200 to 72000..79200.
            if (peakChargeStart < 0 && peakChargeEnd <= 0)
            {
                peakChargeStart += 86400;
                peakChargeEnd += 86400;
            }
            else if (peakChargeStart < 0 && peakChargeEnd > 0)
            {
                // The window straddles the analysis start. The part from 0 to end is added now,
                // and the whole window moves to the next day for the loop. For example,
                // 04:00–08:00 with a 06:00 start gives 0–7200 now, then 79200–93600 onward.
                AddPeakDemandCharge(identifier, peakChargePerkW, 0, peakChargeEnd);
                peakChargeStart += 86400;
                peakChargeEnd += 86400;
            }
            else if (peakChargeEnd > 0 && peakChargeStart > peakChargeEnd)
            {
                // The window wraps past midnight (start after end). The part from 0 to end is
                // added now, and the end is pushed a day on. For example, 22:00–02:00 with a 00:00
                // start gives 0–7200, then 79200–93600.
                AddPeakDemandCharge(identifier, peakChargePerkW, 0, peakChargeEnd);
                peakChargeEnd += 86400;
            }
            else if (peakChargeEnd <= 0)
            {
                // The start is at or after the analysis start but the end is not, so the window
                // runs into the next day. For example, 20:00–00:00 with a 06:00 start gives 50400
                // to 64800.
                peakChargeEnd += 86400;
            }

            int start = peakChargeStart;
            int end = peakChargeEnd;
            // Repeats the window every 86400 seconds while it starts inside the simulation,
            // trimming the last one to simulationDuration. All pieces share one identifier, so
            // only the costliest is billed.
            while (start < simulationDuration)
            {
                if (end > simulationDuration)
                    end = simulationDuration;
                AddPeakDemandCharge(identifier, peakChargePerkW, start, end);
                start += 86400;
                end += 86400;
            }
        }

        public double GetPeakDemandChargeFor(ScenarioPowerMeter scenarioPowerMeter)
        {
            // Keeps, per identifier, the largest rate × peak over its windows, then sums across
            // identifiers. Example: identifier A at rate 10 with window peaks of 40 and 55 kW
            // gives 550; identifier B at rate 5 with a peak of 20 gives 100; the result is 650.
            Dictionary<string, double> peakChargeCost = new Dictionary<string, double>(DemandCharges.Count);
            double chargeValues = 0;
            for (int i = 0; i < DemandCharges.Count; i++)
            {
                if (peakChargeCost.ContainsKey(DemandCharges[i].Identifier) == false)
                    peakChargeCost[DemandCharges[i].Identifier] = DemandCharges[i].PeakChargePerkW * scenarioPowerMeter.GetPeakUsageInkW(DemandCharges[i].StartTimeInSeconds, DemandCharges[i].EndTimeInSeconds);
                else
                {
                    double newPeakCharge = DemandCharges[i].PeakChargePerkW * scenarioPowerMeter.GetPeakUsageInkW(DemandCharges[i].StartTimeInSeconds, DemandCharges[i].EndTimeInSeconds);
                    if (peakChargeCost[DemandCharges[i].Identifier] < newPeakCharge)
                        peakChargeCost[DemandCharges[i].Identifier] = newPeakCharge;
                }
            }
            Dictionary<string, double>.Enumerator enumerator = peakChargeCost.GetEnumerator();
            while (enumerator.MoveNext())
            {
                chargeValues += enumerator.Current.Value;
            }
            return chargeValues;
        }

        public bool ValidateWithinScenarioRange()
        {
            for (int i = 0; i < DemandCharges.Count; i++)
            {
                if (ThisPeakChargeIsWithinRange(DemandCharges[i]) == false)
                    return false;
            }
            return true;
        }

        public bool ValidatePeakChargeOverlap()
        {
            for (int i = 0; i < DemandCharges.Count; i++)
            {
                if (ThisPeakChargeOverlapsWithAnother(DemandCharges[i]))
                    return false;
            }
            return true;
        }


        // Private Methods (3) 

        private bool ThisPeakChargeIsWithinRange(PeakDemandCharge peakDemandCharge)
        {
            // A window is in range when it starts no earlier than the scenario's first time and
            // ends no later than its last.
            if (peakDemandCharge.StartTimeInSeconds >= this.EnergyManagementScenario.Times[0] && peakDemandCharge.EndTimeInSeconds <= this.EnergyManagementScenario.Times[this.EnergyManagementScenario.Times.Length - 1])
                return true;
            return false;

        }

        private bool ThisPeakChargeOverlapsWithAnother(PeakDemandCharge peakDemandCharge)
        {
            for (int i = 0; i < DemandCharges.Count; i++)
            {
                // Windows are half-open, so one ending exactly where another starts doesn't count
                // as an overlap. The window itself is skipped through Equals, and windows that
                // share an identifier are still compared.
                if (peakDemandCharge.Equals(DemandCharges[i]) == false &&
                    peakDemandCharge.EndTimeInSeconds > DemandCharges[i].StartTimeInSeconds &&
                    peakDemandCharge.StartTimeInSeconds < DemandCharges[i].EndTimeInSeconds)
                    return true;
            }
            return false;
        }

        private void AddDemandCharge(PeakDemandCharge peakDemandCharge)
        {
            // The first window for an identifier fixes its rate. A later window whose rate differs
            // by more than 0.01 throws before it is stored.
            if (PeakChargeValues.ContainsKey(peakDemandCharge.Identifier) == false)
                PeakChargeValues.Add(peakDemandCharge.Identifier, peakDemandCharge.PeakChargePerkW);
            else if (MathLibrary.EqualsWithinAbsoluteTolerance(peakDemandCharge.PeakChargePerkW, PeakChargeValues[peakDemandCharge.Identifier], 1e-2) == false)
                throw new InvalidOperationException("Peak demand charges with the same identifier must have the same peak charge rate.");

            DemandCharges.Add(peakDemandCharge);
        }

        #endregion Methods 
    }
}
