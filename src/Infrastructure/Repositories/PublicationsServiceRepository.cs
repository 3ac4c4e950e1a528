/*
 * Client for the publications web service that reads and writes publications, components,
 * component types and compatibility records through the Get, GetMany, Post, Put and Delete methods
 * of ResourcesRepository. Writes go to the update function endpoint inside request objects that
 * carry the serial number and component id. Failure handling differs between methods. Writes and
 * some reads wrap errors in SingleMessageException with the publish error text, many reads return
 * an empty list, null, false or 0, and library posting and invalid-publication deletion discard
 * errors. Posting compatibilities deletes the publication when it fails, so a publication is
 * posted before its compatibilities.
 */
using Symeza.DataAccess.Infrastructure;
using Symeza.DataAccess.Interfaces;
using Symeza.DataAccess.RepositoryBase;
using Symeza.DataAccess.Services;
using Zentato.Entities;
using Zentato.Update.ExceptionHandler.CustomExceptions;
using Publisher.Infrastructure.DTOs;
using Publisher.Infrastructure.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;

namespace Publisher.Infrastructure.Repositories
{
    public class PublicationsServiceRepository : ResourcesRepository
    {
        private string _publicationsUrl = "https://api.publications.example/PublicationsService/Publications";

        private string _publicationsPackageUrl = "https://api.publications.example/PublicationsService/PublicationsPackage";

        private string _productRelatedComponentUrl = "https://api.publications.example/PublicationsService/ProductRelatedComponents";

        private string _componentUrl = "https://api.publications.example/PublicationsService/Components";

        private string _componentTypeUrl = "https://api.publications.example/PublicationsService/ComponentTypes";

        private string _compatiblesUrl = "https://api.publications.example/PublicationsService/CompatiblesComponents";

        private string _publicationLibraryUrl = "https://api.publications.example/PublicationsService/PublicationLibraries";

        private string _publicationServerUrl = "https://api.publications.example/PublicationsService/PublicationsServers";
        
        private string _updateFunctionUrl = "https://api.publications.example/v1/ZentatoUpdate";
               
        public PublicationsServiceRepository(IWebApiRequester requester)
            : base(requester)
        {
        }

        public PublicationsServiceRepository(IWebApiRequester requester, IWebApiRequesterOptions options)
            : base(requester, options)
        {
        }

        public Publication GetPublication(int publicationId)
        {
            try
            {
                // Any failure, including a not-found, becomes SingleMessageException, and the
                // caught exception is not attached to it.
                return Get<Publication>($"{_publicationsUrl}/{publicationId}");
            }
            catch
            {
                throw new SingleMessageException(Resources.PublisherResources.ErrorToPublish);
            }

        }

        public int PostPublication(string serialNumber, int componentId, Publication publication)
        {
            try
            {
                PublicationStandardRequest publicationStandardRequest = new PublicationStandardRequest(serialNumber, componentId, publication);

                HttpResponseMessage response = Post(_updateFunctionUrl + "/Publication", publicationStandardRequest);

                // The id returned is read from the publication in the response body, not from the
                // object that was sent.
                Publication responsePublication = Serializer<Publication>.Deserialize(response.Content.ReadAsStringAsync().Result);

                return responsePublication.PublicationId;
            }
            catch
            {
                throw new SingleMessageException(Resources.PublisherResources.ErrorToPublish);
            }
        }

        public int PutPublication(string serialNumber, int componentId, int publicationId, Publication publication)
        {
            try
            {
                PublicationStandardRequest publicationStandardRequest = new PublicationStandardRequest(serialNumber, componentId, publication);

                // The id of the publication being replaced goes in the URL path, and the id
                // returned again comes from the response body.
                HttpResponseMessage response = Put($"{_updateFunctionUrl}/Publication/{publicationId}", publicationStandardRequest);

                Publication responsePublication = Serializer<Publication>.Deserialize(response.Content.ReadAsStringAsync().Result);

                return responsePublication.PublicationId;
            }
            catch (Exception ex)
            {
                throw new SingleMessageException(Resources.PublisherResources.ErrorToPublish, ex);
            }
        }

        public List<Publication> GetPublicationsActive(int componentId)
        {
            try
            {
                // Any failure yields an empty list, so callers cannot tell "no active
                // publications" apart from an error.
                return GetMany<Publication>($"{_componentUrl}/{componentId}/PublicationsActive").ToList();
            }
            catch
            {
                return new List<Publication>();
            }
        }

        public List<Publication> GetPublications(int componentId)
        {
            try
            {
                return GetMany<Publication>($"{_componentUrl}/{componentId}/Publications").ToList();
            }
            catch
            {
                return new List<Publication>();
            }
        }

        public int GetPublicationsCountByYear(int componentId, int year)
        {
            // This method has no try block, so exceptions from Get reach the caller.
            return Get<int>($"{_componentUrl}/{componentId}/PublicationsCount?year={year}");
        }

        public void PostPublicationsLibraries(List<PublicationLibrary> libraries)
        {
            try
            {
                // Libraries are posted one at a time. The first failure stops the loop, so the
                // remaining libraries are not posted, and the exception is discarded. A null list
                // also ends in the empty catch.
                libraries.ForEach(l => Post(_publicationLibraryUrl, l));
            }
            catch
            {
                // Ignorar exceções
            }
        }

        public void PostPublicationServer(PublicationServer publicationServer)
        {
            try
            {
                Post(_publicationServerUrl, publicationServer);
            }
            catch (Exception ex)
            {
                throw new SingleMessageException(Resources.PublisherResources.ErrorToPublish, ex);
            }
        }

