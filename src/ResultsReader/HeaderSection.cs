using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.ResultsReader
{
    /// <summary>
    /// The first section of a results file: the study's settings and the counts of the sections
    /// that follow.
    /// </summary>
    public class HeaderSection
    {
        #region Private Instance Fields

        int m_magicNumber;
        int m_billingPeriodInDays;
        bool m_calculateNPV;
        double m_interestRate;
        int m_numberOfYears;
        int m_powerMeterCount;
        int m_scenarioCount;
        int m_associationCount;
        int m_otherCostCount;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderSection"/> class.
        /// </summary>
        /// <param name="interestRate">The interest rate, in percent.</param>
        public HeaderSection(int billingPeriodInDays, bool calculateNPV, double interestRate, int numberOfYears, int powerMeterCount, int scenarioCount, int associationCount, int otherCostCount)
        {
            m_magicNumber = MAGIC_NUMBER;
            m_billingPeriodInDays = billingPeriodInDays;
            m_calculateNPV = calculateNPV;
            m_interestRate = interestRate;
            m_numberOfYears = numberOfYears;
            m_powerMeterCount = powerMeterCount;
            m_scenarioCount = scenarioCount;
            m_associationCount = associationCount;
            m_otherCostCount = otherCostCount;
        }

        #endregion

        #region Public methods

        public int GetMagicNumber() { return m_magicNumber; }
        public int GetBillingPeriodInDays() { return m_billingPeriodInDays; }
        public bool GetCalculateNPV() { return m_calculateNPV; }
        public double GetInterestRate() { return m_interestRate; }
        public int GetNumberOfYears() { return m_numberOfYears; }
        public int GetPowerMeterCount() { return m_powerMeterCount; }
        public int GetScenarioCount() { return m_scenarioCount; }
        public int GetAssociationCount() { return m_associationCount; }
        public int GetOtherCostCount() { return m_otherCostCount; }

        public static HeaderSection Read(BinaryReader reader)
        {
            // Arguments are evaluated from left to right, in the order of the file.
            int magicNumber = reader.ReadInt32();
            HeaderSection section = new HeaderSection(reader.ReadInt32(), reader.ReadBoolean(), reader.ReadDouble(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            section.m_magicNumber = magicNumber;
            return section;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(m_magicNumber);
            writer.Write(m_billingPeriodInDays);
            writer.Write(m_calculateNPV);
            writer.Write(m_interestRate);
            writer.Write(m_numberOfYears);
            writer.Write(m_powerMeterCount);
            writer.Write(m_scenarioCount);
            writer.Write(m_associationCount);
            writer.Write(m_otherCostCount);
        }

        #endregion

        #region Public constant members

        /// <summary>
        /// Marks the start and the end of a results file.
        /// </summary>
        public const int MAGIC_NUMBER = 47895348;

        #endregion
    }
}
