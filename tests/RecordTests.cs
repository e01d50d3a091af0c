/*
 * Reads the seven result record types of the typical month through the connection's record
 * brokers, field by field and row by row, and compares them with figures worked out by hand.
 * Fields and Rows turn a record's values into space-separated strings through TestData.Figures, so
 * each check is a single string comparison. Every broker call takes an element id, the study id
 * 12, a field name and a last argument whose meaning depends on the record. Two tests rerun the
 * engine on changed projects and replace the connection; another closes the study to see what a
 * closed study gives.
 */
using System;
using System.Data;
using System.Linq;
using Syrofen.Domain;
using Xunit;

namespace Syrofen.Water.EnergyAggregation.Tests
{
    /// <summary>
    /// The seven result records of the typical month (study 12), worked by hand as in EngineTests.
    /// </summary>
    public class RecordTests
    {
        /// <summary>
        /// Every broker call below reads study 12 through this connection, so the study must be
        /// open.
        /// </summary>
        IResultDataConnection m_connection;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from a fresh engine run
        /// with study 12 open.
        /// </summary>
        public RecordTests()
        {
            m_connection = TestData.Run(TestData.Network + TestData.TypicalMonth).ResultDataConnection;
            m_connection.Open(12);
        }

        /// <summary>
        /// Totals: 25200 + 5400 = 30600 kWh, 2520 + 1080 = 3600 for energy, 500 + 200 = 700 for
        /// peaks, 1200 + 4188.2 = 5388.2 other costs, and 3600 + 700 = 4300 for the period.
        /// </summary>
        [Fact]
        public void EASummaryResultsRecord_GivesTheStudyCostsAndTheNetPresentValue()
        {
            // A year is 365.25 / 30 billing periods of 4300, plus 1200 and the tax of 4188.2; the
            // annuity factor of 5 % over 10 years is 7.721735.
            Assert.Equal("30 30600 3600 0 700 5388.2 4300 365.25 57740.7 5 10 445858.380026",
                Fields("EASummaryResultsRecord", 0, 0, "BillingPeriod", "EnergyUseTotalBillingPeriod", "EnergyCostTotalBillingPeriod", "EnergyUsePeak", "PeakCharge", "OtherCostsTotal", "TotalCostBillingPeriod", "NPVPeriod", "CostTotalPerAnnum", "AnnualInterestRate", "Years", "NetPresentValue"));
            // The record gives the tax factor as the project's 8, while the results file holds
            // 0.08.
            Assert.Equal(new[] { "Maintenance 0 1200 1200", "Tax 1 8 4188.2" }, Rows("EASummaryResultsRecord", 0, "OtherCostCollection", 0));
        }

        [Fact]
        public void PowerMeterSummaryResultsRecord_GivesTheTotalsOfAllMeters()
        {
            // These are the sums of the two meter rows: 840 + 180 = 1020 kWh a day and 84 + 36 =
            // 120 a day in cost.
            Assert.Equal("30 1020 30600 120 3600 700 4300",
                Fields("PowerMeterSummaryResultsRecord", 0, 0, "BillingPeriod", "AverageEnergyUsePerDayTotal", "EnergyUseTotalBillingPeriod", "AverageEnergyCostPerDayTotal", "EnergyCostTotalBillingPeriod", "PeakCost", "TotalCostBillingPeriod"));
            Assert.Equal(new[] { "50 840 25200 84 2520 50 500", "51 180 5400 36 1080 40 200" }, Rows("PowerMeterSummaryResultsRecord", 0, "PowerMeterSummaryResultsCollection", 0));
        }

        [Fact]
        public void PowerMeterScenarioResultsRecord_GivesAMeterInAScenarioWithItsPumps()
        {
            // Here elementID is the meter and last is the scenario: meter 50 in scenario 2 uses
            // 150 kWh / 0.125 days = 1200 a day, which is 36000 over 30 days.
            Assert.Equal("30 150 1200 36000 50", Fields("PowerMeterScenarioResultsRecord", 50, 2, "BillingPeriod", "EnergyUseTotalSimulated", "AverageEnergyUsePerDayTotal", "EnergyUseTotalBillingPeriod", "PeakPower"));
            // Pump 102 runs at 0 kW in scenario 2, so its row is all zeros but is still listed.
            Assert.Equal(new[] { "101 0 PMP-1 0 150 1200 36000", "102 0 PMP-2 1 0 0 0" }, Rows("PowerMeterScenarioResultsRecord", 50, "PowerMeterScenarioResultsCollection", 2));
            // Scenario 1 does not count for the peak.
            Assert.Equal("0", Fields("PowerMeterScenarioResultsRecord", 50, 1, "PeakPower"));
        }

