/*
 * Answers field queries for one power meter within one energy management scenario, reading them
 * from the study's energy aggregation output reader. GetValue turns the scenario ID and the meter
 * ID into section indexes. It then either returns one stored kWh or kW figure or builds a
 * collection of the meter's energy-use elements. When no reader is available for the study, every
 * field yields NaN; with a reader, a field name it does not recognise raises ArgumentException.
 */
using System;
using System.Data;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
    public class EAScenarioPowerMeterElementResultsDataBrokerRecord : EAResultsDataBrokerBase
    {
        public EAScenarioPowerMeterElementResultsDataBrokerRecord(IResultDataConnection resultDataConnection, string resultRecordTypeName)
            : base(resultDataConnection, resultRecordTypeName)
        {
        }

        /// <summary>
        /// The fourth argument is the power meter ID, not a time step. Both IDs are turned into
        /// indexes before the field name is looked at, so they are resolved even for names that
        /// match nothing. Field names are compared with string.Equals, which is ordinal and
        /// case-sensitive, and fieldTypeName must not be null.
        /// </summary>
        public override object GetValue(int scenarioID, int studyID, string fieldTypeName, int powerMeterID)
        {
            EnergyAggregationResultsFileReader reader = EnergyAggregationResultDataConnection.OutputReader(studyID);

            if (reader != null)
            {
                int scenarioIndex = reader.GetEnergyManagementScenarioIndexFor(scenarioID);
                int powerMeterIndex = reader.GetScenarioPowerMeterIndexFor(scenarioID, powerMeterID);

                if (fieldTypeName.Equals("EAScenarioPowerMeterElementResultsRecord_EnergyUseSimulated"))
                    return reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].CumulativeUsageInkWh;

                else if (fieldTypeName.Equals("EAScenarioPowerMeterElementResultsRecord_AverageEnergyUsePerDay"))
                    return reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].AverageUsePerDayInkWh;

                else if (fieldTypeName.Equals("EAScenarioPowerMeterElementResultsRecord_EnergyUseTotalBillingPeriod"))
                    return reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].BillingPeriodUsageInkWh;

                else if (fieldTypeName.Equals("EAScenarioPowerMeterElementResultsRecord_PeakPower"))
                    return reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].PeakUsageInkW;

                else if (fieldTypeName.Equals("EAScenarioPowerMeterResultsCollection"))
                    return GetEAScenarioPowerMeterResultsCollection(reader, scenarioIndex, powerMeterIndex);

                else if (fieldTypeName.Equals("EAScenarioPowerMeterResultsCollectionCount"))
                    return GetEAScenarioPowerMeterResultsCollectionCount(reader, scenarioIndex, powerMeterIndex);
            }
            else
            {
                // A missing reader gives NaN for every field, the collection and count names
                // included, so callers get a double where they might expect a collection.
                return double.NaN;
            }

            // Reached only when a reader exists and no branch above matched the field name.
            throw new ArgumentException("Unknown fieldTypeName in EAScenarioPowerMeterElementResultsDataBrokerRecord::GetValue()");

        }



        #region

        /// <summary>
        /// Reports how many energy-use element sections the meter has in the scenario, or 0 when
        /// the reader is null.
        /// </summary>
        private int GetEAScenarioPowerMeterResultsCollectionCount(EnergyAggregationResultsFileReader reader, int scenarioIndex, int powerMeterIndex)
        {
            if (reader != null)
            {
                return reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].NumberOfScenarioEnergyUseElements;
            }

            return 0;
        }

        /// <summary>
        /// Builds the meter's collection field. An empty collection manager and its backing table
        /// come from the field type's schema, then one row per energy-use element section is
        /// appended in the reader's order.
        /// </summary>
        private ICollectionFieldListManager GetEAScenarioPowerMeterResultsCollection(EnergyAggregationResultsFileReader reader, int scenarioIndex, int powerMeterIndex)
        {

            DataTable table = null;
            IResultFieldType fieldType = (IResultFieldType)ResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("EAScenarioPowerMeterElementResultsRecord").FieldType("EAScenarioPowerMeterResultsCollection");
            ICollectionFieldListManager collectionFieldListManager = NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out table);

            // Columns are looked up by name, so these names must match the collection field type's
            // schema; a name that is not found yields a null column.
            DataColumn elementIDColumn = table.Columns["EAScenarioPowerMeterResultsCollection_ElementID"];
            DataColumn elementTypeIDColumn = table.Columns["EAScenarioPowerMeterResultsCollection_ElementTypeID"];
            DataColumn labelColumn = table.Columns["EAScenarioPowerMeterResultsCollection_Label"];
            DataColumn spmPumpingTypeColumn = table.Columns["SPMPumpingType"];
            DataColumn energyUseSimulatedColumn = table.Columns["EAScenarioPowerMeterResultsCollection_EnergyUseSimulated"];
            DataColumn averageEnergyUsePerDayColumn = table.Columns["EAScenarioPowerMeterResultsCollection_AverageEnergyUsePerDay"];
            DataColumn energyUseTotalBillingPeriodColumn = table.Columns["EAScenarioPowerMeterResultsCollection_EnergyUseTotalBillingPeriod"];

            // BeginLoadData suspends notifications, index upkeep and constraint checks until
            // EndLoadData, which checks constraints again and can throw if the rows break them.
            table.BeginLoadData();

            int numberOfItems = reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].NumberOfScenarioEnergyUseElements;
            for (int i = 0; i < numberOfItems; i++)
            {
                ScenarioEnergyUseElementDataSection resultItem = reader.EnergyManagementScenarioDataSections[scenarioIndex].ScenarioPowerMeterDataSections[powerMeterIndex].ScenarioEnergyUseElementDataSections[i];

                DataRow row = table.NewRow();

                row[elementIDColumn] = resultItem.ElementID;
                // Every row gets element type ID 0, while the element's own type value goes into
                // the SPMPumpingType column.
                row[elementTypeIDColumn] = 0;
                row[labelColumn] = resultItem.ElementLabel;
                row[spmPumpingTypeColumn] = resultItem.ScenarioEnergyUseElementType;
                row[energyUseSimulatedColumn] = resultItem.CumulativeUsageInkWh;
                row[averageEnergyUsePerDayColumn] = resultItem.AverageUsagePerDayInKWh;
                row[energyUseTotalBillingPeriodColumn] = resultItem.BillingPeriodUsageInkWh;

                table.Rows.Add(row);
            }

            table.EndLoadData();

            // The rows were added to the table handed back together with this manager, and that
            // manager is what the caller receives.
            return collectionFieldListManager;
        }


        #endregion

    }
}
