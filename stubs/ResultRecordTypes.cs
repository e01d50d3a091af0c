// Stand-in for the host modeling framework: the result record types of the domain, read from the
// result record schema (ResultRecordTypes.xml) that a loaded plug-in embeds.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Syrofen.Domain
{
    public interface IDomainDataSetType
    {
        ResultRecordType ResultRecordType(string resultRecordTypeName);
    }

    public class DomainDataSetType : IDomainDataSetType
    {
        Dictionary<string, ResultRecordType> m_resultRecordTypes = new Dictionary<string, ResultRecordType>();

        /// <summary>
        /// Reads the result record schema embedded in the loaded assemblies.
        /// </summary>
        public DomainDataSetType()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                foreach (string resourceName in assembly.GetManifestResourceNames().Where(n => n.EndsWith("ResultRecordTypes.xml")))
                {
                    foreach (XElement recordType in XElement.Load(assembly.GetManifestResourceStream(resourceName)).Elements("ResultRecordType"))
                    {
                        m_resultRecordTypes[(string)recordType.Attribute("Name")] = new ResultRecordType(recordType);
                    }
                }
            }
        }

        public ResultRecordType ResultRecordType(string resultRecordTypeName)
        {
            return m_resultRecordTypes[resultRecordTypeName];
        }
    }

    public class ResultRecordType
    {
        Dictionary<string, ResultFieldType> m_fieldTypes = new Dictionary<string, ResultFieldType>();

        public ResultRecordType(XElement recordType)
        {
            foreach (XElement fieldType in recordType.Elements("FieldType"))
            {
                m_fieldTypes[(string)fieldType.Attribute("Name")] = new ResultFieldType(fieldType);
            }
        }

        /// <summary>
        /// The names of the record's fields, in schema order.
        /// </summary>
        public IEnumerable<string> FieldTypeNames
        {
            get { return m_fieldTypes.Keys; }
        }

        public IResultFieldType FieldType(string fieldTypeName)
        {
            return m_fieldTypes[fieldTypeName];
        }
    }

    public interface IResultFieldType
    {
        string Name { get; }

        /// <summary>
        /// The columns of a collection field; none for a scalar field.
        /// </summary>
        DataColumn[] NewCollectionColumns();
    }

    public class ResultFieldType : IResultFieldType
    {
        XElement m_fieldType;

        public ResultFieldType(XElement fieldType)
        {
            m_fieldType = fieldType;
        }

        public string Name
        {
            get { return (string)m_fieldType.Attribute("Name"); }
        }

        public DataColumn[] NewCollectionColumns()
        {
            return m_fieldType.Elements("Column").Select(c => new DataColumn((string)c.Attribute("Name"), Type.GetType((string)c.Attribute("Type")))).ToArray();
        }
    }

    public interface ICollectionFieldListManager
    {
        DataTable DataTable { get; }
    }

    public class CollectionFieldListManagerBase : ICollectionFieldListManager
    {
        public const int NullFilterID = -1;

        public CollectionFieldListManagerBase(DataTable dataTable)
        {
            DataTable = dataTable;
        }

        public DataTable DataTable { get; }
    }
}
