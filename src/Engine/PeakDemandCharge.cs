/*
 * Holds one demand charge definition: an identifier, a price per kW of peak demand, and the start
 * and end of its time window in seconds, all set once in the constructor and exposed read-only.
 */
namespace Syrofen.Water.EnergyAggregation.Calculations.Engine
{
  public class PeakDemandCharge
  {
    #region Fields

    private string m_identifier;

    private double m_peakChargePerkW;

    /// <summary>
    /// Start and end are stored as given; nothing here checks that start precedes end.
    /// </summary>
    private int m_startTimeInSeconds;

    private int m_endTimeInSeconds;

    #endregion

    #region Constructor

    public PeakDemandCharge(string identifier, double peakChargePerkW, int startTimeInSeconds, int endTimeInSeconds)
    {
      m_identifier = identifier;
      m_peakChargePerkW = peakChargePerkW;
      m_startTimeInSeconds = startTimeInSeconds;
      m_endTimeInSeconds = endTimeInSeconds;
    }

    #endregion

    #region Public Properties

    public string Identifier
    {
      get
      {
        return m_identifier;
      }
    }

    public double PeakChargePerkW
    {
      get
      {
        return m_peakChargePerkW;
      }
    }

    public int StartTimeInSeconds
    {
      get
      {
        return m_startTimeInSeconds;
      }
    }

    public int EndTimeInSeconds
    {
      get
      {
        return m_endTimeInSeconds;
      }
    }

    #endregion
  }
}
