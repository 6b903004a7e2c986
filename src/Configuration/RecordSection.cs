using System.Configuration;

namespace Lorvivo.XmlDataEntry.Configuration
{
    /// <summary>
    /// Maps the "Record" section of the application config file, holding the record code, root
    /// name, schema locations, help formats and item hints.
    /// </summary>
    public class RecordSection : ConfigurationSection
    {
        #region Constants

        private const string RecordSectionName = "Record";

        /// <summary>
        /// Configuration element describing the method of locating schemas.
        /// </summary>
        /// <example>
        /// <Schemas>
        ///    <SchemaLocation UpdateUri="schemaLocations.xml"/>
        /// </Schemas>
        /// </example>
        private const string SchemasElementName = "Schemas";

        /// <summary>
        /// Configuration element describing how to format help text.
        /// </summary>
        /// <example>
        /// <Help FieldFormat="{0}: {1}" RecordFormat="Record: {0}&#13;&#10;{1}" />
        /// </example>
        private const string HelpElementName = "Help";

        /// <summary>
        /// Configuration element describing how to format element and attribute names,
        /// as well as any custom hints.
        /// </summary>
        /// <example>
        /// <Items>
        ///   <ItemHint FieldName="UPIN" Help="UPIN Help" Label="UPIN Label" />
        /// </Items>
        /// </example>
        private const string ItemsElementName = "Items";
        private const string CodeAttributeName = "Code";
        private const string RootAttributeName = "Root";

        #endregion

        #region Public Static Members

        /// <summary>
        /// Reads the section on every call; returns null when the config file has no "Record"
        /// section or it is bound to another handler type, so callers must check.
        /// </summary>
        public static RecordSection Settings
        {
            get
            {
                return ConfigurationManager.GetSection(RecordSectionName) as RecordSection;
            }
        }

        #endregion

        /// <summary>
        /// The attribute names here must match the constants used by the indexers, or the getters
        /// read an undeclared property and throw.
        /// </summary>
        [ConfigurationProperty("Code")]
        public string Code
        {
            get
            {
                return (string)this[CodeAttributeName];
            }
        }

        [ConfigurationProperty("Root")]
        public string Root
        {
            get
            {
                return (string)this[RootAttributeName];
            }
        }

        /// <summary>
        /// Element-valued properties are created by the configuration system even when absent from
        /// the file, so these getters return empty elements rather than null.
        /// </summary>
        [ConfigurationProperty("Schemas")]
        public SchemaLocationCollection SchemaLocations
        {
            get
            {
                return (SchemaLocationCollection)this[SchemasElementName];
            }
        }

        [ConfigurationProperty("Help")]
        public HelpElement Help
        {
            get
            {
                return (HelpElement)this[HelpElementName];
            }
        }

        [ConfigurationProperty("Items")]
        public ItemHintsCollection ItemHints
        {
            get
            {
                return (ItemHintsCollection)this[ItemsElementName];
            }
        }
    }
}
