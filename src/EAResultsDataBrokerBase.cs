using System;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
    /// <summary>
    /// Base for the energy-aggregation result brokers, which read values from an output reader
    /// obtained per study. Results here are not time-varying, so the over-time query is refused.
    /// </summary>
    public abstract class EAResultsDataBrokerBase : ResultRecordDataBrokerBase
    {
        public EAResultsDataBrokerBase(IResultDataConnection resultDataConnection, string resultRecordTypeName)
            : base(resultDataConnection, resultRecordTypeName)
        {
        }

        public override Array GetValuesOverTime(int elementID, int scenarioID, string fieldTypeName)
        {
            throw new NotSupportedException();
        }

        protected EnergyAggregationResultDataConnection  EnergyAggregationResultDataConnection
        {
            get
            {
                // The cast fails if the connection passed to the constructor is not an
                // EnergyAggregationResultDataConnection.
                return ((EnergyAggregationResultDataConnection)(ResultDataConnection));
            }
        }

    }
}
