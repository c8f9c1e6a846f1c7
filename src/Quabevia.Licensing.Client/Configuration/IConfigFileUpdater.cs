/*
 * Collects key-value changes for a config file and saves them. AddOrUpdate returns the updater so
 * calls chain, and TrySave reports failure through errorMessage.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace Quabevia.Licensing.Client.Configuration
{
    public interface IConfigFileUpdater
    {
        IConfigFileUpdater AddOrUpdate(string key, Object value);
        bool TrySave(out string errorMessage);
    }
}
