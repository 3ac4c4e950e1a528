/*
 * Checks a web service for a newer build of the running application and, when one is offered,
 * stages it for installation. The update entry point sends the running assembly version, a catalog
 * version and a serial number in the query string, then saves the response body as a temporary
 * archive. The archive is unpacked into a temp folder that CreateDirectory has just emptied.
 * CreateCommandToCopy then turns the folder's contents into an XML command list: copy each file
 * into the install folder, relaunch the executable, then delete the temp folder. That list is
 * saved to a temp file and handed to CommandExecutor, so the file replacement is done outside this
 * method.
 */
using Zentato.Update.ControlsLibrary;
using Zentato.Update.ControlsLibrary.Infrastructure.Enums;
using Publisher.Infrastructure.App;
using Publisher.Infrastructure.Helpers;
using Publisher.Resources;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Xml.Linq;
using SymeZa;
using Publisher.Entities;

namespace Publisher.Infrastructure.Manager
{
    public class AutoUpdateManager
    {
        /// <summary>
        /// Computed once during static initialization. If the environment variable is set it
        /// replaces the default host, and the download path is appended in both cases.
        /// </summary>
        private static string autoUpdateUrl = (Environment.GetEnvironmentVariable("ZENTATO_API_URL") ?? "https://api.publications.example") + "/PublicationsService/Publisher/DownloadUpdate";

        public static bool UpdateZentatoPublisher(bool isCatalogSource, string[] args = null)
        {
            // When a debugger is attached the update is skipped and success is reported, so a
            // debug session never has its files replaced by a download.
            if (Debugger.IsAttached)
            {
                return true;
            }

            try
            {
                String zipFilePath = Path.Combine(Path.GetTempPath(), "pub_au.zip");
                String localFolderPath = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);

                if (File.Exists(zipFilePath))
                {
                    File.Delete(zipFilePath);
                }

                string currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
                string versionZentato = "0";
                string serialNumberZentato = "70726f6d6f62";

                // When this is not a catalog source, the request carries version "0" and the fixed
                // default serial number. Otherwise both values come from the local installation
                // data.
                if (isCatalogSource)
                {
                    versionZentato = DataProvider.GetInstance().GetProgramVersionByPromobVersionFile();
                    serialNumberZentato = AppInfo.GetInstance().GetData<PublicationIni>("Integration").SerialNumber;
                }

                string completeAutoUpdateUrl = $"{autoUpdateUrl}?version={currentVersion}&zentatoVersion={versionZentato}&serialNumber={serialNumberZentato}";

                using (HttpClient httpClient = new HttpClient())
                {
                    HttpResponseMessage responseMessage = httpClient.GetAsync(completeAutoUpdateUrl).Result;
                    // There are three outcomes. A success status saves the body as the archive. A
                    // 404 means there is no update, so the method returns true without touching
                    // any files. Any other status throws, which ends in the catch below and
                    // returns false.
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        File.WriteAllBytes(zipFilePath, responseMessage.Content.ReadAsByteArrayAsync().Result);
                    }
                    
                    else if (responseMessage.StatusCode == HttpStatusCode.NotFound)
                    {
                        return true;
                    }
                    else
                    {
                        throw new Exception(responseMessage.StatusCode.ToString());
                    }
                }

                string tempFolder = Path.Combine(Path.GetTempPath(), "pub_au");
                // The folder is emptied first because CreateCommandToCopy copies every file it
                // finds there. Files left from an earlier update would otherwise be installed as
                // well.
                CreateDirectory(tempFolder);
                eZip.ExplodirTodoArquivoZIP(zipFilePath, tempFolder, true, true);
                File.Delete(zipFilePath);

                string tempFile = Path.Combine(Path.GetTempPath(), "pub_au.comandos");
                // The command file has to be saved before the runner starts, because the runner
                // receives only its path. The path is quoted so that a temp path containing spaces
                // stays a single argument.
                CreateCommandToCopy(tempFolder, localFolderPath, args).Save(tempFile);
                CommandExecutor.Execute($"\"{tempFile}\"");

