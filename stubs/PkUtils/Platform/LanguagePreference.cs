// Stand-in for the maker's PkUtils library (language preference), written from Cut Planner's calls.
using System.Globalization;

namespace PkUtils.Platform.Localization;

/// <summary>The interface language the user chose, kept as a culture name in a file of the settings folder.</summary>
public static class LanguagePreference
{
    internal const string FileName = "language.txt";

    /// <summary>The chosen language, or the system's when none is kept or the kept one is unknown.</summary>
    public static CultureInfo Read(string directory) =>
        ReadName(directory) is { } name ? CultureInfo.GetCultureInfo(name) : CultureInfo.CurrentUICulture;

    /// <summary>Makes the language the current and default culture of every thread from now on.</summary>
    public static void Apply(CultureInfo culture)
    {
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }

    /// <summary>The kept culture name; null for "as the system".</summary>
    internal static string? ReadName(string directory)
    {
        try
        {
            var name = File.ReadAllText(Path.Combine(directory, FileName)).Trim();
            return name.Length > 0 && CultureInfo.GetCultures(CultureTypes.AllCultures).Any(culture => culture.Name == name)
                ? name
                : null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>Keeps the choice; null or empty means "as the system".</summary>
    internal static void Write(string directory, string? name)
    {
        Directory.CreateDirectory(directory);
        File.WriteAllText(Path.Combine(directory, FileName), name ?? string.Empty);
    }
}
