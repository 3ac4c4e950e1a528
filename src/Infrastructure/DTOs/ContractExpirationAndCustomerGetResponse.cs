/*
 * Contract data read for a serial number; PublicationHelper refuses publishing when
 * ContractEndDate is null or CustomerId is empty.
 */
using System;

namespace Publisher.Infrastructure.DTOs
{
    public class ContractExpirationAndCustomerGetResponse
    {
        public DateTime? ContractEndDate { get; private set; }
        public string CustomerId { get; private set; }

        public ContractExpirationAndCustomerGetResponse(DateTime? contractEndDate, string customerId)
        {
            ContractEndDate = contractEndDate;
            CustomerId = customerId;
        }
    }
}
