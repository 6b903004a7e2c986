/*
 * How far a search reaches: the item, its children, or all descendants.
 */
namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public enum SearchScope
    {
        Self,
        SelfAndChildren,
        SelfAndDescendants,
    }
}
