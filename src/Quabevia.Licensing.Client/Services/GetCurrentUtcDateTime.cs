using System;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Gives the current UTC time; registered once so services can be given another clock.
    /// </summary>
    public delegate DateTime GetCurrentUtcDateTime();
}
