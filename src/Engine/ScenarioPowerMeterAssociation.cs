using System;
using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    /// <summary>
    /// Analagous to PowerMeterAssociation in the main application.  Represents everything about the
    /// association of a power meter in a scenario to a particular tariff.
    /// </summary>
    public class ScenarioPowerMeterAssociation
    {
        /// <summary>
        /// The power meter in this scenario that corresponds to the target of this association.
        /// </summary>
        ScenarioPowerMeter m_scenarioPowerMeter;

        /// <summary>
        /// The tariff.
        /// </summary>
        EnergyManagementTariffBase m_energyManagementTariff;

        /// <summary>
        /// With respect to a single scenario, the cost of energy at each power meter in a scenario is known.
        /// This is the cost from the electric company associated with that power meter.
        /// 
        /// Each power meter is associated with a tariff.
        /// 
        /// Each scenario has an element that specifies the percent of the period that scenario is supposed to
        /// represent.
        /// 
        /// Then, each power meter is associated with its percent of the billing period total cost.
        /// 
        /// Additionally, the power meter is associated with a tariff, which may have an attribute that says it
        /// uses demand charges (i.e. for peak usage).  Those are computed as a power meter + tariff combination
        /// and would be stored here.
        /// </summary>
        public ScenarioPowerMeterAssociation(ScenarioPowerMeter scenarioPowerMeter, EnergyManagementTariffBase energyManagementTariff)
        {
            m_scenarioPowerMeter = scenarioPowerMeter;
            m_energyManagementTariff = energyManagementTariff;
        }

        /// <summary>
        /// See CD_DataStore Note #2.
        /// </summary>
        public void Save(BinaryWriter binaryWriter)
        {
            // The record identifies the scenario, then the meter, then three tariff costs. The
            // order is the layout a reader relies on.
            binaryWriter.Write(ScenarioPowerMeter.EnergyManagementScenario.ElementID);
            binaryWriter.Write(ScenarioPowerMeter.EnergyManagementScenario.ElementLabel);
            binaryWriter.Write(ScenarioPowerMeter.ElementID);
            binaryWriter.Write(ScenarioPowerMeter.ElementLabel);

            // Every cost is computed by the tariff for this meter on each call.
            binaryWriter.Write(EnergyManagementTariff.GetAverageEnergyCostPerDayFor(ScenarioPowerMeter));
            binaryWriter.Write(EnergyManagementTariff.GetBillingPeriodEnergyCostFor(ScenarioPowerMeter));
            binaryWriter.Write(EnergyManagementTariff.GetPeakDemandChargeFor(ScenarioPowerMeter));
        }

        public bool GetIsSameScenarioPowerMeter(ScenarioPowerMeter scenarioPowerMeter)
        {
            // Matching relies on ScenarioPowerMeter.Equals, so identity rules come from that type.
            return ScenarioPowerMeter.Equals(scenarioPowerMeter);
        }

        /// <summary>
        /// See class note.
        /// </summary>
        public double GetWeightBillingPeriodEnergyCost()
        {
            // The billing period cost is multiplied by PercentOfBillingPeriod exactly as stored.
            // For example, a value of 0.25 turns 1000 into 250.
            return EnergyManagementTariff.GetBillingPeriodEnergyCostFor(ScenarioPowerMeter) * ScenarioPowerMeter.EnergyManagementScenario.PercentOfBillingPeriod;
        }

        /// <summary>
        /// See class note.
        /// </summary>
        public double GetPeakCost()
        {
            // Only scenarios flagged UseForPeak yield a demand charge; all others contribute 0.
            if (ScenarioPowerMeter.EnergyManagementScenario.UseForPeak)
            {
                return EnergyManagementTariff.GetPeakDemandChargeFor(ScenarioPowerMeter);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// See class notes.
        /// </summary>
        public EnergyManagementTariffBase EnergyManagementTariff
        {
            get
            {
                return m_energyManagementTariff;
            }
        }

        /// <summary>
        /// See class notes.
        /// </summary>
        ScenarioPowerMeter ScenarioPowerMeter
        {
            get
            {
                return m_scenarioPowerMeter;
            }
        }
    }
}
