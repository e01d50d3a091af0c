// Stand-in for the host modeling framework: result data connections and their record brokers.
using System;
using System.Collections.Generic;
using System.Data;

namespace Syrofen.Domain
{
    public interface IResultDataConnection
    {
        IDomainDataSet DomainDataSet { get; }
        void Open(int resultConnectionID);
        void Close(int resultConnectionID);
        void Deactivate(int resultConnectionID);
        bool IsActive(int resultConnectionID);
        bool HasResults(int resultConnectionID);
        double[] TimeStepsInSeconds(int scenarioID);
        HmIDCollection ResultConnectionIDs();
        string[] ResultPathAndFileNamesFor(string databasePathAndFileName);
        IResultRecordDataBroker ResultRecordDataBroker(string resultRecordTypeName);
    }

    public abstract class ResultDataConnectionBase : IResultDataConnection
    {
        Dictionary<string, IResultRecordDataBroker> m_brokers = new Dictionary<string, IResultRecordDataBroker>();

        protected ResultDataConnectionBase(IDomainDataSet domainDataSet, INumericalEngine numericalEngine)
        {
            DomainDataSet = domainDataSet;
        }

        public IDomainDataSet DomainDataSet { get; }

        public abstract void Open(int resultConnectionID);
        public abstract void Close(int resultConnectionID);
        public abstract void Deactivate(int resultConnectionID);
        public abstract bool IsActive(int resultConnectionID);
        public abstract bool HasResults(int resultConnectionID);
        public abstract double[] TimeStepsInSeconds(int scenarioID);
        public abstract HmIDCollection ResultConnectionIDs();
        public abstract string[] ResultPathAndFileNamesFor(string databasePathAndFileName);

        /// <summary>
        /// The broker of a record type, made once.
        /// </summary>
        public IResultRecordDataBroker ResultRecordDataBroker(string resultRecordTypeName)
        {
            if (!m_brokers.ContainsKey(resultRecordTypeName))
            {
                m_brokers[resultRecordTypeName] = NewResultRecordDataBroker(resultRecordTypeName);
            }
            return m_brokers[resultRecordTypeName];
        }

        protected abstract IResultRecordDataBroker NewResultRecordDataBroker(string resultRecordTypeName);
    }

    public interface IResultRecordDataBroker
    {
        object GetValue(int elementID, int resultConnectionID, string fieldTypeName, int timeStep);
        Array GetValuesOverTime(int elementID, int scenarioID, string fieldTypeName);
    }

    public abstract class ResultRecordDataBrokerBase : IResultRecordDataBroker
    {
        protected ResultRecordDataBrokerBase(IResultDataConnection resultDataConnection, string resultRecordTypeName)
        {
            ResultDataConnection = resultDataConnection;
        }

        public IResultDataConnection ResultDataConnection { get; }

        public abstract object GetValue(int elementID, int resultConnectionID, string fieldTypeName, int timeStep);
        public abstract Array GetValuesOverTime(int elementID, int scenarioID, string fieldTypeName);

        /// <summary>
        /// An empty table with the columns that the schema gives the collection field.
        /// </summary>
        protected ICollectionFieldListManager NewEmptyCollectionFieldListManager(IResultFieldType fieldType, int filterID, out DataTable table)
        {
            table = new DataTable(fieldType.Name);
            table.Columns.AddRange(fieldType.NewCollectionColumns());
            return new CollectionFieldListManagerBase(table);
        }
    }
}
