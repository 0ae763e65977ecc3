using Avalonia;
using System;
using CutPlanner.App.Services;
using CutPlanner.IO.Projects;
using PkUtils.Platform.Localization;

namespace CutPlanner.App;

class Program
{
  /// <summary>
  /// Punto di avvio dell'applicazione: configura il lifetime classico desktop e avvia l'UI.
  /// </summary>
  /// <param name="args">Argomenti a riga di comando passati dall'host.</param>
  [STAThread]
  public static void Main(string[] args)
  {
    AppLog.Initialize();
    AppLog.CatchEverything();
    // The language is applied after logging starts and before Avalonia is built, so the UI is
    // created with the preference already in effect.
    LanguagePreference.Apply(LanguagePreference.Read(SessionStore.Default.Directory));

    try
    {
      BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }
    catch (Exception ex)
    {
      AppLog.Fatal(ex, "Application terminated unexpectedly");
      // The exception is rethrown after logging, so the process still ends as a failure.
      throw;
    }
    finally
    {
      // This runs on both normal exit and crash, so logs are flushed either way.
      AppLog.Shutdown();
    }
  }

  /// <summary>
  /// Costruisce la configurazione Avalonia condivisa tra avvio desktop e test.
  /// </summary>
  public static AppBuilder BuildAvaloniaApp()
    => AppBuilder.Configure<App>()
      .UsePlatformDetect()
      .WithInterFont()
      .LogToTrace();
}
