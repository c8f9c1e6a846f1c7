/*
 * Records one command-line command as a span, with the command as its operation and a fixed
 * product agent. It starts out as not successful with an empty reason, so a caller must call
 * SetIsSuccess(true) for a success to be reported.
 */
namespace Quabevia.Licensing.Client.Analytics.AnalyticEvents
{
    public class ClientCliCommandSpan : ClientSpanBase
    {
        public const string EventTypeName = "licensing.client.cliCommand.v1";

        public ClientCliCommandSpan(string command) : base(EventTypeName)
        {
            Operation = command;
            AddData("isSuccess", false);
            AddData("exitCode", ExitCode.Success);
            AddData("reason", string.Empty);
            ProductAgent = "clientCommandLine";
        }

        public void SetIsSuccess(bool isSuccess) => AddData("isSuccess", isSuccess);
        public void SetReason(string reason) => AddData("reason", reason);
        public void SetExitCode(int exitCode) => AddData("exitCode", exitCode);
    }
}
