// Does the host's part and no more: loads a project file into the stand-in data set, runs the
// energy aggregation engine on every study, and prints the seven result records of each study
// that has results.
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.User;
using Syrofen.Water.EnergyAggregation.Calculations.Domain;

// The first command-line argument is the path of the project file.
DomainDataSet dataSet = DomainDataSet.Load(args[0]);
EnergyAggregationNumericalEngine engine = new EnergyAggregationNumericalEngine(dataSet, "EnergyAggregation");
// Prints each progress report from the engine as its message followed by a percentage.
engine.CalculationStepProgress += (sender, e) => Console.WriteLine($"{e.Message} {e.Progress} %");

// Every element held by support manager 204 is collected and passed to the engine in one run.
IModelingElementManager studyManager = dataSet.SupportElementManager(204);
ModelingElementCollection studies = new ModelingElementCollection();
foreach (int studyID in studyManager.ElementIDs())
{
    studies.Add(studyManager.Element(studyID));
}

// After either exception the notifications are printed and execution goes on, so any results that
// were stored are still printed below.
try
{
    engine.Run(studies);
}
catch (EngineFatalErrorException e)
{
    PrintNotifications("Fatal errors and warnings", e.UserNotifications);
}
catch (EngineWarningsException e)
{
    PrintNotifications("Warnings", e.UserNotifications);
}

IResultDataConnection connection = engine.ResultDataConnection;
// Studies without stored results are skipped, so a study the engine did not finish prints nothing.
foreach (IModelingElement study in studies.Where(s => connection.HasResults(s.Id)))
{
    // The connection is opened per study before any broker read and closed again at the end of the
    // loop body.
    connection.Open(study.Id);
    Console.WriteLine();
    Console.WriteLine($"Study {study.Id} '{study.Label}'");
    // Summary records are read with element ID 0 and a last argument of 0, keyed only by the
    // study.
    PrintRecord("EASummaryResultsRecord", "", 0, study.Id, 0);
    PrintRecord("PowerMeterSummaryResultsRecord", "", 0, study.Id, 0);
    PrintRecord("EAScenarioSummaryResultsRecord", "", 0, study.Id, 0);

    // Both ID lists are read before any per-element record is printed, because the nested loop
    // below needs them.
    int[] powerMeterIDs = Column("PowerMeterSummaryResultsRecord", "PowerMeterSummaryResultsCollection", study.Id);
    int[] scenarioIDs = Column("EAScenarioSummaryResultsRecord", "EAScenarioSummaryResultsCollection", study.Id);
    foreach (int powerMeterID in powerMeterIDs)
    {
        PrintRecord("PowerMeterResultsRecord", $"power meter {powerMeterID}", powerMeterID, study.Id, 0);
    }
    foreach (int scenarioID in scenarioIDs)
    {
        PrintRecord("EAScenarioResultsRecord", $"scenario {scenarioID}", scenarioID, study.Id, 0);
        foreach (int powerMeterID in powerMeterIDs)
        {
            // The two pair records take their keys in opposite orders: power meter then scenario
            // in the first, scenario then power meter in the second.
            PrintRecord("PowerMeterScenarioResultsRecord", $"power meter {powerMeterID}, scenario {scenarioID}", powerMeterID, study.Id, scenarioID);
            PrintRecord("EAScenarioPowerMeterElementResultsRecord", $"scenario {scenarioID}, power meter {powerMeterID}", scenarioID, study.Id, powerMeterID);
        }
    }
    connection.Close(study.Id);
}

void PrintNotifications(string title, IUserNotification[] notifications)
{
    Console.WriteLine(title + ":");
    foreach (IUserNotification notification in notifications)
    {
        Console.WriteLine($"  [{notification.Source}, element {notification.ElementID}] {notification.Message}");
    }
}

// Every field of the record, in schema order: a scalar on one line, a collection a row a line.
void PrintRecord(string recordTypeName, string of, int elementID, int studyID, int last)
{
    // TrimEnd drops the trailing space left when no element description is given.
    Console.WriteLine($"  {recordTypeName} {of}".TrimEnd());
    IResultRecordDataBroker broker = connection.ResultRecordDataBroker(recordTypeName);
    foreach (string fieldTypeName in dataSet.DomainDataSetType().ResultRecordType(recordTypeName).FieldTypeNames)
    {
        object value = broker.GetValue(elementID, studyID, fieldTypeName, last);
        // A collection field prints a heading line, then one line per row as "column = value"
        // pairs joined by commas.
        if (value is ICollectionFieldListManager collection)
        {
            Console.WriteLine($"    {fieldTypeName}:");
            foreach (DataRow row in collection.DataTable.Rows)
            {
                Console.WriteLine("      " + string.Join(", ", collection.DataTable.Columns.Cast<DataColumn>().Select(c => $"{c.ColumnName} = {Text(row[c])}")));
            }
        }
        else
        {
            Console.WriteLine($"    {fieldTypeName} = {Text(value)}");
        }
    }
}

// The ids in the first column of a summary collection.
int[] Column(string recordTypeName, string fieldTypeName, int studyID)
{
    // The field is cast straight to a collection manager, and each first-column cell is unboxed as
    // an int.
    DataTable table = ((ICollectionFieldListManager)connection.ResultRecordDataBroker(recordTypeName).GetValue(0, studyID, fieldTypeName, 0)).DataTable;
    return table.Rows.Cast<DataRow>().Select(row => (int)row[0]).ToArray();
}

string Text(object value)
{
    // Invariant culture keeps the decimal separator a dot whatever the machine's locale is.
    return Convert.ToString(value, CultureInfo.InvariantCulture);
}
