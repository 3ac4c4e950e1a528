/*
 * Describes a publication for XML serialization. It holds the serial number, library, component
 * and optional product that identify it, the path to publish from, and lists of files, dependent
 * component ids and ignored directories. Each list is written as a named wrapper element holding
 * named items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Publisher.Entities
{
    public class PublicationIni
    {
        [XmlElement]
        public string SerialNumber { get; set; }
        [XmlElement]
        public string LibraryId { get; set; }
        [XmlElement]
        public int ComponentId { get; set; }
        /// <summary>
        /// Nullable, so a publication can be described without any product id.
        /// </summary>
        [XmlElement]
        public int? ProductId { get; set; }
        [XmlElement]
        public string PublicationPath { get; set; }
        [XmlArray("PublicationFiles"), XmlArrayItem("File", typeof(string))]
        public List<string> PublicationFiles { get; set; }
        [XmlArray("PublicationDependencies"), XmlArrayItem("ComponentId", typeof(int))]
        public List<int> PublicationDependencies { get; set; }
        [XmlArray("IgnoredDirectories"), XmlArrayItem("IgnoredDirectory", typeof(string))]
        public List<string> IgnoredDirectories { get; set; }
    }
}
