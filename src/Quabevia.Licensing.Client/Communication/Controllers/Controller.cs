/*
 * Base class for IPC message controllers that routes an untyped message to the typed handler. It
 * also provides shared helpers for authorization checks and product type parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quabevia.Licensing.Ipc.Messages;
using Quabevia.Licensing.Platform.SystemInfo;
using Quabevia.Licensing.Server.Shared;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    public abstract class Controller<TMessage> : IController
        where TMessage : Message
    {
        protected string MessageAuthorizationCheck(TMessage request, List<string> validLicenseFiles)
        {
            // Returns null and skips verification when there are no license files, no request or
            // no check string.
            if (validLicenseFiles is null || !validLicenseFiles.Any() || request is null || string.IsNullOrEmpty(request.AuthorizationCheck))
            {
                return null;
            }

            return LicenseEncryption.VerifyLicenseFiles(request.AuthorizationCheck, validLicenseFiles.ToArray(), validLicenseFiles.Count, request.MessageType);
        }

        protected ProductType ConvertToProductType(string value)
        {
            if (string.IsNullOrEmpty(value))
                return ProductType.None;

            // Enum.TryParse is case-sensitive here and also accepts numeric strings, and anything
            // else maps to None.
            if (!Enum.TryParse<ProductType>(value, out var productType))
                return ProductType.None;

            return productType;
        }

        public abstract Response HandleRequest(TMessage request);

        /// <summary>
        /// The cast throws InvalidCastException if a message of another type is routed to this
        /// controller.
        /// </summary>
        Response IController.HandleRequest(Message request) => HandleRequest((TMessage)request);
    }
}
