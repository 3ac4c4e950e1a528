// Stand-in for the vendor's entity library (Zentato.Entities): the records the web services
// exchange, as plain JSON-friendly classes.
using System;
using Zentato.Entities.Enums;

namespace Zentato.Entities.Enums
{
    public enum eComponentType
    {
        Program = 1, System, Plugin, Library, Extralibrary, FreeComponent, CodeOnly, Catalog, Tools, Core,
        Complement, Pah, Webcatalog, Cedit, Iguana, PluginsBENG, Addon, Background, Box
    }

    public enum eDayType { Business, Weekend, Holiday }

    public enum ePublicationLogTypes { PublicationSucess, ComputerName, UserName, SerialNumber }
}

namespace Zentato.Entities
{
    public class Component
    {
        public int ComponentId { get; set; }
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public ComponentType ComponentType { get; set; }
    }

    public class GeneralComponent : Component { }

    public class ProductRelatedComponent : Component
    {
        public int ProductId { get; set; }
    }

    public class ComponentType
    {
        public int ComponentTypeId { get; set; }
        public string Name { get; set; }
        public eComponentType eComponentType { get; set; }
        public int MaxPublications { get; set; }
    }

    /// <summary>Component type ids with a fixed meaning; component 1 is the host program.</summary>
    public enum ComponentTypes { Product, Specification = 1 }

    public class Publication
    {
        public int PublicationId { get; set; }
        public int ComponentId { get; set; }
        public bool Active { get; set; }
        public bool Finished { get; set; }
        public string Description { get; set; }
        public string Lenght { get; set; }
        public DateTime PublicationDate { get; set; }
        public string StorageRelativeFilesPath { get; set; }
        public string StorageUri { get; set; }
        public string Version { get; set; }
        public string ReleaseAnnotation { get; set; }
    }

    public class PublicationsComponentsCompatibilities
    {
        public int PublicationId { get; set; }
        public int CompatibleComponentId { get; set; }
        public string CompatibilityVersion { get; set; }
    }

    public class PublicationLibrary
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Revision { get; set; }
        public int PublicationId { get; set; }
    }

    public class PublicationServer
    {
        public int PublicationId { get; set; }
        public int ServerId { get; set; }
    }

    public class PublicationPackageItem { }

    public class PublicationLog
    {
        public int PublicationId { get; set; }
        public ePublicationLogTypes Type { get; set; }
        public string Description { get; set; }
        public DateTime CreationDate { get; set; }
    }

    public enum ProductType { ZentatoProduction, ZentatoDesign }

    public class LicenseProduct
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public string Library { get; set; }
        public bool PublicationLinkedToLibrary { get; set; }
        public bool WildcardProduct { get; set; }
        public int? WildcardProductId { get; set; }
        public string DeveloperCustomerId { get; set; }
        public ProductType ProductType { get; set; }
        public string ErpCode { get; set; }
    }

    public class ProductUseRight
    {
        public int UseRightProductId { get; set; }
    }

    public class Date
    {
        public DateTime BaseDate { get; set; }
        public eDayType DayType { get; set; }
        public DateTime NextBusinessDay { get; set; }
    }
}
