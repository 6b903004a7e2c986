using System.Collections.Generic;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    /// <summary>
    /// A list of child template items; TemplateModelItemList is the implementation.
    /// </summary>
    public interface ITemplateItemList : IList<ITemplateModelItem>
    {
    }
}
