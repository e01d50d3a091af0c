/*
 * Common base for the energy aggregation result brokers. It hands the connection and record type
 * name to the base broker and rejects time-series queries. It also exposes the connection cast to
 * its energy aggregation type, so derived brokers can open a study's output reader.
 */
using System;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
    public abstract class EAResultsDataBrokerBase : ResultRecordDataBrokerBase
    {
		#region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EAResultsDataBrokerBase"/> class.
        /// </summary>
        /// <param name="resultDataConnection">The result data connection.</param>
        /// <param name="resultRecordTypeName">Name of the result record type.</param>
        public EAResultsDataBrokerBase(IResultDataConnection resultDataConnection, string resultRecordTypeName)
            : base(resultDataConnection, resultRecordTypeName)
        {
        }

		#endregion

        #region Public methods

        /// <summary>
        /// No value over time is served: every call throws NotSupportedException.
        /// </summary>
        public override Array GetValuesOverTime(int elementID, int scenarioID, string fieldTypeName)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Properties

		public EnergyAggregationResultDataConnection EnergyAggregationResultDataConnection
        {
            get
            {
                // The cast throws InvalidCastException when the broker was built on any other kind
                // of connection.
                return((EnergyAggregationResultDataConnection)this.ResultDataConnection);
            }
        }

        #endregion
    }
}
