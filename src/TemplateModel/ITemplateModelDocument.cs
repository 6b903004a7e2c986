using System.Xml.Schema;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    /// <summary>
    /// Root of the template model is the document node.
    /// </summary>
    public interface ITemplateModelDocument : ITemplateModelItem
    {
        /// <summary>
        /// The compiled schemas the whole tree was built from.
        /// </summary>
        XmlSchemaSet SchemaSet { get; }
    }
}
