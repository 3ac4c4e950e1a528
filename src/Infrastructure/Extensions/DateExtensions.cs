/*
 * Turns the JSON date DTO into the Date entity and passes a null DTO through as null.
 */
using Zentato.Entities;
using Zentato.Entities.Enums;
using Publisher.Infrastructure.DTOs;
using System;

namespace Publisher.Infrastructure.Extensions
{
    public static class DateExtensions
    {
        public static Date MapToEntity(this DateDTO dateDTO)
        {
            if (dateDTO == null)
            {
                return null;
            }

            // Enum.Parse is case-sensitive here: a DayType that names no eDayType member throws
            // ArgumentException, and a null one throws ArgumentNullException.
            return new Date()
            {
                BaseDate = dateDTO.BaseDate,
                DayType = (eDayType)Enum.Parse(typeof(eDayType), dateDTO.DayType),
                NextBusinessDay = dateDTO.NextBusinessDay
            };
        }
    }
}
