/*
 * Reads the application's "General" configuration section and the per-item hint elements it
 * contains. The static Settings accessor asks ConfigurationManager for the section by name. UI and
 * the item hints are read through the base class's property bag, keyed by the attribute and
 * element names held in the constants. Attributes that are absent fall back to the declared
 * defaults. Hints can nest through their Items collection, so a hint tree can go to any depth.
 */
using System.ComponentModel;
using System.Configuration;

namespace Lorvivo.XmlDataEntry.Configuration
{

  public class GeneralSection : ConfigurationSection
  {

    private const string GeneralSectionName = "General";
    private const string UIElementName = "UI";

    public static GeneralSection Settings
    {
      get
      {
        // The "as" cast gives null when no section named "General" exists or it is of another
        // type, so callers must check before using Settings.
        return ConfigurationManager.GetSection(GeneralSectionName) as GeneralSection;
      }
    }

    [ConfigurationProperty(UIElementName)]
    public UIElement UI
    {
      get => (UIElement)this[UIElementName];
    }

  }

  public class ItemHintElement : ConfigurationElement
  {
    private const string ItemAttributeName = "Item";
    private const string LabelItemsAttributeName = "LabelPlaceholders";
    private const string LabelFormatAttributeName = "LabelFormat";
    private const string ChildOrderAttributeName = "ChildOrder";
    private const string EnumFormatAttributeName = "EnumFormat";
    private const string LookupAttributeName = "Lookup";
    private const string HelpUrlAttributeName = "HelpUrl";
    private const string MultilineAttributeName = "Multiline";
    private const string CDataAttributeName = "CData";

    private const string ItemsElementName = "Items";

    /// <summary>
    /// IsKey makes the Item attribute the element's identity inside a collection, so two hints with
    /// the same Item value collide. IsRequired makes loading fail when the attribute is missing.
    /// </summary>
    [ConfigurationProperty(ItemAttributeName, IsKey = true, IsRequired = true)]
    public string Name
    {
      get
      {
        return this[ItemAttributeName] as string;
      }
    }

    /// <summary>
    /// The converter turns text such as "a,b,c" into a three-entry collection.
    /// CommaDelimitedStringCollection derives from StringCollection, so the "as" cast keeps the
    /// value.
    /// </summary>
    [ConfigurationProperty(LabelItemsAttributeName)]
    [TypeConverter(typeof(CommaDelimitedStringCollectionConverter))]
    public System.Collections.Specialized.StringCollection LabelPlaceholders
    {
      get
      {
        return this[LabelItemsAttributeName] as System.Collections.Specialized.StringCollection;
      }
    }

    [ConfigurationProperty(LabelFormatAttributeName)]
    public string LabelFormat
    {
      get
      {
        return this[LabelFormatAttributeName] as string;
      }
    }

    [ConfigurationProperty(ChildOrderAttributeName, IsRequired = false)]
    [TypeConverter(typeof(CommaDelimitedStringCollectionConverter))]
    public System.Collections.Specialized.StringCollection ChildOrder
    {
      get
      {
        return this[ChildOrderAttributeName] as System.Collections.Specialized.StringCollection;
      }
    }

    /// <summary>
    /// With no EnumFormat attribute the value is EnumFormat.Label. The cast unboxes the stored enum
    /// value.
    /// </summary>
    [ConfigurationProperty(EnumFormatAttributeName, IsRequired = false, DefaultValue = EnumFormat.Label)]
    public EnumFormat EnumFormat
    {
      get
      {
        return (EnumFormat)this[EnumFormatAttributeName];
      }
    }

    [ConfigurationProperty(LookupAttributeName, IsRequired = false)]
    public string Lookup
    {
      get
      {
        return (string)this[LookupAttributeName];
      }
    }

    [ConfigurationProperty(HelpUrlAttributeName, IsRequired = false)]
    public string HelpUrl
    {
      get
      {
        return (string)this[HelpUrlAttributeName];
      }
    }

    /// <summary>
    /// With no Multiline attribute the value is 1. The DefaultValue is an int, so the (int)
    /// unboxing cast holds for the default too.
    /// </summary>
    [ConfigurationProperty(MultilineAttributeName, IsRequired = false, DefaultValue = 1)]
    public int Multiline
    {
      get
      {
        return (int)this[MultilineAttributeName];
      }
    }

    /// <summary>
    /// With no CData attribute the value is false.
    /// </summary>
    [ConfigurationProperty(CDataAttributeName, IsRequired = false, DefaultValue = false)]
    public bool CData
    {
      get
      {
        return (bool)this[CDataAttributeName];
      }
    }

    /// <summary>
    /// A nested Items element holds child hints of the same shape, which makes the hints recursive.
    /// </summary>
    [ConfigurationProperty(ItemsElementName, IsRequired = false)]
    public ItemHintsCollection ItemHints
    {
      get
      {
        return this[ItemsElementName] as ItemHintsCollection;
      }
    }

  }

}
