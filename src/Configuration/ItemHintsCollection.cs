using System.Configuration;

namespace Lorvivo.XmlDataEntry.Configuration
{
    /// <summary>
    /// Entries are ItemHint tags keyed by FieldName, so a field may carry only one hint.
    /// </summary>
    [ConfigurationCollection(typeof(ItemHintElement), AddItemName = "ItemHint")]
    public class ItemHintsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ItemHintElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ItemHintElement)element).FieldName;
        }

    }
}