                // True here means the command file was handed over. Whether the copy and relaunch
                // succeed is not checked by this method.
                return true;
            }
            catch (Exception)
            {
                // Any exception from the download, unpacking or command writing is reported to the
                // user with a generic error message, and the caller receives false.
                MessageWindow.Show(PublisherResources.ErrorUpdatingPublisher,
                            "Zentato Publisher",
                            eMessageType.Error);

                return false;
            }
        }

        /// <summary>
        /// Builds a "comandos" root element with one "copiar" command per file, then an
        /// "executarArquivo" command and finally a "deletar" command, in that document order. For
        /// example, a temp folder holding a.dll produces a copy from temp\pub_au\a.dll to the
        /// install folder's a.dll.
        /// </summary>
        private static XElement CreateCommandToCopy(string sourceFolder, String destFolder, String[] args)
        {
            DirectoryInfo directory = new DirectoryInfo(sourceFolder);
            // GetFiles without a search option lists only the top-level files, so files inside
            // subfolders of the archive get no copy command.
            FileInfo[] files = directory.GetFiles();
            XElement commands = new XElement("comandos", "");

            XElement command;
            XElement parameter;
            foreach (FileInfo file in files)
            {
                command = new XElement("comando", "");
                command.Add(new XAttribute("id", "copiar"));

                parameter = new XElement("parametro", "");
                parameter.Add(new XAttribute("id", "origem"));
                parameter.Add(new XAttribute("valor", file.FullName));
                command.Add(parameter);

                parameter = new XElement("parametro", "");
                parameter.Add(new XAttribute("id", "destino"));
                parameter.Add(new XAttribute("valor", Path.Combine(destFolder, file.Name)));
                command.Add(parameter);

                commands.Add(command);
            }

            // Relaunches the file that has the running assembly's file name, resolved in the
            // destination folder, so the freshly copied executable is the one started.
            XElement executeCommand = new XElement("comando", "");
            executeCommand.Add(new XAttribute("id", "executarArquivo"));

            parameter = new XElement("parametro", "");
            parameter.Add(new XAttribute("id", "arquivo"));
            parameter.Add(new XAttribute("valor", Path.Combine(destFolder, Path.GetFileName(Assembly.GetExecutingAssembly().Location))));
            executeCommand.Add(parameter);

            // Each argument is wrapped in quotes and followed by a space. For example, {"-a", "x
            // y"} becomes "-a" "x y" with a trailing space. The parameter is left out when args is
            // null or empty.
            if (args != null && args.Length > 0)
            {
                string argumentsString = string.Empty;

                foreach (string arg in args)
                {
                    argumentsString += "\"" + arg + "\" ";
                }

                parameter = new XElement("parametro", "");
                parameter.Add(new XAttribute("id", "parametros"));
                parameter.Add(new XAttribute("valor", argumentsString));
                executeCommand.Add(parameter);
            }

            commands.Add(executeCommand);

            // Deleting the temp folder comes last so that it follows the copies and the launch
            // that read from that folder.
            XElement deleteCommand = new XElement("comando", "");
            deleteCommand.Add(new XAttribute("id", "deletar"));

            parameter = new XElement("parametro", "");
            parameter.Add(new XAttribute("id", "destino"));
            parameter.Add(new XAttribute("valor", Path.Combine(Path.GetTempPath(), "pub_au")));
            deleteCommand.Add(parameter);

            commands.Add(deleteCommand);

            return commands;
        }

        /// <summary>
        /// Removes whatever sits at the path, whether a directory with its contents or a plain
        /// file, and then creates an empty directory. It makes up to three attempts. After the
        /// third failure it returns without throwing.
        /// </summary>
        private static void CreateDirectory(string tempFolder)
        {
            int count = 0;

            do
            {
                try
                {
                    if (Directory.Exists(tempFolder))
                    {
                        Directory.Delete(tempFolder, true);
                    }

                    // A plain file with the same name would block creating the directory, so it is
                    // removed too.
                    if (File.Exists(tempFolder))
                    {
                        File.Delete(tempFolder);
                    }

                    Directory.CreateDirectory(tempFolder);
                    break;
                }
                catch
                {
                    count++;
                }
            } while (count < 3);
        }
    }
}
