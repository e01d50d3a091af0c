using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.ResultsReader
{
    /// <summary>
    /// The last section of a results file: the magic number again, so a cut file is seen.
    /// </summary>
    public class FooterSection
    {
        int m_magicNumber = HeaderSection.MAGIC_NUMBER;

        public int GetMagicNumber() { return m_magicNumber; }

        public static FooterSection Read(BinaryReader reader)
        {
            FooterSection section = new FooterSection();
            section.m_magicNumber = reader.ReadInt32();
            return section;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(m_magicNumber);
        }
    }
}
