/*
 * Holds one power meter's totals over all scenarios of a study and moves them to and from a stream
 * as one Int32 followed by six doubles, which BinaryWriter writes as 52 little-endian bytes. The
 * file carries no field tags, so Read and Write must keep the same order for a reader to find the
 * next section.
 */
using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.ResultsReader
{
    /// <summary>
    /// The energy use and costs of one power meter across the scenarios of a study.
    /// </summary>
    public class CrossScenarioPowerMeterSummaryDataSection
    {
        public int ElementID { get; set; }
        public double AverageEnergyUsePerDayTotal { get; set; }
        public double EnergyUseBillingPeriodTotal { get; set; }
        public double AverageEnergyCostPerDayTotal { get; set; }
        public double EnergyCostBillingPeriodTotal { get; set; }
        public double PeakPower { get; set; }
        public double PeakCost { get; set; }

        /// <summary>
        /// A stream that ends early makes ReadInt32 or ReadDouble throw EndOfStreamException, which
        /// is an IOException.
        /// </summary>
        public static CrossScenarioPowerMeterSummaryDataSection Read(BinaryReader reader)
        {
            CrossScenarioPowerMeterSummaryDataSection section = new CrossScenarioPowerMeterSummaryDataSection();
            section.ElementID = reader.ReadInt32();
            section.AverageEnergyUsePerDayTotal = reader.ReadDouble();
            section.EnergyUseBillingPeriodTotal = reader.ReadDouble();
            section.AverageEnergyCostPerDayTotal = reader.ReadDouble();
            section.EnergyCostBillingPeriodTotal = reader.ReadDouble();
            section.PeakPower = reader.ReadDouble();
            section.PeakCost = reader.ReadDouble();
            return section;
        }

        /// <summary>
        /// Writes the fields in exactly the order Read expects them.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(ElementID);
            writer.Write(AverageEnergyUsePerDayTotal);
            writer.Write(EnergyUseBillingPeriodTotal);
            writer.Write(AverageEnergyCostPerDayTotal);
            writer.Write(EnergyCostBillingPeriodTotal);
            writer.Write(PeakPower);
            writer.Write(PeakCost);
        }
    }
}
