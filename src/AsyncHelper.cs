/*
 * Runs an async delegate to completion from synchronous code by starting it on the default
 * thread-pool scheduler, unwrapping the inner task and blocking on it; GetResult rethrows the
 * delegate's own exception rather than an AggregateException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace InfinitiFormSummaryExtension
{
    internal class AsyncHelper
    {
        private static readonly TaskFactory m_TaskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return m_TaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            m_TaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
