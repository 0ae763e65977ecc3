// Stand-in for the maker's PkUtils library (its texts), written from Cut Planner's calls.
namespace PkUtils.UI.Resources;

/// <summary>The library's own texts.</summary>
public static class Strings
{
    public static string LanguageMenu => "Язык";

    public static string LanguageSystem => "Как в системе";

    public static string LanguageRestartTitle => "Язык интерфейса";

    public static string LanguageRestartQuestion =>
        "Язык сменится после перезапуска программы. Перезапустить сейчас? Текущий проект откроется снова.";
}
