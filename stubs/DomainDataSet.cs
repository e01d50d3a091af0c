// Stand-in for the host modeling framework: a domain data set read from an XML project file,
// with its elements and the pump power results of its hydraulic scenarios. Field values are kept
// as text; a child element of an Element is one row of the table field of that name.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Syrofen.Domain.ModelingObjects;

namespace Syrofen.Domain
{
    public class DomainDataSet : IDomainDataSet, IDomainDataSetManager, IDataSourceConnection
    {
        string m_name;
        List<ModelingElement> m_elements = new List<ModelingElement>();
        Dictionary<int, double[]> m_timeSteps = new Dictionary<int, double[]>();
        Dictionary<(int, int, string), double[]> m_values = new Dictionary<(int, int, string), double[]>();
        DomainDataSetType m_domainDataSetType;

        /// <summary>
        /// Reads a project file. Its name without .xml is the data source name, so results land
        /// beside it.
        /// </summary>
        public static DomainDataSet Load(string path)
        {
            XElement root = XElement.Load(path);
            DomainDataSet dataSet = new DomainDataSet();
            dataSet.Id = (int)root.Attribute("Id");
            dataSet.m_name = Path.ChangeExtension(Path.GetFullPath(path), null);
            foreach (XElement element in root.Elements("Element"))
            {
                dataSet.m_elements.Add(new ModelingElement(element));
            }
            foreach (XElement results in root.Elements("Results"))
            {
                int scenarioID = (int)results.Attribute("Scenario");
                dataSet.m_timeSteps[scenarioID] = ParseValues((string)results.Attribute("TimeSteps"));
                foreach (XElement values in results.Elements("Values"))
                {
                    dataSet.m_values[((int)values.Attribute("Element"), scenarioID, (string)values.Attribute("Field"))] = ParseValues(values.Value);
                }
            }
            return dataSet;
        }

        public int Id { get; private set; }

        public IDomainDataSetManager DomainDataSetManager
        {
            get { return this; }
        }

        public object DataSource
        {
            get { return this; }
        }

        public object GetConnectionProperty(ConnectionProperty property)
        {
            return property == ConnectionProperty.Name ? m_name : ConnectionType.ConnectionType_Xml;
        }

        public IModelingElementManager SupportElementManager(int typeID)
        {
            return new ModelingElementManager(m_elements.Where(e => e.TypeID == typeID));
        }

        public IModelingElementManager DomainElementManager(int typeID)
        {
            return SupportElementManager(typeID);
        }

        public IDomainDataSetType DomainDataSetType()
        {
            if (m_domainDataSetType == null)
            {
                m_domainDataSetType = new DomainDataSetType();
            }
            return m_domainDataSetType;
        }

        public double[] TimeStepsInSeconds(int scenarioID)
        {
            return m_timeSteps.ContainsKey(scenarioID) ? m_timeSteps[scenarioID] : new double[0];
        }

        public Array GetValuesOverTime(int elementID, int scenarioID, string fieldName)
        {
            return m_values[(elementID, scenarioID, fieldName)];
        }

        static double[] ParseValues(string text)
        {
            return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }
    }

    class ModelingElement : IModelingElement
    {
        Dictionary<string, object> m_values = new Dictionary<string, object>();

        public ModelingElement(XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                m_values[attribute.Name.LocalName] = attribute.Value;
            }
            foreach (XElement row in element.Elements())
            {
                if (!m_values.ContainsKey(row.Name.LocalName))
                {
                    m_values[row.Name.LocalName] = new DataTable(row.Name.LocalName);
                }
                DataTable table = (DataTable)m_values[row.Name.LocalName];
                foreach (XAttribute attribute in row.Attributes().Where(a => !table.Columns.Contains(a.Name.LocalName)))
                {
                    table.Columns.Add(attribute.Name.LocalName);
                }
                DataRow dataRow = table.NewRow();
                foreach (XAttribute attribute in row.Attributes())
                {
                    dataRow[attribute.Name.LocalName] = attribute.Value;
                }
                table.Rows.Add(dataRow);
            }
            TypeID = int.Parse((string)m_values["Type"], CultureInfo.InvariantCulture);
            Id = int.Parse((string)m_values["Id"], CultureInfo.InvariantCulture);
        }

        public int TypeID { get; }
        public int Id { get; }

        public string Label
        {
            get { return (string)GetValue("Label"); }
        }

        /// <summary>
        /// The field's text, a DataTable for a table field, or null when the element has no such
        /// field.
        /// </summary>
        public object GetValue(string fieldName)
        {
            return m_values.ContainsKey(fieldName) ? m_values[fieldName] : null;
        }
    }

    class ModelingElementManager : IModelingElementManager
    {
        List<ModelingElement> m_elements;

        public ModelingElementManager(IEnumerable<ModelingElement> elements)
        {
            m_elements = elements.ToList();
        }

        public HmIDCollection ElementIDs()
        {
            HmIDCollection ids = new HmIDCollection();
            ids.AddRange(m_elements.Select(e => e.Id));
            return ids;
        }

        public IModelingElement Element(int id)
        {
            return m_elements.First(e => e.Id == id);
        }
    }
}
