/*
 * Works out one study's energy use and costs and writes them as the binary results file that the
 * ResultsReader sections read back. For each scenario row of the study, it integrates every pump's
 * power over the scenario's time steps and groups the pumps under the power meter each one names.
 * From that it builds the pump, meter and scenario sections, plus one cost association for every
 * scenario and meter pair. Totals for each meter across scenarios build up in summaries kept at
 * the meter's position. Other costs come next, then the header with the final counts, the sections
 * in the order the reader expects, and the footer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

using Syrofen.Support.Library;
using Syrofen.Support.Support;
using Syrofen.Support.User;

using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Calculations.Support;

using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;

namespace Syrofen.Water.EnergyAggregation.Calculations.Support
{
    /// <summary>
    /// Works out the energy use and costs of one energy aggregation study from the pump power
    /// results of its scenarios, and writes them to the study's results file.
    /// </summary>
    public class EnergyAggregationEngineAdapter
    {
        #region Private Instance Fields

        /// <summary>
        /// Only used to give the notifications their error source.
        /// </summary>
        INumericalEngineInput m_engineInput;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EnergyAggregationEngineAdapter"/> class.
        /// </summary>
        /// <param name="engineInput">The engine input, which gives the notifications their source.</param>
        public EnergyAggregationEngineAdapter(INumericalEngineInput engineInput)
        {
            m_engineInput = engineInput;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after each scenario with the percentage of the study's scenarios done.
        /// </summary>
        public event Action<int> CalculationProgress;

        #endregion

        #region Public methods

        /// <summary>
        /// Computes the study and writes its results file.
        /// </summary>
        /// <param name="domainDataSet">The domain data set.</param>
        /// <param name="study">The energy aggregation study.</param>
        /// <param name="fileName">Name of the results file.</param>
        /// <exception cref="EngineFatalErrorException">The billing period is not positive, or a scenario has fewer than two time steps; no file is written.</exception>
        /// <exception cref="EngineWarningsException">The percentages of the billing period do not add up to 100; the file is written.</exception>
        public void Run(IDomainDataSet domainDataSet, IModelingElement study, string fileName)
        {
            // The billing period is in days. It is also a divisor later, so a value of zero or
            // below stops the run before any file is created.
            int billingPeriod = ToInt(study.GetValue("BillingPeriod"));
            if (billingPeriod <= 0)
            {
                throw new EngineFatalErrorException(new IUserNotification[] { Notification("EABillingPeriodNotPositive", study.Id, study.Label) });
            }

            IModelingElementManager powerMeterManager = domainDataSet.SupportElementManager(POWER_METER_TYPE_ID);
            IModelingElementManager pumpManager = domainDataSet.DomainElementManager(PUMP_TYPE_ID);
            HmIDCollection powerMeterIDs = powerMeterManager.ElementIDs();
            // All pumps are loaded once and filtered for each power meter inside the scenario
            // loop.
            List<IModelingElement> pumps = pumpManager.ElementIDs().Select(id => pumpManager.Element(id)).ToList();

            // One summary for each power meter, in the same order as powerMeterIDs, so
            // powerMeterIndex picks the matching summary below.
            List<CrossScenarioPowerMeterSummaryDataSection> powerMeterSummaries = powerMeterIDs.Select(id => new CrossScenarioPowerMeterSummaryDataSection { ElementID = id }).ToList();
            List<EnergyManagementScenarioDataSection> scenarios = new List<EnergyManagementScenarioDataSection>();
            List<ScenarioPowerMeterAssociationDataSection> associations = new List<ScenarioPowerMeterAssociationDataSection>();
            // No Scenarios table gives no rows. The file then holds no scenarios, and percentTotal
            // stays 0, which leads to the warning at the end.
            List<DataRow> scenarioRows = Rows(study, "Scenarios");
            double percentTotal = 0;

            for (int scenarioIndex = 0; scenarioIndex < scenarioRows.Count; scenarioIndex++)
            {
                DataRow scenarioRow = scenarioRows[scenarioIndex];
                int scenarioID = ToInt(scenarioRow["ScenarioID"]);
                // Times are in seconds from the scenario's start.
                double[] timeSteps = domainDataSet.TimeStepsInSeconds(scenarioID);
                // With fewer than two steps there is no interval and days would be zero. Throwing
                // here, inside the loop, means no file is written even if earlier scenarios were
                // fine.
                if (timeSteps.Length < 2)
                {
                    throw new EngineFatalErrorException(new IUserNotification[] { Notification("EATooFewTimeSteps", scenarioID, scenarioID, study.Label) });
                }

                // The row holds a percentage; it is summed as given for the final check and stored
                // as a fraction, so 25 becomes 0.25.
                double percent = ToDouble(scenarioRow["PercentOfBillingPeriod"]);
                percentTotal += percent;
                EnergyManagementScenarioDataSection scenario = new EnergyManagementScenarioDataSection
                {
                    ElementID = scenarioID,
                    PercentOfBillingPeriod = percent / 100,
                    UseForPeak = Convert.ToBoolean(scenarioRow["UseForPeak"], CultureInfo.InvariantCulture)
                };
                // The span of the scenario in days, e.g. steps from 0 to 172800 s give 2 days.
                double days = (timeSteps[timeSteps.Length - 1] - timeSteps[0]) / 86400;
                // The summed power of all meters at each step, used for the scenario's peak.
                double[] scenarioPower = new double[timeSteps.Length];

                for (int powerMeterIndex = 0; powerMeterIndex < powerMeterIDs.Count; powerMeterIndex++)
                {
                    int powerMeterID = powerMeterIDs[powerMeterIndex];
                    ScenarioPowerMeterDataSection powerMeter = new ScenarioPowerMeterDataSection { ElementID = powerMeterID };
                    double[] powerMeterPower = new double[timeSteps.Length];

                    // Only pumps whose PowerMeterID equals this meter's ID count; a pump that
                    // names no listed meter adds to nothing.
                    foreach (IModelingElement pump in pumps.Where(p => ToInt(p.GetValue("PowerMeterID")) == powerMeterID))
                    {
                        double[] power = (double[])domainDataSet.GetValuesOverTime(pump.Id, scenarioID, "Power");
                        double cumulative = 0;
                        for (int k = 0; k < timeSteps.Length; k++)
                        {
                            // Each step's power is held until the next step, so the last value
                            // adds no energy. For example, 10, 20 and 30 kW at 0, 3600 and 7200 s
                            // give 10 + 20 = 30 kWh.
                            if (k < timeSteps.Length - 1)
                                cumulative += power[k] * (timeSteps[k + 1] - timeSteps[k]) / 3600;
                            // Every step, the last one included, adds to the meter's power curve,
                            // so the last value still counts toward the peak.
                            powerMeterPower[k] += power[k];
                        }
                        // For example, 30 kWh over 2 hours (1/12 day) gives 360 kWh per day, and
                        // with a 30-day billing period 10800 kWh.
                        ScenarioEnergyUseElementDataSection pumpSection = new ScenarioEnergyUseElementDataSection
                        {
                            ElementID = pump.Id,
                            ElementLabel = pump.Label,
                            ScenarioEnergyUseElementType = ToInt(pump.GetValue("PumpingType")),
                            CumulativeUsageInkWh = cumulative,
                            AverageUsagePerDayInKWh = cumulative / days,
                            BillingPeriodUsageInkWh = cumulative / days * billingPeriod
                        };
                        powerMeter.ScenarioEnergyUseElementDataSections.Add(pumpSection);
                        powerMeter.CumulativeUsageInkWh += pumpSection.CumulativeUsageInkWh;
                        powerMeter.AverageUsePerDayInkWh += pumpSection.AverageUsagePerDayInKWh;
                        powerMeter.BillingPeriodUsageInkWh += pumpSection.BillingPeriodUsageInkWh;
                    }
                    // The array has at least two entries, so Max does not throw; a meter with no
                    // pumps gets a peak of 0.
                    powerMeter.PeakUsageInkW = powerMeterPower.Max();
                    // The count is kept equal to the list, because Write writes both and Read
                    // trusts the count.
                    powerMeter.NumberOfScenarioEnergyUseElements = powerMeter.ScenarioEnergyUseElementDataSections.Count;
                    scenario.ScenarioPowerMeterDataSections.Add(powerMeter);
                    scenario.CumulativeUsageInkWh += powerMeter.CumulativeUsageInkWh;
                    scenario.AverageUsagePerDayInKWh += powerMeter.AverageUsePerDayInkWh;
                    scenario.BillingPeriodUsageInkWh += powerMeter.BillingPeriodUsageInkWh;
                    for (int k = 0; k < timeSteps.Length; k++)
                    {
                        scenarioPower[k] += powerMeterPower[k];
                    }

                    IModelingElement powerMeterElement = powerMeterManager.Element(powerMeterID);
                    double demandCharge = ToDouble(powerMeterElement.GetValue("DemandCharge"));
                    // The energy cost is billing-period usage times the scenario's fraction times
                    // the meter's price. The demand charge applies only in scenarios marked for
                    // peak.
                    ScenarioPowerMeterAssociationDataSection association = new ScenarioPowerMeterAssociationDataSection
                    {
                        ElementID = scenarioID,
                        PowerMeterElementID = powerMeterID,
                        BillingPeriodEnergyCost = powerMeter.BillingPeriodUsageInkWh * scenario.PercentOfBillingPeriod * ToDouble(powerMeterElement.GetValue("EnergyPrice")),
                        PeakDemandCharge = scenario.UseForPeak ? powerMeter.PeakUsageInkW * demandCharge : 0
                    };
                    associations.Add(association);

                    CrossScenarioPowerMeterSummaryDataSection summary = powerMeterSummaries[powerMeterIndex];
                    // Usage totals are weighted by each scenario's fraction. The cost per day is
                    // recomputed from the running cost total, so it is right after the last
                    // scenario.
                    summary.AverageEnergyUsePerDayTotal += powerMeter.AverageUsePerDayInkWh * scenario.PercentOfBillingPeriod;
                    summary.EnergyUseBillingPeriodTotal += powerMeter.BillingPeriodUsageInkWh * scenario.PercentOfBillingPeriod;
                    summary.EnergyCostBillingPeriodTotal += association.BillingPeriodEnergyCost;
                    summary.AverageEnergyCostPerDayTotal = summary.EnergyCostBillingPeriodTotal / billingPeriod;
                    if (scenario.UseForPeak)
                    {
                        // The peak is the largest meter peak over peak scenarios only. PeakCost is
                        // recomputed each time from that peak and this meter's demand charge.
                        summary.PeakPower = Math.Max(summary.PeakPower, powerMeter.PeakUsageInkW);
                    }
                    summary.PeakCost = summary.PeakPower * demandCharge;
                }

                // The weighted usage uses the same fraction as the cost association.
                scenario.WeightedBillingPeriodUsageInkWh = scenario.BillingPeriodUsageInkWh * scenario.PercentOfBillingPeriod;
                // The peak of the summed curve can be lower than the sum of the meters' peaks when
                // they peak at different steps.
                scenario.PeakUsageInkW = scenarioPower.Max();
                scenarios.Add(scenario);

                if (CalculationProgress != null)
                {
                    // Integer division: with 3 scenarios it reports 33, 66 and then 100.
                    CalculationProgress(100 * (scenarioIndex + 1) / scenarioRows.Count);
                }
            }

            // A fraction of the yearly energy and peak costs of all the study's power meters.
            double yearlyPowerMeterCosts = powerMeterSummaries.Sum(s => s.EnergyCostBillingPeriodTotal + s.PeakCost) * 365.25 / billingPeriod;
            // Billing-period costs are scaled to a 365.25-day year, e.g. 1000 over 30 days gives
            // 12175.
            List<OtherCostDataSection> otherCosts = new List<OtherCostDataSection>();
            foreach (DataRow otherCostRow in Rows(study, "OtherCosts"))
            {
                int costType = ToInt(otherCostRow["CostType"]);
                double factor = ToDouble(otherCostRow["Factor"]);
                otherCosts.Add(new OtherCostDataSection
                {
                    OtherCostLabel = (string)otherCostRow["Label"],
                    CostType = costType,
                    Factor = costType == OtherCostDataSection.PERCENT_COST_TYPE ? factor / 100 : factor,
                    Cost = costType == OtherCostDataSection.PERCENT_COST_TYPE ? factor / 100 * yearlyPowerMeterCosts : factor
                });
            }

            // The counts come from the lists that are written next, so the reader's loops match.
            // The association count is scenarios × meters.
            HeaderSection header = new HeaderSection(billingPeriod, Convert.ToBoolean(study.GetValue("CalculateNPV"), CultureInfo.InvariantCulture), ToDouble(study.GetValue("InterestRate")), ToInt(study.GetValue("Years")), powerMeterIDs.Count, scenarios.Count, associations.Count, otherCosts.Count);
            // File.Create replaces any file already there.
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                // The order here must match the order in which the reader's Open reads the
                // sections.
                header.Write(writer);
                scenarios.ForEach(s => s.Write(writer));
                associations.ForEach(a => a.Write(writer));
                powerMeterSummaries.ForEach(s => s.Write(writer));
                otherCosts.ForEach(o => o.Write(writer));
                new FooterSection().Write(writer);
            }

            // The check comes after writing, so the file exists even when this warning is thrown.
            // For example, 60 + 39.9 fails and 60 + 40 passes.
            if (!MathLibrary.EqualsWithinAbsoluteTolerance(percentTotal, 100, 0.001))
            {
                throw new EngineWarningsException(new IUserNotification[] { Notification("EAPercentagesNotHundred", study.Id, study.Label, percentTotal) });
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A notification with the engine input's error source and the text of the named string.
        /// </summary>
        private IUserNotification Notification(string textKey, int elementID, params object[] arguments)
        {
            // The named text is a format string filled from the arguments with invariant culture.
            return new UserNotification(m_engineInput.ErrorSource, string.Format(CultureInfo.InvariantCulture, TextManager.Current[textKey], arguments), elementID);
        }

        /// <summary>
        /// The rows of a table field; none when the element has no such rows.
        /// </summary>
        private static List<DataRow> Rows(IModelingElement element, string fieldName)
        {
            DataTable table = element.GetValue(fieldName) as DataTable;
            // A missing field or one that is not a DataTable gives an empty list rather than null.
            return table == null ? new List<DataRow>() : table.Rows.Cast<DataRow>().ToList();
        }

        private static int ToInt(object value)
        {
            // Invariant culture makes text values parse the same way whatever the machine's locale
            // is.
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        private static double ToDouble(object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Private constant members

        const int POWER_METER_TYPE_ID = 205;
        const int PUMP_TYPE_ID = 69;

        #endregion
    }
}
