/*
 * Answers study-wide summary fields from the energy aggregation output: billing-period energy use
 * and costs, peak charges, other costs, a yearly cost and, when the header asks for it, a net
 * present value. Energy cost and peak charge are sums over the cross-scenario power meter
 * summaries, and other costs are summed over the other-cost sections. GetCostTotalPerAnnum
 * combines all three, and its result drives the NPV. Without a reader every field yields NaN; with
 * a reader, an unknown field name raises ArgumentException.
 */
using System;
using System.Data;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
    public class EASummaryResultsDataBrokerRecord : EAResultsDataBrokerBase
    {
        public EASummaryResultsDataBrokerRecord(IResultDataConnection resultDataConnection, string resultRecordTypeName)
            : base(resultDataConnection, resultRecordTypeName)
        {
        }

        /// <summary>
        /// elementID and timeStep are not read. Field names are matched with string.Equals, which
        /// is ordinal and case-sensitive.
        /// </summary>
        public override object GetValue(int elementID, int studyID, string fieldTypeName, int timeStep)
        {
            EnergyAggregationResultsFileReader reader = EnergyAggregationResultDataConnection.OutputReader(studyID);
            if (reader != null)
            {
                if (fieldTypeName.Equals("EASummaryResultsRecord_BillingPeriod"))
                {
                    return (double)reader.HeaderSection.GetBillingPeriodInDays();
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_EnergyUseTotalBillingPeriod"))
                {
                    double energyUseTotalBillingPeriod = 0;
                    for (int i = 0; i < reader.EnergyManagementScenarioDataSections.Count; i++)
                    {
                        // Billing-period usage is weighted by each scenario's fraction of the
                        // billing period: 1000 kWh at 0.6 plus 500 kWh at 0.4 gives 800 kWh.
                        energyUseTotalBillingPeriod += reader.EnergyManagementScenarioDataSections[i].BillingPeriodUsageInkWh * reader.EnergyManagementScenarioDataSections[i].PercentOfBillingPeriod;
                    }
                    return energyUseTotalBillingPeriod;
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_EnergyCostTotalBillingPeriod"))
                {
                    return GetEnergyCostTotalBillingPeriod(reader);
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_EnergyUsePeak"))
                {
                    return (double)0;
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_PeakCharge"))
                {
                    return GetPeakCharge(reader);
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_OtherCostsTotal"))
                {
                    return GetOtherCostsTotal(reader);
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_TotalCostBillingPeriod"))
                {
                    // Other costs are left out of the billing-period total; they enter only the
                    // yearly total in GetCostTotalPerAnnum.
                    return GetEnergyCostTotalBillingPeriod(reader) + GetPeakCharge(reader);
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_NPVPeriod"))
                {
                    // The NPV period is fixed at 365.25 days, the same year length used to scale
                    // billing-period costs to a year.
                    return 365.25;
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_CostTotalPerAnnum"))
                {
                    return GetCostTotalPerAnnum(reader);
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_AnnualInterestRate"))
                {
                    // Interest rate, years and NPV all return NaN unless the header's NPV flag is
                    // set.
                    if(reader.HeaderSection.GetCalculateNPV())
                    {
                        return reader.HeaderSection.GetInterestRate();
                    }
                    else
                    {
                        return double.NaN;
                    }
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_Years"))
                {
                    if (reader.HeaderSection.GetCalculateNPV())
                    {
                        return reader.HeaderSection.GetNumberOfYears();
                    }
                    else
                    {
                        return double.NaN;
                    }
                }
                else if (fieldTypeName.Equals("EASummaryResultsRecord_NetPresentValue"))
                {
                    if (reader.HeaderSection.GetCalculateNPV())
                    {
                        // The rate is stored as a percentage, so 5 becomes 0.05.
                        double i = reader.HeaderSection.GetInterestRate() * 0.01;
                        double n = reader.HeaderSection.GetNumberOfYears();
                        // This is the present value of an equal yearly cost over n years, ((1+i)^n
                        // - 1) / (i(1+i)^n). With i = 0.05 and n = 10 the factor is about 7.72, so
                        // 1000 a year gives about 7722. A rate of 0 makes the factor 0/0, which is
                        // NaN in double arithmetic.
                        return (Math.Pow(1.0 + i, n) - 1.0) / (i * Math.Pow(1 + i, n)) * GetCostTotalPerAnnum(reader);
                    }
                    else
                    {
                        return double.NaN;
                    }
                }
                else if (fieldTypeName.Equals("OtherCostCollection"))
                {
                    return GetOtherCostCollectionResults(reader);
                }
                else if (fieldTypeName.Equals("OtherCostCollectionCount"))
                {
                    return GetOtherCostCollectionResultsCount(reader);
                }
            }
            else
            {
                return double.NaN;
            }

            // Reached only when a reader exists and no branch above matched the field name.
            throw new ArgumentException("Unknown fieldTypeName in EASummaryResultsDataBrokerRecord::GetValue()");
        }



        #region

        /// <summary>
        /// Sums billing-period energy cost over every cross-scenario power meter summary; 0 when
        /// there are none.
        /// </summary>
        double GetEnergyCostTotalBillingPeriod(EnergyAggregationResultsFileReader reader)
        {
            double energyCostTotalBillingPeriod = 0;
            for (int i = 0; i < reader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
            {
                CrossScenarioPowerMeterSummaryDataSection powerMeterSummary = reader.CrossScenarioPowerMeterSummaryDataSections[i];
                energyCostTotalBillingPeriod += powerMeterSummary.EnergyCostBillingPeriodTotal;
            }
            return energyCostTotalBillingPeriod;
        }

        /// <summary>
        /// Sums PeakCost over the same summaries; 0 when there are none.
        /// </summary>
        double GetPeakCharge(EnergyAggregationResultsFileReader reader)
        {
            double peakCharge = 0;
            for (int i = 0; i < reader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
            {
                CrossScenarioPowerMeterSummaryDataSection powerMeterSummary = reader.CrossScenarioPowerMeterSummaryDataSections[i];
                peakCharge += powerMeterSummary.PeakCost;
            }
            return peakCharge;
        }

        /// <summary>
        /// Sums the Cost of every other-cost section, without any scaling.
        /// </summary>
        double GetOtherCostsTotal(EnergyAggregationResultsFileReader reader)
        {
            double otherCostsTotal = 0;
            for (int i = 0; i < reader.OtherCostDataSections.Count; i++)
            {
                OtherCostDataSection otherCost = reader.OtherCostDataSections[i];
                otherCostsTotal += otherCost.Cost;
            }
            return otherCostsTotal;
        }

        double GetCostTotalPerAnnum(EnergyAggregationResultsFileReader reader)
        {
            // Billing-period energy and peak costs are scaled to a year, and other costs are added
            // as they are. With a 30-day period, 500 energy and 100 peak give 600 × 365.25 / 30 =
            // 7305, plus 200 other costs for 7505. A zero-day period makes the scale infinite.
            return (GetEnergyCostTotalBillingPeriod(reader) + GetPeakCharge(reader)) * (365.25 / reader.HeaderSection.GetBillingPeriodInDays()) + GetOtherCostsTotal(reader);
        }


        /// <summary>
        /// Gives one per other-cost section, matching the collection's row count.
        /// </summary>
        private int GetOtherCostCollectionResultsCount(EnergyAggregationResultsFileReader reader)
        {
            return reader.OtherCostDataSections.Count;
        }

        /// <summary>
        /// Builds the other-cost collection from the field type's schema. The manager and its empty
        /// table come from NewEmptyCollectionFieldListManager, and each other-cost section adds one
        /// row in reader order. Rows are added between BeginLoadData and EndLoadData, which defers
        /// constraint checks until all rows are in.
        /// </summary>
        private ICollectionFieldListManager GetOtherCostCollectionResults(EnergyAggregationResultsFileReader reader)
        {

            DataTable table = null;
            IResultFieldType fieldType = (IResultFieldType)ResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("EASummaryResultsRecord").FieldType("OtherCostCollection");
            ICollectionFieldListManager collectionFieldListManager = NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out table);

            // Column names must match the field type's schema, and CostType is looked up without
            // the collection prefix. A name that is not found yields a null column.
            DataColumn labelColumn = table.Columns["OtherCostCollection_Label"];
            DataColumn costTypeColumn = table.Columns["CostType"];
            DataColumn factorColumn = table.Columns["OtherCostCollection_Factor"];
            DataColumn costColumn = table.Columns["OtherCostCollection_Cost"];

            table.BeginLoadData();

            for (int i = 0; i < reader.OtherCostDataSections.Count; i++)
            {
                OtherCostDataSection resultItem = reader.OtherCostDataSections[i];

                DataRow row = table.NewRow();

                row[labelColumn] = resultItem.OtherCostLabel;

                int costType = resultItem.CostType;
                row[costTypeColumn] = costType;
                // The percent cost type stores its factor as a fraction and shows it as a
                // percentage. Other types are shown as stored.
                row[factorColumn] = costType == OtherCostDataSection.PERCENT_COST_TYPE ? resultItem.Factor * 100 : resultItem.Factor;

                row[costColumn] = resultItem.Cost;

                table.Rows.Add(row);
            }

            table.EndLoadData();

            return collectionFieldListManager;
        }

        #endregion

    }
}
