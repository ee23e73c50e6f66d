/*
 * Starts the service either in the foreground or under the Windows service manager. When run
 * interactively with a console, a background task waits for one key press and then stops the
 * service, while the main thread starts it with the command-line arguments. Otherwise
 * ServiceBase.Run hosts it.
 */
using System.Runtime.InteropServices;
using QuabeVel;

internal partial class Program
{
    private static void Main(string[] args)
    {
        var pmsService = new ServiceBuilder();

        if (Environment.UserInteractive)
        {
            // The key-wait task is started only when a console window exists (off Windows, a
            // terminal), since Console.ReadKey fails without one.
            if (OperatingSystem.IsWindows() ? GetConsoleWindow() != IntPtr.Zero : !Console.IsInputRedirected)
            {
                // The task is created and started apart from the main thread, so Start(args) below
                // runs without waiting for the key.
                var task = new Task(() =>
                {
                    Console.WriteLine("*********************************************");
                    Console.WriteLine("Hit any key at any time to stop the server...");
                    Console.WriteLine("*********************************************");
                    Console.WriteLine(Environment.NewLine);
                    Console.ReadKey();
                    Console.WriteLine("Stopping the server...");
                    pmsService.Stop();
                });
                task.Start();
            }

            // Runs whether or not a console exists; the key-wait task only adds a way to stop the
            // service.
            pmsService.Start(args);
        }
        else
        {
            System.ServiceProcess.ServiceBase.Run(pmsService);
        }
    }

    // ReSharper disable once InconsistentNaming
    [LibraryImport("kernel32.dll", EntryPoint = "GetConsoleWindow")]
    internal static partial nint GetConsoleWindow();
}
