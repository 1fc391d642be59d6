using EZContactBook.Toast.Wpf;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Example
{
    /// <summary>
    /// The caller's part: no [STAThread] here, since the service runs toasts on its own STA thread.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            using (var closed = new CountdownEvent(2))
            using (var toasts = new ToastService())
            {
                toasts.ToastClicked += () => Console.WriteLine("A toast was clicked.");

                toasts.Show("Contact saved", new List<string> { "Name: Jane Doe", "Phone: 555-0100" },
                    "#FF2E7D32", "TopRight", 4, () => closed.Signal());
                // "no such colour" cannot be parsed, so this toast is black.
                toasts.Show("Import finished", new List<string> { "12 contacts added", "2 duplicates skipped" },
                    "no such colour", "BottomLeft", 6.5, () => closed.Signal());

                // Leaving the using block shuts the service down once both toasts have closed.
                closed.Wait();
            }
        }
    }
}
