/*
 * JSON shape of a date lookup; MapToEntity parses the DayType string into eDayType.
 */
using Newtonsoft.Json;
using System;

namespace Publisher.Infrastructure.DTOs
{
    public class DateDTO
    {
        [JsonProperty("baseDate")]
        public DateTime BaseDate { get; set; }
        [JsonProperty("dayType")]
        public string DayType { get; set; }
        [JsonProperty("nextBusinessDay")]
        public DateTime NextBusinessDay { get; set; }
    }
}
