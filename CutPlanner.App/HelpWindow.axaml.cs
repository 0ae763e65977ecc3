/*
 * Code-behind for a help window: the constructor loads the markup and binds a new HelpViewModel,
 * and the other methods handle button clicks. System info is copied through the window's top-level
 * clipboard, while the licence and feedback handlers pass a path or URL to the operating system
 * shell. Copy and open failures are caught and logged.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using CutPlanner.App.Services;
using CutPlanner.App.ViewModels;

namespace CutPlanner.App;

public partial class HelpWindow : Window
{
    public HelpWindow()
    {
        InitializeComponent();
        DataContext = new HelpViewModel();
    }

    private void OnClose(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Being async void, this handler returns no task for a caller to observe, so its catch block
    /// is what handles clipboard failures.
    /// </summary>
    private async void OnCopySystemInfo(object? sender, RoutedEventArgs e)
    {
        try
        {
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            // If there is no top level or no clipboard, nothing is copied and nothing is logged.
            if (clipboard != null)
            {
                await clipboard.SetTextAsync(AppInfo.SystemInfo);
            }
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Could not copy the system info to the clipboard");
        }
    }

    private void OnOpenLicense(object? sender, RoutedEventArgs e)
    {
        try
        {
            // UseShellExecute lets the shell open the licence with its associated application
            // instead of running it as a program.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(AppInfo.LicensePath) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            AppLog.Warning(exception, "Could not open the licence file");
        }
    }

    private void OnOpenFeedback(object? sender, RoutedEventArgs e)
    {
        try
        {
            // This uses the same shell hand-off as the licence handler, and failures are only
            // logged as warnings.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(AppInfo.FeedbackUrl!) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            AppLog.Warning(exception, "Could not open the feedback link");
        }
    }

}
