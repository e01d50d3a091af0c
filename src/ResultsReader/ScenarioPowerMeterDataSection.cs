/*
 * Holds one power meter's energy use in one scenario, followed by its pumps, and moves them to and
 * from a stream. Unlike the scenario section, this one writes its own pump count before the pump
 * sections, and Read uses that stored count to know how many to read.
 */
using System.Collections.Generic;
using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.ResultsReader
{
    /// <summary>
    /// The energy use of one power meter in one scenario, with that of each of its pumps.
    /// </summary>
    public class ScenarioPowerMeterDataSection
    {
        public int ElementID { get; set; }
        public double CumulativeUsageInkWh { get; set; }
        public double AverageUsePerDayInkWh { get; set; }
        public double BillingPeriodUsageInkWh { get; set; }
        public double PeakUsageInkW { get; set; }
        /// <summary>
        /// This count is written as it is, while Write then writes every entry in the list, so the
        /// two must agree or the reader falls out of step.
        /// </summary>
        public int NumberOfScenarioEnergyUseElements { get; set; }
        public List<ScenarioEnergyUseElementDataSection> ScenarioEnergyUseElementDataSections { get; } = new List<ScenarioEnergyUseElementDataSection>();

        public static ScenarioPowerMeterDataSection Read(BinaryReader reader)
        {
            ScenarioPowerMeterDataSection section = new ScenarioPowerMeterDataSection();
            section.ElementID = reader.ReadInt32();
            section.CumulativeUsageInkWh = reader.ReadDouble();
            section.AverageUsePerDayInkWh = reader.ReadDouble();
            section.BillingPeriodUsageInkWh = reader.ReadDouble();
            section.PeakUsageInkW = reader.ReadDouble();
            section.NumberOfScenarioEnergyUseElements = reader.ReadInt32();
            // Zero pumps reads no sections and leaves the list empty.
            for (int i = 0; i < section.NumberOfScenarioEnergyUseElements; i++)
            {
                section.ScenarioEnergyUseElementDataSections.Add(ScenarioEnergyUseElementDataSection.Read(reader));
            }
            return section;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(ElementID);
            writer.Write(CumulativeUsageInkWh);
            writer.Write(AverageUsePerDayInkWh);
            writer.Write(BillingPeriodUsageInkWh);
            writer.Write(PeakUsageInkW);
            writer.Write(NumberOfScenarioEnergyUseElements);
            // The number of entries written here must equal NumberOfScenarioEnergyUseElements,
            // which was written just above.
            foreach (ScenarioEnergyUseElementDataSection pump in ScenarioEnergyUseElementDataSections)
            {
                pump.Write(writer);
            }
        }
    }
}
