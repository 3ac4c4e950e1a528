/*
 * Gives the process one shared entry point to the publishing web services. A static instance,
 * created when the type is first used, builds one web API requester with the auth header and hands
 * it to every repository. Most methods forward straight to a repository, and a few turn null or
 * empty results into empty lists or null. GetCurrentPublication picks the highest-version active
 * publication whose host-program compatibility accepts the given version, and
 * GetCurrentPublications repeats that for each component id. The program version comes from
 * AppInfo or from a version XML file found by walking up from the working directory.
 */
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Repositories;
using Zentato.Security.Providers;
using Zentato.Update.ExceptionHandler.CustomExceptions;
using Publisher.Configurations;
using Publisher.Infrastructure.DTOs;
using Publisher.Infrastructure.Repositories;
using Publisher.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Symeza.DataAccess.Services;
using Symeza.DataAccess.Enums;
using Symeza.DataAccess.Options;
using Zentato.Update.Components.Comparer;
using Zentato.Update.Components.Extensions;

namespace Publisher.Infrastructure.App
{
    public class DataProvider
    {
        /// <summary>
        /// Built eagerly by the static initializer, and the private constructor prevents any other
        /// instance, so the auth header is read only once. If the constructor throws, every later
        /// use of the type fails with a TypeInitializationException.
        /// </summary>
        private static DataProvider instance = new DataProvider();
        private ProductsRepository _productsRepository;
        private ContractsRepository _contractsRepository;
        private ProductRepository _productRepository;
        private CalendarRepository _calendarRepository;

        private PublicationsServiceRepository _publicationsServiceRepository;

        private PublicationsRepository _publicationsRepository;

        private DataProvider()
        {
            // One requester, with the JSON media type and the auth header read at this moment, is
            // shared by all repositories built below.
            var webApiRequester = new WebApiRequester(eMediaType.Json, AuthHeaderProvider.GetAuthHeader());

            // Only the publications service repository receives these options, so it alone gets
            // the UTC date-time-zone setting.
            var options = new WebApiRequesterOptions()
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };

            _productsRepository = new ProductsRepository(webApiRequester);
            _contractsRepository = new ContractsRepository(webApiRequester);
            _calendarRepository = new CalendarRepository(webApiRequester);
            _productRepository = new ProductRepository(webApiRequester);
            _publicationsServiceRepository = new PublicationsServiceRepository(
                            webApiRequester,
                            options);

            _publicationsRepository = new PublicationsRepository(webApiRequester);
        }

        public static DataProvider GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Both a null and an empty repository result become a new empty list, so callers can
        /// iterate without null checks.
        /// </summary>
        public List<Component> GetComponents()
        {
            var list = _publicationsServiceRepository.GetComponents();

            if (list == null || list.Count <= 0)
            {
                return new List<Component>();
            }

            return list;
        }

        /// <summary>
        /// Unlike GetComponents, only null is replaced here; an empty list from the repository is
        /// returned as is.
        /// </summary>
        public List<ComponentType> GetComponentTypes()
        {
            List<ComponentType> list = _publicationsServiceRepository.GetComponentTypes();

            if (list == null)
            {
                return new List<ComponentType>();
            }

            return list;
        }

        /// <summary>
        /// Makes one repository call per id, in list order. An entry is added even when a lookup
        /// returns null, so the result always has as many items as productsId, and a null
        /// productsId throws NullReferenceException.
        /// </summary>
        public List<ProductRelatedComponent> GetProductRelatedComponentsByProductsId(string serialNumber, List<int> productsId)
        {
            var components = new List<ProductRelatedComponent>();
            productsId.ForEach(id => components.Add(GetProductRelatedComponentByProductID(serialNumber, id)));

            return components;
        }

        public ProductRelatedComponent GetProductRelatedComponentByProductID(string serialNumber, int productId)
        {
            return _publicationsRepository.GetProductRelatedComponentByProductID(serialNumber, productId);
        }

