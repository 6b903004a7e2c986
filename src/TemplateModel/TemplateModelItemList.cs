using System.Collections.Generic;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    /// <summary>
    /// Implmenets the renderer interface for all model items containing lists of other sub-model items.
    /// </summary>
    public class TemplateModelItemList : List<ITemplateModelItem>, ITemplateItemList
    {}
}
