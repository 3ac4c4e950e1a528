// Stand-in for the vendor's update toolkit (Zentato.Update): the message window, logging and
// exception texts, the custom exceptions and the version helpers.
using System;
using System.Collections.Generic;
using System.IO;
using Zentato.Update.ControlsLibrary.Infrastructure.Enums;
using Zentato.Update.ExceptionHandler.CustomExceptions;

namespace Zentato.Update.ControlsLibrary.Infrastructure.Enums
{
    public enum eMessageType { Alert, Info, Information, Warning, Error, Rejected }
}

namespace Zentato.Update.ControlsLibrary
{
    public static class MessageWindow
    {
        /// <summary>Set by tests only: answers instead of the dialog and sees the text shown.</summary>
        public static Func<string, bool?> Responder { get; set; }

        public static bool? Show(Exception exception, string title, eMessageType type, bool isQuestion = false,
            string yesText = null, string noText = null, bool showDetails = false)
        {
            var text = exception.Message;
            if (showDetails && exception is InvalidFilesException invalid)
                text += Environment.NewLine + invalid.InvalidFilesPath;
            return Show(text, title, type, isQuestion, yesText, noText);
        }

        public static bool? Show(string message, string title, eMessageType type, bool isQuestion = false,
            string yesText = null, string noText = null, bool showDetails = false)
        {
            var responder = Responder;
            if (responder != null)
                return responder(message);
            if (System.Threading.Thread.CurrentThread.GetApartmentState() != System.Threading.ApartmentState.STA)
                return null;
            return ShowDialog(message, title, isQuestion);
        }

        private static bool? ShowDialog(string message, string title, bool isQuestion)
        {
            var result = System.Windows.MessageBox.Show(message, title,
                isQuestion ? System.Windows.MessageBoxButton.YesNo : System.Windows.MessageBoxButton.OK);
            return result == System.Windows.MessageBoxResult.Yes || result == System.Windows.MessageBoxResult.OK;
        }
    }
}

namespace Zentato.Update.ExceptionHandler.CustomExceptions
{
    public class SingleMessageException : Exception
    {
        public SingleMessageException(string message) : base(message) { }
        public SingleMessageException(string message, Exception inner) : base(message, inner) { }
    }

    public class InvalidFilesException : Exception
    {
        public InvalidFilesException(string message, string invalidFilesPath) : base(message)
        {
            InvalidFilesPath = invalidFilesPath;
        }

        public string InvalidFilesPath { get; }
    }

    public class InvalidNamesException : Exception
    {
        public InvalidNamesException(string message) : base(message) { }
    }

    public class PublisherPathTooLongException : Exception
    {
        public PublisherPathTooLongException(string message) : base(message) { }
    }

    public class QueuesServiceException : Exception
    {
        public QueuesServiceException(string message) : base(message) { }
    }
}

namespace Zentato.Update.ExceptionHandler
{
    /// <summary>Appends to publisher.log under the temp folder's Publisher folder.</summary>
    public static class LogService
    {
        private static readonly object Sync = new object();

        private static string LogFile => Path.Combine(Path.GetTempPath(), "Publisher", "publisher.log");

        public static void WriteMessage(string message, string source)
        {
            lock (Sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, $"{DateTime.Now:s} [{source}] {message}{Environment.NewLine}");
            }
        }

        public static void WriteErrorLog(Exception exception, string source) => WriteMessage(exception.ToString(), source);
    }

    public static class ExceptionService
    {
        public static string GetMessage(Exception exception)
        {
            return exception is SingleMessageException ? exception.Message : "An unexpected error occurred.";
        }
    }
}

namespace Zentato.Update.Components.Enums
{
    public enum eLogDataType { Publisher, PublisherUpload }
}

namespace Zentato.Update.Components.Extensions
{
    public static class VersionExtensions
    {
        /// <summary>Compares dotted versions part by part as numbers; a missing part counts as 0.</summary>
        public static int CompareVersion(this string version, string other)
        {
            var left = (version ?? string.Empty).Split('.');
            var right = (other ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Max(left.Length, right.Length); i++)
            {
                var a = i < left.Length ? left[i] : "0";
                var b = i < right.Length ? right[i] : "0";
                int result = long.TryParse(a, out var x) && long.TryParse(b, out var y)
                    ? x.CompareTo(y)
                    : string.CompareOrdinal(a, b);
                if (result != 0)
                    return Math.Sign(result);
            }
            return 0;
        }
    }
}

namespace Zentato.Update.Components.Comparer
{
    using Zentato.Update.Components.Extensions;

    public class ComparerVersion : IComparer<string>
    {
        public int Compare(string x, string y) => x.CompareVersion(y);
    }
}

namespace Zentato.Update.Components.Helpers
{
    public static class LibraryIdFix
    {
        /// <summary>The library id as the services key it: trimmed and upper-case.</summary>
        public static string ToKey(this string libraryId) => libraryId?.Trim().ToUpperInvariant();
    }
}
