// Stand-in for the host modeling framework: the domain data set and its element managers.
using System;
using System.Collections.Generic;
using System.IO;
using Syrofen.Domain.ModelingObjects;

namespace Syrofen.Domain
{
    public interface IDomainDataSet
    {
        int Id { get; }
        IDomainDataSetManager DomainDataSetManager { get; }
        IModelingElementManager SupportElementManager(int typeID);
        IModelingElementManager DomainElementManager(int typeID);
        IDomainDataSetType DomainDataSetType();

        /// <summary>
        /// The time steps of the hydraulic results of a scenario; none when it has no results.
        /// </summary>
        double[] TimeStepsInSeconds(int scenarioID);

        /// <summary>
        /// The hydraulic results of an element in a scenario, one value a time step.
        /// </summary>
        Array GetValuesOverTime(int elementID, int scenarioID, string fieldName);
    }

    public interface IDomainDataSetManager
    {
        object DataSource { get; }
    }

    public interface IDataSourceConnection
    {
        object GetConnectionProperty(ConnectionProperty property);
    }

    public enum ConnectionProperty
    {
        Name,
        Type
    }

    public enum ConnectionType
    {
        ConnectionType_MDB,
        ConnectionType_Xml
    }

    public static class ConnectionPropertyHelper
    {
        /// <summary>
        /// The file name without its database extension (.mdb for an MDB connection).
        /// </summary>
        public static string GetFileNameWithNoDatabaseExtension(string fileName, ConnectionType connectionType)
        {
            if (connectionType == ConnectionType.ConnectionType_MDB && fileName.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase))
                return Path.ChangeExtension(fileName, null);
            return fileName;
        }
    }

    public interface IModelingElementManager
    {
        HmIDCollection ElementIDs();
        IModelingElement Element(int id);
    }

    public class HmIDCollection : List<int>
    {
    }

    public interface INumericalEngine
    {
    }
}
