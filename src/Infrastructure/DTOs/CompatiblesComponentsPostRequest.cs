/*
 * Request body that pairs a serial number and component ID with the compatibility items to post.
 */
using Zentato.Entities;

namespace Publisher.Infrastructure.DTOs
{
    public class CompatiblesComponentsPostRequest
    {
        public string SerialNumber { get; set; }
        public int ComponentId { get; set; }
        public PublicationsComponentsCompatibilities Items { get; set; }

        public CompatiblesComponentsPostRequest(string serialNumber, int componentId, PublicationsComponentsCompatibilities items)
        {
            SerialNumber = serialNumber;
            ComponentId = componentId;
            Items = items;
        }
    }
}
