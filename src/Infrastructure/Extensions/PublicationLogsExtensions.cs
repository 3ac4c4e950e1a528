/*
 * Maps publication log entities to their JSON request DTOs, one request item per log, copying the
 * ID, type, description and creation date.
 */
using System.Collections.Generic;
using System.Linq;
using Zentato.Entities;
using Publisher.Infrastructure.DTOs;

namespace Publisher.Infrastructure.Extensions
{
    public static class PublicationLogsExtensions
    {
        public static PublicationLogsPostRequest MapToRequest(this List<PublicationLog> publicationLogs)
        {
            // A null list and an empty list both yield null rather than a request with an empty
            // Logs list, so callers must check for null before sending.
            if (publicationLogs == null || !publicationLogs.Any())
            {
                return null;
            }

            var publicationLogsPostRequest = new PublicationLogsPostRequest();

            var publicationLogPostRequests = new List<PublicationLogPostRequest>();

            foreach (var publicationLog in publicationLogs)
            {
                // A null entry maps to null and is still added, so Logs keeps the same count and
                // order as the input.
                var publicationLogPostRequest = publicationLog.MapToRequest();
                publicationLogPostRequests.Add(publicationLogPostRequest);
            }

            publicationLogsPostRequest.Logs = publicationLogPostRequests;

            return publicationLogsPostRequest;
        }

        public static PublicationLogPostRequest MapToRequest(this PublicationLog publicationLog)
        {
            if (publicationLog == null)
            {
                return null;
            }

            return new PublicationLogPostRequest()
            {
                PublicationId = publicationLog.PublicationId,
                Type = publicationLog.Type,
                Description = publicationLog.Description,
                CreationDate = publicationLog.CreationDate
            };
        }
    }
}
