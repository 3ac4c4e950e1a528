/*
 * Reads license products from a web API through the Get and GetMany methods of the
 * ResourcesRepository base, building $filter query strings. Every method turns a 404 into a null
 * result. Other WebApiResponseExceptions propagate to the caller.
 */
using Symeza.DataAccess.RepositoryBase;
using Symeza.DataAccess.Services;
using Zentato.Entities;
using Zentato.Update.Components.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Symeza.DataAccess.Exceptions;

namespace Publisher.Infrastructure.Repositories
{
    public class ProductsRepository : ResourcesRepository
    {
        private string _productUrl = "https://api.publications.example/v1";

        public ProductsRepository(WebApiRequester webApiRequester)
            : base(webApiRequester)
        { }

        public List<LicenseProduct> GetProductsByLibraryId(string libraryId)
        {
            try
            {
                // The library id goes through ToKey and is placed in single quotes as a string
                // literal inside the filter.
                string url = $"{_productUrl}/LicenseProducts?$filter=Library eq '{libraryId.ToKey()}'";
                // The null-conditional returns null when GetMany itself returns null.
                return GetMany<LicenseProduct>(url)?.ToList();
            }
            catch (WebApiResponseException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public LicenseProduct GetProduct(int productId)
        {
            string url = $"{_productUrl}/LicenseProducts/{productId}";
            try
            {
                return Get<LicenseProduct>(url);
            }
            catch (WebApiResponseException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }
        
        /// <summary>
        /// The ids are joined with " or ". For example, [3, 7] gives "$filter=Id eq 3 or Id eq 7 "
        /// with a trailing space, and an empty sequence gives an empty filter.
        /// </summary>
        public List<LicenseProduct> GetProducts(IEnumerable<int> productIds)
        {
            List<string> filters = new List<string>();
            foreach (int id in productIds)
            {
                filters.Add($"Id eq {id}");
            }
            
            string filter = string.Join(" or ", filters);
            string url = $"{_productUrl}/LicenseProducts?$filter={filter} ";

            try
            {
                return GetMany<LicenseProduct>(url)?.ToList();
            }
            catch (WebApiResponseException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }
    }
}
