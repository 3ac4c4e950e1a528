// Stand-in for the vendor's command executor, the program that the publisher hands its update to
// (CommandExecutor.Execute). It runs the commands file named by its one argument, as
// AutoUpdateManager.CreateCommandToCopy writes it, in order: "copiar" copies "origem" to
// "destino", "executarArquivo" starts "arquivo" with "parametros", "deletar" deletes the folder
// "destino".
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace CommandExecutor
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var commands = XElement.Load(args[0].Replace("\"", ""));

            foreach (var command in commands.Elements("comando"))
            {
                switch ((string)command.Attribute("id"))
                {
                    case "copiar":
                        Copy(Parameter(command, "origem"), Parameter(command, "destino"));
                        break;
                    case "executarArquivo":
                        Process.Start(Parameter(command, "arquivo"), Parameter(command, "parametros") ?? string.Empty);
                        break;
                    case "deletar":
                        Directory.Delete(Parameter(command, "destino"), true);
                        break;
                }
            }
        }

        private static string Parameter(XElement command, string id)
        {
            return (string)command.Elements("parametro").FirstOrDefault(p => (string)p.Attribute("id") == id)?.Attribute("valor");
        }

        /// <summary>
        /// The publisher ends itself right after the hand-over, so a target still in use is tried
        /// again for a few seconds.
        /// </summary>
        private static void Copy(string source, string destination)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    File.Copy(source, destination, true);
                    return;
                }
                catch (Exception error) when ((error is IOException || error is UnauthorizedAccessException) && attempt < 20)
                {
                    Thread.Sleep(500);
                }
            }
        }
    }
}