        [Fact]
        public void PowerMeterResultsRecord_GivesAMeterAcrossTheScenarios()
        {
            // Meter 51 across scenarios: 160 x 0.75 + 240 x 0.25 = 180 kWh a day and 720 + 360 =
            // 1080 in cost; only scenario 2 sets its 40 kW peak.
            Assert.Equal("30 180 5400 36 1080 40 200",
                Fields("PowerMeterResultsRecord", 51, 0, "BillingPeriod", "AverageEnergyUsePerDayTotal", "EnergyUseTotalBillingPeriod", "AverageEnergyCostPerDayTotal", "TotalEnergyCostBillingPeriod", "PeakPower", "PeakDemandCost"));
            // There is one row per scenario; the last two fields are the weighted use (4800 x 0.75
            // = 3600) and the percent weight.
            Assert.Equal(new[] { "1 20 160 4800 0 720 0 3600 75", "2 30 240 7200 0 360 40 1800 25" }, Rows("PowerMeterResultsRecord", 51, "PowerMeterResultsCollection", 0));
        }

        [Fact]
        public void EAScenarioSummaryResultsRecord_GivesTheWeightedTotalsAndEachScenario()
        {
            // These totals must agree with those of PowerMeterSummaryResultsRecord.
            Assert.Equal("30 1020 120 30600 3600 700 4300",
                Fields("EAScenarioSummaryResultsRecord", 0, 0, "BillingPeriod", "AverageEnergyUsePerDayTotal", "AverageEnergyCostPerDayTotal", "EnergyUseTotalBillingPeriod", "EnergyCostTotalBilingPeriod", "PeakCost", "TotalCostBillingPeriod"));
            // Scenario 2 adds both meters, 150 + 30 = 180 kWh, weighted 43200 x 0.25 = 10800; only
            // it carries the 90 kW peak and its 700 cost.
            Assert.Equal(new[] { "1 110 880 26400 75 19800 False 0 0", "2 180 1440 43200 25 10800 True 90 700" }, Rows("EAScenarioSummaryResultsRecord", 0, "EAScenarioSummaryResultsCollection", 0));
        }

        [Fact]
        public void EAScenarioResultsRecord_GivesAScenarioWithItsMeters()
        {
            // This record takes the scenario id, 2, as its element id.
            Assert.Equal("180 1440 43200 10800 25", Fields("EAScenarioResultsRecord", 2, 0, "EnergyUseTotalSimulated", "AverageEnergyUsePerDayTotal", "EnergyUseTotalBillingPeriod", "EnergyUseTotalWeighted", "Weight"));
            // There is one row per meter in scenario 2, and 50 and 40 are each meter's own peak.
            Assert.Equal(new[] { "50 150 1200 36000 50 0", "51 30 240 7200 40 0" }, Rows("EAScenarioResultsRecord", 2, "EAScenarioResultsCollection", 0));
        }

        [Fact]
        public void EAScenarioPowerMeterElementResultsRecord_GivesAMeterInAScenarioWithItsPumps()
        {
            // The scenario goes in elementID and the meter in last, the reverse of
            // PowerMeterScenarioResultsRecord; meter 50 peaks at 40 kW (30 + 10) even though
            // scenario 1 does not count for the study's peak.
            Assert.Equal("90 720 21600 40", Fields("EAScenarioPowerMeterElementResultsRecord", 1, 50, "EnergyUseSimulated", "AverageEnergyUsePerDay", "EnergyUseTotalBillingPeriod", "PeakPower"));
            // Pump 101 gives 30 + 30 + 0 = 60 kWh, since the last step's value counts for no time.
            Assert.Equal(new[] { "101 0 PMP-1 0 60 480 14400", "102 0 PMP-2 1 30 240 7200" }, Rows("EAScenarioPowerMeterElementResultsRecord", 1, "EAScenarioPowerMeterResultsCollection", 50));
        }

        [Fact]
        public void GetValue_GivesNaNForAStudyThatIsNotOpenAndRefusesUnknownNames()
        {
            // With study 12 closed, every broker answers NaN, even for a field name that does not
            // exist.
            m_connection.Close(12);
            foreach (string recordTypeName in RecordTypeNames)
            {
                Assert.Equal(double.NaN, m_connection.ResultRecordDataBroker(recordTypeName).GetValue(50, 12, "Unknown", 1));
            }

            m_connection.Open(12);
            foreach (string recordTypeName in RecordTypeNames)
            {
                // Once the study is open, an unknown field name is rejected with ArgumentException
                // instead.
                Assert.Throws<ArgumentException>(() => m_connection.ResultRecordDataBroker(recordTypeName).GetValue(50, 12, "Unknown", 1));
            }
            // An unknown record type fails as soon as its broker is asked for, with exactly
            // Exception.
            Assert.Throws<Exception>(() => m_connection.ResultRecordDataBroker("UnknownRecord"));
        }

