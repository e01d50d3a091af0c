using System.Collections.Generic;
using System.IO;

namespace Syrofen.Water.EnergyAggregation.Calculations.ResultsReader
{
    /// <summary>
    /// Reads the results file (.ea2) of one energy aggregation study.
    /// </summary>
    public class EnergyAggregationResultsFileReader
    {
        #region Private Instance Fields

        string m_fileName;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EnergyAggregationResultsFileReader"/> class.
        /// </summary>
        /// <param name="fileName">Name of the results file.</param>
        public EnergyAggregationResultsFileReader(string fileName)
        {
            m_fileName = fileName;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reads the whole file.
        /// </summary>
        /// <returns><c>false</c> when the file is missing or cannot be read to its end.</returns>
        public bool Open()
        {
            Close();
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(m_fileName)))
                {
                    HeaderSection = HeaderSection.Read(reader);
                    for (int i = 0; i < HeaderSection.GetScenarioCount(); i++)
                    {
                        EnergyManagementScenarioDataSections.Add(EnergyManagementScenarioDataSection.Read(reader, HeaderSection.GetPowerMeterCount()));
                    }
                    for (int i = 0; i < HeaderSection.GetAssociationCount(); i++)
                    {
                        ScenarioPowerMeterAssociationDataSections.Add(ScenarioPowerMeterAssociationDataSection.Read(reader));
                    }
                    for (int i = 0; i < HeaderSection.GetPowerMeterCount(); i++)
                    {
                        CrossScenarioPowerMeterSummaryDataSections.Add(CrossScenarioPowerMeterSummaryDataSection.Read(reader));
                    }
                    for (int i = 0; i < HeaderSection.GetOtherCostCount(); i++)
                    {
                        OtherCostDataSections.Add(OtherCostDataSection.Read(reader));
                    }
                    FooterSection = FooterSection.Read(reader);
                }
                return true;
            }
            catch (IOException)
            {
                Close();
                return false;
            }
        }

        /// <summary>
        /// Lets the results go.
        /// </summary>
        public void Close()
        {
            HeaderSection = null;
            FooterSection = null;
            EnergyManagementScenarioDataSections.Clear();
            ScenarioPowerMeterAssociationDataSections.Clear();
            CrossScenarioPowerMeterSummaryDataSections.Clear();
            OtherCostDataSections.Clear();
        }

        /// <summary>
        /// The position of a scenario in <see cref="EnergyManagementScenarioDataSections"/>, -1 when absent.
        /// </summary>
        public int GetEnergyManagementScenarioIndexFor(int scenarioID)
        {
            return EnergyManagementScenarioDataSections.FindIndex(s => s.ElementID == scenarioID);
        }

        /// <summary>
        /// The position of a power meter within a scenario's power meters, -1 when absent.
        /// </summary>
        public int GetScenarioPowerMeterIndexFor(int scenarioID, int powerMeterID)
        {
            int scenarioIndex = GetEnergyManagementScenarioIndexFor(scenarioID);
            if (scenarioIndex < 0)
                return -1;
            return EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections.FindIndex(p => p.ElementID == powerMeterID);
        }

        /// <summary>
        /// The position of a power meter in <see cref="CrossScenarioPowerMeterSummaryDataSections"/>, -1 when absent.
        /// </summary>
        public int GetCrossScenarioPowerMeterIndexFor(int powerMeterID)
        {
            return CrossScenarioPowerMeterSummaryDataSections.FindIndex(p => p.ElementID == powerMeterID);
        }

        #endregion

        #region Public Properties

        public HeaderSection HeaderSection { get; private set; }
        public FooterSection FooterSection { get; private set; }
        public List<EnergyManagementScenarioDataSection> EnergyManagementScenarioDataSections { get; } = new List<EnergyManagementScenarioDataSection>();
        public List<ScenarioPowerMeterAssociationDataSection> ScenarioPowerMeterAssociationDataSections { get; } = new List<ScenarioPowerMeterAssociationDataSection>();
        public List<CrossScenarioPowerMeterSummaryDataSection> CrossScenarioPowerMeterSummaryDataSections { get; } = new List<CrossScenarioPowerMeterSummaryDataSection>();
        public List<OtherCostDataSection> OtherCostDataSections { get; } = new List<OtherCostDataSection>();

        #endregion
    }
}
