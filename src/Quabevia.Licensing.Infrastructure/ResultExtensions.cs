/*
 * Chains and combines Result values, running the next step only after success and carrying
 * failures along.
 */
namespace Quabevia.Licensing.Infrastructure
{
    public static class ResultExtensions
    {
        public static AggregatedResult AnySuccess(this IEnumerable<Result> results, string errorMessage)
        {
            // Listed once so the input is enumerated once; empty input fails with errorMessage.
            var list = results.ToList();
            var success = list.Any(r => r.Success);
            return new AggregatedResult(success, success ? null : errorMessage,
                list.Where(r => !r.Success).Select(r => r.Error).ToList());
        }

        /// <summary>
        /// Successes always have NonRetryable false, so this is true only when some failure is
        /// non-retryable; empty gives false.
        /// </summary>
        public static bool AnyNonRetryable(this IEnumerable<Result> results) => results.Any(r => r.NonRetryable);

        /// <summary>
        /// A failure skips next and returns a non-retryable failure with the same error, whatever
        /// its own flag.
        /// </summary>
        public static Result<TOut> OnSuccess<TIn, TOut>(this Result<TIn> result, Func<TIn, Result<TOut>> next) =>
            result.Success ? next(result.Value) : Result.Fail<TOut>(result.Error);

        public static async Task<ResultWithCode<TOut>> OnSuccess<TIn, TOut>(this Task<ResultWithCode<TIn>> result,
            Func<TIn, Task<ResultWithCode<TOut>>> next)
        {
            var current = await result.ConfigureAwait(false);
            if (current.Success)
            {
                return await next(current.Value).ConfigureAwait(false);
            }

            // Keeps code and retry flag, unlike the synchronous overload.
            return Result.Fail<TOut>(current.Code, current.Error, current.NonRetryable);
        }

        public static async Task<ResultWithCode<T>> OnFailure<T>(this Task<ResultWithCode<T>> result,
            Func<ResultWithCode<T>, Task<ResultWithCode<T>>> onFailure)
        {
            var current = await result.ConfigureAwait(false);
            return current.Success ? current : await onFailure(current).ConfigureAwait(false);
        }
    }
}
