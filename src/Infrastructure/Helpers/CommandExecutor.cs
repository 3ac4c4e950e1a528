/*
 * Launches the command executor that sits beside this program, passing the given string as its
 * command line, and then ends the current process.
 */
using Zentato.Update.ControlsLibrary;
using System.Diagnostics;
using System.IO;

namespace Publisher.Infrastructure.Helpers
{
    public static class CommandExecutor
    {
        const string EXECUTOR = "ProCAD.ExecutorDeComandos.exe";

        public static void Execute(string parameter)
        {
            // The executable is looked up in the base directory, beside this program, whatever the
            // current directory.
            var executor = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, EXECUTOR);
            if (!File.Exists(executor))
            {
                // Thrown with the full path as its message, before any process is started.
                throw new FileNotFoundException(executor);
            }

            var processInfo = new ProcessStartInfo(executor, parameter);
            processInfo.WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory;

            var process = new System.Diagnostics.Process();
            process.StartInfo = processInfo;

            try
            {
                process.Start();
                // Because the current process is killed right after the launch, a successful call
                // does not return to its caller.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (System.Exception ex)
            {
                // Any failure from starting or killing is rethrown wrapped, with the original
                // exception kept as the inner exception.
                throw new System.Exception("Error executing commands", ex);
            }
            finally
            {
                process.Close();
            }
        }
    }
}
