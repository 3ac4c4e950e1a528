// Stand-in for the vendor's publication engine (Zentato.Publication): lists, copies and uploads a
// component's files and talks to the delta service.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Symeza.DataAccess.Exceptions;
using Symeza.DataAccess.RepositoryBase;
using Symeza.DataAccess.Interfaces;
using Zentato.Entities;
using Zentato.Publication.Entities;
using Zentato.Update.Components.Enums;

namespace Zentato.Publication.Services.Upload
{
    public class PublisherLogHelper
    {
        public void Register(eLogDataType type) => throw new NotImplementedException();
    }

    public class PublicationService
    {
        public PublicationService(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo,
            ComponentFilesList componentFilesList, string serialNumber)
        {
            ComponentFilesList = componentFilesList;
        }

        public ComponentFilesList ComponentFilesList { get; set; }
        public ComponentFilesList ComponentInfo => ComponentFilesList;
        public PublisherLogHelper PublisherLogHelper { get; } = new PublisherLogHelper();

        public void PreparingFiles(string sourceFolder) => throw new NotImplementedException();
        public void CreateControlList(string folder) => throw new NotImplementedException();
        public void CreateSystemControlList(string sourceFolder, bool isBDataSystem) => throw new NotImplementedException();
        public void CreateBDataControlList(string sourceFolder, string bdataDirectory) => throw new NotImplementedException();
        public void AddPluginsControl(string libraryId, List<string> pluginsProductKeys) => throw new NotImplementedException();
        public void FixEncrypPluginMD5() => throw new NotImplementedException();
        public void InsertRequestId() => throw new NotImplementedException();
        public void RequestFilesToUpload() => throw new NotImplementedException();
        public void LoadControlList() => throw new NotImplementedException();
        public void RunTempCopy(ComponentFilesList list, string sourceFolder) => throw new NotImplementedException();
        public void RunSystemTempCopy(ComponentFilesList list, string sourceFolder, List<string> ignoredDirectories,
            bool isBDataSystem, string bdataDirectory) => throw new NotImplementedException();
        public void FixPluginFiles() => throw new NotImplementedException();
        public void RunUpload(ComponentFilesList list) => throw new NotImplementedException();
        public void UploadControlList(ComponentFilesList list, string container) => throw new NotImplementedException();
        public void UpdateDeltaStatus() => throw new NotImplementedException();
        public void CleanTempFolder() => throw new NotImplementedException();
        public void CleanBDataTempFolder(string bdataDirectory) => throw new NotImplementedException();
        public ComponentFilesList SendWildCard(string sourceFolder, string serialNumber, int wildcardProductId) => throw new NotImplementedException();
        public void GenerateMedia(string destFolder, List<string> sourceFolders, LicenseProduct product, string productVersion,
            string libraryId, List<string> pluginsProductKeys, List<string> ignoredDirectories, bool isBDataSystem,
            string bdataDirectory, string serialNumber, int componentId) => throw new NotImplementedException();
    }
}

namespace Zentato.Publication.Process
{
    public class CopyProcess
    {
        public CopyProcess(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo) { }

        public void BackupCopyFilesAsync(string sourceFolder, string destFolder) => throw new NotImplementedException();
    }
}

namespace Zentato.Publication.Repositories
{
    public class PublicationsRepository : ResourcesRepository
    {
        private const string ProductRelatedComponentsUrl = "https://api.publications.example/PublicationsService/ProductRelatedComponents";

        public PublicationsRepository(IWebApiRequester requester) : base(requester) { }

        /// <summary>The component sold as the product, or null when the product has none.</summary>
        public ProductRelatedComponent GetProductRelatedComponentByProductID(string serialNumber, int productId)
        {
            try
            {
                return Get<ProductRelatedComponent>(ProductRelatedComponentsUrl, new { serialNumber, productId });
            }
            catch (WebApiResponseException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }
    }

    public class ProductRepository : ResourcesRepository
    {
        private const string ProductUseRightsUrl = "https://api.vendor.example/v1/ProductUseRights";

        public ProductRepository(IWebApiRequester requester) : base(requester) { }

        /// <summary>The use rights that the product grants, that is the plugin products of a system.</summary>
        public List<ProductUseRight> GetSystemPlugins(string serialNumber, int componentId, int productId)
        {
            return GetMany<ProductUseRight>(ProductUseRightsUrl, null, new { filter = $"ProductId eq {productId}" }).ToList();
        }
    }

    public static class RequestDeltaRepository
    {
        public static void CancelDelta(string requestId, string serialNumber, int componentId) => throw new NotImplementedException();
    }
}