        public void DeleteInvalidPublication(string serialNumber, int componentId, int publicationId)
        {
            try
            {
                // The delete request body carries the serial number and component id, with no
                // publication.
                PublicationStandardRequest publicationStandardRequest = new PublicationStandardRequest(serialNumber, componentId, null);

                HttpResponseMessage response = Delete($"{_updateFunctionUrl}/Publication/{publicationId}", publicationStandardRequest);
                
                // A non-success status only reaches the empty catch, so this method never reports
                // a failed deletion.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception();
                }
            }
            catch
            {
                // Ignorar erros.
            }
        }

        public List<PublicationPackageItem> GetPublicationsPackageBySerialNumber(string serialNumber)
        {
            try
            {
                // Returns null on any failure, unlike the other list reads above, which return an
                // empty list.
                return GetMany<PublicationPackageItem>(_publicationsPackageUrl, new { serialNumber }).ToList();
            }
            catch
            {
                return null;
            }
        }

        public bool IsPublicationActiveForAll(int publicationId)
        {
            string url = $"{_publicationsUrl}/{publicationId}/ComponentCriterias/AvailableForAll";

            try
            {
                // Only whether the request succeeds matters, and the returned string is discarded.
                // Any exception, including a not-found, gives false.
                Get<string>(url);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public List<Component> GetComponents()
        {
            // Excludes components whose type id equals the ComponentTypes.Product value. Errors
            // from this call are not caught.
            string filter = $"ComponentTypeId ne {(int)ComponentTypes.Product}";

            return GetMany<Component>(_componentUrl, null, new { filter }).ToList();
        }

        public Component GetComponent(int componentId)
        {
            try
            {
                // The component is requested as GeneralComponent and returned through its
                // Component base type. It is null on any failure.
                return Get<GeneralComponent>($"{_componentUrl}/{componentId}");
            }
            catch
            {
                return null;
            }
        }

        public ProductRelatedComponent GetProductRelatedComponentByProductID(int productId)
        {
            try
            {
                return Get<ProductRelatedComponent>(_productRelatedComponentUrl, new { productId });
            }
            catch
            {
                return null;
            }
        }

        public ProductRelatedComponent GetProductRelatedComponent(int componentId)
        {
            try
            {
                string url = $"{_componentUrl}/{componentId}";
                // This uses the same component endpoint as GetComponent, but the response is
                // deserialized as ProductRelatedComponent.
                return Get<ProductRelatedComponent>(url);
            }
            catch
            {
                return null;
            }
        }

        public int GetComponentPublicationsCount(int componentId)
        {
            try
            {
                return Get<int>($"{_componentUrl}/{componentId}/Publications/Count");
            }
            catch
            {
                // Returning 0 on failure means an error looks the same as a component with no
                // publications.
                return 0;
            }
        }
        
        public ComponentType GetComponentType(int componentId)
        {
            return Get<ComponentType>($"{_componentUrl}/{componentId}/ComponentType");
        }

        public List<ComponentType> GetComponentTypes()
        {
            return GetMany<ComponentType>(_componentTypeUrl).ToList();
        }

        public void PostCompatiblesComponents(string serialNumber, int componentId, PublicationsComponentsCompatibilities item)
        {
            try
            {
                CompatiblesComponentsPostRequest request = new CompatiblesComponentsPostRequest(serialNumber, componentId, item);

                Post(_updateFunctionUrl + "/CompatiblesComponents", request);
            }
            catch (Exception ex)
            {
                // When posting a compatibility fails, the publication it belongs to is deleted
                // before the exception is rethrown. DeleteInvalidPublication discards its own
                // errors, so the SingleMessageException always reaches the caller.
                DeleteInvalidPublication(serialNumber, componentId, item.PublicationId);
                throw new SingleMessageException(Resources.PublisherResources.ErrorToPublish, ex);
            }
        }

        public List<PublicationsComponentsCompatibilities> GetCompatiblesComponents(int publicationID)
        {
            try
            {
                // The filter matches the publication id and a CompatibleComponentId equal to the
                // ComponentTypes.Specification value.
                string url = $"{_compatiblesUrl}?$filter=PublicationId eq {publicationID} and CompatibleComponentId eq {(int)ComponentTypes.Specification}";

                IEnumerable<PublicationsComponentsCompatibilities> response = GetMany<PublicationsComponentsCompatibilities>(url);

                // An empty result returns null rather than an empty list. Count() may enumerate
                // the response once before ToList enumerates it again.
                if (response == null || response.Count() == 0)
                {
                    return null;
                }

                return response.ToList();
            }
            catch (Exception ex)
            {
                throw new SingleMessageException(Resources.PublisherResources.ErrorToPublish, ex);
            }
        }

        public void PostPublicationLogs(List<PublicationLog> publicationLogs)
        {
            if (publicationLogs == null ||
                !publicationLogs.Any())
            {
                // Both a null list and an empty list throw, because the URL needs the
                // PublicationId of the first log.
                throw new ArgumentNullException(nameof(publicationLogs));
            }

            // Every log in the list is posted under the first log's PublicationId. The base
            // address comes from Configurations.Config rather than from this class's fields.
            string url = $"{Configurations.Config.PublicationsApiUrl}/Publications/{publicationLogs.First().PublicationId}/Logs";

            try
            {
                Post(url, publicationLogs.MapToRequest());
            }
            catch (Exception ex)
            {
                throw new SingleMessageException(Resources.PublisherResources.ErrorToPublish, ex);
            }
        }
    }
}