        public Component GetComponent(int componentId)
        {
            return _publicationsServiceRepository.GetComponent(componentId);
        }

        /// <summary>
        /// Same pattern as GetProductRelatedComponentsByProductsId: one call per id, with null
        /// results kept, so positions line up with componentsId.
        /// </summary>
        public List<Component> GetComponents(List<int> componentsId)
        {
            var components = new List<Component>();
            componentsId.ForEach(id => components.Add(GetComponent(id)));

            return components;
        }

        /// <summary>
        /// A ProductId of 0 is treated as having no linked product, giving null just as when the
        /// service returns nothing.
        /// </summary>
        public ProductRelatedComponent GetProductRelatedComponent(int componentId)
        {
            var productRelatedComponent = _publicationsServiceRepository.GetProductRelatedComponent(componentId);

            if (productRelatedComponent == null || productRelatedComponent.ProductId == 0)
            {
                return null;
            }

            return productRelatedComponent;
        }

        /// <summary>
        /// Tries the requested product first and returns it only if it is active, belongs to
        /// libraryId, and is neither linked to the library's publication nor a wildcard. With no
        /// id, an unknown id, or a product that is linked or a wildcard, it falls back to searching
        /// the library. Example: id 12, active, same library, WildcardProduct true leads to the
        /// library search.
        /// </summary>
        public LicenseProduct GetProduct(string libraryId, int? productId)
        {
            if (productId.HasValue)
            {
                var productToReturn = GetProduct(productId.Value);
                if (productToReturn != null)
                {
                    // These two exits skip the library search entirely, so an inactive product or
                    // one from another library yields null rather than a substitute.
                    if (!productToReturn.Active) return null;
                    if (productToReturn.Library != libraryId) return null;

                    if (!productToReturn.PublicationLinkedToLibrary &&
                        !productToReturn.WildcardProduct)
                    {
                        return productToReturn;
                    }
                }
            }

            // The fallback takes the first product, in the repository's order, that is active and
            // neither linked nor a wildcard. It returns null when none match or when the
            // repository returns null.
            var products = _productsRepository.GetProductsByLibraryId(libraryId);

            if (products == null)
                return null;

            return products.Where(p => p.Active && !p.PublicationLinkedToLibrary && !p.WildcardProduct).FirstOrDefault();
        }

        public LicenseProduct GetProduct(int productId)
        {
            return _productsRepository.GetProduct(productId);
        }

        public List<LicenseProduct> GetProducts(IEnumerable<int> productIds)
        {
            return _productsRepository.GetProducts(productIds);
        }

        public ContractExpirationAndCustomerGetResponse GetContractExpirationAndCustomer(string serialNumber)
        {
            return _contractsRepository.GetContractExpirationAndCustomer(serialNumber);
        }

        public Date GetDateInfo(DateTime contractEndDate)
        {
            return _calendarRepository.GetDateInfo(contractEndDate);
        }

        public Zentato.Entities.Publication GetPublication(int publicationId)
        {
            return _publicationsServiceRepository.GetPublication(publicationId);
        }

        public int PostPublication(string serialNumber, int componentId, Zentato.Entities.Publication publication)
        {
            return _publicationsServiceRepository.PostPublication(serialNumber, componentId, publication);
        }

        public int PutPublication(string serialNumber, int componentId, int publicationId, Zentato.Entities.Publication publication)
        {
            return _publicationsServiceRepository.PutPublication(serialNumber, componentId, publicationId, publication);
        }

        public void DeleteInvalidPublication(string serialNumber, int componentId, int id)
        {
            _publicationsServiceRepository.DeleteInvalidPublication(serialNumber, componentId, id);
        }

