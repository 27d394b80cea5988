using System;
using System.Linq;
using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    /// <summary>
    /// A specific power meter in a specific scenario.  Controls access
    /// to all the inforamtion at this power meter for this scenario, like
    /// power draw, cost, and associations to tariffs.
    /// 
    /// Analagous to the actual OpenFlows Energy Aggregation 'PowerMeter' object, which
    /// is not contextual (i.e. not specific to any given scenario).
    /// </summary>
    public class ScenarioPowerMeter : EnergyElementBase
    {
        /// <summary>
        /// All non-pumping
        /// </summary>
        EnergyUseElementCollection m_nonPumpingEnergyUseElements;

        /// <summary>
        /// All pumping
        /// </summary>
        EnergyUseElementCollection m_pumpEnergyUseElements;

        /// <summary>
        /// All pumping and non-pumping
        /// </summary>
        EnergyUseElementCollection m_allElements;

        /// <summary>
        /// The scenario to which this power meter belongs.
        /// </summary>
        EnergyManagementScenario m_energyManagementScenario;

        /// <summary>
        /// Only used internally by the engine.
        /// </summary>
        public ScenarioPowerMeter(int elementID, string elementLabel, EnergyManagementScenario energyManagementScenario)
            : base(elementID, elementLabel)
        {
            // Times, BillingPeriodInDays and the element constructors all read this scenario, so
            // it must not be null.
            m_energyManagementScenario = energyManagementScenario;
        }

        /// <summary>
        /// See CD_DataStore Note #2.
        /// </summary>
        public override void Save(BinaryWriter binaryWriter)
        {
            // The write order is the record layout, so a reader must consume fields in exactly
            // this sequence.
            binaryWriter.Write(ElementID);
            binaryWriter.Write(ElementLabel);

            // The range runs from the first to the last scenario time. The end is exclusive, so
            // the final time step falls outside peak, average and cumulative values. Times must
            // not be empty, or indexing throws.
            int analysisStartTime = EnergyManagementScenario.Times[0];
            int analysisEndTime = EnergyManagementScenario.Times[EnergyManagementScenario.Times.Length - 1];
            binaryWriter.Write(GetPeakUsageInkW(analysisStartTime, analysisEndTime));
            binaryWriter.Write(GetAverageUsageInkW(analysisStartTime, analysisEndTime));
            binaryWriter.Write(GetCumulativeUsageInkWh(analysisStartTime, analysisEndTime));

            binaryWriter.Write(GetAverageUsagePerDayInkWh());
            // This is the same value GetBillingPeriodUsageInkWh returns.
            binaryWriter.Write(GetAverageUsagePerDayInkWh() * EnergyManagementScenario.BillingPeriodInDays);

            // Both counts precede the element records, and pumps come before non-pumping in both
            // places.
            binaryWriter.Write(PumpEnergyUseElements.Count);
            binaryWriter.Write(NonPumpingEnergyUseElements.Count);

            PumpEnergyUseElements.Save(binaryWriter);
            NonPumpingEnergyUseElements.Save(binaryWriter);
        }

        /// <summary>
        /// The combined power values across all energy use elements at this scenario power meter
        /// and for every step in this scenario.
        /// 
        /// Used ultimately by the scenario.
        /// </summary>
        public double[] GetPowers()
        {
            // The array is sized from the scenario Times, and each element's power is added at the
            // same index. Element arrays longer than Times would throw. A meter with no elements
            // yields all zeros. For example, [1,2] and [3,4] give [4,6].
            double[] powersForAllElements = new double[EnergyManagementScenario.Times.Length];
            foreach (ScenarioEnergyUseElement energyUseElement in AllElements)
            {
                double[] powers = energyUseElement.GetPowers();
                for (int i = 0; i < powers.Length; ++i)
                {
                    powersForAllElements[i] += powers[i];
                }
            }
            return powersForAllElements;
        }

        /// <summary>
        /// See EnergyUseElement.
        /// </summary>
        public double GetPeakUsageInkW(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            // This aggregates over AllElements, so pumping and non-pumping use are both included.
            return AllElements.GetPeakUsageInkW(startTimeInSecondsInclusive, endTimeInSecondsExclusive);
        }

        /// <summary>
        /// See EnergyUseElement.
        /// </summary>
        public double GetAverageUsageInkW(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            return AllElements.GetAverageUsageInkW(startTimeInSecondsInclusive, endTimeInSecondsExclusive);
        }

        /// <summary>
        /// See EnergyUseElement.
        /// </summary>
        public double GetCumulativeUsageInkWh(int startTimeInSecondsInclusive, int endTimeInSecondsExclusive)
        {
            return AllElements.GetCumulativeUsageInkWh(startTimeInSecondsInclusive, endTimeInSecondsExclusive);
        }

        /// <summary>
        /// See EnergyUseElement.
        /// </summary>
        public double GetAverageUsagePerDayInkWh()
        {
            return AllElements.GetAverageUsagePerDayInkWh();
        }

        /// <summary>
        /// The billing period usage for the corresponding scenario.
        /// </summary>
        public double GetBillingPeriodUsageInkWh()
        {
            // For example, 120 kWh per day times 30 days gives 3600 kWh.
            return GetAverageUsagePerDayInkWh() * EnergyManagementScenario.BillingPeriodInDays;
        }

        /// <summary>
        /// Constructs a new non-pumping energy use element to represent any amount of non-pumping energy use.
        /// </summary>
        public NonPumpingEnergyUseElement NewNonPumpingEnergyUseElement(Syrofen.Calculations.Support.IdahoPattern operationalPattern, double basePowerValue, int elementID, string elementLabel)
        {
            // The element goes into both its typed collection and AllElements. Totals read
            // AllElements, while Save and its counts read the typed collections, so both adds are
            // required.
            NonPumpingEnergyUseElement addedEnergyUseElement = new NonPumpingEnergyUseElement(operationalPattern, basePowerValue, elementID, elementLabel, EnergyManagementScenario);
            NonPumpingEnergyUseElements.Add(addedEnergyUseElement);
            AllElements.Add(addedEnergyUseElement);
            return addedEnergyUseElement;
        }

        /// <summary>
        /// Constructs a new pumping energy use element to represent any amount of pumping energy.
        /// </summary>
        public PumpEnergyUseElement NewPumpEnergyUseElement(int elementID, string elementLabel)
        {
            PumpEnergyUseElement addedEnergyUseElement = new PumpEnergyUseElement(elementID, elementLabel, EnergyManagementScenario);
            PumpEnergyUseElements.Add(addedEnergyUseElement);
            AllElements.Add(addedEnergyUseElement);
            return addedEnergyUseElement;
        }

        /// <summary>
        /// The scenario to which this power meter belongs.
        /// </summary>
        public EnergyManagementScenario EnergyManagementScenario
        {
            get
            {
                return m_energyManagementScenario;
            }
        }
        
        /// <summary>
        /// All non-pumping.
        /// </summary>
        EnergyUseElementCollection NonPumpingEnergyUseElements
        {
            get
            {
                // The collection is created on first access, so it is never null to callers.
                if (m_nonPumpingEnergyUseElements == null)
                {
                    m_nonPumpingEnergyUseElements = new EnergyUseElementCollection();
                }
                return m_nonPumpingEnergyUseElements;
            }
        }

        /// <summary>
        /// All pumping.
        /// </summary>
        EnergyUseElementCollection PumpEnergyUseElements
        {
            get
            {
                if (m_pumpEnergyUseElements == null)
                {
                    m_pumpEnergyUseElements = new EnergyUseElementCollection();
                }
                return m_pumpEnergyUseElements;
            }
        }

        /// <summary>
        /// All pumping and non-pumping
        /// </summary>
        EnergyUseElementCollection AllElements
        {
            get
            {
                if (m_allElements == null)
                {
                    m_allElements = new EnergyUseElementCollection();
                }
                return m_allElements;
            }
        }
    }
}
