// Stand-in for the maker's PkUtils library (language menu), written from Cut Planner's calls.
using System.Globalization;
using Avalonia.Controls;
using PkUtils.Platform.Localization;

namespace PkUtils.UI.Controls;

/// <summary>The «Язык» menu: «Как в системе» and one entry per language the program has texts for.</summary>
public static class LanguageMenu
{
    /// <summary>Languages the program has texts for; its texts are Russian.</summary>
    private static readonly string[] Languages = ["ru"];

    /// <summary>
    /// The menu item; picking another language writes it to <paramref name="directory"/> and then
    /// awaits <paramref name="changed"/>.
    /// </summary>
    public static MenuItem Create(string directory, Func<Task> changed)
    {
        var menu = new MenuItem { Header = Resources.Strings.LanguageMenu };
        var choices = new List<(MenuItem Item, string? Name)>();
        foreach (var name in Languages.Prepend<string?>(null))
        {
            var item = new MenuItem
            {
                Header = name is null ? Resources.Strings.LanguageSystem : Title(name),
                ToggleType = MenuItemToggleType.Radio,
                GroupName = "PkUtils.Language",
            };
            choices.Add((item, name));
            item.Click += async (_, _) =>
            {
                var picked = LanguagePreference.ReadName(directory) != name;
                Check(choices, name);
                if (picked)
                {
                    LanguagePreference.Write(directory, name);
                    await changed();
                }
            };
            menu.Items.Add(item);
        }

        Check(choices, LanguagePreference.ReadName(directory));
        return menu;
    }

    private static void Check(List<(MenuItem Item, string? Name)> choices, string? current)
    {
        foreach (var (item, name) in choices)
            item.IsChecked = name == current;
    }

    private static string Title(string name)
    {
        var native = CultureInfo.GetCultureInfo(name).NativeName;
        return char.ToUpper(native[0], CultureInfo.GetCultureInfo(name)) + native[1..];
    }
}
