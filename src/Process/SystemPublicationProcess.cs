/*
 * Publishes a system component. PreCopy combines several control lists: system files, BData files,
 * a sibling CatalogBuilder folder when one exists, and plugin entries. It then prunes ignored
 * directories, saves the list and requests the uploads. Copy copies the listed files into
 * temporary folders. CreatePublication links plugin and program compatibilities and the libraries,
 * and Finish can add a wildcard publication. Backup writes a media copy into a timestamped folder.
 * The steps share the publication service, worker, progress info and control list inherited from
 * PublicationProcess, the settings read through AppInfo (mainly the "Integration" ini), and the
 * BData temp directory that the constructor sets.
 */
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Entities;
using Zentato.Publication.Enums;
using Zentato.Update.Components.Extensions;
using Zentato.Update.ExceptionHandler.CustomExceptions;
using Symeza.DataAccess.Infrastructure;
using Publisher.Entities;
using Publisher.Infrastructure;
using Publisher.Infrastructure.App;
using Publisher.Infrastructure.Helpers;
using Publisher.Resources;
using Publisher.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Publisher.Process
{
    public class SystemPublicationProcess : PublicationProcess
    {
        /// <summary>
        /// Switches on the BData steps in PreCopy, Copy, Backup and CleanTempFolder; the
        /// constructor sets it to true.
        /// </summary>
        private bool _isBDataSystem;        
        /// <summary>
        /// Temp folder for BData files, built once in the constructor and passed to the listing,
        /// copy, media and cleanup calls.
        /// </summary>
        private string _bdataDirectory;

        /// <summary>
        /// Matched case-insensitively against the last occurrence in a path to find the sibling
        /// CatalogBuilder folder.
        /// </summary>
        private const string SYSTEM = "System";
        private const string CATALOGBUILDER = "CatalogBuilder";
        #region Constructor

        public SystemPublicationProcess(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo, ComponentViewModel component) 
            : base(worker, e, progressInfo, component) {

            var iniFile = AppInfo.GetInstance().GetData<PublicationIni>("Integration");
            _isBDataSystem = true;

            if (_isBDataSystem)
            {
                // A folder under the user temp path named Publisher plus the ini LibraryId, e.g.
                // LibraryId 42 gives <temp>\Publisher42, so the same LibraryId maps to the same
                // folder.
                _bdataDirectory = Path.Combine(Path.GetTempPath(), "Publisher" + iniFile.LibraryId);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the combined control list, saves it and asks the service which files to upload.
        /// Cancellation is checked between stages. A cancelled run returns early and leaves
        /// _componentFilesList as it was.
        /// </summary>
        public override void PreCopy(string sourceFolder)
        {
            var iniFile = AppInfo.GetInstance().GetData<PublicationIni>("Integration");            

            // Files are prepared from the app-level SourceFolder setting, not from the
            // sourceFolder argument used by the later steps.
            _publicationService.PreparingFiles(AppInfo.GetInstance().GetData<string>("SourceFolder"));

            if (_worker.CancellationPending)
                return;

            _publicationService.CreateSystemControlList(sourceFolder, _isBDataSystem);

            if (_worker.CancellationPending)
                return;

            if (_isBDataSystem)
            {
                _publicationService.CreateBDataControlList(sourceFolder, _bdataDirectory);
            }

            // Replaces the last "system" in the path (any case), and everything after it, with
            // CatalogBuilder, e.g. C:\Src\System gives C:\Src\CatalogBuilder. The path must
            // contain "system", because otherwise LastIndexOf returns -1 and Remove throws
            // ArgumentOutOfRangeException.
            var catalogBuilderSourceFolder = string.Format("{0}{1}", sourceFolder.Remove(sourceFolder.ToLower().LastIndexOf(SYSTEM.ToLower())), CATALOGBUILDER);
            if(Directory.Exists(catalogBuilderSourceFolder))
            { 
                _publicationService.CreateControlList(catalogBuilderSourceFolder);

                if (_worker.CancellationPending)
                    return;
            }

            // Adds plugin entries keyed by the ERP codes from GetPluginsProductKey; that list is
            // empty when the serial has no plugin rights.
            _publicationService.AddPluginsControl(iniFile.LibraryId, GetPluginsProductKey());

            if (_worker.CancellationPending)
                return;

            // Runs after all listing calls, over the combined ComponentFilesList.
            if (iniFile.IgnoredDirectories != null && iniFile.IgnoredDirectories.Count > 0)
                _publicationService.ComponentFilesList.RemoveIgnoredDirectories(iniFile.IgnoredDirectories);

            if (_worker.CancellationPending)
                return;

            // The request id goes in before the list is saved; Copy later loads the list from a
            // path that includes RequestId.
            _publicationService.InsertRequestId();

            if (_worker.CancellationPending)
                return;

            _publicationService.ComponentFilesList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            _publicationService.RequestFilesToUpload();

            _componentFilesList = _publicationService.ComponentFilesList;
        }

        public override void Copy(string sourceFolder)
        {
            // Loads the list from a path built from the list's Name and RequestId, so Copy depends
            // on the state PreCopy left in the service.
            var controlList = XmlObjectSerializer<ComponentFilesList>.Load(Path.Combine(
                AppInfo.TEMPPUBLISHERFOLDER, _publicationService.ComponentFilesList.Name, _publicationService.ComponentFilesList.RequestId.ToString()));

            var iniFile = AppInfo.GetInstance().GetData<PublicationIni>("Integration");
            // Uses the same ignored directories and BData settings as PreCopy, so the copy follows
            // the list that was built.
            _publicationService.RunSystemTempCopy(
                controlList,
                sourceFolder,
                iniFile.IgnoredDirectories, 
                _isBDataSystem,
                _bdataDirectory);
        }

        /// <summary>
        /// Reports a single-item CreatePublication step at 100% and updates the delta status.
        /// IsDone is set before the optional wildcard step, so a wildcard failure leaves the main
        /// publication done and is stored in ProcessException rather than thrown.
        /// </summary>
        public override void Finish()
        {
            _progressInfo.Action = ePublicationSteps.CreatePublication;
            _progressInfo.CurrentItem = 1;
            _progressInfo.Description = PublisherResources.Wait;
            _progressInfo.Size = 0;
            _progressInfo.TotalItems = 1;

            _worker.ReportProgress(100, _progressInfo);
            _publicationService.UpdateDeltaStatus();

            IsDone = true;

            var createWildcard = AppInfo.GetInstance().GetData<bool>("CreateWildcard");
            if (createWildcard)
            {
                try
                {
                    var product = AppInfo.GetInstance().GetData<LicenseProduct>("Product");
                    // Sends the wildcard from the app SourceFolder under the product's
                    // WildcardProductId and gets back a control list to publish.
                    var wildcardControlList = _publicationService.SendWildCard(
                        AppInfo.GetInstance().GetData<string>("SourceFolder"), _serialNumber, (int)product.WildcardProductId);

                    // A null list ends Finish quietly with no wildcard publication.
                    if (wildcardControlList == null) return;

                    CreateWildcardPublication(wildcardControlList, (int)product.WildcardProductId);
                }
                catch (Exception ex)
                {
                    ProcessException = new SingleMessageException(PublisherResources.CanNotCreateWildcard, ex);
                }
            }
        }

        /// <summary>
        /// Runs only when SaveCopyFolder is set. Any failure, GenerateMedia included, is rethrown
        /// as SingleMessageException with the original as the inner exception.
        /// </summary>
        public override void Backup()
        {
            try
            {
                var copyFolder = AppInfo.GetInstance().GetData<string>("SaveCopyFolder");

                if(!string.IsNullOrEmpty(copyFolder))
                {
                    var product = AppInfo.GetInstance().GetData<LicenseProduct>("Product");
                    // Local-time folder name of the form yyyy-MM-dd_HH-mm-ss, giving
                    // SaveCopyFolder\<product name>\<timestamp>.
                    var dateTimeFolder = DateTime.Now.ToString("yyyy-MM-dd") + "_" + DateTime.Now.ToString("HH-mm-ss");

                    DestBackupPath = Path.Combine(copyFolder, product.Name, dateTimeFolder);

                    _progressInfo.Action = ePublicationSteps.GenerateMedia;

                    var systemSourceFolder = _publicationService.ComponentFilesList.SourceFolder;
                    var sourceFolders = new List<string> { systemSourceFolder };
                    // Same CatalogBuilder derivation as PreCopy, now from the list's SourceFolder;
                    // the folder joins the media only if it exists.
                    var catalogBuilderSourceFolder = string.Format("{0}{1}", systemSourceFolder.Remove(systemSourceFolder.ToLower().LastIndexOf(SYSTEM.ToLower())), CATALOGBUILDER);
                    if (Directory.Exists(catalogBuilderSourceFolder))
                    {
                        sourceFolders.Add(catalogBuilderSourceFolder);
                    }

                    var iniFile = AppInfo.GetInstance().GetData<PublicationIni>("Integration");
                    var productVersion = DataProvider.GetInstance().GetProgramVersion(eComponentType.System);
                    _publicationService.GenerateMedia(
                        DestBackupPath, sourceFolders, product, productVersion, iniFile.LibraryId, GetPluginsProductKey(), iniFile.IgnoredDirectories, _isBDataSystem, 
                        _bdataDirectory, _serialNumber, _componentFilesList.ComponentID);
                }
            }
            catch(Exception ex)
            {
                throw new SingleMessageException(PublisherResources.CanNotMakeCopyPublication, ex);
            }
        }

        /// <summary>
        /// Builds an inactive publication with the list's total length and a version from
        /// GetVersion, which counts the publications again on each call.
        /// </summary>
        protected override Zentato.Entities.Publication BuildPublication(ComponentFilesList componentFilesList)
        {
            return new Zentato.Entities.Publication
            {
                Active = false,
                ComponentId = componentFilesList.ComponentID,
                Description = string.Empty,
                Lenght = GetTotalLenght(componentFilesList),
                PublicationDate = DateTime.Now,
                StorageRelativeFilesPath = "files",
                StorageUri = "http://files.example",
                Version = GetVersion(),
            };
        }

        /// <summary>
        /// Builds major.minor.yy.n from the major and minor parts of the system program version,
        /// the current year minus 2000, and this year's publication count plus one. E.g. version
        /// 5.40.1 with 3 publications this year gives 5.40.&lt;yy&gt;.4. The version needs at least
        /// one dot, or [1] throws IndexOutOfRangeException.
        /// </summary>
        public override string GetVersion()
        {
            var publicationsCount = DataProvider.GetInstance().GetPublicationsCountByYear(_componentViewModel.ComponentId, DateTime.Now.Year) + 1;
            var zentatoVersion = DataProvider.GetInstance().GetProgramVersion(eComponentType.System);
            string zentatoMajorVersion = zentatoVersion.Split('.')[0];
            string zentatoMinorVersion = zentatoVersion.Split('.')[1];

            return String.Format("{0}.{1}.{2}.{3}", zentatoMajorVersion, zentatoMinorVersion, DateTime.Now.Year - 2000, publicationsCount);
        }

        public override void CreatePublication()
        {
            // The base call creates the publication first. The steps below attach compatibilities
            // and libraries to its PublicationId and delete the publication if they fail.
            base.CreatePublication();

            var iniFile = AppInfo.GetInstance().GetData<PublicationIni>("Integration");
            // A missing ini gives a null serial number instead of an exception.
            string serialNumber = iniFile?.SerialNumber;

            try
            {
                var product = AppInfo.GetInstance().GetData<LicenseProduct>("Product");
                var compatibilities = GetComponentsCompatibilities(_publicationService.ComponentFilesList.PublicationId, product.Id);
                if (compatibilities != null && compatibilities.Count > 0)
                {
                    foreach (var item in compatibilities)
                    {
                        DataProvider.GetInstance().PostCompatiblesComponents(serialNumber, _componentFilesList.ComponentID, item);
                    }
                }

                DataProvider.GetInstance().PostPublicationLibraries(_publicationService.ComponentFilesList.PublicationId);
            }
            catch (SingleMessageException)
            {
                DataProvider.GetInstance().DeleteInvalidPublication(serialNumber, _componentFilesList.ComponentID, _publicationService.ComponentFilesList.PublicationId);

                throw;
            }
            catch (Exception ex)
            {
                DataProvider.GetInstance().DeleteInvalidPublication(serialNumber, _componentFilesList.ComponentID, _publicationService.ComponentFilesList.PublicationId);

                throw new SingleMessageException(PublisherResources.UnableCompletePublicationComponent, ex);
            }
        }

        /// <summary>
        /// After the base cleanup, also clears the BData temp folder.
        /// </summary>
        public override void CleanTempFolder()
        {
            base.CleanTempFolder();

            if (_isBDataSystem)
            {
                _publicationService.CleanBDataTempFolder(_bdataDirectory);
            }
        }

        /// <summary>
        /// Creates a second publication for the wildcard list under the system's component id. It
        /// posts the publication and stores the returned id and version on the list. It then saves
        /// and uploads the list, adds compatibilities and libraries, saves two server entries and
        /// puts the publication back marked finished. If the upload or logging fails, both the
        /// wildcard and the main publication are deleted.
        /// </summary>
        private void CreateWildcardPublication(ComponentFilesList wildcardComponentFileList, int productId)
        {
            _progressInfo.Action = ePublicationSteps.CreatePublication;
            _progressInfo.CurrentItem = 1;
            _progressInfo.Description = PublisherResources.Wait;
            _progressInfo.Size = 0;
            _progressInfo.TotalItems = 1;
            _worker.ReportProgress(100, _progressInfo);

            var iniFile = AppInfo.GetInstance().GetData<PublicationIni>("Integration");
            string serialNumber = iniFile?.SerialNumber;
            var publication = BuildPublication(wildcardComponentFileList);
            int publicationId = DataProvider.GetInstance().PostPublication(serialNumber, _componentFilesList.ComponentID, publication);
            wildcardComponentFileList.PublicationId = publicationId;
            wildcardComponentFileList.PublicationVersion = publication.Version;
            wildcardComponentFileList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            try
            {
                _publicationService.UploadControlList(wildcardComponentFileList, "publicationslist");
                _publicationService.PublisherLogHelper.Register(Zentato.Update.Components.Enums.eLogDataType.Publisher);
                FinalizePublicationLogsHelper.FinalizePublicationLogs(publicationId);
                base.PostPublicationLogs();
            }
            catch
            {
                DataProvider.GetInstance().DeleteInvalidPublication(serialNumber, _componentFilesList.ComponentID, wildcardComponentFileList.PublicationId);
                DataProvider.GetInstance().DeleteInvalidPublication(serialNumber, _componentFilesList.ComponentID, _publicationService.ComponentFilesList.PublicationId);
                throw new SingleMessageException(PublisherResources.UnableCompletePublicationComponent);
            }

            var compatibilities = GetComponentsCompatibilities(wildcardComponentFileList.PublicationId, productId);
            if (compatibilities != null)
            {
                foreach (var item in compatibilities)
                {
                    DataProvider.GetInstance().PostCompatiblesComponents(serialNumber, _componentFilesList.ComponentID, item);
                }
            }

            DataProvider.GetInstance().PostPublicationLibraries(wildcardComponentFileList.PublicationId);

            // Finished is set only on the local object, which PutPublication then sends.
            publication.Finished = true;
            DataProvider.GetInstance().SavePublicationServer(publicationId, (int)eComponentType.Program);
            DataProvider.GetInstance().SavePublicationServer(publicationId, 3);
            DataProvider.GetInstance().PutPublication(serialNumber, _componentFilesList.ComponentID, publicationId, publication);
        }

        /// <summary>
        /// Follows the serial's system plugin rights to their products and returns each product's
        /// ErpCode. It returns an empty list, never null, when there are no rights or no products.
        /// </summary>
        private List<string> GetPluginsProductKey()
        {
            LicenseProduct product = AppInfo.GetInstance().GetData<LicenseProduct>("Product");
            var productUserRights = DataProvider.GetInstance().GetSystemPlugins(_serialNumber, _componentFilesList.ComponentID, product.Id);

            if (productUserRights == null || !productUserRights.Any())
                return new List<string>();

            IEnumerable<int> productIds = productUserRights.Select(p => p.UseRightProductId);
            List<LicenseProduct> products = DataProvider.GetInstance().GetProducts(productIds);

            if (products == null || !products.Any())
                return new List<string>();

            return products.Select(p => p.ErpCode).ToList();
        }

        /// <summary>
        /// Returns one entry per non-null current publication of a plugin-related component, then a
        /// last entry tying the publication to PROMOBCOMPONENTID at the system program version.
        /// </summary>
        private List<PublicationsComponentsCompatibilities> GetComponentsCompatibilities(int publicationId, int productId)
        {
            var retorno = new List<PublicationsComponentsCompatibilities>();

            var zentatoVersion = DataProvider.GetInstance().GetProgramVersion(eComponentType.System);
            var components = GetCurrentPublicationsComponentsCompatibles(zentatoVersion, productId);

            foreach (var component in components)
            {
                if (component == null) continue;

                var item = new PublicationsComponentsCompatibilities
                {
                    CompatibilityVersion = component.Version,
                    CompatibleComponentId = component.ComponentId,
                    PublicationId = publicationId,
                };
                retorno.Add(item);
            }

            // Versions that CompareVersion ranks above 5.37.0 are capped, e.g. 5.40.1 is recorded
            // as 5.37.0 while 5.20.0 is kept. The cap affects only the PROMOBCOMPONENTID entry,
            // because the plugin lookup above already used the uncapped version.
            if (zentatoVersion.CompareVersion("5.37.0") > 0)
                zentatoVersion = "5.37.0";

            var compatibilityZentato = new PublicationsComponentsCompatibilities
            {
                PublicationId = publicationId,
                CompatibilityVersion = zentatoVersion,
                CompatibleComponentId = AppInfo.PROMOBCOMPONENTID
            };
            retorno.Add(compatibilityZentato);

            return retorno;
        }

        /// <summary>
        /// Finds, for the given version, the current publication of each component related to the
        /// serial's plugin products; with no plugins it returns an empty list.
        /// </summary>
        private List<Zentato.Entities.Publication> GetCurrentPublicationsComponentsCompatibles(string zentatoVersion, int productId)
        {
            var components = new List<Zentato.Entities.Publication>();

            var pluginsAssociated = DataProvider.GetInstance().GetSystemPlugins(_serialNumber, _componentFilesList.ComponentID, productId);

            if (pluginsAssociated != null && pluginsAssociated.Count > 0)
            {
                var productIds = pluginsAssociated.Select(p => p.UseRightProductId).ToList();
                var productRelatedComponents = DataProvider.GetInstance().GetProductRelatedComponentsByProductsId(_serialNumber, productIds);

                // A null entry means a product has no related component; the inner exception lists
                // those product ids.
                if (productRelatedComponents.Any(c => c == null))
                    throw new SingleMessageException(PublisherResources.UnableLoadInfoCompatibilitiesRequired, GetMissedComponentException(productIds, productRelatedComponents));

                var currentPublications = DataProvider.GetInstance().GetCurrentPublications(productRelatedComponents.Select(c => c.ComponentId).ToList(), zentatoVersion, true);

                // Publications must match components one to one. The user message names each
                // component without a current publication, and the inner exception lists their
                // ids.
                if (currentPublications == null || currentPublications.Count != productRelatedComponents.Count)
                {
                    string message = PublisherResources.UnableLoadInfoCompatibilitiesRequired;

                    if (currentPublications != null)
                    {
                        message += "\r\n\r\n";
                        foreach (var component in productRelatedComponents.Where(c => !currentPublications.Any(p => p.ComponentId == c.ComponentId)))
                            message += "- " + component.Name + "\r\n";
                    }

                    throw new SingleMessageException(message,
                        GetMissedPublicationException(productRelatedComponents.Select(c => c.ComponentId), currentPublications));
                }

                components.AddRange(currentPublications);
            }

            return components;
        }

        /// <summary>
        /// Lists each product id with no matching non-null component, then the program version.
        /// E.g. ids 7 and 9 with only 7 matched give "Unable to find components from: ProductId = 9
        /// ZentatoVersion: ...".
        /// </summary>
        private Exception GetMissedComponentException(IEnumerable<int> productsId, List<ProductRelatedComponent> components)
        {
            string message = "Unable to find components from: ";

            foreach (var productId in productsId)
            {
                if (components.Where(c => c != null && c.ProductId == productId).FirstOrDefault() == null)
                {
                    message += string.Format("ProductId = {0} ", productId);
                }
            }

            message += "ZentatoVersion: " + DataProvider.GetInstance().GetProgramVersion(eComponentType.System);

            return new Exception(message);
        }

        /// <summary>
        /// Same pattern, listing component ids with no matching publication.
        /// </summary>
        private Exception GetMissedPublicationException(IEnumerable<int> componentIds, List<Zentato.Entities.Publication> publications)
        {
            string message = "Unable to find publications from: ";

            foreach (var componentId in componentIds)
            {
                if (publications.Where(p => p != null && p.ComponentId == componentId).FirstOrDefault() == null)
                {
                    message += string.Format("Component = {0} ", componentId);
                }
            }

            message += "ZentatoVersion: " + DataProvider.GetInstance().GetProgramVersion(eComponentType.System);

            return new Exception(message);

        }

        #endregion

    }
}
