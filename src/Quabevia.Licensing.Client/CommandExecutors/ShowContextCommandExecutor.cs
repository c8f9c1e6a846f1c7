/*
 * Prints every value from the context provider as a key and value table with aligned keys, and
 * records a successful analytics span.
 */
using System.Text;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.EntitlementContext;

namespace Quabevia.Licensing.Client.CommandExecutors;

internal class ShowContextCommandExecutor : IExecutor
{
    private readonly TextWriter m_Output;
    private readonly IContextProvider m_ContextProvider;

    public ShowContextCommandExecutor(TextWriter output, IContextProvider contextProvider)
    {
        m_Output = output;
        m_ContextProvider = contextProvider;
    }

    public Task<ExitCode> RunAsync()
    {
        using var analyticEvent = LicensingClientAnalytics.ClientCliCommandSpan("ShowContext");
        DisplayContext(m_ContextProvider);

        analyticEvent.SetIsSuccess(true);
        return Task.FromResult(ExitCode.Success);
    }

    private void DisplayContext(IContextProvider contextProvider)
    {
        var rawContext = contextProvider.Dump();

        var sb = new StringBuilder();
        sb.AppendLine($"Using {rawContext.Count} context values:");

        // Keys are right-aligned to the longest key: with keys "a" and "abc", "a" is padded to two
        // spaces followed by "a", so the values line up after the tab.
        var maxKeyLength = rawContext.Keys.Max(k => k.Length);
        foreach (var contextValue in rawContext)
        {
            sb.AppendLine($"\t{contextValue.Key.PadLeft(maxKeyLength, ' ')}\t{contextValue.Value}");
        }
        sb.AppendLine();

        m_Output.Write(sb.ToString());
    }
}
