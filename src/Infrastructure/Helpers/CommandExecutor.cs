using Zentato.Update.ControlsLibrary;
using System.Diagnostics;
using System.IO;

namespace Publisher.Infrastructure.Helpers
{
    /// <summary>
    /// Hands a parameter to the command executor and then ends this process.
    /// </summary>
    public static class CommandExecutor
    {
        const string EXECUTOR = "ProCAD.ExecutorDeComandos.exe";

        public static void Execute(string parameter)
        {
            // The executable is looked up relative to the current directory, not the base
            // directory.
            if (!File.Exists(EXECUTOR))
            {
                throw new FileNotFoundException(EXECUTOR);
            }

            var proccessInfo = new ProcessStartInfo(EXECUTOR, parameter);
            proccessInfo.WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory;

            var process = new System.Diagnostics.Process();
            process.StartInfo = proccessInfo;

            try
            {
                process.Start();
                // The current process is killed right after the executor starts, so nothing after
                // Execute runs on success.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Error executing commands", ex);
            }
            finally
            {
                process.Close();
            }
        }
    }
}
