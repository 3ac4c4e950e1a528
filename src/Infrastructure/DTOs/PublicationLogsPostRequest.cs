/*
 * Wrapper that sends a batch of log entries under the JSON name logs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Publisher.Infrastructure.DTOs
{
    public class PublicationLogsPostRequest
    {
        [JsonProperty("logs")]
        public List<PublicationLogPostRequest> Logs { get; set; }
    }
}
