/*
 * Configuration element with one UpdateUri attribute that is required and marked as the element's
 * key, so a tag lacking it fails to load.
 */
using System.Configuration;

namespace Lorvivo.XmlDataEntry.Configuration
{
    public class SchemaLocation : ConfigurationElement
    {
        #region Constants

        private const string UpdateUriAttributeName = "UpdateUri";

        #endregion

        [ConfigurationProperty(UpdateUriAttributeName, IsKey = true, IsRequired = true)]
        public string UpdateUri
        {
            get
            {
                return this[UpdateUriAttributeName] as string;
            }
        }
    }
}
