namespace Quabevia.Licensing.Infrastructure
{
    /// <summary>
    /// The outcome of an operation: success, or failure with an error message. A failure is
    /// non-retryable unless it was created as transient (the third argument of the coded Fail).
    /// </summary>
    public class Result
    {
        protected Result(bool success, string error, bool nonRetryable)
        {
            Success = success;
            Error = error;
            NonRetryable = !success && nonRetryable;
        }

        public bool Success { get; }

        public string Error { get; }

        /// <summary>
        /// True for a failure that is not worth retrying soon.
        /// </summary>
        public bool NonRetryable { get; }

        public static Result Ok() => new Result(true, null, false);

        public static Result Fail(string error) => new Result(false, error, true);

        public static Result<T> Ok<T>(T value) => new Result<T>(value, true, null, false);

        public static ResultWithCode<T> Ok<T>(T value, int code) => new ResultWithCode<T>(value, code, true, null, false);

        public static Result<T> Fail<T>(string error) => new Result<T>(default, false, error, true);

        public static Result<T> Fail<T>(string error, T value) => new Result<T>(value, false, error, true);

        public static ResultWithCode<T> Fail<T>(int code, string error, bool nonRetryable = true) =>
            new ResultWithCode<T>(default, code, false, error, nonRetryable);

        public static ResultWithCode<T> Fail<T>(int code, string error, T value) =>
            new ResultWithCode<T>(value, code, false, error, true);

        public static ResultWithCode From<T>(ResultWithCode<T> result) =>
            new ResultWithCode(result.Code, result.Success, result.Error, result.NonRetryable);

        public Result<T> WithValue<T>(T value) => new Result<T>(value, Success, Error, NonRetryable);
    }

    /// <summary>
    /// A result that carries a code, generic or not.
    /// </summary>
    public interface IResultWithCode
    {
        int Code { get; }
    }

    public class Result<T> : Result
    {
        protected internal Result(T value, bool success, string error, bool nonRetryable) : base(success, error, nonRetryable)
        {
            Value = value;
        }

        public T Value { get; }

        public ResultWithCode<T> WithCode(int successCode, int failureCode) =>
            new ResultWithCode<T>(Value, Success ? successCode : failureCode, Success, Error, NonRetryable);
    }

    public class ResultWithCode : Result, IResultWithCode
    {
        protected internal ResultWithCode(int code, bool success, string error, bool nonRetryable) : base(success, error, nonRetryable)
        {
            Code = code;
        }

        public int Code { get; }

        public static ResultWithCode Ok(int code) => new ResultWithCode(code, true, null, false);

        public static ResultWithCode Fail(int code, string error) => new ResultWithCode(code, false, error, true);
    }

    public class ResultWithCode<T> : Result<T>, IResultWithCode
    {
        protected internal ResultWithCode(T value, int code, bool success, string error, bool nonRetryable) : base(value, success, error, nonRetryable)
        {
            Code = code;
        }

        public int Code { get; }
    }

    /// <summary>
    /// Succeeds when any of the results did; <see cref="Errors"/> holds the errors of the others.
    /// </summary>
    public class AggregatedResult : Result
    {
        internal AggregatedResult(bool success, string error, IEnumerable<string> errors) : base(success, error, true)
        {
            Errors = errors;
        }

        public IEnumerable<string> Errors { get; }
    }

    /// <summary>
    /// One coded result per item; fails with the given error when any item failed.
    /// </summary>
    public class AggregatedResultsWithCode<T> : Result
    {
        public AggregatedResultsWithCode(IEnumerable<ResultWithCode<T>> resultsWithCode, string error)
            : this(resultsWithCode.ToList(), error)
        {
        }

        private AggregatedResultsWithCode(List<ResultWithCode<T>> resultsWithCode, string error)
            : base(resultsWithCode.All(r => r.Success), resultsWithCode.All(r => r.Success) ? null : error, true)
        {
            ResultsWithCode = resultsWithCode;
        }

        public IEnumerable<ResultWithCode<T>> ResultsWithCode { get; }
    }
}
