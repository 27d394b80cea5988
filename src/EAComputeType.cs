/*
 * Defines three compute choices; None is first, so it is the default value.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations
{
    public enum EAComputeType
    {
        None,
        Energy,
        HydraulicsAndEnergy
    }
}
