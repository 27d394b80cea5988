using Syrofen.Calculations.Support;

namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
    /// <summary>
    /// The kind of energy use a scenario energy use element represents.
    /// </summary>
    public enum ScenarioEnergyUseElementType
    {
        /// <summary>
        /// PumpEnergyUseElement reports Pumping; every other element kind is NonPumping.
        /// </summary>
        Pumping,
        NonPumping
    }
}
