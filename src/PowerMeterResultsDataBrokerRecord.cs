/*
 * Answers result-field queries for one power meter across all energy management scenarios of one
 * energy aggregation study, reading from that study's open results file. GetValue asks the result
 * connection for the study's reader and returns NaN when none is open. Otherwise it maps each
 * known field name to a value from the file header or from the cross-scenario meter summary. Two
 * field names build a per-scenario table and its row count, and both keep only the association
 * sections for the given meter, so the count equals the number of rows the table would hold. Any
 * other field name raises ArgumentException.
 */
using System;
using System.Data;

using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
    /// <summary>
    /// Class definition PowerMeterResultsDataBrokerRecord.
    /// </summary>
    public class PowerMeterResultsDataBrokerRecord : EAResultsDataBrokerBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerMeterResultsDataBrokerRecord"/> class.
        /// </summary>
        /// <param name="resultDataConnection">The result data connection.</param>
        /// <param name="resultRecordTypeName">The record type name of the result record.</param>
        public PowerMeterResultsDataBrokerRecord(IResultDataConnection resultDataConnection, string resultRecordTypeName)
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
        /// <param name="timeStep"></param>
        /// <returns></returns>
        public override object GetValue(int powerMeterID, int studyID, string fieldTypeName, int timeStep)
        {
            // The connection registers a reader only for studies whose results file opened
            // successfully, so null here means no results are loaded for this study.
            EnergyAggregationResultsFileReader outputReader = this.EnergyAggregationResultDataConnection.OutputReader(studyID);

            if (outputReader != null)
            {
                // This index selects the meter's entry in the cross-scenario summary sections that
                // the summary fields below read. The billing period and the collection fields do
                // not use it.
                int powerMeterIndex = outputReader.GetCrossScenarioPowerMeterIndexFor(powerMeterID);

                if (fieldTypeName.Equals("PowerMeterResultsRecord_BillingPeriod"))
                {
                    // The billing period comes from the file header, so it is the same for every
                    // meter. It is cast to double to match the other numeric fields.
                    return (double)outputReader.HeaderSection.GetBillingPeriodInDays();
                }
                if (fieldTypeName.Equals("PowerMeterResultsRecord_AverageEnergyUsePerDayTotal"))
                {
                    return outputReader.CrossScenarioPowerMeterSummaryDataSections[powerMeterIndex].AverageEnergyUsePerDayTotal;
                }
                if (fieldTypeName.Equals("PowerMeterResultsRecord_EnergyUseTotalBillingPeriod"))
                {
                    return outputReader.CrossScenarioPowerMeterSummaryDataSections[powerMeterIndex].EnergyUseBillingPeriodTotal;
                }
                if (fieldTypeName.Equals("PowerMeterResultsRecord_AverageEnergyCostPerDayTotal"))
                {
                    return outputReader.CrossScenarioPowerMeterSummaryDataSections[powerMeterIndex].AverageEnergyCostPerDayTotal;
                }
                if (fieldTypeName.Equals("PowerMeterResultsRecord_TotalEnergyCostBillingPeriod"))
                {
                    return outputReader.CrossScenarioPowerMeterSummaryDataSections[powerMeterIndex].EnergyCostBillingPeriodTotal;
                }
                if (fieldTypeName.Equals("PowerMeterResultsRecord_PeakPower"))
                {
                    return outputReader.CrossScenarioPowerMeterSummaryDataSections[powerMeterIndex].PeakPower;
                }
                if (fieldTypeName.Equals("PowerMeterResultsRecord_PeakDemandCost"))
                {
                    return outputReader.CrossScenarioPowerMeterSummaryDataSections[powerMeterIndex].PeakCost;
                }
                // The collection and its count take the meter ID rather than the summary index,
                // because they filter the association sections by PowerMeterElementID.
                if (fieldTypeName.Equals("PowerMeterResultsCollection"))
                {
                    return GetPowerMeterResultsCollection(outputReader, powerMeterID);
                }
                if (fieldTypeName.Equals("PowerMeterResultsCollectionCount"))
                {
                    return GetPowerMeterResultsCollectionCount(outputReader, powerMeterID);
                }

                // Reached only when a reader is open. For a study without results, every name,
                // known or not, returns NaN.
                throw new ArgumentException("Unknown fieldTypeName in PowerMeterResultsDataBrokerRecord::GetValue()");
            }
            else
            {
                return double.NaN;
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Gets the power meter results collection count.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="powerMeterID">The power meter ID.</param>
        /// <returns></returns>
        int GetPowerMeterResultsCollectionCount(EnergyAggregationResultsFileReader reader, int powerMeterID)
        {
            // Counts the association sections whose PowerMeterElementID matches. With sections for
            // meters 5, 7 and 5, meter 5 gives 2. This filter must stay the same as the one in
            // GetPowerMeterResultsCollection so that the count matches that table's rows.
            if (reader != null)
            {
                int count = 0;

                for (int i = 0; i < reader.ScenarioPowerMeterAssociationDataSections.Count; i++)
                {
                    if (reader.ScenarioPowerMeterAssociationDataSections[i].PowerMeterElementID == powerMeterID)
                    {
                        count++;
                    }
                }

                return count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the power meter results collection.
        /// </summary>
        ICollectionFieldListManager GetPowerMeterResultsCollection(EnergyAggregationResultsFileReader reader, int powerMeterID)
        {
            DataTable result = null;

            // The field type is looked up by record name and field name on the data set's type,
            // and it defines the columns of the table built below.
            IResultFieldType resultFieldType = (IResultFieldType)this.ResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("PowerMeterResultsRecord").FieldType("PowerMeterResultsCollection");

            // Creates an empty manager and, through the out parameter, the DataTable that the rows
            // below are written into. The manager is what the caller receives.
            ICollectionFieldListManager collectionFieldListManager = this.NewEmptyCollectionFieldListManager(resultFieldType, CollectionFieldListManagerBase.NullFilterID, out result);

            // Columns are fetched once by name before the loop, and each name must match a column
            // defined by the field type.
            DataColumn powerMeterResultsCollection_ScenarioIDColumn = result.Columns["PowerMeterResultsCollection_ScenarioID"];
            DataColumn powerMeterResultsCollection_EnergyUseSimulatedColumn = result.Columns["PowerMeterResultsCollection_EnergyUseSimulated"];
            DataColumn powerMeterResultsCollection_AverageEnergyUsePerDayColumn = result.Columns["PowerMeterResultsCollection_AverageEnergyUsePerDay"];
            DataColumn powerMeterResultsCollection_EnergyUseTotalBillingPeriodColumn = result.Columns["PowerMeterResultsCollection_EnergyUseTotalBillingPeriod"];
            DataColumn powerMeterResultsCollection_AverageEnergyCostPerDayColumn = result.Columns["PowerMeterResultsCollection_AverageEnergyCostPerDay"];
            DataColumn powerMeterResultsCollection_TotalEnergyCostBillingPeriodColumn = result.Columns["PowerMeterResultsCollection_TotalEnergyCostBillingPeriod"];
            DataColumn powerMeterResultsCollection_PeakPowerColumn = result.Columns["PowerMeterResultsCollection_PeakPower"];
            DataColumn powerMeterResultsCollection_EnergyUseTotalWeightedColumn = result.Columns["PowerMeterResultsCollection_EnergyUseTotalWeighted"];
            DataColumn powerMeterResultsCollection_WeightColumn = result.Columns["PowerMeterResultsCollection_Weight"];

            // BeginLoadData suspends notifications, index upkeep and constraint checks while rows
            // are added, and EndLoadData restores them.
            result.BeginLoadData();

            for (int index = 0; index < reader.ScenarioPowerMeterAssociationDataSections.Count; index++)
            {
                // One row is added for each association section that names this meter, in section
                // order.
                if (reader.ScenarioPowerMeterAssociationDataSections[index].PowerMeterElementID == powerMeterID)
                {
                    ScenarioPowerMeterAssociationDataSection scenarioPowerMeterAssociationDataSection = reader.ScenarioPowerMeterAssociationDataSections[index];
                    DataRow newRow = result.NewRow();

                    // The association's ElementID is the scenario ID. It locates the scenario's
                    // section and this meter's index within that scenario, which is not the
                    // cross-scenario index that GetValue uses.
                    int scenarioID = scenarioPowerMeterAssociationDataSection.ElementID;
                    int energyManagementScenarioIndex = reader.GetEnergyManagementScenarioIndexFor(scenarioID);
                    int powerMeterIndex = reader.GetScenarioPowerMeterIndexFor(scenarioID, powerMeterID);

                    newRow[powerMeterResultsCollection_ScenarioIDColumn] = scenarioID;
                    newRow[powerMeterResultsCollection_EnergyUseSimulatedColumn] = reader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].CumulativeUsageInkWh;
                    newRow[powerMeterResultsCollection_AverageEnergyUsePerDayColumn] = reader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].AverageUsePerDayInkWh;
                    newRow[powerMeterResultsCollection_EnergyUseTotalBillingPeriodColumn] = reader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].BillingPeriodUsageInkWh;
                    // Average cost per day is written as 0.0 in each row, while the billing-period
                    // cost comes from the association section itself.
                    newRow[powerMeterResultsCollection_AverageEnergyCostPerDayColumn] = 0.0;
                    newRow[powerMeterResultsCollection_TotalEnergyCostBillingPeriodColumn] = scenarioPowerMeterAssociationDataSection.BillingPeriodEnergyCost;
                    // Peak power counts only for scenarios flagged UseForPeak, and other scenarios
                    // show 0.0.
                    newRow[powerMeterResultsCollection_PeakPowerColumn] = reader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].UseForPeak ? reader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].PeakUsageInkW : 0.0;
                    // Weighted use is billing-period use times the scenario's
                    // PercentOfBillingPeriod, with no scaling, so 1200 kWh × 0.25 gives 300 kWh.
                    newRow[powerMeterResultsCollection_EnergyUseTotalWeightedColumn] = reader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].BillingPeriodUsageInkWh * reader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].PercentOfBillingPeriod;
                    // The same share is shown as a percentage here, so 0.25 becomes 25.
                    newRow[powerMeterResultsCollection_WeightColumn] = reader.EnergyManagementScenarioDataSections[energyManagementScenarioIndex].PercentOfBillingPeriod * 100.0;

                    result.Rows.Add(newRow);
                }
            }

            result.EndLoadData();

            return collectionFieldListManager;
        }

        #endregion
    }
}
