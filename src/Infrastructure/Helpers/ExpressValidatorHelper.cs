/*
 * Two independent checks: an exact match against one fixed serial number, and whether the
 * installed version read from promob.version reaches a minimum. The version is built as a
 * four-part dotted string from the file's ReleaseInfo attributes, and a missing file refuses
 * publishing.
 */
using Zentato.Update.Components.Extensions;
using System;
using System.IO;
using System.Xml.Linq;

namespace Publisher.Infrastructure.Helpers
{
    public static class ExpressValidatorHelper
    {
        /// <summary>
        /// Only this exact string matches; no trimming or other comparison is done.
        /// </summary>
        public static bool Is3DexpressSerialNumber(string serialNumber)
        {
            if (serialNumber == "53771251")
            {
                return true;
            }
            return false;
        }

        public static bool CanPublish()
        {
            var version = GetPromobVersion();

            if (version == null)
            {
                return false;
            }

            // The four-part string is compared by CompareVersion against the minimum, and a
            // negative result refuses.
            if (version.CompareVersion("5.60.16.99") < 0)
            {
                return false;
            }

            return true;
        }

        private static string GetPromobVersion()
        {
            var version = string.Empty;

            var promobPath = GetPromobVersionFile();

            // With no version file there is no version, so CanPublish refuses.
            if (!File.Exists(promobPath))
            {
                return null;
            }

            // Each ReleaseInfo element overwrites version, so with several the last one wins;
            // attributes 5, 60, 16 and 99 give 5.60.16.99.
            foreach (XElement x in XElement.Load(promobPath).Descendants("ReleaseInfo"))
            {
                version = x.Attribute("Version").Value + "." + x.Attribute("Revision").Value + "." + x.Attribute("Build").Value + "." + x.Attribute("Commit").Value;
            }

            return version;
        }

        private static string GetPromobVersionFile()
        {
            var promobVersionPathResult = string.Empty;
            // The search starts from the working directory, not the program's base directory, so
            // the result depends on where the process was started.
            var directory = new DirectoryInfo(Environment.CurrentDirectory); ;

            // Walks up from the working directory to the root until Program\bin\promob.version is
            // found; an empty path when there is none.
            while (directory != null)
            {
                var promobVersionFolder = Path.Combine(directory.FullName, "Program\\bin\\promob.version");

                if (File.Exists(promobVersionFolder))
                {
                    promobVersionPathResult = promobVersionFolder;
                    break;
                }

                directory = directory.Parent;
            }
            return promobVersionPathResult;
        }
    }
}
