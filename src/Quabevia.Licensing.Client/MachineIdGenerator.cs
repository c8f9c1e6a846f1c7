/*
 * Derives a machine identifier by hashing legacy machine-binding values from the context provider
 * with SHA-1 and returning the hash as Base64 text. The first part is one binding value. The
 * second part depends on the platform the runtime info reports.
 */
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform;

namespace Quabevia.Licensing.Client
{
    public class MachineIdGenerator
    {
        IRuntimeInfo m_RuntimeInfo;

        public MachineIdGenerator(IRuntimeInfo runtimeInfo)
        {
            m_RuntimeInfo = runtimeInfo;
        }

        /// <summary>
        /// A null provider yields an empty string instead of a hash.
        /// </summary>
        public string GetMachineId(IContextProvider ctx)
        {
            return ctx == null
                ? string.Empty
                : System.Convert.ToBase64String(CommonUtils.ComputeSHA1Hash(GetMachineIdPart1(ctx) + GetMachineIdPart2(ctx)));
        }

        string GetMachineIdPart1(IContextProvider ctx)
        {
            ctx.TryGetValue("Legacy.MachineBinding1", out string part1);
            return part1;
        }

        string GetMachineIdPart2(IContextProvider ctx)
        {
            ctx.TryGetValue("Legacy.MachineBinding2", out string part2);

            string machineIdPart2 = part2;

            // On Windows, binding 4 is appended to binding 2 unconditionally. On macOS, binding 5
            // is used only when binding 2 is blank and binding 5 itself is not blank. Other
            // platforms use binding 2 alone.
            if (m_RuntimeInfo.IsWindows)
            {
                ctx.TryGetValue("Legacy.MachineBinding4", out string part3);
                machineIdPart2 += part3;
            }
            else if (m_RuntimeInfo.IsOSX && string.IsNullOrWhiteSpace(part2))
            {
                ctx.TryGetValue("Legacy.MachineBinding5", out string part4);
                if (!string.IsNullOrWhiteSpace(part4))
                {
                    machineIdPart2 += part4;
                }
            }

            return machineIdPart2;
        }
    }
}
