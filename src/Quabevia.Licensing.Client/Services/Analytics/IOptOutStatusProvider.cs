/*
 * Asynchronously reports the opt-out flag, wrapped in a Result so a failed lookup can be told
 * apart from a false value.
 */
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services.Analytics
{
    public interface IOptOutStatusProvider
    {
        Task<Result<bool>> GetOptOutStatus();
    }
}
