// Stand-in for the PreciseLocale plugin (the device's language, region and currency; not shipped with
// the project): it answers from this process's current culture.
using System.Globalization;

public static class PreciseLocale
{
    public static string GetLanguage()
    {
        return CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
    }

    public static string GetRegion()
    {
        RegionInfo region = Region();
        return region != null ? region.TwoLetterISORegionName : string.Empty;
    }

    public static string GetCurrencyCode()
    {
        RegionInfo region = Region();
        return region != null ? region.ISOCurrencySymbol : string.Empty;
    }

    public static string GetCurrencySymbol()
    {
        RegionInfo region = Region();
        return region != null ? region.CurrencySymbol : string.Empty;
    }

    // The invariant culture (no locale set) and a language-only culture have no region.
    static RegionInfo Region()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        return culture.Name.Length > 0 && !culture.IsNeutralCulture ? new RegionInfo(culture.Name) : null;
    }
}
