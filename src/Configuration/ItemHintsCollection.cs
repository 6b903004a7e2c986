using System.Configuration;

namespace Lorvivo.XmlDataEntry.Configuration
{
    /// <summary>
    /// Entries are ItemHint tags keyed by Name (the Item attribute), so an item may carry only one
    /// hint.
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
            return ((ItemHintElement)element).Name;
        }

    }
}
