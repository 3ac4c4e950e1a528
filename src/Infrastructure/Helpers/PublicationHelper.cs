/*
 * Checks that run before publishing. CanPublishSystem is a silent yes or no: the serial number's
 * contract must have an end date and a customer, must not be past that date plus a grace period,
 * and the customer must match the product's developer. CanGeneratePublication walks through
 * product lookup, publisher authentication, component lookup and the publication limit, shows an
 * error window and returns false at the first failing step, and stores the found product in
 * AppInfo along the way. CancelDeltaMessage cancels a delta request and ignores any failure.
 */
using Zentato.Entities;
using Zentato.Publication.Entities.Results;
using Zentato.Publication.Repositories;
using Zentato.Publication.Services;
using Zentato.Update.ControlsLibrary;
using Zentato.Update.Components.Helpers;
using Publisher.Infrastructure.App;
using Publisher.Resources;
using System;
using Zentato.Entities.Enums;
using Publisher.Infrastructure.DTOs;

namespace Publisher.Infrastructure.Helpers
{
    public static class PublicationHelper
    {
        public static bool CanPublishSystem(string serialNumber, string library, int? productId)
        {
            // Blank or whitespace arguments throw instead of returning false.
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                throw new ArgumentNullException("serialNumber");
            }

            if (string.IsNullOrWhiteSpace(library))
            {
                throw new ArgumentNullException("library");
            }

            var contractInformations = DataProvider.GetInstance().GetContractExpirationAndCustomer(serialNumber);

            if (contractInformations == null || !contractInformations.ContractEndDate.HasValue || string.IsNullOrEmpty(contractInformations.CustomerId))
            {
                return false;
            }

            var contractEndDateWithTolerance = GetContractEndDateWithTolerance(contractInformations.ContractEndDate.Value);

            // DateTime.Now includes the time of day, so the check is against the exact moment of
            // the tolerant end date, not just its calendar day.
            if (DateTime.Now > contractEndDateWithTolerance)
            {
                return false;
            }

            var product = DataProvider.GetInstance().GetProduct(library, productId);

            if (product == null || string.IsNullOrEmpty(product.DeveloperCustomerId))
            {
                return false;
            }

            // Customer IDs are compared ignoring case, so ABC and abc match.
            return contractInformations.CustomerId.Equals(product.DeveloperCustomerId, StringComparison.OrdinalIgnoreCase);
        }

        public static bool CanGeneratePublication(string serialNumber, string libraryId, int? productId)
        {
            LicenseProduct product = null;

            try
            {
                // Any exception from the lookup, such as a network failure, is turned into the
                // not-found message plus an entry in the Windows event log under the
                // AppInfo.PUBLISHER source.
                product = DataProvider.GetInstance().GetProduct(LibraryIdFix.ToKey(libraryId), productId);
            }
            catch
            {
                MessageWindow.Show(
                    PublisherResources.NotFoundProduct,
                    "Promob Publisher",
                    Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error);
                System.Diagnostics.EventLog.WriteEntry(AppInfo.PUBLISHER, "Não foi possível consultar produto, verificar proxy / cadastro do Produto");
                return false;
            }

            if (product == null)
            {
                MessageWindow.Show(
                    PublisherResources.NotFoundProduct,
                    "Promob Publisher",
                    Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error);
                return false;
            }

            // The key string equals AppInfo.PRODUCT, so GetData<LicenseProduct>(AppInfo.PRODUCT)
            // later reads this product; it is stored before authentication, so it stays even when
            // a later step fails.
            AppInfo.GetInstance().AddData("Product", product);

            var validationResult = new ValidationService().ValidatePublisherAuthentication(serialNumber, productSerialNumber: product.Id);

            if (!validationResult.Success)
            {
                MessageWindow.Show(
                    validationResult.StatusMessage,
                    "Promob Publisher",
                    Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Rejected);

                return false;
            }

            // Get component related to the serialNumber and Product (Overlays)
            var component = DataProvider.GetInstance().GetProductRelatedComponentByProductID(serialNumber, product.Id);
            if (component == null)
            {
                MessageWindow.Show(
                    PublisherResources.DontHaveComponentsForThisProduct,
                    "Promob Publisher",
                    Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error);
                return false;
            }

            //Validar se foi alcançado o número máximo de publicações
            var num = DataProvider.GetInstance().GetComponentPublicationsCount(component.ComponentId);
            var componentType = DataProvider.GetInstance().GetComponentTypeByComponentId(component.ComponentId);

            if (componentType == null)
            {
                MessageWindow.Show(
                    PublisherResources.ErrorToPublish,
                    "Promob Publisher",
                    Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error);
                System.Diagnostics.EventLog.WriteEntry(AppInfo.PUBLISHER, "Tipo do componente não encontrado, verificar cadastro do Produto");

                return false;
            }

            // Only a count above the maximum refuses: with MaxPublications at 10, a count of 10
            // passes and 11 is refused.
            if (num > componentType.MaxPublications)
            {
                MessageWindow.Show(
                    PublisherResources.HasBeenExcededNumberMaxPublications,
                    "Promob Publisher",
                    Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error);
                return false;
            }

            return true;
        }

        public static void CancelDeltaMessage(string requestId, string serialNumber, int componentId)
        {
            // Every exception is swallowed, so the caller never learns whether the cancel
            // succeeded.
            try
            {
                RequestDeltaRepository.CancelDelta(requestId, serialNumber, componentId);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Grace period: five days after the contract end date, moved to the next business day when
        /// the date lookup says it is not one, and pulled back a day when it lands on a Friday. For
        /// example, an end date on a Sunday plus five days is a Friday; if that Friday is a
        /// business day it is kept, and it then becomes Thursday.
        /// </summary>
        private static DateTime GetContractEndDateWithTolerance(DateTime contractEndDate)
        {
            var tolerantContractEndDate = contractEndDate.AddDays(5d);

            // If the lookup returns null, the plain five-day date is used without the business-day
            // shift.
            var dateInfo = DataProvider.GetInstance().GetDateInfo(tolerantContractEndDate);

            if (dateInfo != null)
            {
                if (dateInfo.DayType != eDayType.Business)
                {
                    tolerantContractEndDate = dateInfo.NextBusinessDay;
                }
            }

            // The Friday rule also applies to a date that came from NextBusinessDay.
            if (tolerantContractEndDate.DayOfWeek == DayOfWeek.Friday)
            {
                return tolerantContractEndDate = tolerantContractEndDate.AddDays(-1);
            }

            return tolerantContractEndDate;
        }
    }
}
