/*
 * Holds user-interface settings in a configuration element: a search auto-delay in milliseconds, a
 * connection-failure grace window in days, and a branding string, each stored under a same-named
 * attribute.
 */
using System;
using System.Configuration;

namespace Lorvivo.XmlDataEntry.Configuration
{
    public class UIElement : ConfigurationElement
    {
        private const string SearchAutoDelayName = "SearchAutoDelayMS";
        private const string ConnectionFailureGraceWindowName = "ConnectionFailureGraceWindowDays";

        [ConfigurationProperty(SearchAutoDelayName)]
        public int SearchAutoDelayMS
        {
            get
            {
                // Convert.ToInt32 turns the stored object into an int, and a null stored value
                // gives 0.
                return Convert.ToInt32(this[SearchAutoDelayName]);
            }
            set
            {
                this[SearchAutoDelayName] = value;
            }
        }

        [ConfigurationProperty(ConnectionFailureGraceWindowName)]
        public int ConnectionFailureGraceWindowDays
        {
            get
            {
                return Convert.ToInt32(this[ConnectionFailureGraceWindowName]);
            }
            set
            {
                this[ConnectionFailureGraceWindowName] = value;
            }
        }

        #region Constants

        private const string BrandingName = "Branding";

        #endregion
        

        [ConfigurationProperty(BrandingName)]
        public string Branding
        {
            get
            {
                // The direct string cast throws if the stored value is not a string, unlike an as
                // cast.
                return (string)this[BrandingName];
            }
            set
            {
                this[BrandingName] = value;
            }
        }
    }
}
