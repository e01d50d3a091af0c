/*
 * Tests of the energy aggregation result data connection: opening, closing and deactivating a
 * study's results, refusing a results file whose last byte was changed, naming results files, and
 * listing a data set's results files. Most tests run an engine over TestData project text and then
 * work on the files that run wrote. The naming test uses the nested DataSet, which answers only
 * its name, connection type and Id.
 */
using System;
using System.IO;
using System.Linq;
using Syrofen.Domain;
using Syrofen.Water.EnergyAggregation.Calculations.Domain;
using Xunit;

namespace Syrofen.Water.EnergyAggregation.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void Open_MakesAStudyActiveOnceUntilClosed()
        {
            IResultDataConnection connection = TestData.Run(TestData.Network + TestData.TypicalMonth).ResultDataConnection;

            Assert.False(connection.IsActive(12));
            connection.Open(12);
            Assert.True(connection.IsActive(12));
            // A second Open of an open study throws; Assert.Throws<Exception> passes only when the
            // thrown type is exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => connection.Open(12));
            connection.Close(12);
            Assert.False(connection.IsActive(12));

            // A study without a results file stays inactive.
            connection.Open(99);
            // Open(99) must also return without throwing, or the test fails before this check.
            Assert.False(connection.IsActive(99));
        }

        [Fact]
        public void Open_LeavesAFileWithAWrongFooterClosed()
        {
            EnergyAggregationNumericalEngine engine = TestData.Run(TestData.Network + TestData.TypicalMonth);
            string fileName = EnergyAggregationResultDataConnection.OutputFileName(engine.DomainDataSet, 12);
            byte[] bytes = File.ReadAllBytes(fileName);
            // XOR with 0xFF flips every bit of the last byte, so that byte changes whatever its
            // value.
            bytes[bytes.Length - 1] ^= 0xFF;
            File.WriteAllBytes(fileName, bytes);

            // Open must not throw here. Both reads of ResultDataConnection give the one connection
            // NumericalEngineBase makes, so IsActive sees what Open left.
            engine.ResultDataConnection.Open(12);

            Assert.False(engine.ResultDataConnection.IsActive(12));
        }

        [Fact]
        public void Deactivate_ClosesTheStudyAndDeletesItsResults()
        {
            EnergyAggregationNumericalEngine engine = TestData.Run(TestData.Network + TestData.TypicalMonth);
            IResultDataConnection connection = engine.ResultDataConnection;
            Assert.True(connection.HasResults(12));
            Assert.False(connection.HasResults(13));
            connection.Open(12);

            connection.Deactivate(12);

            Assert.False(connection.IsActive(12));
            Assert.False(connection.HasResults(12));
            Assert.False(File.Exists(EnergyAggregationResultDataConnection.OutputFileName(engine.DomainDataSet, 12)));
        }

        [Fact]
        public void OutputFileName_DropsTheExtensionOfAnMdbDatabaseOnly()
        {
            string folder = Path.Combine("projects", "pumps");

            // With data set Id 3 and study 12, the name is the data source name, then _3, _12 and
            // .ea2. An MDB connection first drops .mdb (net_3_12.ea2), while an Xml connection
            // keeps net.mdb whole (net.mdb_3_12.ea2).
            Assert.Equal(Path.Combine(folder, "net_3_12.ea2"), EnergyAggregationResultDataConnection.OutputFileName(new DataSet(Path.Combine(folder, "net.mdb"), ConnectionType.ConnectionType_MDB), 12));
            Assert.Equal(Path.Combine(folder, "net.mdb_3_12.ea2"), EnergyAggregationResultDataConnection.OutputFileName(new DataSet(Path.Combine(folder, "net.mdb"), ConnectionType.ConnectionType_Xml), 12));
        }

        [Fact]
        public void ResultPathAndFileNamesFor_ListsTheResultsFilesOfTheDataSetOnce()
        {
            // Replacing Id='12' adds a copy of the study as study 14, so the run writes two
            // results files.
            EnergyAggregationNumericalEngine engine = TestData.Run(TestData.Network + TestData.TypicalMonth + TestData.TypicalMonth.Replace("Id='12'", "Id='14'"));
            string projectName = (string)((IDataSourceConnection)engine.DomainDataSet.DomainDataSetManager.DataSource).GetConnectionProperty(ConnectionProperty.Name);
            // This empty file carries data set Id 4 rather than 3, so it must not be listed.
            File.WriteAllText(projectName + "_4_12.ea2", "");

            string[] fileNames = engine.ResultDataConnection.ResultPathAndFileNamesFor(projectName);

            // Sorted first, since only which names come back is checked, not their order.
            Assert.Equal(new[] { projectName + "_3_12.ea2", projectName + "_3_14.ea2" }, fileNames.OrderBy(f => f));
        }

        /// <summary>
        /// A data set of another connection, which has nothing but its name.
        /// </summary>
        class DataSet : IDomainDataSet, IDomainDataSetManager, IDataSourceConnection
        {
            string m_name;
            ConnectionType m_type;

            public DataSet(string name, ConnectionType type)
            {
                m_name = name;
                m_type = type;
            }

            /// <summary>
            /// The 3 that follows the name in the expected file names.
            /// </summary>
            public int Id { get { return 3; } }
            public IDomainDataSetManager DomainDataSetManager { get { return this; } }
            public object DataSource { get { return this; } }
            /// <summary>
            /// Name gives the name; any other property, here Type, gives the connection type passed
            /// in.
            /// </summary>
            public object GetConnectionProperty(ConnectionProperty property) { return property == ConnectionProperty.Name ? m_name : m_type; }
            /// <summary>
            /// These members throw NotSupportedException, so OutputFileName can use only Id and the
            /// connection properties here without failing the test.
            /// </summary>
            public IModelingElementManager SupportElementManager(int typeID) { throw new NotSupportedException(); }
            public IModelingElementManager DomainElementManager(int typeID) { throw new NotSupportedException(); }
            public IDomainDataSetType DomainDataSetType() { throw new NotSupportedException(); }
            public double[] TimeStepsInSeconds(int scenarioID) { throw new NotSupportedException(); }
            public Array GetValuesOverTime(int elementID, int scenarioID, string fieldName) { throw new NotSupportedException(); }
        }
    }
}
