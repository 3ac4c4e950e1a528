// Stand-in for the publication engine's entities, enums and helpers (Zentato.Publication): the
// XML control list of a component's files, the progress record, the run's logs and the licence
// validation, which always refuses here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Entities.Results;
using Zentato.Publication.Enums;

namespace Zentato.Publication.Enums
{
    public enum ePublicationSteps
    {
        Starting, PreCopy, Validate, CreatingCopy, Copying, Uploading, CreatingPublication, CreatePublication,
        CleanTempFolder, GenerateMedia
    }
}

namespace Zentato.Publication.Entities
{
    public class ComponentFile
    {
        /// <summary>Path below the listed folder, with '\' separators.</summary>
        public string RelativePath { get; set; }
        public string MD5 { get; set; }
        /// <summary>Size in bytes, as text.</summary>
        public string Lenght { get; set; }
    }

    public class ComponentFilesList
    {
        public string Name { get; set; }
        public int ComponentID { get; set; }
        public string ComponentType { get; set; }
        public string SourceFolder { get; set; }
        public string RequestId { get; set; }
        public int PublicationId { get; set; }
        public string PublicationVersion { get; set; }
        public List<ComponentFile> ComponentFiles { get; set; } = new List<ComponentFile>();

        /// <summary>Writes the list as XML to folder/Name/file.</summary>
        public void SaveControlList(string folder, string file)
        {
            var path = Path.Combine(folder, Name, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(ComponentFilesList)).Serialize(stream, this);
            }
        }

        /// <summary>Drops the files that lie in one of the directories, wherever it stands in their path.</summary>
        public void RemoveIgnoredDirectories(List<string> directories)
        {
            var folders = directories.Select(d => "\\" + d.Replace('/', '\\').Trim('\\') + "\\").ToList();
            ComponentFiles.RemoveAll(f => folders.Any(d => ("\\" + f.RelativePath).IndexOf(d, StringComparison.OrdinalIgnoreCase) >= 0));
        }
    }

    public class PublicationProgressInfo
    {
        public ePublicationSteps Action { get; set; }
        public int CurrentItem { get; set; }
        public int TotalItems { get; set; }
        public long Size { get; set; }
        public string Description { get; set; }
        public string ItensDescription { get; set; }
        public string SizeDescription { get; set; }
    }
}

namespace Zentato.Publication.Entities.Results
{
    public class OperationResult
    {
        public bool Success { get; set; }
        public string StatusMessage { get; set; }
    }
}

namespace Zentato.Publication.Helpers
{
    public class PublicationLogsProvider
    {
        private static readonly PublicationLogsProvider Instance = new PublicationLogsProvider();
        private readonly List<PublicationLog> _logs = new List<PublicationLog>();

        public static PublicationLogsProvider GetInstance() => Instance;

        public void InsertPublicationLog(ePublicationLogTypes type, string description = null)
        {
            _logs.Add(new PublicationLog { Type = type, Description = description, CreationDate = DateTime.Now });
        }

        public List<PublicationLog> GetPublicationLogs() => _logs;

        /// <summary>Starts the log set of a new publication.</summary>
        internal void Clear() => _logs.Clear();
    }

    /// <summary>Files the engine could not publish, written one per line to InvalidFilesPath.</summary>
    public class InvalidFilesLogHelper
    {
        private static readonly InvalidFilesLogHelper Instance = new InvalidFilesLogHelper();
        private readonly List<string> _files = new List<string>();

        public static InvalidFilesLogHelper GetInstance() => Instance;

        public string InvalidFilesPath => Path.Combine(Path.GetTempPath(), "Publisher", "InvalidFiles.log");

        public bool IsEmpty() => _files.Count == 0;

        public int Count() => _files.Count;

        /// <summary>Starts the list of a new publication.</summary>
        internal void Clear()
        {
            _files.Clear();
            File.Delete(InvalidFilesPath);
        }

        internal void Add(string file)
        {
            _files.Add(file);
            Directory.CreateDirectory(Path.GetDirectoryName(InvalidFilesPath));
            File.AppendAllText(InvalidFilesPath, file + Environment.NewLine);
        }
    }
}

namespace Zentato.Publication.Services
{
    /// <summary>The publisher licence check. No licence server exists here: it always refuses.</summary>
    public class ValidationService
    {
        public OperationResult ValidatePublisherAuthentication(string serialNumber, int productSerialNumber)
        {
            return new OperationResult
            {
                Success = false,
                StatusMessage = "The publisher licence could not be validated: no licence server is available."
            };
        }
    }
}
