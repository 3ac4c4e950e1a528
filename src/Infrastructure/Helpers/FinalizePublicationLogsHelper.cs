/*
 * Finishes a publication's log. It records machine name, user name and, when integration data is
 * stored, the serial number, then a success entry, and finally stamps the given publication ID on
 * every log the provider returns. The ID is set last so that the entries added just before it also
 * receive it.
 */
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Helpers;
using Publisher.Entities;
using Publisher.Infrastructure.App;
using System;
using System.Linq;

namespace Publisher.Infrastructure.Helpers
{
    public static class FinalizePublicationLogsHelper
    {
        public static void FinalizePublicationLogs(int publicationId)
        {
            AddPublicationInformationLogs();

            PublicationLogsProvider.GetInstance().InsertPublicationLog(ePublicationLogTypes.PublicationSucess);

            SetLogsPublicationId(publicationId);
        }

        private static void AddPublicationInformationLogs()
        {
            var instance = PublicationLogsProvider.GetInstance();
            instance.InsertPublicationLog(ePublicationLogTypes.ComputerName, Environment.MachineName);
            instance.InsertPublicationLog(ePublicationLogTypes.UserName, Environment.UserName);

            // Read from AppInfo under INTEGRATION; GetData gives null when nothing is stored, and
            // the serial number entry is then skipped.
            var integration = AppInfo.GetInstance().GetData<PublicationIni>(AppInfo.INTEGRATION);
            if (integration != null)
            {
                instance.InsertPublicationLog(ePublicationLogTypes.SerialNumber, integration.SerialNumber);
            }
        }

        private static void SetLogsPublicationId(int publicationId)
        {
            // A zero or negative ID throws, but only after the information and success entries
            // have already been inserted.
            if (publicationId <= 0)
            {
                throw new ArgumentNullException("publicationId");
            }

            var publicationsLogs = PublicationLogsProvider.GetInstance().GetPublicationLogs();

            if (publicationsLogs == null || !publicationsLogs.Any())
            {
                return;
            }

            for (var i = 0; i < publicationsLogs.Count; i++)
            {
                publicationsLogs[i].PublicationId = publicationId;
            }
        }
    }
}
