/*
 * Holds shared settings: a five-day tolerance for license end dates and the base addresses of the
 * contracts, calendar and publications APIs, kept as assignable static fields.
 */
namespace Publisher.Configurations
{
    internal sealed class Config
    {
        public const int LicenseEndDateToleranceDays = 5;
        public static string ContractsApiUrl = "https://api.vendor.example/v1";
        public static string CalendarApiUrl = "https://api.vendor.example/v1/Calendar";
        public static string PublicationsApiUrl = "https://api.vendor.example/PublicationsService";
    }
}
