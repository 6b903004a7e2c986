/*
 * Collection of SchemaLocation entries, written as SchemaLocation tags, that RecordSection exposes
 * under the Schemas element.
 */
using System.Configuration;

namespace Lorvivo.XmlDataEntry.Configuration
{
    [ConfigurationCollection(typeof(SchemaLocation), AddItemName = "SchemaLocation")]
    public class SchemaLocationCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new SchemaLocation();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keys on UpdateUri, so two tags with the same URI share one key.
            return ((SchemaLocation)element).UpdateUri;
        }

    }
}
