/*
 * Kind of template model item: element, attribute, or None when neither.
 */
using System;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public enum TemplateModelItemType
    {
        None,
        Element,
        Attribute
    }
}
