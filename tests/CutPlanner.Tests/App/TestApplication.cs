using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Threading;
using CutPlanner.Tests.App;

[assembly: AvaloniaTestApplication(typeof(TestApplication))]

namespace CutPlanner.Tests.App;

/// <summary>The program's own Avalonia setup, on the headless platform.</summary>
public static class TestApplication
{
    public static AppBuilder BuildAvaloniaApp() =>
        CutPlanner.App.Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>The update site the program asks is a setting; the tests point it at a local one.</summary>
    [ModuleInitializer]
    internal static void PointAtLocalUpdateSite() =>
        Environment.SetEnvironmentVariable(PkUtils.Platform.Updates.PkUtilsSite.AddressVariable, UpdateSite.Address);

    /// <summary>Waits until the plan on screen is the plan of the inputs on screen.</summary>
    public static Task Planned(CutPlanner.App.ViewModels.MainWindowViewModel model) =>
        WaitFor(() => !model.IsResultPending && !model.IsCalculating);

    /// <summary>Lets the dispatcher run timers and continuations until the condition holds.</summary>
    public static async Task WaitFor(Func<bool> condition, int seconds = 20)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }
}
