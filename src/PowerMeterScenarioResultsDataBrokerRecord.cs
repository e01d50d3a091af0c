/*
 * Answers result-field queries for one power meter within one energy management scenario of an
 * energy aggregation study, reading from that study's open results file. GetValue resolves the
 * scenario's section index and the meter's index within that scenario once. It then maps each
 * known field name to a value from the header or from that scenario-meter section. Two field names
 * return a table of the energy use elements under this meter in this scenario and the table's row
 * count, and both take their size from NumberOfScenarioEnergyUseElements. With no reader open
 * every field gives NaN, and with an open reader an unknown field name raises ArgumentException.
 */
using System;
using System.Data;

using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
    /// <summary>
    /// Class definition PowerMeterScenarioResultsDataBrokerRecord.
    /// </summary>
    public class PowerMeterScenarioResultsDataBrokerRecord : EAResultsDataBrokerBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerMeterScenarioResultsDataBrokerRecord"/> class.
        /// </summary>
        /// <param name="resultDataConnection">The result data connection.</param>
        /// <param name="resultRecordTypeName">The record type name of the result record.</param>
        public PowerMeterScenarioResultsDataBrokerRecord(IResultDataConnection resultDataConnection, string resultRecordTypeName)
            : base(resultDataConnection, resultRecordTypeName)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the value corresponding to the fieldTypeName.
        /// </summary>
        /// <param name="powerMeterID"></param>
        /// <param name="studyID"></param>
        /// <param name="fieldTypeName"></param>
        /// <param name="scenarioID"></param>
        /// <returns></returns>
        public override object GetValue(int powerMeterID, int studyID, string fieldTypeName, int scenarioID)
        {
            // OutputReader returns null unless the connection opened this study's results file,
            // and that null leads to the NaN branch below.
            EnergyAggregationResultsFileReader outputReader = this.EnergyAggregationResultDataConnection.OutputReader(studyID);

            if (outputReader != null)
            {
                // Both indexes are resolved before the field name is matched, so every field
                // except the billing period reads through the same scenario and meter position.
                int energyManagementScenarioIndex = outputReader.GetEnergyManagementScenarioIndexFor(scenarioID);
                int powerMeterIndex = outputReader.GetScenarioPowerMeterIndexFor(scenarioID, powerMeterID);

                if (fieldTypeName.Equals("PowerMeterScenarioResultsRecord_BillingPeriod"))
                {
                    // The billing period is taken from the header, so it does not vary by scenario
                    // or by meter.
                    return (double)outputReader.HeaderSection.GetBillingPeriodInDays();
                }
                if (fieldTypeName.Equals("PowerMeterScenarioResultsRecord_EnergyUseTotalSimulated"))
                {
                    // Simulated use reads CumulativeUsageInkWh, while the billing-period field
                    // below reads BillingPeriodUsageInkWh from the same section.
                    return outputReader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].CumulativeUsageInkWh;
                }
                if (fieldTypeName.Equals("PowerMeterScenarioResultsRecord_AverageEnergyUsePerDayTotal"))
                {
                    return outputReader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].AverageUsePerDayInkWh;
                }
                if (fieldTypeName.Equals("PowerMeterScenarioResultsRecord_EnergyUseTotalBillingPeriod"))
                {
                    return outputReader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].BillingPeriodUsageInkWh;
                }
                if (fieldTypeName.Equals("PowerMeterScenarioResultsRecord_PeakPower"))
                {
                    // Peak power is reported only when the scenario is flagged UseForPeak and is
                    // 0.0 otherwise, the same rule the per-scenario rows in
                    // PowerMeterResultsDataBrokerRecord follow.
                    return outputReader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].UseForPeak ? outputReader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].PeakUsageInkW : 0.0;
                }
                if (fieldTypeName.Equals("PowerMeterScenarioResultsCollection"))
                {
                    // The collection takes the resolved indexes rather than IDs, so it reads
                    // exactly the section that the other fields read.
                    return GetPowerMeterScenarioResultsCollection(outputReader, powerMeterIndex, energyManagementScenarioIndex);
                }

                if (fieldTypeName.Equals("PowerMeterScenarioResultsCollectionCount"))
                {
                    return GetPowerMeterScenarioResultsCollectionCount(outputReader, powerMeterIndex, energyManagementScenarioIndex);
                }

                throw new ArgumentException("Unknown fieldTypeName in PowerMeterScenarioResultsDataBrokerRecord::GetValue()");
            }
            else
            {
                return double.NaN;
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Gets the power meter scenario results collection count.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="powerMeterIndex">Index of the power meter.</param>
        /// <param name="scenarioIndex">Index of the scenario.</param>
        /// <returns></returns>
        int GetPowerMeterScenarioResultsCollectionCount(EnergyAggregationResultsFileReader reader, int powerMeterIndex, int scenarioIndex)
        {
            // Returns the stored element count rather than counting rows. The collection loop uses
            // the same number, so the two agree.
            return reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].NumberOfScenarioEnergyUseElements;
        }

        /// <summary>
        /// Gets the power meter scenario results collection.
        /// </summary>
        ICollectionFieldListManager GetPowerMeterScenarioResultsCollection(EnergyAggregationResultsFileReader reader, int powerMeterIndex, int scenarioIndex)
        {
            DataTable result = null;

            // The field type, looked up by record name and field name, defines the table's
            // columns.
            IResultFieldType resultFieldType = (IResultFieldType)this.ResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("PowerMeterScenarioResultsRecord").FieldType("PowerMeterScenarioResultsCollection");

            // The manager goes back to the caller, and the rows go into the DataTable returned
            // through the out parameter.
            ICollectionFieldListManager collectionFieldListManager = this.NewEmptyCollectionFieldListManager(resultFieldType, CollectionFieldListManagerBase.NullFilterID, out result);

            DataColumn powerMeterScenarioResultsCollection_ElementIDColumn = result.Columns["PowerMeterScenarioResultsCollection_ElementID"];
            DataColumn powerMeterScenarioResultsCollection_ElementTypeIDColumn = result.Columns["PowerMeterScenarioResultsCollection_ElementTypeID"];
            DataColumn powerMeterScenarioResultsCollection_LabelColumn = result.Columns["PowerMeterScenarioResultsCollection_Label"];
            DataColumn pmsPumpingTypeColumn = result.Columns["PMSPumpingType"];
            DataColumn powerMeterScenarioResultsCollection_EnergyUseSimulatedColumn = result.Columns["PowerMeterScenarioResultsCollection_EnergyUseSimulated"];
            DataColumn powerMeterScenarioResultsCollection_AverageEnergyUsePerDayColumn = result.Columns["PowerMeterScenarioResultsCollection_AverageEnergyUsePerDay"];
            DataColumn powerMeterScenarioResultsCollection_EnergyUseTotalBillingPeriodColumn = result.Columns["PowerMeterScenarioResultsCollection_EnergyUseTotalBillingPeriod"];

            // Load mode suspends notifications, index upkeep and constraint checks until
            // EndLoadData is called.
            result.BeginLoadData();

            // The loop bound is the stored count, so ScenarioEnergyUseElementDataSections must
            // hold at least that many entries. A count of 0 gives an empty table.
            int numberOfScenarioEnergyUseElements = reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].NumberOfScenarioEnergyUseElements;
            for (int energyElementIndex = 0; energyElementIndex < numberOfScenarioEnergyUseElements; energyElementIndex++)
            {
                ScenarioEnergyUseElementDataSection scenarioEnergyElementDataSection = reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].ScenarioEnergyUseElementDataSections[energyElementIndex];
                DataRow newRow = result.NewRow();

                newRow[powerMeterScenarioResultsCollection_ElementIDColumn] = scenarioEnergyElementDataSection.ElementID;
                // The element type ID is written as 0 in every row.
                newRow[powerMeterScenarioResultsCollection_ElementTypeIDColumn] = 0;
                newRow[powerMeterScenarioResultsCollection_LabelColumn] = scenarioEnergyElementDataSection.ElementLabel;
                // The PMSPumpingType column receives the element's ScenarioEnergyUseElementType.
                newRow[pmsPumpingTypeColumn] = scenarioEnergyElementDataSection.ScenarioEnergyUseElementType;
                newRow[powerMeterScenarioResultsCollection_EnergyUseSimulatedColumn] = scenarioEnergyElementDataSection.CumulativeUsageInkWh;
                newRow[powerMeterScenarioResultsCollection_AverageEnergyUsePerDayColumn] = scenarioEnergyElementDataSection.AverageUsagePerDayInKWh;
                newRow[powerMeterScenarioResultsCollection_EnergyUseTotalBillingPeriodColumn] = scenarioEnergyElementDataSection.BillingPeriodUsageInkWh;

                result.Rows.Add(newRow);
            }

            // EndLoadData restores normal table behaviour and checks constraints on the loaded
            // rows before the manager is returned.
            result.EndLoadData();

            return collectionFieldListManager;
        }
        #endregion
    }
}
