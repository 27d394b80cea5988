/*
 * Parses a binary energy aggregation results file into a flat dictionary whose keys join labels
 * with " | ". After the leading magic number, the header settings and four counts come the
 * scenarios (through ReadScenario), then the scenario–meter associations, power meters and other
 * costs, and finally the magic number again. BinaryReader reads strictly in sequence, so every
 * value is read even when discarded, including integers before labels, times, and power series;
 * otherwise all later values would be misaligned.
 */
using System.Collections.Generic;
using System.IO;

namespace Syrofen.Water.EnergyAggregation.Example
{
    /// <summary>
    /// Reads an energy aggregation results file in the order EnergyAggregationRun.SaveResults writes it, as the host
    /// does to show it: each figure under a label of the scenario, power meter and element it belongs to.
    /// </summary>
    public static class ResultsFile
    {
        private const int MagicNumber = 47895348;

        public static Dictionary<string, double> Read(string fileName)
        {
            Dictionary<string, double> figures = new Dictionary<string, double>();
            // The using block closes the file even when an InvalidDataException or an
            // EndOfStreamException from a short file escapes.
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                if (reader.ReadInt32() != MagicNumber)
                {
                    throw new InvalidDataException("Not an energy aggregation results file.");
                }
                // The version is read only to advance past it; it is never checked.
                reader.ReadInt32(); // file version
                // Integer and boolean settings are stored as doubles, with booleans as 1 or 0.
                figures.Add("billing period (days)", reader.ReadInt32());
                figures.Add("calculate net present value", reader.ReadBoolean() ? 1 : 0);
                figures.Add("interest rate (%)", reader.ReadDouble());
                figures.Add("number of periods", reader.ReadInt32());
                // The counts are stored in the order scenarios, associations, other costs, power
                // meters, but the sections follow in the order scenarios, associations, power
                // meters, other costs.
                int scenarioCount = reader.ReadInt32();
                int associationCount = reader.ReadInt32();
                int otherCostCount = reader.ReadInt32();
                int powerMeterCount = reader.ReadInt32();

                for (int i = 0; i < scenarioCount; i++)
                {
                    ReadScenario(reader, figures);
                }
                for (int i = 0; i < associationCount; i++)
                {
                    // The integers before the scenario and meter labels are skipped; only the
                    // labels form the key.
                    reader.ReadInt32();
                    string scenario = reader.ReadString();
                    reader.ReadInt32();
                    string prefix = scenario + " | " + reader.ReadString() + " | ";
                    Read(reader, figures, prefix, "energy cost per day", "energy cost per billing period", "peak demand charge");
                }
                for (int i = 0; i < powerMeterCount; i++)
                {
                    reader.ReadInt32();
                    Read(reader, figures, reader.ReadString() + " | ", "weighted energy per day (kWh)", "weighted energy per billing period (kWh)", "weighted energy cost per day", "weighted energy cost per billing period", "peak power (kW)", "peak demand charge");
                }
                for (int i = 0; i < otherCostCount; i++)
                {
                    string prefix = reader.ReadString() + " | ";
                    figures.Add(prefix + "cost type", reader.ReadInt32());
                    Read(reader, figures, prefix, "factor", "cost per annum");
                }
                // A second magic number at the end confirms that the counts consumed exactly the
                // sections written.
                if (reader.ReadInt32() != MagicNumber)
                {
                    throw new InvalidDataException("The results file does not end where its counts say.");
                }
            }
            return figures;
        }

        private static void ReadScenario(BinaryReader reader, Dictionary<string, double> figures)
        {
            reader.ReadInt32();
            string prefix = reader.ReadString() + " | ";
            Read(reader, figures, prefix, "cumulative energy (kWh)", "energy per day (kWh)", "energy per billing period (kWh)", "weighted energy per billing period (kWh)", "peak power (kW)");
            // The billing period and the base date are read only to advance past them.
            reader.ReadInt32(); // billing period
            figures.Add(prefix + "share of billing period", reader.ReadDouble());
            figures.Add(prefix + "analysis start (s)", reader.ReadInt32());
            reader.ReadInt64(); // base date
            figures.Add(prefix + "use for peak", reader.ReadBoolean() ? 1 : 0);
            int timeCount = reader.ReadInt32();
            int powerMeterCount = reader.ReadInt32();
            // The time values of the scenario are discarded.
            for (int i = 0; i < timeCount; i++)
            {
                reader.ReadInt32();
            }
            for (int i = 0; i < powerMeterCount; i++)
            {
                reader.ReadInt32();
                string powerMeterPrefix = prefix + reader.ReadString() + " | ";
                Read(reader, figures, powerMeterPrefix, "peak power (kW)", "average power (kW)", "cumulative energy (kWh)", "energy per day (kWh)", "energy per billing period (kWh)");
                // Two consecutive counts are added, and the elements from both are read by the
                // same loop.
                int elementCount = reader.ReadInt32() + reader.ReadInt32();
                for (int j = 0; j < elementCount; j++)
                {
                    reader.ReadInt32();
                    string elementPrefix = powerMeterPrefix + reader.ReadString() + " | ";
                    Read(reader, figures, elementPrefix, "peak power (kW)", "average power (kW)", "cumulative energy (kWh)", "energy per day (kWh)", "energy per billing period (kWh)");
                    reader.ReadInt32(); // pumping or non-pumping
                    int powerCount = reader.ReadInt32();
                    // Each element's power series is skipped, one double per value.
                    for (int k = 0; k < powerCount; k++)
                    {
                        reader.ReadDouble();
                    }
                }
            }
        }

        private static void Read(BinaryReader reader, Dictionary<string, double> figures, string prefix, params string[] names)
        {
            foreach (string name in names)
            {
                // Dictionary.Add throws on a repeated key, so two items with the same label under
                // the same prefix make reading fail.
                figures.Add(prefix + name, reader.ReadDouble());
            }
        }
    }
}