        [Fact]
        public void EASummaryResultsRecord_GivesNoNetPresentValueWhenItIsNotCalculated()
        {
            // This replaces the constructor's connection with one from a run where only the NPV
            // flag is off.
            m_connection = TestData.Run(TestData.Network + TestData.TypicalMonth.Replace("CalculateNPV='true'", "CalculateNPV='false'")).ResultDataConnection;
            m_connection.Open(12);

            // The yearly cost is still worked out, while the interest rate, years and NPV read as
            // NaN.
            Assert.Equal("57740.7 NaN NaN NaN", Fields("EASummaryResultsRecord", 0, 0, "CostTotalPerAnnum", "AnnualInterestRate", "Years", "NetPresentValue"));
        }

        [Fact]
        public void EAScenarioSummaryResultsCollection_LeavesAMetersPeakCostToTheScenarioThatSetsIt()
        {
            // Scenario 3 repeats scenario 2, so they tie for the peak and the lower id carries it;
            // scenario 1 peaks lower.
            m_connection = TestData.Run(TestData.Network + @"
  <Element Type='204' Id='12' Label='Three peaks' BillingPeriod='30'>
    <Scenarios ScenarioID='1' PercentOfBillingPeriod='40' UseForPeak='true'/>
    <Scenarios ScenarioID='3' PercentOfBillingPeriod='30' UseForPeak='true'/>
    <Scenarios ScenarioID='2' PercentOfBillingPeriod='30' UseForPeak='true'/>
  </Element>
  <Results Scenario='3' TimeSteps='0 3600 7200 10800'>
    <Values Element='101' Field='Power'>50 50 50 50</Values>
    <Values Element='102' Field='Power'>0 0 0 0</Values>
    <Values Element='103' Field='Power'>10 10 10 40</Values>
  </Results>").ResultDataConnection;
            m_connection.Open(12);

            // Rows follow the study's order of scenarios (1, 3, 2), not their ids. The last field
            // is the peak cost, still 700 although scenario 2 is weighted 30 instead of 25, so the
            // peak charge is not weighted.
            Assert.Equal(new[] { "1 0", "3 0", "2 700" }, Rows("EAScenarioSummaryResultsRecord", 0, "EAScenarioSummaryResultsCollection", 0).Select(r => r.Split(' ')[0] + " " + r.Split(' ').Last()));
        }

        /// <summary>
        /// These are the seven record types read in this class.
        /// </summary>
        static readonly string[] RecordTypeNames = { "EASummaryResultsRecord", "PowerMeterSummaryResultsRecord", "PowerMeterScenarioResultsRecord", "PowerMeterResultsRecord", "EAScenarioSummaryResultsRecord", "EAScenarioResultsRecord", "EAScenarioPowerMeterElementResultsRecord" };

        /// <summary>
        /// The record's scalar fields, named without the record's prefix, with a space between them.
        /// </summary>
        string Fields(string recordTypeName, int elementID, int last, params string[] fieldNames)
        {
            IResultRecordDataBroker broker = m_connection.ResultRecordDataBroker(recordTypeName);
            // The field name is the record type, an underscore and the short name, and 12 is the
            // study id; Figures rounds each double to six decimals.
            return TestData.Figures(fieldNames.Select(f => broker.GetValue(elementID, 12, recordTypeName + "_" + f, last)).ToArray());
        }

        /// <summary>
        /// The rows of a collection field, a line each; the count field must agree.
        /// </summary>
        string[] Rows(string recordTypeName, int elementID, string fieldTypeName, int last)
        {
            IResultRecordDataBroker broker = m_connection.ResultRecordDataBroker(recordTypeName);
            // A collection field returns a list manager rather than a number, and its rows come
            // from that manager's DataTable.
            DataTable table = ((ICollectionFieldListManager)broker.GetValue(elementID, 12, fieldTypeName, last)).DataTable;
            // The record also reports the row count under the field name followed by Count.
            Assert.Equal(table.Rows.Count, broker.GetValue(elementID, 12, fieldTypeName + "Count", last));
            // ItemArray gives each row's cells in column order, so the expected strings list the
            // columns from left to right.
            return table.Rows.Cast<DataRow>().Select(row => TestData.Figures(row.ItemArray)).ToArray();
        }
    }
}
