using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace EZContactBook.Toast.Wpf;

/// <summary>
/// Owns one background STA thread running its own WPF Application, so toasts can be shown from any
/// calling thread through that thread's dispatcher.
/// </summary>
public class ToastService : IDisposable
{
    private readonly Thread _uiThread;
    private readonly ManualResetEventSlim _ready = new ManualResetEventSlim(false);
    private Dispatcher _dispatcher;
    private Application _app;
    private bool _disposed = false;

    public event Action ToastClicked;

    public ToastService()
    {
        // Start dedicated STA thread
        _uiThread = new Thread(BackgroundThreadProc)
        {
            IsBackground = true
        };
        // WPF windows require a single-threaded apartment; the thread must be set to STA before
        // Start.
        _uiThread.SetApartmentState(ApartmentState.STA);
        _uiThread.Start();

        // Wait until Application & Dispatcher are ready
        _ready.Wait(TimeSpan.FromSeconds(5));
    }

    private void BackgroundThreadProc()
    {
        _dispatcher = Dispatcher.CurrentDispatcher;
        // An exception from a toast handler or callback is reported and marked handled, so the
        // message loop keeps running and later Show calls still find a live dispatcher.
        _dispatcher.UnhandledException += (s, e) =>
        {
            System.Diagnostics.Trace.TraceError(e.Exception.ToString());
            e.Handled = true;
        };
        // OnExplicitShutdown keeps Run alive after the last toast closes, so later Show calls
        // still find a live dispatcher.
        _app = new Application
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown
        };
        // Signalled before Run, so Invoke calls queue up and run once the message loop starts.
        _ready.Set(); // Notify constructor Dispatcher is ready

        try
        {
            _app.Run(); // Blocks until Shutdown() is called
        }
        catch (ThreadAbortException)
        {
            // Normal termination if aborted
        }
        catch (Exception)
        {
            // Suppress other exceptions
        }
    }

    public void Show(string title, List<string> messages, string color, string location, double durationInSeconds, Action onClosed = null)
    {
        if (_disposed) return;

        // Wait until Dispatcher is ready
        _ready.Wait();

        // Invoke blocks the caller until the window has been created and shown on the UI thread.
        _dispatcher.Invoke(() =>
        {
            new ToastWindow(title, messages, color, location, durationInSeconds, () => ToastClicked?.Invoke(), onClosed)
            {
                ShowActivated = false,
                Topmost = true
            }.Show();
        });
    }

    public void Shutdown()
    {
        if (_disposed) return;

        if (_ready.IsSet && _dispatcher != null)
        {
            try
            {
                // Application.Shutdown must run on the thread that owns the Application.
                _dispatcher.Invoke(() =>
                {
                    try
                    {
                        _app?.Shutdown();
                    }
                    catch (Exception)
                    {
                        // ignore errors during shutdown
                    }
                });

                // Wait for UI thread to exit cleanly
                if (!_uiThread.Join(3000))
                {
                    _uiThread.Abort(); // fallback if stuck
                }
            }
            catch (Exception)
            {
                // Suppress any exceptions during shutdown
            }
        }

        // Set even when the dispatcher was never ready, so later Show and Shutdown calls return at
        // once.
        _disposed = true;
    }

    public void Dispose()
    {
        Shutdown();
        // Runs after Shutdown, so no Show call on this instance waits on the event from here on.
        _ready.Dispose();
    }
}
