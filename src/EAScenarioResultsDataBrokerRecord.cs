/*
 * Answers field queries for one energy management scenario from the study's energy aggregation
 * output reader. GetValue maps the scenario ID to its section index. It then returns a
 * scenario-wide total, the scenario's weight as a percentage, or a collection with one row per
 * power meter in the scenario. Without a reader every field yields NaN; with one, an unrecognised
 * field name raises ArgumentException.
 */
using System;
using System.Data;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
    public class EAScenarioResultsDataBrokerRecord : EAResultsDataBrokerBase
    {
        public EAScenarioResultsDataBrokerRecord(IResultDataConnection resultDataConnection, string resultRecordTypeName)
            : base(resultDataConnection, resultRecordTypeName)
        {
        }

        /// <summary>
        /// The timeStep argument is not read, since every result here is per scenario. Field names
        /// are matched with string.Equals, which is ordinal and case-sensitive.
        /// </summary>
        public override object GetValue(int scenarioID, int studyID, string fieldTypeName, int timeStep)
        {
            EnergyAggregationResultsFileReader reader = EnergyAggregationResultDataConnection.OutputReader(studyID);
            if (reader != null)
            {
                int scenarioIndex = reader.GetEnergyManagementScenarioIndexFor(scenarioID);

                // PercentOfBillingPeriod is a fraction, and the Weight field shows it as a
                // percentage, so 0.25 becomes 25. The other totals are returned as stored.
                if (fieldTypeName.Equals("EAScenarioResultsRecord_EnergyUseTotalSimulated"))
                    return reader.EnergyManagementScenarioDataSections[scenarioIndex].CumulativeUsageInkWh;

                else if (fieldTypeName.Equals("EAScenarioResultsRecord_AverageEnergyUsePerDayTotal"))
                    return reader.EnergyManagementScenarioDataSections[scenarioIndex].AverageUsagePerDayInKWh;

                else if (fieldTypeName.Equals("EAScenarioResultsRecord_EnergyUseTotalBillingPeriod"))
                    return reader.EnergyManagementScenarioDataSections[scenarioIndex].BillingPeriodUsageInkWh;

                else if (fieldTypeName.Equals("EAScenarioResultsRecord_EnergyUseTotalWeighted"))
                    return reader.EnergyManagementScenarioDataSections[scenarioIndex].WeightedBillingPeriodUsageInkWh;

                else if (fieldTypeName.Equals("EAScenarioResultsRecord_Weight"))
                    return reader.EnergyManagementScenarioDataSections[scenarioIndex].PercentOfBillingPeriod * 100;

                else if (fieldTypeName.Equals("EAScenarioResultsCollection"))
                    return GetEAScenarioResultsCollection(reader, scenarioIndex);

                else if (fieldTypeName.Equals("EAScenarioResultsCollectionCount"))
                    return GetEAScenarioResultsCollectionCount(reader, scenarioIndex);
            }
            else
            {
                // A missing reader gives NaN even for the collection and count fields.
                return double.NaN;
            }

            // Reached only when a reader exists and no branch above matched the field name.
            throw new ArgumentException("Unknown fieldTypeName in EAScenarioResultsDataBrokerRecord::GetValue()");

        }



        #region

        /// <summary>
        /// Counts the power meter sections stored under the scenario, or 0 for a null reader.
        /// </summary>
        private int GetEAScenarioResultsCollectionCount(EnergyAggregationResultsFileReader reader, int scenarioIndex)
        {
            if (reader != null)
            {
                return reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections.Count;
            }

            return 0;
        }

        /// <summary>
        /// Builds the scenario's collection field from the field type's schema. The manager and its
        /// empty table come from NewEmptyCollectionFieldListManager, and each power meter section
        /// adds one row in the reader's order. The rows are added inside a
        /// BeginLoadData/EndLoadData block, which defers constraint checks until the end.
        /// </summary>
        private ICollectionFieldListManager GetEAScenarioResultsCollection(EnergyAggregationResultsFileReader reader, int scenarioIndex)
        {

            DataTable table = null;
            IResultFieldType fieldType = (IResultFieldType)ResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("EAScenarioResultsRecord").FieldType("EAScenarioResultsCollection");
            ICollectionFieldListManager collectionFieldListManager = NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out table);

            // Column names must match the collection field type's schema; a name that is not found
            // gives a null column.
            DataColumn powerMeterIdColumn = table.Columns["EAScenarioResultsCollection_PowerMeterID"];
            DataColumn energyUseSimulatedColumn = table.Columns["EAScenarioResultsCollection_EnergyUseSimulated"];
            DataColumn averageEnergyUsePerDayColumn = table.Columns["EAScenarioResultsCollection_AverageEnergyUsePerDay"];
            DataColumn energyUseTotalBillingPeriodColumn = table.Columns["EAScenarioResultsCollection_EnergyUseTotalBillingPeriod"];
            DataColumn peakPowerColumn = table.Columns["EAScenarioResultsCollection_PeakPower"];
            DataColumn peakCostTotalBillingPeriodColumn = table.Columns["EAScenarioResultsCollection_PeakCostTotalBillingPeriod"];

            table.BeginLoadData();

            int numberOfItems = reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections.Count;
            for (int i = 0; i < numberOfItems; i++)
            {
                ScenarioPowerMeterDataSection resultItem = reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[i];

                DataRow row = table.NewRow();

                // The power meter ID column takes the section's ElementID, because each section
                // here stands for one power meter.
                row[powerMeterIdColumn] = resultItem.ElementID;
                row[energyUseSimulatedColumn] = resultItem.CumulativeUsageInkWh;
                row[averageEnergyUsePerDayColumn] = resultItem.AverageUsePerDayInkWh;
                row[energyUseTotalBillingPeriodColumn] = resultItem.BillingPeriodUsageInkWh;
                row[peakPowerColumn] = resultItem.PeakUsageInkW;
                // Peak cost is always written as 0; the cast keeps the boxed value a double rather
                // than an int.
                row[peakCostTotalBillingPeriodColumn] = (double)0;

                table.Rows.Add(row);
            }

            table.EndLoadData();

            return collectionFieldListManager;
        }

        #endregion

    }
}
