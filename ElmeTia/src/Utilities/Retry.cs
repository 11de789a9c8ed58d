/*
 * Runs an action up to maxAttemptCount times, waiting retryInterval between attempts and
 * collecting each failure. A failure of a blacklisted type, or one that noRetryPred accepts, stops
 * at once; otherwise the last failed attempt ends the loop. Either way an AggregateException
 * holding every failure so far is thrown. The void and Task overloads wrap their action to return
 * null and reuse the generic versions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeTia.Utilities
{
    public static class Retry
    {
        /// <summary>
        /// Matched by exact type, so subclasses of these types are still retried.
        /// </summary>
        private static readonly Type[] globalExceptionBlacklist =
        {
            typeof(OutOfMemoryException),
            typeof(AccessViolationException)
        };

        public static void Do(Action action, TimeSpan retryInterval, Predicate<Exception> noRetryPred = null, int maxAttemptCount = 3)
        {
            Do<Object>(() =>
            {
                action();
                return null;
            }, retryInterval, noRetryPred, maxAttemptCount);
        }

        public static async Task DoAsync(Func<Task> action, TimeSpan retryInterval, Predicate<Exception> noRetryPred = null, int maxAttemptCount = 3)
        {
            await DoAsync<Object>(async () =>
            {
                await action();
                return null;
            }, retryInterval, noRetryPred, maxAttemptCount);
        }

        public static T Do<T>(Func<T> action, TimeSpan retryInterval, Predicate<Exception> noRetryPred = null, int maxAttemptCount = 3)
        {
            var exceptions = new List<Exception>();
            int attempts;

            // With the defaults, three failures mean a wait before the second and third attempts
            // and an AggregateException holding three exceptions.
            for (attempts = 0; attempts < maxAttemptCount; ++attempts)
            {
                try
                {
                    if (attempts > 0)
                    {
                        // Blocks the calling thread; DoAsync waits with Task.Delay instead.
                        Thread.Sleep(retryInterval);
                    }

                    return action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                    // A null predicate yields null, which is not equal to true, so only the
                    // blacklist can stop retries early.
                    if (Array.Exists(globalExceptionBlacklist, (blacklistException => blacklistException == ex.GetType())) || noRetryPred?.Invoke(ex) == true)
                    {
                        throw new AggregateException(exceptions);
                    }
                }
            }

            // Also reached when maxAttemptCount is zero or less, with the action never run and an
            // empty exception list.
            throw new AggregateException(exceptions);
        }


        /// <summary>
        /// Same attempt rules as Do&lt;T&gt;, but waits between attempts without blocking a thread.
        /// </summary>
        public static async Task<T> DoAsync<T>(Func<Task<T>> action, TimeSpan retryInterval, Predicate<Exception> noRetryPred = null, int maxAttemptCount = 3)
        {
            var exceptions = new List<Exception>();
            var attempts = 0;
            while (attempts < maxAttemptCount)
            {
                try
                {
                    if (attempts > 0)
                    {
                        await Task.Delay(retryInterval);
                    }

                    // Awaiting inside the try means a faulted task is caught and retried like a
                    // synchronous throw.
                    return await action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                    if (Array.Exists(globalExceptionBlacklist, (blacklistException => blacklistException == ex.GetType())) || noRetryPred?.Invoke(ex) == true)
                    {
                        throw new AggregateException(exceptions);
                    }
                }

                attempts++;
            }

            throw new AggregateException(exceptions);
        }
    }
}
