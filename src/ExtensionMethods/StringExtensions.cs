/*
 * Turns a PascalCase word into space-separated words with a three-state scan. Any input that does
 * not start with an upper-case letter followed by a lower-case one comes back unchanged.
 */
namespace Lorvivo.XmlDataEntry.ExtensionMethods
{
  public static class StringExtensions
  {
    private enum CamelState
    {
      None,
      InitialHump,
      Camel
    }

    public static string UnCamel(this string s)
    {
      string result = string.Empty;
      CamelState state = CamelState.None;
      foreach (char c in s)
      {
        switch (state)
        {
          case CamelState.None:
            if (char.IsUpper(c))
            {
              state = CamelState.InitialHump;
              result += c.ToString();
            }
            else
            {
              // A first character that is not upper case ends the scan, so "label" returns
              // "label". In the same way, "URL" fails at its second character and returns "URL".
              return s;
            }
            break;
          case CamelState.InitialHump:
            if (char.IsLower(c))
            {
              state = CamelState.Camel;
              result += c.ToString();
            }
            else
            {
              return s;
            }
            break;
          case CamelState.Camel:
            if (char.IsUpper(c))
            {
              // Every later capital starts a new word, so "HelpUrl" gives "Help Url" and "ItemXML"
              // gives "Item X M L". Digits and other characters are appended with no space.
              result += " ";
              result += c.ToString();
            }
            else
            {
              result += c.ToString();
            }
            break;
          default:
            break;
        }
      }
      return result;
    }
  }
}
