/*
 * Request body that pairs a serial number and component ID with the publication it concerns.
 */
using Zentato.Entities;

namespace Publisher.Infrastructure.DTOs
{
    public class PublicationStandardRequest
    {
        public string SerialNumber { get; set; }
        public int ComponentId { get; set; }
        public Publication Publication { get; set; }

        public PublicationStandardRequest(string serialNumber, int componentId, Publication publication)
        {
            SerialNumber = serialNumber;
            ComponentId = componentId;
            Publication = publication;
        }
    }
}
