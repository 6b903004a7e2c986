/*
 * Reads two optional help-text format strings, FieldFormat and RecordFormat, from the
 * configuration element that RecordSection exposes as Help.
 */
using System.Configuration;

namespace Lorvivo.XmlDataEntry.Configuration
{
    public class HelpElement : ConfigurationElement
    {
        #region Constants

        private const string FieldAttributeName = "FieldFormat";
        private const string RecordAttributeName = "RecordFormat";

        #endregion

        [ConfigurationProperty(FieldAttributeName)]
        public string Field
        {
            get
            {
                // The as cast yields null rather than throwing if the stored value is not a
                // string.
                return this[FieldAttributeName] as string;
            }
        }

        [ConfigurationProperty(RecordAttributeName)]
        public string Record
        {
            get
            {
                return this[RecordAttributeName] as string;
            }
        }
    }
}
