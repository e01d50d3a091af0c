using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

using Syrofen.Support.Library;
using Syrofen.Support.Support;

using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;

using Syrofen.Water.EnergyAggregation.Calculations.ResultsReader;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
	/// <summary>
	/// Class definition EnergyAggregationResultDataConnection.
	/// </summary>
    public class EnergyAggregationResultDataConnection : ResultDataConnectionBase
    {
        #region Private Instance Fields

        /// <summary>
        /// One open reader per study ID; a study counts as active exactly while it has an entry
        /// here. Created lazily by Readers.
        /// </summary>
        Dictionary<int, EnergyAggregationResultsFileReader> m_readers;

        #endregion
		#region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EnergyAggregationResultDataConnection"/> class.
        /// </summary>
        /// <param name="domainDataSet">The domain data set.</param>
        /// <param name="numericalEngine">The numerical engine.</param>
        public EnergyAggregationResultDataConnection(IDomainDataSet domainDataSet, INumericalEngine numericalEngine)
            : base(domainDataSet, numericalEngine)
		{
        }

        #endregion
        #region public methods

        /// <summary>
        /// Computes the name of the output file.
        /// </summary>
        /// <param name="domainDataSet">The domain data set.</param>
        /// <param name="energyAggregationStudyID">The energy aggregation study ID.</param>
        /// <returns></returns>
        public static string OutputFileName(IDomainDataSet domainDataSet, int energyAggregationStudyID)
        {
            // Produces "<project path>_<data set id>_<study id>.ea2". For example, project
            // "C:\p\net" with data set 3 and study 12 gives "C:\p\net_3_12.ea2"; for MDB
            // connections the database extension is stripped first.
            return GetFileName(GetProjectFileName(domainDataSet), GetConnectionType(domainDataSet), domainDataSet.Id, energyAggregationStudyID, ENERGY_AGGREGATION_RESULT_EXTENSION, false);
        }

        /// <summary>
        /// Gets the time steps (in seconds) for the handler with the specified  element id and calc option index.
        /// </summary>
        /// <param name="scenarioID">The element id.</param>
        /// <returns>Array of the time steps for the element.</returns>
        public override double[] TimeStepsInSeconds(int scenarioID)
        {
            // Energy aggregation results have no time series, so every study reports an empty
            // time-step array.
            return new double[] {};
        }

        /// <summary>
        /// Closes the specified energy aggregation study ID.
        /// </summary>
        /// <param name="energyAggregationStudyID">The energy aggregation study ID.</param>
        public override void Close(int energyAggregationStudyID)
        {
            // Closing a study that is not open does nothing; the reader is closed before its entry
            // is removed so the file handle is released.
            if (OutputReader(energyAggregationStudyID) != null)
            {
                EnergyAggregationResultsFileReader outputReader = this.Readers[energyAggregationStudyID];
                if (outputReader != null)
                {
                    outputReader.Close();
                    this.Readers.Remove(energyAggregationStudyID);
                }
            }
        }

        /// <summary>
        /// Opens the specified energy aggregation study ID.
        /// </summary>
        /// <param name="energyAggregationStudyID">The energy aggregation study ID.</param>
        public override void Open(int energyAggregationStudyID)
        {
            if (this.IsActive(energyAggregationStudyID))
            {
                // Opening twice is rejected rather than silently replacing the reader, which would
                // leave the first one unclosed.
                throw new Exception("This connection is already active! Use IsActive to check before calling Open.");
            }

            string fileName = OutputFileName(this.DomainDataSet, energyAggregationStudyID);

            // If the file is missing or its header and footer magic numbers don't match, nothing
            // is registered and the study stays inactive; no exception is raised.
            if (this.ValidResultsFileExists(fileName))
            {
                EnergyAggregationResultsFileReader outputReader = new EnergyAggregationResultsFileReader(fileName);

                // The reader is registered only if it opened.
                bool success = outputReader.Open();
                if (success)
                    this.Readers[energyAggregationStudyID] = outputReader;
            }
        }

        /// <summary>
        /// Deletes the results for the specified energy aggregation study, if any.
        /// </summary>
        /// <param name="energyAggregationStudyID">The energy aggregation study ID.</param>
        public override void Deactivate(int energyAggregationStudyID)
        {
            try
            {
                // The reader must be closed first, or the open file handle would stop the delete.
                Close(energyAggregationStudyID);

                string fileName = OutputFileName(this.DomainDataSet, energyAggregationStudyID);

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Determines whether the specified energy aggregation study ID has results.
        /// </summary>
        /// <param name="energyAggregationStudyID">The energy aggregation study ID.</param>
        /// <returns>
        /// 	<c>true</c> if the specified energy aggregation study ID has results; otherwise, <c>false</c>.
        /// </returns>
        public override bool HasResults(int energyAggregationStudyID)
        {
            bool hasResults = false;

            // An open reader counts as results even if its file has since gone; otherwise only the
            // file's existence is checked, not its validity.
            if (Readers.ContainsKey(energyAggregationStudyID))
            {
                //There is an connection open
                hasResults = true;
            }
            else
            {
                string resultFileName = OutputFileName(this.DomainDataSet, energyAggregationStudyID);

                if (File.Exists(resultFileName))
                {
                    //There is a result file
                    hasResults = true;
                }
            }

            return hasResults;            
        }

        /// <summary>
        /// Determines whether the specified energy aggregation study ID is currently open.
        /// </summary>
        /// <param name="energyAggregationStudyID">The energy aggregation study ID.</param>
        /// <returns>
        /// 	<c>true</c> if the specified energy aggregation study ID is active; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsActive(int energyAggregationStudyID)
        {
            return (this.OutputReader(energyAggregationStudyID) != null);
        }

        /// <summary>
        /// Results the path and file names for.
        /// </summary>
        /// <param name="databasePathAndFileName">Name of the database path and file.</param>
        /// <returns></returns>
        public override string[] ResultPathAndFileNamesFor(string databasePathAndFileName)
        {
            // One wildcard pattern is built per study in the data set, and the matching files
            // found on disk are combined into the result.
            HmIDCollection energyAggregationStudyIDList = this.ResultConnectionIDs();

            string[] filenames = new string[0];

            for (int index = 0; index < energyAggregationStudyIDList.Count; index++)
            {
                int energyAggregationStudyID = energyAggregationStudyIDList[index];
                string resultFilename =
                    GetFileName(
                                    databasePathAndFileName
                    ,               GetConnectionType(this.DomainDataSet)
                    ,               this.DomainDataSet.Id
                    ,               energyAggregationStudyID
                    ,               ENERGY_AGGREGATION_RESULT_EXTENSION
                    ,               true
                    );
                // Directory.GetFiles throws if the directory part of the pattern does not exist.
                string[] energyAggregationStudyFilenames = Directory.GetFiles(Path.GetDirectoryName(resultFilename), Path.GetFileName(resultFilename));
                filenames = ArrayLibrary.Combine(filenames, energyAggregationStudyFilenames);
            }

            return filenames;
        }

        /// <summary>
        /// Gets the result connection ID.
        /// </summary>
        /// <returns>Collection of energy aggregation study IDs.</returns>
        public override HmIDCollection ResultConnectionIDs()
        {
            // Study IDs are all elements of support element type 204; the cast assumes that
            // manager implements IModelingElementManager.
            return(((IModelingElementManager)this.DomainDataSet.SupportElementManager(ENERGY_AGGREGATION_STUDY_TYPE_ID)).ElementIDs());
        }

        /// <summary>
        /// Returns null when the study is not open; brokers use this to return NaN instead of
        /// reading.
        /// </summary>
        public EnergyAggregationResultsFileReader OutputReader(int energyAggregationStudyID)
        {
            if(this.Readers.ContainsKey(energyAggregationStudyID))
            {
                return this.Readers[energyAggregationStudyID];
            }
                
            return null;
        }

        /// <summary>
        /// News the result record data broker.
        /// </summary>
        /// <param name="resultRecordTypeName">Name of the result record type.</param>
        /// <returns></returns>
        protected override IResultRecordDataBroker NewResultRecordDataBroker(string resultRecordTypeName)
        {
            IResultRecordDataBroker broker = null;

            // The record type name must match one of these names exactly; any other name throws.
            switch (resultRecordTypeName)
            {
                case "EASummaryResultsRecord":
                    broker = new EASummaryResultsDataBrokerRecord(this, resultRecordTypeName);
                    break;

                case "PowerMeterSummaryResultsRecord":
                    broker = new PowerMeterSummaryResultsDataBrokerRecord(this, resultRecordTypeName);
                    break;

                case "PowerMeterScenarioResultsRecord":
                    broker = new PowerMeterScenarioResultsDataBrokerRecord(this, resultRecordTypeName);
                    break;

                case "PowerMeterResultsRecord":
                    broker = new PowerMeterResultsDataBrokerRecord(this, resultRecordTypeName);
                    break;

                case "EAScenarioSummaryResultsRecord":
                    broker = new EAScenarioSummaryResultsDataBrokerRecord(this, resultRecordTypeName);
                    break;

                case "EAScenarioResultsRecord":
                    broker = new EAScenarioResultsDataBrokerRecord(this, resultRecordTypeName);
                    break;

                case "EAScenarioPowerMeterElementResultsRecord":
                    broker = new EAScenarioPowerMeterElementResultsDataBrokerRecord(this, resultRecordTypeName);
                    break;

                default:
                    throw new Exception("EnergyAggregationResultDataConnection::NewResultRecordDataBroker(). Unknown resultRecordTypeName.");
            }

            return broker;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Computes the name of the output file.
        /// </summary>
        /// <returns></returns>
        private static string OutputFileName(IDomainDataSet domainDataSet, int energyAggregationStudyID, bool withWildCard)
        {
            return GetFileName(GetProjectFileName(domainDataSet), GetConnectionType(domainDataSet), domainDataSet.Id, energyAggregationStudyID, ENERGY_AGGREGATION_RESULT_EXTENSION, withWildCard);
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <param name="databasePathAndFileName">Name of the database.</param>
        /// <param name="domainDataSetID">The domain data set ID.</param>        
        /// <returns></returns>
        private static string GetFileName(string databasePathAndFileName, ConnectionType connType, int domainDataSetID, int energyAggregationStudyID, string extension, bool withWildCard)
        {
            // Only MDB connections have their database extension removed; other connection names
            // are used as given.
            databasePathAndFileName = GetDatabasePathWithNoExtension(databasePathAndFileName, connType);

            string[] parameters = new string[] { databasePathAndFileName, domainDataSetID.ToString(CultureInfo.InvariantCulture), energyAggregationStudyID.ToString(CultureInfo.InvariantCulture), extension };
            // The wildcard form replaces the study ID with "*" so one pattern matches every study
            // file of a data set, for example "net_3_*.ea2".
            return withWildCard ? string.Format(CultureInfo.InvariantCulture, "{0}_{1}_*.{3}", parameters) : string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}.{3}", parameters);
        }

        /// <summary>
        /// Gets the name of the project file.
        /// </summary>
        /// <returns></returns>
        private static string GetProjectFileName(IDomainDataSet domainDataSet)
        {
            // The project file name is read from the data source's connection properties; the
            // casts assume it is an IDataSourceConnection returning a string name.
            return (string)((IDataSourceConnection)domainDataSet.DomainDataSetManager.DataSource).GetConnectionProperty(ConnectionProperty.Name);
        }

        /// <summary>
        /// Gets the type of the conn.
        /// </summary>
        /// <returns></returns>
        private static ConnectionType GetConnectionType(IDomainDataSet domainDataSet)
        {
            return (ConnectionType)((IDataSourceConnection)domainDataSet.DomainDataSetManager.DataSource).GetConnectionProperty(ConnectionProperty.Type);
        }

        /// <summary>
        /// Gets the database path name with no extension.
        /// </summary>
        /// <returns></returns>
        private static string GetDatabasePathWithNoExtension(string databasePathAndFileName, ConnectionType connType)
        {
            if (connType == ConnectionType.ConnectionType_MDB)
            {
                return ConnectionPropertyHelper.GetFileNameWithNoDatabaseExtension(databasePathAndFileName, connType);
            }
            else
            {
                return databasePathAndFileName;
            }
        }

        /// <summary>
        /// Checks to see if a valid results file exists.
        /// </summary>
        /// <param name="resultFileName">Name of the result file.</param>
        /// <returns></returns>
        private bool ValidResultsFileExists(string resultFileName)
        {
            if (!File.Exists(resultFileName))
                return false;

            EnergyAggregationResultsFileReader reader = new EnergyAggregationResultsFileReader(resultFileName);
            // A file that cannot be opened is treated as invalid; the reader is not closed on this
            // path.
            if (!reader.Open())
                return false;
            try
            {
                // Both the header and the footer must carry the magic number, so a file truncated
                // before its footer is rejected as well.
                if (reader.HeaderSection.GetMagicNumber() != ENERGY_AGGREGATION_MAGIC_NUMBER)
                    return false;
                if (reader.FooterSection.GetMagicNumber() != ENERGY_AGGREGATION_MAGIC_NUMBER)
                    return false;

            }
            catch
            {
                // Any read error while checking the magic numbers counts as an invalid file rather
                // than being passed on.
                return false;
            }
            finally
            {
                // This validation reader is always closed; Open creates its own reader for actual
                // use.
                reader.Close();
            }

            return true;
        }
        #endregion
        #region Private Properties

        private Dictionary<int, EnergyAggregationResultsFileReader> Readers
        {
            get
            {
                // Created on first use, so calls made before any Open see an empty dictionary
                // rather than null.
                if (m_readers == null)
                {
                    m_readers = new Dictionary<int, EnergyAggregationResultsFileReader>();
                }
                return m_readers;
            }
        }
        #endregion

        #region private constant members
        const string ENERGY_AGGREGATION_RESULT_EXTENSION = "ea2";
        const int ENERGY_AGGREGATION_MAGIC_NUMBER = 47895348;
        const int ENERGY_AGGREGATION_STUDY_TYPE_ID = 204;
        #endregion
    }
}
