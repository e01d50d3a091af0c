/*
 * Holds one scenario's energy use and the sections for the power meters in it, and moves them to
 * and from a stream. The scenario's own Int32, double, bool and five doubles come first, then each
 * power meter's section back to back. The number of power meter sections is not written, so Read
 * must be given it, and it must equal the list length that Write used or every later section is
 * misread.
 */
using System.Collections.Generic;
using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.ResultsReader
{
    /// <summary>
    /// The energy use of one scenario of a study, with that of each power meter in it.
    /// </summary>
    public class EnergyManagementScenarioDataSection
    {
        public int ElementID { get; set; }

        /// <summary>
        /// The scenario's share of the billing period, as a fraction.
        /// </summary>
        public double PercentOfBillingPeriod { get; set; }
        public bool UseForPeak { get; set; }
        public double CumulativeUsageInkWh { get; set; }
        public double AverageUsagePerDayInKWh { get; set; }
        public double BillingPeriodUsageInkWh { get; set; }
        public double WeightedBillingPeriodUsageInkWh { get; set; }
        public double PeakUsageInkW { get; set; }
        public List<ScenarioPowerMeterDataSection> ScenarioPowerMeterDataSections { get; } = new List<ScenarioPowerMeterDataSection>();

        /// <summary>
        /// The power meter count is not stored in the section; the results reader passes the count
        /// from the header.
        /// </summary>
        public static EnergyManagementScenarioDataSection Read(BinaryReader reader, int powerMeterCount)
        {
            EnergyManagementScenarioDataSection section = new EnergyManagementScenarioDataSection();
            section.ElementID = reader.ReadInt32();
            section.PercentOfBillingPeriod = reader.ReadDouble();
            // BinaryReader reads the bool as a single byte, matching what BinaryWriter writes for
            // it.
            section.UseForPeak = reader.ReadBoolean();
            section.CumulativeUsageInkWh = reader.ReadDouble();
            section.AverageUsagePerDayInKWh = reader.ReadDouble();
            section.BillingPeriodUsageInkWh = reader.ReadDouble();
            section.WeightedBillingPeriodUsageInkWh = reader.ReadDouble();
            section.PeakUsageInkW = reader.ReadDouble();
            // Each power meter section reads its own pump sections, so the stream position after
            // this loop depends on every nested count.
            for (int i = 0; i < powerMeterCount; i++)
            {
                section.ScenarioPowerMeterDataSections.Add(ScenarioPowerMeterDataSection.Read(reader));
            }
            return section;
        }

        /// <summary>
        /// Writes every power meter in the list but no count, so the list must have as many entries
        /// as the header's power meter count.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(ElementID);
            writer.Write(PercentOfBillingPeriod);
            writer.Write(UseForPeak);
            writer.Write(CumulativeUsageInkWh);
            writer.Write(AverageUsagePerDayInKWh);
            writer.Write(BillingPeriodUsageInkWh);
            writer.Write(WeightedBillingPeriodUsageInkWh);
            writer.Write(PeakUsageInkW);
            foreach (ScenarioPowerMeterDataSection powerMeter in ScenarioPowerMeterDataSections)
            {
                powerMeter.Write(writer);
            }
        }
    }
}
