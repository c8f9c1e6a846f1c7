/*
 * Records a background task as an analytics span carrying a success flag, an exit code and a
 * reason. The constructor fills in a successful outcome, so a span whose result is never set
 * reports success with exit code 0. Either SetExecutionResult overload later replaces those three
 * fields.
 */
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Analytics.AnalyticEvents
{
    public class BackgroundProcessSpan : ClientSpanBase
    {
        public const string EventTypeName = "licensing.client.backgroundTask.v1";

        public BackgroundProcessSpan(string processName, string operation) : base(EventTypeName)
        {
            Operation = operation;
            ProductAgent = processName;
            
            IsSuccess = true;
            ExitCode = 0;
            Reason = string.Empty;
        }

        public bool IsSuccess { set => AddData("isSuccess", value); }
        public string Reason { set => AddData("reason", value); }
        public int ExitCode { set => AddData("exitCode", value); }

        public void SetExecutionResult(Result result)
        {
            IsSuccess = result.Success;
            // A failed Result maps to 1000 unless it also implements IResultWithCode, whose Code
            // then wins, even for a successful result.
            ExitCode = result.Success ? 0 : 1000;
            Reason = result.Error;

            if (result is IResultWithCode resultWithCode)
                 ExitCode = resultWithCode.Code;
        }

        /// <summary>
        /// exitCode defaults to 1000 whatever isSuccess is, so SetExecutionResult(true) records
        /// exit code 1000 unless 0 is passed.
        /// </summary>
        public void SetExecutionResult(bool isSuccess, string reason = "", int exitCode = 1000)
        {
            IsSuccess = isSuccess;
            ExitCode = exitCode;
            Reason = reason;
        }
    }
}
