/*
 * Looks up a localized string by name in the Translations resources for the current UI culture. It
 * returns null if the lookup throws.
 */
using System.Text;

namespace GarlaFen
{
  using System.Globalization;
  using System.Resources;
  using System.Reflection;

  internal class TranslationsWrapper
	{
    public static string GetLabel(string labelName)
    {
     
      var result = string.Empty;
          
      // Creates a new ResourceManager on every call.
      var rm = new ResourceManager("GarlaFen.Localization.Translations", Assembly.GetExecutingAssembly());
      
      try
      {
          // GetString returns null for an unknown name and throws if the resource set cannot be
          // found; that exception makes the method return null.
          result = rm.GetString(labelName, CultureInfo.CurrentUICulture);

      }
      catch
      {
        return null;
      }

      return result;
    }
  }
}
