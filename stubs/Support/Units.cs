// Stand-in for the host application's framework: the Syrofen.Support.Units types the engine names.
namespace Syrofen.Support.Units
{
    public enum Unit
    {
        None
    }

    public enum TimeUnit
    {
        Seconds
    }

    public class UnitConversionManager
    {
        public enum UnitIndex
        {
            None
        }
    }
}
