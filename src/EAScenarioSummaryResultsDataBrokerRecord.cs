/*
 * Answers summary field queries that span every energy management scenario in a study's energy
 * aggregation output. Energy figures are weighted by each scenario's fraction of the billing
 * period, while cost figures are summed over the cross-scenario power meter summaries. The
 * scenario collection adds one row per scenario. Its peak cost column comes from
 * GetPeakCostForScenario, which gives each tied peak demand charge to a single scenario and caches
 * results per reader and scenario. Without a reader every field yields NaN; with a reader, an
 * unknown field name raises ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.Library;
using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
    public class EAScenarioSummaryResultsDataBrokerRecord : EAResultsDataBrokerBase
    {
        public EAScenarioSummaryResultsDataBrokerRecord(IResultDataConnection resultDataConnection, string resultRecordTypeName)
            : base(resultDataConnection, resultRecordTypeName)
        {
        }

        /// <summary>
        /// elementID and timeStep are not read, since every answer covers the whole study. Names
        /// are matched with string.Equals, which is ordinal and case-sensitive.
        /// </summary>
        public override object GetValue(int elementID, int studyID, string fieldTypeName, int timeStep)
        {
            EnergyAggregationResultsFileReader reader = EnergyAggregationResultDataConnection.OutputReader(studyID);
            if (reader != null)
            {
                if (fieldTypeName.Equals("EAScenarioSummaryResultsRecord_BillingPeriod"))
                {
                    return (double)reader.HeaderSection.GetBillingPeriodInDays();
                }
                else if (fieldTypeName.Equals("EAScenarioSummaryResultsRecord_AverageEnergyUsePerDayTotal"))
                {
                    double averageEnergyUsePerDayTotal = 0;
                    for (int i = 0; i < reader.EnergyManagementScenarioDataSections.Count; i++)
                    {
                        // Each scenario's daily average is weighted by its fraction of the billing
                        // period. With scenario A at 100 kWh/day and 0.75 and scenario B at 200
                        // kWh/day and 0.25, the total is 75 + 50 = 125 kWh/day.
                        averageEnergyUsePerDayTotal += reader.EnergyManagementScenarioDataSections[i].AverageUsagePerDayInKWh * reader.EnergyManagementScenarioDataSections[i].PercentOfBillingPeriod;
                    }
                    return averageEnergyUsePerDayTotal;
                }
                else if (fieldTypeName.Equals("EAScenarioSummaryResultsRecord_AverageEnergyCostPerDayTotal"))
                {
                    double averageEnergyCostPerDayTotal = 0;
                    for (int i = 0; i < reader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
                    {
                        // Unlike energy use, daily costs are added without weighting, one term per
                        // power meter summary.
                        averageEnergyCostPerDayTotal += reader.CrossScenarioPowerMeterSummaryDataSections[i].AverageEnergyCostPerDayTotal;
                    }
                    return averageEnergyCostPerDayTotal;
                }
                else if (fieldTypeName.Equals("EAScenarioSummaryResultsRecord_EnergyUseTotalBillingPeriod"))
                {
                    double energyUseTotalBillingPeriod = 0;
                    for (int i = 0; i < reader.EnergyManagementScenarioDataSections.Count; i++)
                    {
                        // Uses the same weighting as the daily average: billing-period usage times
                        // the scenario's fraction of the billing period, summed over all
                        // scenarios.
                        energyUseTotalBillingPeriod += reader.EnergyManagementScenarioDataSections[i].BillingPeriodUsageInkWh * reader.EnergyManagementScenarioDataSections[i].PercentOfBillingPeriod;
                    }
                    return energyUseTotalBillingPeriod;
                }
                else if (fieldTypeName.Equals("EAScenarioSummaryResultsRecord_EnergyCostTotalBilingPeriod"))
                {
                    return GetEnergyCostBillingPeriodTotal(reader);
                }
                else if (fieldTypeName.Equals("EAScenarioSummaryResultsRecord_PeakCost"))
                {
                    return GetPeakCost(reader);
                }
                else if (fieldTypeName.Equals("EAScenarioSummaryResultsRecord_TotalCostBillingPeriod"))
                {
                    // The total is energy cost plus peak cost, each computed afresh by its own
                    // pass over the power meter summaries.
                    return GetEnergyCostBillingPeriodTotal(reader) + GetPeakCost(reader);
                }
                else if (fieldTypeName.Equals("EAScenarioSummaryResultsCollection"))
                {
                    return GetEAScenarioSummaryResultsCollection(reader);
                }
                else if (fieldTypeName.Equals("EAScenarioSummaryResultsCollectionCount"))
                {
                    return GetEAScenarioSummaryResultsCollectionCount(reader);
                }
            }
            else
            {
                // Without a reader, every field yields NaN.
                return double.NaN;
            }

            throw new ArgumentException("Unknown fieldTypeName in EAScenarioSummaryResultsDataBrokerRecord::GetValue()");
        }



        #region

        /// <summary>
        /// Sums PeakCost over every cross-scenario power meter summary; an empty list gives 0.
        /// </summary>
        private double GetPeakCost(EnergyAggregationResultsFileReader reader)
        {
            double peakCost = 0;
            for (int i = 0; i < reader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
            {
                peakCost += reader.CrossScenarioPowerMeterSummaryDataSections[i].PeakCost;
            }
            return peakCost;
        }

        /// <summary>
        /// Sums the billing-period energy cost of every cross-scenario power meter summary; an
        /// empty list gives 0.
        /// </summary>
        private double GetEnergyCostBillingPeriodTotal(EnergyAggregationResultsFileReader reader)
        {
            double energyCostBillingPeriodTotal = 0;
            for (int i = 0; i < reader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
            {
                energyCostBillingPeriodTotal += reader.CrossScenarioPowerMeterSummaryDataSections[i].EnergyCostBillingPeriodTotal;
            }
            return energyCostBillingPeriodTotal;
        }


        /// <summary>
        /// Gives the number of scenario sections, which is also the row count of the scenario
        /// collection, or 0 for a null reader.
        /// </summary>
        private int GetEAScenarioSummaryResultsCollectionCount(EnergyAggregationResultsFileReader reader)
        {
            if (reader != null)
            {
                return reader.EnergyManagementScenarioDataSections.Count;
            }

            return 0;
        }

        /// <summary>
        /// Builds the scenario summary collection from the field type's schema, with one row per
        /// scenario section in the reader's order. Rows are added between BeginLoadData and
        /// EndLoadData, so constraint checks wait until all rows are in.
        /// </summary>
        private ICollectionFieldListManager GetEAScenarioSummaryResultsCollection(EnergyAggregationResultsFileReader reader)
        {
            DataTable table = null;
            IResultFieldType fieldType = (IResultFieldType)ResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("EAScenarioSummaryResultsRecord").FieldType("EAScenarioSummaryResultsCollection");
            ICollectionFieldListManager collectionFieldListManager = NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out table);

            DataColumn scenarioIdColumn = table.Columns["EAScenarioSummaryResultsCollection_ScenarioID"];
            DataColumn energyUseSimulatedColumn = table.Columns["EAScenarioSummaryResultsCollection_EnergyUseSimulated"];
            DataColumn averageEnergyUsePerDayColumn = table.Columns["EAScenarioSummaryResultsCollection_AverageEnergyUsePerDay"];
            DataColumn energyUseTotalBillingPeriodColumn = table.Columns["EAScenarioSummaryResultsCollection_EnergyUseTotalBillingPeriod"];
            DataColumn weightColumn = table.Columns["EAScenarioSummaryResultsCollection_Weight"];
            DataColumn energyUseTotalWeightedColumn = table.Columns["EAScenarioSummaryResultsCollection_EnergyUseTotalWeighted"];
            DataColumn useForPeakColumn = table.Columns["EAScenarioSummaryResultsCollection_UseForPeak"];
            DataColumn peakPowerColumn = table.Columns["EAScenarioSummaryResultsCollection_PeakPower"];
            DataColumn peakCostTotalBillingPeriodColumn = table.Columns["EAScenarioSummaryResultsCollection_PeakCostTotalBillingPeriod"];

            table.BeginLoadData();

            int numberOfItems = reader.EnergyManagementScenarioDataSections.Count;
            for (int i = 0; i < numberOfItems; i++)
            {
                EnergyManagementScenarioDataSection resultItem = reader.EnergyManagementScenarioDataSections[i];

                DataRow row = table.NewRow();

                row[scenarioIdColumn] = resultItem.ElementID;
                row[energyUseSimulatedColumn] = resultItem.CumulativeUsageInkWh;
                row[averageEnergyUsePerDayColumn] = resultItem.AverageUsagePerDayInKWh;
                row[energyUseTotalBillingPeriodColumn] = resultItem.BillingPeriodUsageInkWh;
                // The stored fraction is shown as a percentage, so 0.25 becomes 25.
                row[weightColumn] = resultItem.PercentOfBillingPeriod * 100;
                row[energyUseTotalWeightedColumn] = resultItem.WeightedBillingPeriodUsageInkWh;
                row[useForPeakColumn] = resultItem.UseForPeak;
                // Scenarios not used for peak show 0 peak power and 0 peak cost, so they add
                // nothing to the peak columns.
                row[peakPowerColumn] = resultItem.UseForPeak ? resultItem.PeakUsageInkW : 0;

                if (resultItem.UseForPeak)
                {
                    row[peakCostTotalBillingPeriodColumn] = GetPeakCostForScenario(reader, resultItem.ElementID);
                }
                else
                {
                    row[peakCostTotalBillingPeriodColumn] = (double)0;
                }

                table.Rows.Add(row);
            }

            table.EndLoadData();

            return collectionFieldListManager;
        }

        /// <summary>
        /// Works out the peak demand charge that falls to one scenario. It gathers the scenario's
        /// charge for each associated power meter and zeroes any charge below that meter's overall
        /// peak cost. When another scenario on the same meter has an equal charge, it keeps the
        /// charge only for the lower scenario ID, and then sums what remains.
        /// </summary>
        private double GetPeakCostForScenario(EnergyAggregationResultsFileReader reader, int scenarioID)
        {
            // A cached value is returned at once; the cache is filled only at the end, so each
            // scenario is computed at most once per reader.
            if (ScenarioPeakCostsCache.ContainsKey(reader) && ScenarioPeakCostsCache[reader].ContainsKey(scenarioID))
            {
                return ScenarioPeakCostsCache[reader][scenarioID];
            }

            // The dictionary is keyed by power meter ID and sized from the header's power meter
            // count. Add throws ArgumentException if one scenario lists the same meter twice.
            IDictionary<int, double> powerMeterPeakDemandCharges = new Dictionary<int, double>(reader.HeaderSection.GetPowerMeterCount());

            for (int i = 0; i < reader.ScenarioPowerMeterAssociationDataSections.Count; i++)
			{
                if (reader.ScenarioPowerMeterAssociationDataSections[i].ElementID == scenarioID)
                {
                    powerMeterPeakDemandCharges.Add(reader.ScenarioPowerMeterAssociationDataSections[i].PowerMeterElementID, reader.ScenarioPowerMeterAssociationDataSections[i].PeakDemandCharge);
                }
			}

            for (int i = 0; i < reader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
            {
                int powerMeterID = reader.CrossScenarioPowerMeterSummaryDataSections[i].ElementID;
                // A scenario keeps a meter's charge only if it is not below that meter's overall
                // PeakCost; smaller charges are set to 0.
                if (powerMeterPeakDemandCharges.ContainsKey(powerMeterID) && powerMeterPeakDemandCharges[powerMeterID] < reader.CrossScenarioPowerMeterSummaryDataSections[i].PeakCost)
                {
                    powerMeterPeakDemandCharges[powerMeterID] = 0;
                }
            }

            for (int i = 0; i < reader.ScenarioPowerMeterAssociationDataSections.Count; i++)
            {
                if (reader.ScenarioPowerMeterAssociationDataSections[i].ElementID != scenarioID)
                {
                    int powerMeterID = reader.ScenarioPowerMeterAssociationDataSections[i].PowerMeterElementID;
                    // Charges within 0.001 of each other count as equal, and the comparison uses
                    // the value left after the previous loop.
                    if (powerMeterPeakDemandCharges.ContainsKey(powerMeterID) && MathLibrary.EqualsWithinAbsoluteTolerance(powerMeterPeakDemandCharges[powerMeterID], reader.ScenarioPowerMeterAssociationDataSections[i].PeakDemandCharge, 0.001))
                    {
                        // Worked example: with scenarios 3 and 5 both charged 40 on a meter whose
                        // peak cost is 40, scenario 3 keeps 40 and scenario 5 gets 0, so the
                        // charge is summed once across the collection.
                        if (scenarioID > reader.ScenarioPowerMeterAssociationDataSections[i].ElementID)
                        {
                            powerMeterPeakDemandCharges[powerMeterID] = 0;
                        }
                    }
                }
            }

            // Sums all remaining charges; a scenario with no associated meters costs 0.
            double peakCostTotalBillingPeriod = 0;
            foreach (KeyValuePair<int, double> powerMeterPeakDemandCharge in powerMeterPeakDemandCharges)
            {
                peakCostTotalBillingPeriod += powerMeterPeakDemandCharge.Value;
            }

            // The inner dictionary is created on first use for this reader. The Add below cannot
            // collide, because a cached entry would have returned earlier.
            if (!ScenarioPeakCostsCache.ContainsKey(reader))
            {
                ScenarioPeakCostsCache.Add(reader, new Dictionary<int, double>());
            }
            ScenarioPeakCostsCache[reader].Add(scenarioID, peakCostTotalBillingPeriod);

            return peakCostTotalBillingPeriod;
        }

        /// <summary>
        /// Lazily created cache mapping each reader to its scenario IDs and their peak costs. Keys
        /// are reader objects, so a different reader instance starts with no entries.
        /// </summary>
        private IDictionary<EnergyAggregationResultsFileReader, IDictionary<int, double>> ScenarioPeakCostsCache
        {
            get
            {
                if (m_scenarioPeakCostsCache == null)
                {
                    m_scenarioPeakCostsCache = new Dictionary<EnergyAggregationResultsFileReader, IDictionary<int, double>>();
                }
                return m_scenarioPeakCostsCache;
            }
        }
        /// <summary>
        /// Backing field for ScenarioPeakCostsCache; null until the property is first read.
        /// </summary>
        private IDictionary<EnergyAggregationResultsFileReader, IDictionary<int, double>> m_scenarioPeakCostsCache;

        #endregion

    }
}
