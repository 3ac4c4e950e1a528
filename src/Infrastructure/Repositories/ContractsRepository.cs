/*
 * Asks the contracts API for the contract expiration and customer of a serial number and returns
 * the response as is, or null when the API answers 404.
 */
using Symeza.DataAccess.Exceptions;
using Symeza.DataAccess.Interfaces;
using Symeza.DataAccess.RepositoryBase;
using Publisher.Configurations;
using Publisher.Infrastructure.DTOs;
using System.Net;

namespace Publisher.Infrastructure.Repositories
{
    /// <summary>
    /// Class that represent a Repository for user licensing.
    /// </summary>
    internal class ContractsRepository : ResourcesRepository
    {
        public ContractsRepository(IWebApiRequester webApiRequester) : base(webApiRequester) { }

        public ContractExpirationAndCustomerGetResponse GetContractExpirationAndCustomer(string serialNumber)
        {
            // The serial number is inserted into the path without encoding.
            string resourceUri = $"{Config.ContractsApiUrl}/CurrentContracts/{serialNumber}/ContractExpirationAndCustomer";

            try
            {
                return Get<ContractExpirationAndCustomerGetResponse>(resourceUri);
            }
            catch (WebApiResponseException exception)
            {
                // Only NotFound maps to null; every other status code reaches the caller.
                if (exception.StatusCode == HttpStatusCode.NotFound) return null;
                else throw exception;
            }
        }
    }
}
