using System;
using System.IO;

namespace Publisher.Tests
{
    /// <summary>A new empty folder under the temp folder for each call.</summary>
    public static class TestFolders
    {
        public static string New()
        {
            var folder = Path.Combine(Path.GetTempPath(), "PublisherTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