        /// <summary>
        /// Seleciona a versão da publicação com base em promobVersion
        /// </summary>
        /// <param name="componentId"></param>
        /// <param name="promobVersion"></param>
        /// <returns></returns>
        public Zentato.Entities.Publication GetCurrentPublication(int componentId, string promobVersion, bool activeForAll = false)
        {
            // Only active publications are candidates, and none at all means no current
            // publication.
            var publications = _publicationsServiceRepository.GetPublicationsActive(componentId);

            if (publications == null || publications.Count == 0)
            {
                return null;
            }

            // Newest first by the version comparer, so the first candidate that passes the checks
            // below is the highest usable version. Example: versions 2.1, 2.0 and 1.9, where 2.1
            // fails compatibility and 2.0 passes, returns 2.0 without looking at 1.9.
            publications = publications.OrderByDescending(p => p.Version, new ComparerVersion()).ToList();

            foreach (var publication in publications)
            {
                // With activeForAll set, each candidate costs an extra service call and is skipped
                // unless it is active for all.
                if (activeForAll && !_publicationsServiceRepository.IsPublicationActiveForAll(publication.PublicationId))
                {
                    continue;
                }
                // A publication with no compatibility entries is never chosen.
                var items = _publicationsServiceRepository.GetCompatiblesComponents(publication.PublicationId);

                if (items == null || items.Count == 0)
                {
                    continue;
                }

                // Only entries for the host program component count. The publication qualifies
                // when CompareVersion of promobVersion against any of those entries'
                // CompatibilityVersion gives zero or more.
                if (items.Where(c => c.CompatibleComponentId == AppInfo.PROMOBCOMPONENTID).Any(c => promobVersion.CompareVersion(c.CompatibilityVersion) >= 0))
                {
                    return publication;
                }
            }

            // Reached when every active publication was filtered out.
            return null;
        }

        public List<ProductUseRight> GetSystemPlugins(string serialNumber, int componentId, int productId)
        {
            return _productRepository.GetSystemPlugins(serialNumber, componentId, productId);
        }

        public ComponentType GetComponentTypeByComponentId(int componentId)
        {
            return _publicationsServiceRepository.GetComponentType(componentId);
        }

        /// <summary>
        /// Seleciona as vesões de publicações com base em promobVersion
        /// </summary>
        /// <param name="componentsId"></param>
        /// <param name="promobVersion"></param>
        /// <returns></returns>
        public List<Zentato.Entities.Publication> GetCurrentPublications(List<int> componentsId, string promobVersion, bool activeForAll = false)
        {
            // Components with no current publication are left out, so unlike
            // GetComponents(List<int>) the result can be shorter than componentsId and positions
            // need not match. A null componentsId throws.
            var publications = new List<Zentato.Entities.Publication>();
            foreach (var id in componentsId)
            {
                var publication = GetCurrentPublication(id, promobVersion, activeForAll);
                if (publication != null)
                {
                    publications.Add(publication);
                }
            }

            return publications;
        }

        /// <summary>
        /// Obtém as informações dos componentes que serão publicados para um cliente
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public List<Zentato.Entities.PublicationPackageItem> GetPublicationsPackage(string serialNumber)
        {
            return _publicationsServiceRepository.GetPublicationsPackageBySerialNumber(serialNumber);
        }

        public List<Zentato.Entities.Publication> GetPublications(int componentId)
        {
            return _publicationsServiceRepository.GetPublications(componentId);
        }

        public int GetPublicationsCountByYear(int componentId, int year)
        {
            return _publicationsServiceRepository.GetPublicationsCountByYear(componentId, year);
        }

        public void PostCompatiblesComponents(string serialNumber, int componentId, PublicationsComponentsCompatibilities item)
        {
            _publicationsServiceRepository.PostCompatiblesComponents(serialNumber, componentId, item);
        }

        public int GetComponentPublicationsCount(int componentId)
        {
            return _publicationsServiceRepository.GetComponentPublicationsCount(componentId);
        }

