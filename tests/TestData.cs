using System;
using System.Globalization;
using System.Linq;
using System.IO;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.EnergyAggregation.Calculations.Domain;

namespace Syrofen.Water.EnergyAggregation.Tests
{
    /// <summary>
    /// Small project files to run the engine on.
    /// </summary>
    static class TestData
    {
        /// <summary>
        /// Meter 50 (0.1 a kWh, 10 a kW) with pumps 101 and 102, meter 51 (0.2 a kWh, 5 a kW) with
        /// pump 103, and three hours of results (0.125 days) for scenarios 1 and 2.
        /// </summary>
        public const string Network = @"
  <Element Type='205' Id='50' Label='Meter A' EnergyPrice='0.1' DemandCharge='10'/>
  <Element Type='205' Id='51' Label='Meter B' EnergyPrice='0.2' DemandCharge='5'/>
  <Element Type='69' Id='101' Label='PMP-1' PowerMeterID='50' PumpingType='0'/>
  <Element Type='69' Id='102' Label='PMP-2' PowerMeterID='50' PumpingType='1'/>
  <Element Type='69' Id='103' Label='PMP-3' PowerMeterID='51' PumpingType='2'/>
  <Results Scenario='1' TimeSteps='0 3600 7200 10800'>
    <Values Element='101' Field='Power'>30 30 0 0</Values>
    <Values Element='102' Field='Power'>10 10 10 10</Values>
    <Values Element='103' Field='Power'>20 0 0 0</Values>
  </Results>
  <Results Scenario='2' TimeSteps='0 3600 7200 10800'>
    <Values Element='101' Field='Power'>50 50 50 50</Values>
    <Values Element='102' Field='Power'>0 0 0 0</Values>
    <Values Element='103' Field='Power'>10 10 10 40</Values>
  </Results>";

        /// <summary>
        /// Study 12: 30 days, scenario 1 for 75 % and scenario 2 for 25 % and the peak, 1200 a
        /// year of maintenance and a tax of 8 % of the yearly energy and peak costs.
        /// </summary>
        public const string TypicalMonth = @"
  <Element Type='204' Id='12' Label='Typical month' BillingPeriod='30' CalculateNPV='true' InterestRate='5' Years='10'>
    <Scenarios ScenarioID='1' PercentOfBillingPeriod='75' UseForPeak='false'/>
    <Scenarios ScenarioID='2' PercentOfBillingPeriod='25' UseForPeak='true'/>
    <OtherCosts Label='Maintenance' CostType='0' Factor='1200'/>
    <OtherCosts Label='Tax' CostType='1' Factor='8'/>
  </Element>";

        /// <summary>
        /// Writes a project file of the given elements into a folder of its own and loads it.
        /// </summary>
        public static DomainDataSet Load(string elements)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ea-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "net.xml");
            File.WriteAllText(path, "<DomainDataSet Id='3'>" + elements + "</DomainDataSet>");
            return DomainDataSet.Load(path);
        }

        public static EnergyAggregationNumericalEngine Engine(IDomainDataSet dataSet)
        {
            return new EnergyAggregationNumericalEngine(dataSet, "EnergyAggregation");
        }

        /// <summary>
        /// Every study of the data set, as the host hands them to the engine.
        /// </summary>
        public static ModelingElementCollection Studies(IDomainDataSet dataSet)
        {
            ModelingElementCollection studies = new ModelingElementCollection();
            IModelingElementManager manager = dataSet.SupportElementManager(204);
            foreach (int id in manager.ElementIDs())
            {
                studies.Add(manager.Element(id));
            }
            return studies;
        }

        /// <summary>
        /// Loads the elements and runs every study of them.
        /// </summary>
        public static EnergyAggregationNumericalEngine Run(string elements)
        {
            EnergyAggregationNumericalEngine engine = Engine(Load(elements));
            engine.Run(Studies(engine.DomainDataSet));
            return engine;
        }

        /// <summary>
        /// The values with a space between them, numbers rounded to six decimals.
        /// </summary>
        public static string Figures(params object[] values)
        {
            return string.Join(" ", values.Select(v => v is double number ? Math.Round(number, 6).ToString(CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture)));
        }
    }
}
