// Stand-in for the host modeling framework: modeling elements.
using System.Collections.Generic;

namespace Syrofen.Domain.ModelingObjects
{
    public interface IModelingElement
    {
        int Id { get; }
        string Label { get; }

        /// <summary>
        /// The value of a field: its text, or a DataTable for a table field.
        /// </summary>
        object GetValue(string fieldName);
    }

    public class ModelingElementCollection : List<IModelingElement>
    {
    }
}
