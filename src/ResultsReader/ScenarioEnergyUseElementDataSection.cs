/*
 * Holds one pump's energy use in one scenario and moves it to and from a stream: an Int32 ID, a
 * length-prefixed string label, an Int32 type and three doubles. Read and Write keep the same
 * order, because the enclosing power meter section reads these back to back.
 */
using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.ResultsReader
{
    /// <summary>
    /// The energy use of one pump in one scenario.
    /// </summary>
    public class ScenarioEnergyUseElementDataSection
    {
        public int ElementID { get; set; }
        public string ElementLabel { get; set; }

        /// <summary>
        /// The pump's pumping type.
        /// </summary>
        public int ScenarioEnergyUseElementType { get; set; }
        public double CumulativeUsageInkWh { get; set; }
        public double AverageUsagePerDayInKWh { get; set; }
        public double BillingPeriodUsageInkWh { get; set; }

        public static ScenarioEnergyUseElementDataSection Read(BinaryReader reader)
        {
            ScenarioEnergyUseElementDataSection section = new ScenarioEnergyUseElementDataSection();
            section.ElementID = reader.ReadInt32();
            // ReadString reads the length prefix that BinaryWriter.Write(string) puts before the
            // characters.
            section.ElementLabel = reader.ReadString();
            section.ScenarioEnergyUseElementType = reader.ReadInt32();
            section.CumulativeUsageInkWh = reader.ReadDouble();
            section.AverageUsagePerDayInKWh = reader.ReadDouble();
            section.BillingPeriodUsageInkWh = reader.ReadDouble();
            return section;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(ElementID);
            // BinaryWriter throws ArgumentNullException for a null string, so ElementLabel must be
            // set before writing.
            writer.Write(ElementLabel);
            writer.Write(ScenarioEnergyUseElementType);
            writer.Write(CumulativeUsageInkWh);
            writer.Write(AverageUsagePerDayInKWh);
            writer.Write(BillingPeriodUsageInkWh);
        }
    }
}
