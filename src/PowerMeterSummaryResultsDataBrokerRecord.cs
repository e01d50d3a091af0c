/*
 * Answers power meter summary result fields for a study from that study's energy aggregation
 * results file, fetched through the result data connection. GetValue picks the answer by field
 * type name. The billing period comes from the file header. Most other fields add up one value
 * across every cross-scenario power meter summary section, and the collection field builds a table
 * with one row per section. When the connection gives no reader for the study, the answer is NaN.
 */
using System;
using System.Data;
using Syrofen.Domain;
using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;
using Syrofen.Domain.ModelingObjects;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
  public class PowerMeterSummaryResultsDataBrokerRecord :
      EAResultsDataBrokerBase
  {

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="resultDataConnection">An open IResultDataConnection.</param>
    /// <param name="resultRecordTypeName">The name of the result record type in the domain.</param>
    public PowerMeterSummaryResultsDataBrokerRecord(
        IResultDataConnection resultDataConnection,
        string resultRecordTypeName)
        : base (resultDataConnection, resultRecordTypeName)
    { }

    #endregion

    #region IDataBroker interface

    /// <summary>
    /// Each call fetches the reader for studyID again and then compares fieldTypeName with each
    /// known name in turn. Equals here is an ordinal, case-sensitive comparison, so names must
    /// match exactly.
    /// </summary>
    public override object GetValue(int elementID, int studyID, string fieldTypeName, int timeStep)
    {
      EnergyAggregationResultsFileReader outputReader = EnergyAggregationResultDataConnection.OutputReader(studyID);

      // The null-reader path returns Double.NaN for every field name, including the collection and
      // count fields, so callers cannot assume the result type matches the field.
      if (outputReader != null)
      {
        if (fieldTypeName.Equals("PowerMeterSummaryResultsRecord_BillingPeriod"))
        {
          // The cast makes the boxed result a double, the same type as the summed fields.
          return (double)outputReader.HeaderSection.GetBillingPeriodInDays();
        }
        if (fieldTypeName.Equals("PowerMeterSummaryResultsRecord_AverageEnergyUsePerDayTotal"))
        {
          double total = 0.0;
          // Sums across all sections in list order, and no sections gives 0.0. For example,
          // sections with 12.5 and 7.5 give 20.0.
          for (int i = 0; i < outputReader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
          {
            total += outputReader.CrossScenarioPowerMeterSummaryDataSections[i].AverageEnergyUsePerDayTotal;
          }
          return total;
        }
        if (fieldTypeName.Equals("PowerMeterSummaryResultsRecord_EnergyUseTotalBillingPeriod"))
        {
          double total = 0.0;
          for (int i = 0; i < outputReader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
          {
            total += outputReader.CrossScenarioPowerMeterSummaryDataSections[i].EnergyUseBillingPeriodTotal;
          }
          return total;
        }
        if (fieldTypeName.Equals("PowerMeterSummaryResultsRecord_AverageEnergyCostPerDayTotal"))
        {
          double total = 0.0;
          for (int i = 0; i < outputReader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
          {
            total += outputReader.CrossScenarioPowerMeterSummaryDataSections[i].AverageEnergyCostPerDayTotal;
          }
          return total;
        }
        if (fieldTypeName.Equals("PowerMeterSummaryResultsRecord_EnergyCostTotalBillingPeriod"))
        {
          return GetEnergyCostTotalBillingPeriod(outputReader);
        }
        if (fieldTypeName.Equals("PowerMeterSummaryResultsRecord_PeakCost"))
        {
          return GetPeakCostTotal(outputReader);
        }
        if (fieldTypeName.Equals("PowerMeterSummaryResultsRecord_TotalCostBillingPeriod"))
        {
          // Each helper loops over the sections separately and the two sums are added. For
          // example, an energy cost total of 300.0 plus a peak cost total of 45.0 gives 345.0.
          return GetEnergyCostTotalBillingPeriod(outputReader) + GetPeakCostTotal(outputReader);
        }
        if (fieldTypeName.Equals("PowerMeterSummaryResultsCollection"))
        {
          return GetPowerMeterSummaryResultsCollection(outputReader);
        }
        if (fieldTypeName.Equals("PowerMeterSummaryResultsCollectionCount"))
        {
          return GetPowerMeterSummaryResultsCollectionCount(outputReader);
        }

        // Reached only when a reader exists but no name matched.
        throw new ArgumentException("Unknown fieldTypeName in PowerMeterSummaryResultsDataBrokerRecord::GetValue()");
      }
      return Double.NaN;
    }

    /// <summary>
    /// Shared by the energy cost field and the total cost field so both use the same sum.
    /// </summary>
    private double GetEnergyCostTotalBillingPeriod(EnergyAggregationResultsFileReader reader)
    {
      double returnValue = 0.0;
      for (int i = 0; i < reader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
      {
        returnValue += reader.CrossScenarioPowerMeterSummaryDataSections[i].EnergyCostBillingPeriodTotal;
      }
      return returnValue;
    }
    /// <summary>
    /// Shared by the peak cost field and the total cost field. No sections gives 0.0.
    /// </summary>
    private double GetPeakCostTotal(EnergyAggregationResultsFileReader reader)
    {
      double returnValue = 0.0;
      for (int i = 0; i < reader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
      {
        returnValue += reader.CrossScenarioPowerMeterSummaryDataSections[i].PeakCost;
      }
      return returnValue;
    }
    /// <summary>
    /// Returns an int, so GetValue boxes an int here rather than a double.
    /// </summary>
    private int GetPowerMeterSummaryResultsCollectionCount(EnergyAggregationResultsFileReader reader)
    {
      return reader.CrossScenarioPowerMeterSummaryDataSections.Count;
    }
    private ICollectionFieldListManager GetPowerMeterSummaryResultsCollection(EnergyAggregationResultsFileReader reader)
    {
      DataTable dataTable;
      // Resolves the collection field's definition from the domain schema by record type and field
      // type names. The cast throws if the object found is not an IResultFieldType.
      IResultFieldType fieldType = (IResultFieldType)ResultDataConnection.DomainDataSet
          .DomainDataSetType().ResultRecordType("PowerMeterSummaryResultsRecord").
          FieldType("PowerMeterSummaryResultsCollection");
      // The manager comes with the empty table it fills, handed back through the out parameter.
      // Rows are loaded into that table before the manager is returned.
      ICollectionFieldListManager newManager = NewEmptyCollectionFieldListManager(fieldType,
          CollectionFieldListManagerBase.NullFilterID, out dataTable);

      // Columns are found by name. A name absent from the table gives a null column, and assigning
      // through a null column throws when a row is filled.
      DataColumn pmIDColumn =
          dataTable.Columns["PowerMeterSummaryResultsCollection_PowerMeterID"];
      DataColumn avgEnergyUsePerDayColumn =
          dataTable.Columns["PowerMeterSummaryResultsCollection_AverageEnergyUsePerDay"];
      DataColumn energyUseTotalBillPeriodColumn =
          dataTable.Columns["PowerMeterSummaryResultsCollection_EnergyUseTotalBillingPeriod"];
      DataColumn avgEnergyCostPerDayColumn =
          dataTable.Columns["PowerMeterSummaryResultsCollection_AverageEnergyCostPerDay"];
      DataColumn energyCostTotalBillPeriodColumn =
          dataTable.Columns["PowerMeterSummaryResultsCollection_EnergyCostTotalBillingPeriod"];
      DataColumn peakPowerColumn =
          dataTable.Columns["PowerMeterSummaryResultsCollection_PeakPower"];
      DataColumn peakCostColumn =
          dataTable.Columns["PowerMeterSummaryResultsCollection_PeakCost"];

      // BeginLoadData turns off notifications, index upkeep and constraints during the bulk add.
      // EndLoadData turns them back on and checks the constraints at that point.
      dataTable.BeginLoadData();
      for (int i = 0; i < reader.CrossScenarioPowerMeterSummaryDataSections.Count; i++)
      {
        DataRow row = dataTable.NewRow();

        // One row per section, in section order, with the section's ElementID stored as the power
        // meter ID.
        row[pmIDColumn] = reader.CrossScenarioPowerMeterSummaryDataSections[i].ElementID;
        row[avgEnergyUsePerDayColumn] = reader.CrossScenarioPowerMeterSummaryDataSections[i].AverageEnergyUsePerDayTotal;
        row[energyUseTotalBillPeriodColumn] = reader.CrossScenarioPowerMeterSummaryDataSections[i].EnergyUseBillingPeriodTotal;
        row[avgEnergyCostPerDayColumn] = reader.CrossScenarioPowerMeterSummaryDataSections[i].AverageEnergyCostPerDayTotal;
        row[energyCostTotalBillPeriodColumn] = reader.CrossScenarioPowerMeterSummaryDataSections[i].EnergyCostBillingPeriodTotal;
        row[peakPowerColumn] = reader.CrossScenarioPowerMeterSummaryDataSections[i].PeakPower;
        row[peakCostColumn] = reader.CrossScenarioPowerMeterSummaryDataSections[i].PeakCost;
        dataTable.Rows.Add(row);
      }
      dataTable.EndLoadData();

      return newManager;
    }

    #endregion

  }
}