        public void PostPublicationLibraries(int publicationId)
        {
            // The library list is built by AppInfo from the publication id and posted in a single
            // call.
            var listPublicationLibrary = AppInfo.GetInstance().GetListLibrary(publicationId);

            _publicationsServiceRepository.PostPublicationsLibraries(listPublicationLibrary);
        }

        /// <summary>
        /// Salva a publicação de plugin integrado no Promob Server
        /// </summary>
        /// <param name="publicationId"></param> Publicação cadastrada
        /// <param name="serverId"></param> Id do servidor que será associado a publicação
        public void SavePublicationServer(int publicationId, int serverId)
        {
            var publicationServer = new PublicationServer
            {
                PublicationId = publicationId,
                ServerId = serverId
            };
            _publicationsServiceRepository.PostPublicationServer(publicationServer);
        }

        public string GetProgramVersion(Zentato.Entities.Enums.eComponentType componentType)
        {
            // Content-type components take the version stored in AppInfo; programs and systems,
            // published from inside the host's installation, read it from the version file on
            // disk, which can throw when the file is missing.
            switch (componentType)
            {
                case (eComponentType.Complement):
                case (eComponentType.Pah):
                case (eComponentType.Catalog):
                case (eComponentType.Webcatalog):
                case (eComponentType.Cedit):
                case (eComponentType.Iguana):
                    return AppInfo.GetInstance().GetData<string>("PromobVersion");
                case (eComponentType.Program):
                case (eComponentType.System):
                    return GetProgramVersionByPromobVersionFile();
                default:
                    // Any type not listed above, including enum values added later, gets an empty
                    // string rather than an error.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns 0 only when no component types come back. Otherwise First throws
        /// InvalidOperationException if none has the Program type, instead of returning 0;
        /// GetInstance() here is this same singleton.
        /// </summary>
        public int GetProgramComponentTypeId()
        {
            List<ComponentType> componentTypes = GetInstance().GetComponentTypes();
            if (componentTypes == null || componentTypes.Count() == 0)
            {
                return 0;
            }

            return componentTypes.First(c => c.eComponentType == eComponentType.Program).ComponentTypeId;
        }

        public string GetProgramVersionByPromobVersionFile()
        {
            var version = string.Empty;
            var filePathProgram = GetPromobVersionFile();

            // Reached when the upward search found no file at any directory level.
            if (!File.Exists(filePathProgram))
                throw new SingleMessageException(PublisherResources.ErrorIdentifyZentato, new FileNotFoundException("Promob.Version not found"));

            var doc = XElement.Load(filePathProgram);
            // Descendants finds ReleaseInfo elements at any depth. With several, the loop keeps
            // only the last one's version, and with none the result stays an empty string.
            // Example: Version 5, Revision 0 and Build 12 give "5.0.12". A missing attribute makes
            // .Value throw NullReferenceException.
            var nodesRoot = doc.Descendants("ReleaseInfo");

            foreach (var node in nodesRoot)
            {
                version = String.Concat(node.Attribute("Version").Value, ".", node.Attribute("Revision").Value, ".",
                    node.Attribute("Build").Value);
            }

            return version;
        }

        public void PostPublicationLogs(List<PublicationLog> publicationLogs)
        {
            _publicationsServiceRepository.PostPublicationLogs(publicationLogs);
        }

        private string GetPromobVersionFile()
        {
            // Checks the relative path Program\bin\promob.version under the working directory and
            // then under each ancestor, returning the first match, so the nearest level wins. The
            // result is an empty string when no level has the file.
            var di = new DirectoryInfo(Environment.CurrentDirectory);
            var filePath = string.Empty;
            while (di != null)
            {
                var candidatePath = Path.Combine(di.FullName, "Program\\bin\\promob.version");
                if (File.Exists(candidatePath))
                {
                    filePath = candidatePath;
                    break;
                }
                else
                {
                    // Parent is null at the root, which ends the loop.
                    di = di.Parent;
                }
            }

            return filePath;
        }
    }
}
