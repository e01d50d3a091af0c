/*
 * Holds the energy cost and peak demand charge of one scenario and power meter pair and moves them
 * to and from a stream as two Int32s and two doubles, in a fixed order that Read and Write share.
 */
using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.ResultsReader
{
    /// <summary>
    /// The costs of one power meter in one scenario.
    /// </summary>
    public class ScenarioPowerMeterAssociationDataSection
    {
        /// <summary>
        /// The scenario's ID.
        /// </summary>
        public int ElementID { get; set; }
        public int PowerMeterElementID { get; set; }
        public double BillingPeriodEnergyCost { get; set; }
        public double PeakDemandCharge { get; set; }

        public static ScenarioPowerMeterAssociationDataSection Read(BinaryReader reader)
        {
            ScenarioPowerMeterAssociationDataSection section = new ScenarioPowerMeterAssociationDataSection();
            // The scenario ID comes first and the power meter ID second.
            section.ElementID = reader.ReadInt32();
            section.PowerMeterElementID = reader.ReadInt32();
            section.BillingPeriodEnergyCost = reader.ReadDouble();
            section.PeakDemandCharge = reader.ReadDouble();
            return section;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(ElementID);
            writer.Write(PowerMeterElementID);
            writer.Write(BillingPeriodEnergyCost);
            writer.Write(PeakDemandCharge);
        }
    }
}
