/*
 * Disposable service whose StartLicenseWatch begins watching licenses.
 */
using System;

namespace Quabevia.Licensing.Client.Services
{
    public interface ILicensePeriodicUpdateService : IDisposable
    {
        void StartLicenseWatch();
    }
}
