/*
 * Answers the view models' dialogs, clipboard and file reveals from values a test sets beforehand,
 * and records the questions, messages and revealed paths so the test can check them. File pickers
 * take their answers from queues in call order, and the import wizard runs the real wizard model.
 */
using CutPlanner.App.Services;
using CutPlanner.App.ViewModels;
using CutPlanner.Domain;
using CutPlanner.IO.Import;

namespace CutPlanner.Tests.App;

/// <summary>The dialogs and the clipboard, answered as a test sets them up.</summary>
internal sealed class FakeShell : IShellServices
{
    public string? Clipboard { get; set; }
    /// <summary>
    /// One answer per open dialog, in call order. A dialog shown with the queue empty makes Dequeue
    /// throw, so a test enqueues one path for each dialog it expects.
    /// </summary>
    public Queue<string?> OpenPaths { get; } = new();
    public Queue<string?> SavePaths { get; } = new();
    /// <summary>
    /// Every confirmation gets this one answer, yes unless the test changes it; the question text
    /// is kept in Questions.
    /// </summary>
    public bool ConfirmAnswer { get; set; } = true;
    public List<string> Questions { get; } = [];
    public List<string> Messages { get; } = [];
    public List<string> Revealed { get; } = [];

    /// <summary>What the user does in the import wizard; null cancels it.</summary>
    public Action<ImportWizardViewModel>? Wizard { get; set; }

    public Task<string?> ReadClipboardTextAsync() => Task.FromResult(Clipboard);

    public Task WriteClipboardTextAsync(string text)
    {
        Clipboard = text;
        return Task.CompletedTask;
    }

    public Task<string?> PickFileToOpenAsync(string title, IReadOnlyList<FileFilter> filters) =>
        Task.FromResult(OpenPaths.Dequeue());

    public Task<string?> PickFileToSaveAsync(string title, string suggestedName, IReadOnlyList<FileFilter> filters) =>
        Task.FromResult(SavePaths.Dequeue());

    /// <summary>
    /// With an action set, builds the real wizard model, lets the action change its choices, then
    /// confirms it as the import button would and returns its result. Without an action, returns
    /// null and builds nothing.
    /// </summary>
    public Task<ImportChoice?> ShowImportWizardAsync(string fileName, IReadOnlyList<TableSheet> sheets, LengthUnit unit)
    {
        if (Wizard is null)
            return Task.FromResult<ImportChoice?>(null);
        var wizard = new ImportWizardViewModel(fileName, sheets, unit);
        Wizard(wizard);
        wizard.Confirm();
        return Task.FromResult(wizard.Result);
    }

    public Task ShowMessageAsync(string title, string message)
    {
        Messages.Add(message);
        return Task.CompletedTask;
    }

    public Task<bool> ConfirmAsync(string title, string message)
    {
        Questions.Add(message);
        return Task.FromResult(ConfirmAnswer);
    }

    /// <summary>
    /// Throws, so any test whose path reaches a restart fails at that call.
    /// </summary>
    public void Restart(string executable) => throw new InvalidOperationException("No restart in tests.");

    public void RevealFile(string path) => Revealed.Add(path);
}
