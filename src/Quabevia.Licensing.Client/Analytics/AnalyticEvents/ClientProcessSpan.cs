/*
 * Span for the client process's run, whose only field of its own is the exit code set through
 * SetExitCode.
 */
namespace Quabevia.Licensing.Client.Analytics.AnalyticEvents
{
    public class ClientProcessSpan : ClientSpanBase
    {
        public const string EventTypeName = "licensing.client.clientRunning.v1";

        public ClientProcessSpan() : base(EventTypeName)
        { }

        public void SetExitCode(int exitCode) => AddData("exitCode", exitCode);
    }
}
