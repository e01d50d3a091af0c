/*
 * Runs the energy aggregation engine on small projects worked by hand and reads back the results
 * file it writes for each study. The first test follows the typical month from pump power through
 * meter, scenario and cost sections to the footer. The second feeds in three faulty studies. It
 * then checks which studies still produce an output file and which notifications the thrown
 * exception carries.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syrofen.Calculations.Support;
using Syrofen.Water.EnergyAggregation.Calculations.Domain;
using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;
using Xunit;

namespace Syrofen.Water.EnergyAggregation.Tests
{
    public class EngineTests
    {
        [Fact]
        public void Run_WritesTheFiguresWorkedByHand()
        {
            // The project joins the shared network of two meters and three pumps to study 12, the
            // only type-204 element, so Studies hands exactly one study to Run.
            EnergyAggregationNumericalEngine engine = TestData.Engine(TestData.Load(TestData.Network + TestData.TypicalMonth));
            List<CalculationStepProgressEventArgs> progress = new List<CalculationStepProgressEventArgs>();
            // Handlers are attached before Run so that every progress and finish event of the run
            // is recorded.
            engine.CalculationStepProgress += (sender, e) => progress.Add(e);
            int finished = 0;
            engine.CalculationFinished += (sender, e) => finished++;
            engine.Run(TestData.Studies(engine.DomainDataSet));

            // One finish event is expected for the whole run, and progress is reported only at 50
            // and 100.
            Assert.Equal(1, finished);
            Assert.Equal(new[] { 50, 100 }, progress.Select(p => p.Progress));
            Assert.Equal("Calculating energy aggregation...", progress[0].Message);

            // The output file name is derived from the data set and the study id, so 12 points at
            // the typical month's file; Open must succeed before any section is read.
            EnergyAggregationResultsFileReader reader = new EnergyAggregationResultsFileReader(EnergyAggregationResultDataConnection.OutputFileName(engine.DomainDataSet, 12));
            Assert.True(reader.Open());
            HeaderSection header = reader.HeaderSection;
            // Header: a 30-day period, NPV on, 5 % over 10 years and two power meters.
            Assert.Equal("30 True 5 10 2", TestData.Figures(header.GetBillingPeriodInDays(), header.GetCalculateNPV(), header.GetInterestRate(), header.GetNumberOfYears(), header.GetPowerMeterCount()));

            // Scenario 1: the meters use 90 and 20 kWh in 0.125 days; the peak is 60 kW at the start.
            EnergyManagementScenarioDataSection scenario = reader.EnergyManagementScenarioDataSections[0];
            // The 0.75 is the 75 % weight: 110 kWh / 0.125 days = 880 a day, x 30 = 26400, x 0.75
            // = 19800.
            Assert.Equal("1 0.75 False 110 880 26400 19800 60", TestData.Figures(scenario.ElementID, scenario.PercentOfBillingPeriod, scenario.UseForPeak, scenario.CumulativeUsageInkWh, scenario.AverageUsagePerDayInKWh, scenario.BillingPeriodUsageInkWh, scenario.WeightedBillingPeriodUsageInkWh, scenario.PeakUsageInkW));
            Assert.Equal(new[] { 50, 51 }, scenario.ScenarioPowerMeterDataSections.Select(p => p.ElementID));
            // Scenario 2 peaks at 90 kW at its last step (50 + 0 + 40), although that step's
            // energy is not counted.
            Assert.Equal(90, reader.EnergyManagementScenarioDataSections[1].PeakUsageInkW, Precision);

            // Scenario 2, meter 51: pump 103 uses 30 kWh (its last value counts for no time) but peaks at 40 kW.
            ScenarioPowerMeterDataSection powerMeter = reader.EnergyManagementScenarioDataSections[1].ScenarioPowerMeterDataSections[1];
            // 30 kWh / 0.125 days = 240 a day, x 30 = 7200; the last figure counts the pumps on
            // the meter.
            Assert.Equal("51 30 240 7200 40 1", TestData.Figures(powerMeter.ElementID, powerMeter.CumulativeUsageInkWh, powerMeter.AverageUsePerDayInkWh, powerMeter.BillingPeriodUsageInkWh, powerMeter.PeakUsageInkW, powerMeter.NumberOfScenarioEnergyUseElements));
            ScenarioEnergyUseElementDataSection pump = Assert.Single(powerMeter.ScenarioEnergyUseElementDataSections);
            // The 2 is the pump's PumpingType from the project.
            Assert.Equal("103 PMP-3 2 30 240 7200", TestData.Figures(pump.ElementID, pump.ElementLabel, pump.ScenarioEnergyUseElementType, pump.CumulativeUsageInkWh, pump.AverageUsagePerDayInKWh, pump.BillingPeriodUsageInkWh));

            // Energy cost = billing period use x weight x price; a peak charge only in the peak scenario.
            Assert.Equal(new[] { "1 50 1620 0", "1 51 720 0", "2 50 900 500", "2 51 360 200" },
                reader.ScenarioPowerMeterAssociationDataSections.Select(a => TestData.Figures(a.ElementID, a.PowerMeterElementID, a.BillingPeriodEnergyCost, a.PeakDemandCharge)));

            // Each scenario is weighted here: meter 50 uses 720 x 0.75 + 1200 x 0.25 = 840 a day,
            // its cost 1620 + 900 = 2520 gives 84 a day over 30 days, and the 50 kW peak at 10 a
            // kW costs 500.
            Assert.Equal(new[] { "50 840 25200 84 2520 50 500", "51 180 5400 36 1080 40 200" },
                reader.CrossScenarioPowerMeterSummaryDataSections.Select(s => TestData.Figures(s.ElementID, s.AverageEnergyUsePerDayTotal, s.EnergyUseBillingPeriodTotal, s.AverageEnergyCostPerDayTotal, s.EnergyCostBillingPeriodTotal, s.PeakPower, s.PeakCost)));

            // The tax is 8 % of (2520 + 500 + 1080 + 200) x 365.25 / 30.
            Assert.Equal(new[] { "Maintenance 0 1200 1200", "Tax 1 0.08 4188.2" },
                reader.OtherCostDataSections.Select(o => TestData.Figures(o.OtherCostLabel, o.CostType, o.Factor, o.Cost)));
            // The footer must end with the same magic number as the header.
            Assert.Equal(HeaderSection.MAGIC_NUMBER, reader.FooterSection.GetMagicNumber());
        }

        [Fact]
        public void Run_SkipsAStudyWithAFatalErrorAndReportsTheErrorsWithTheWarnings()
        {
            // Study 13 has no billing period, study 14's weights add up to 90 rather than 100, and
            // study 15 uses scenario 9, whose results have a single time step.
            EnergyAggregationNumericalEngine engine = TestData.Engine(TestData.Load(TestData.Network + TestData.TypicalMonth + @"
  <Element Type='204' Id='13' Label='No period' BillingPeriod='0'>
    <Scenarios ScenarioID='1' PercentOfBillingPeriod='100' UseForPeak='true'/>
  </Element>
  <Element Type='204' Id='14' Label='Short weights' BillingPeriod='30'>
    <Scenarios ScenarioID='1' PercentOfBillingPeriod='75' UseForPeak='true'/>
    <Scenarios ScenarioID='2' PercentOfBillingPeriod='15' UseForPeak='true'/>
  </Element>
  <Element Type='204' Id='15' Label='One step' BillingPeriod='30'>
    <Scenarios ScenarioID='1' PercentOfBillingPeriod='50' UseForPeak='true'/>
    <Scenarios ScenarioID='9' PercentOfBillingPeriod='50' UseForPeak='true'/>
  </Element>
  <Results Scenario='9' TimeSteps='0'>
    <Values Element='101' Field='Power'>1</Values>
  </Results>"));

            // Run does not stop at study 13: study 14 is still calculated, and one exception
            // carries the notifications of all three faulty studies.
            EngineFatalErrorException e = Assert.Throws<EngineFatalErrorException>(() => engine.Run(TestData.Studies(engine.DomainDataSet)));

            // The second notification is keyed to scenario 9 rather than to study 15, and it comes
            // before study 14's.
            Assert.Equal(new[] { 13, 9, 14 }, e.UserNotifications.Select(n => n.ElementID));
            Assert.All(e.UserNotifications, n => Assert.Equal("EnergyAggregationCalcError", n.Source));
            Assert.Contains("'No period'", e.UserNotifications[0].Message);
            Assert.Contains("Scenario 9 of energy aggregation study 'One step'", e.UserNotifications[1].Message);
            Assert.Contains("add up to 90", e.UserNotifications[2].Message);
            // Only study 12 and study 14 leave an output file, since 14's short weights are
            // reported but not fatal; 13 and 15 are skipped.
            Assert.Equal(new[] { true, false, true, false }, new[] { 12, 13, 14, 15 }.Select(id => File.Exists(EnergyAggregationResultDataConnection.OutputFileName(engine.DomainDataSet, id))));
        }

        /// <summary>
        /// Decimal places passed to Assert.Equal when comparing doubles.
        /// </summary>
        const int Precision = 6;
    }
}
