/*
 * Passes a product name from a client to the licensing orchestrator when floating licensing is
 * enabled. An empty name or disabled floating licensing is treated as nothing to do and answered
 * with 200. Otherwise the orchestrator's update result picks 200 or 412, with exceptions from the
 * orchestrator counted as failure.
 */
using System;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Ipc.Messages;
namespace Quabevia.Licensing.Client.Communication.Controllers;

internal class ProductNameController : Controller<ProductNameRequest>
{
    private readonly ILogger<ProductNameController> m_Logger;
    private readonly ILicensingOrchestrator m_Orchestrator;

    public ProductNameController(ILogger<ProductNameController> logger,ILicensingOrchestrator orchestrator)
    {
        m_Logger = logger;
        m_Orchestrator = orchestrator;
    }
    private const int k_SuccessResponseCode = 200;
    /// <summary>
    /// 412 is returned only when the orchestrator reports that the update failed or it throws.
    /// </summary>
    private const int k_FailureResponseCode = 412;

    public override Response HandleRequest(ProductNameRequest request)
    {
        // A missing product name is not an error; the caller simply gets 200 and nothing is
        // changed.
        if (string.IsNullOrEmpty(request.Value))
        {
            m_Logger.LogInformation("No productName found, ignore");
            return new ProductNameResponse
            {
                ResponseCode = k_SuccessResponseCode
            };
        }

        // When floating licensing is off, the product name has no use, so the request is
        // acknowledged with 200 without calling the update.
        if (!m_Orchestrator.IsFloatingLicensingEnabled)
        {
            m_Logger.LogInformation("Floating licensing is not enabled, Ignore.");

            return new ProductNameResponse()
            {
                ResponseCode = k_SuccessResponseCode
            };
        }

        if (UpdateProductName(request.Value))
        {
            return new ProductNameResponse
            {
                ResponseCode = k_SuccessResponseCode
            };
        }

        return new ProductNameResponse
        {
            ResponseCode = k_FailureResponseCode
        };

    }

    private bool UpdateProductName(string productName)
    {
        // This branch only logs; execution continues to the update attempt below either way.
        if (!m_Orchestrator.IsFloatingLicensingEnabled)
        {
            m_Logger.LogError("Unable to update productName because the floating licensing is not enabled");
        }

        // Any exception from the orchestrator is logged and converted to false, so HandleRequest
        // answers 412 instead of propagating it.
        try
        {
            return m_Orchestrator.TryUpdateProductName(productName);
        }
        catch (Exception e)
        {
            m_Logger.LogError(e, "Update productName failure");
        }

        return false;
    }
}
