/*
 * Supplies read-only text for the help window: a title and environment line built from AppInfo,
 * the log folder from AppLog, the license wording and a fixed table of keyboard shortcuts. The
 * computed properties are re-evaluated on each read, so they show whatever AppInfo and AppLog hold
 * at that moment. The class is not observable, so nothing tells the view when those values change.
 */
using System.Collections.Generic;
using CutPlanner.App.Services;

namespace CutPlanner.App.ViewModels;

/// <summary>Одна строка таблицы горячих клавиш.</summary>
public sealed record Shortcut(string Keys, string Action);

/// <summary>Данные для окна «Справка»: о программе, сочетания клавиш, обратная связь.</summary>
public sealed class HelpViewModel
{
    public string Title => $"{AppInfo.Name} {AppInfo.Version}";

    public string Environment => $"{AppInfo.OperatingSystem} · {AppInfo.Runtime}";

    public string LogDirectory => $"Журнал работы: {AppLog.Directory}";

    public string FeedbackUrl => AppInfo.FeedbackUrl;

    public string LicenseSummary =>
        "Программа бесплатна и бессрочна для частных лиц и для организаций численностью до 100 человек, " +
        "включая коммерческое использование. Планы раскроя, отчёты и выгрузки принадлежат вам без ограничений и отчислений.";

    public string LicenseLargeOrganisations =>
        "Организациям свыше 100 человек нужна отдельная возмездная лицензия. Первые 30 дней — бесплатно, чтобы оценить " +
        "программу на своих задачах; об условиях договоримся в группе Max.";

    /// <summary>
    /// Lets the view decide whether to show LicenseFileHint; the hint string itself is built
    /// whether or not the file exists.
    /// </summary>
    public bool HasLicenseFile => AppInfo.HasLicenseFile;

    public string LicenseFileHint => $"Полный текст: {AppInfo.LicensePath}";

    public string Copyright => "© 2026 ИП Иванов Иван Иванович";

    /// <summary>
    /// Built once per view model instance; the list keeps the order written here.
    /// </summary>
    public IReadOnlyList<Shortcut> Shortcuts { get; } =
    [
        new("Ctrl+V", "Вставить детали из буфера обмена"),
        new("Ctrl+I", "Импорт таблицы из файла"),
        new("Ctrl+Z", "Отменить удаление строки (вне поля ввода)"),
        new("Ctrl+N", "Новый проект"),
        new("Ctrl+O", "Открыть проект"),
        new("Ctrl+S", "Сохранить проект"),
        new("Ctrl+Shift+S", "Сохранить проект как…"),
        new("Ctrl+P", "Экспорт карт раскроя в PDF"),
        new("Ctrl+Shift+C", "Копировать список резов в буфер обмена"),
        new("F1", "Эта справка"),
    ];
}
