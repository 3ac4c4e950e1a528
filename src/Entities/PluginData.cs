/*
 * Carries a plugin's version string and release annotation; the constructor defaults the version
 * to an empty string and the annotation to null.
 */
using System;

namespace Publisher.Entities
{
    public class PluginData
    {
        public string Version { get; set; }
        public string ReleaseAnnotation { get; set; }

        public PluginData(string version = "", string releaseAnnotation = null)
        {
            Version = version;
            ReleaseAnnotation = releaseAnnotation;
        }
    }
}
