/*
 * One publication log entry as sent in JSON; the StringEnumConverter writes Type as its enum
 * member name rather than as a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zentato.Entities.Enums;
using System;

namespace Publisher.Infrastructure.DTOs
{
    public class PublicationLogPostRequest
    {
        [JsonProperty("publicationId")]
        public int PublicationId { get; set; }
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ePublicationLogTypes Type { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }
    }
}
