using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.ResultsReader
{
    /// <summary>
    /// One other cost of a study, a yearly amount.
    /// </summary>
    public class OtherCostDataSection
    {
        public string OtherCostLabel { get; set; }
        public int CostType { get; set; }

        /// <summary>
        /// The amount for cost type 0; for cost type 1, the fraction of the yearly energy and
        /// peak costs.
        /// </summary>
        public double Factor { get; set; }
        public double Cost { get; set; }

        public static OtherCostDataSection Read(BinaryReader reader)
        {
            OtherCostDataSection section = new OtherCostDataSection();
            section.OtherCostLabel = reader.ReadString();
            section.CostType = reader.ReadInt32();
            section.Factor = reader.ReadDouble();
            section.Cost = reader.ReadDouble();
            return section;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(OtherCostLabel);
            writer.Write(CostType);
            writer.Write(Factor);
            writer.Write(Cost);
        }

        /// <summary>
        /// The cost type whose factor is a fraction of the yearly energy and peak costs.
        /// </summary>
        public const int PERCENT_COST_TYPE = 1;
    }
}
