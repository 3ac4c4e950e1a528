/*
 * Fetches one day's calendar data from the calendar API and maps it to a Date entity, returning
 * null when the API sends no body or answers 404 Not Found.
 */
using Symeza.DataAccess.Exceptions;
using Symeza.DataAccess.Services;
using Symeza.DataAccess.RepositoryBase;
using Zentato.Entities;
using Publisher.Configurations;
using Publisher.Infrastructure.DTOs;
using Publisher.Infrastructure.Extensions;
using System;
using System.Net;

namespace Publisher.Infrastructure.Repositories
{
    public class CalendarRepository : ResourcesRepository
    {
        public CalendarRepository(WebApiRequester webApiRequester) : base(webApiRequester) { }

        public Date GetDateInfo(DateTime date)
        {
            // The custom format yields path segments year/month/day, such as .../Dates/yyyy/03/05,
            // but "/" in a .NET custom date format is the current culture's date separator.
            var resourceUri = $"{Config.CalendarApiUrl}/Dates/{ date.ToString("yyyy/MM/dd")}";
            try
            {
                DateDTO dateInfo = Get<DateDTO>(resourceUri);
                if (dateInfo == null) return null;
                return dateInfo.MapToEntity();
            }
            catch (WebApiResponseException exception)
            {
                // Only 404 becomes null; any other status is rethrown with its original stack by
                // the bare throw.
                if (exception.StatusCode == HttpStatusCode.NotFound) return null;
                else throw;
            }
        }
    }
}
