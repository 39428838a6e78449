/*
 * Adds extension methods that stop awaiting a task once a cancellation token fires. Each method
 * races the task against a completion source that the token's registered callback completes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
	public static class AsyncExtensions
	{
		public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
		{
			// It doesn't actually cancel the task, but stops waiting for it
			// once the token is cancelled.
			
			var tcs = new TaskCompletionSource<bool>();
		
			using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
			{
				if (task != await Task.WhenAny(task, tcs.Task))
					throw new OperationCanceledException(cancellationToken);
			}
		
			// This line is reached only when the original task won the race, so Result does not
			// block. A faulted task rethrows here inside an AggregateException.
			return task.Result;
		}
		
		public static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<bool>();
		
			using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
			{
				if (task != await Task.WhenAny(task, tcs.Task))
					throw new OperationCanceledException(cancellationToken);
			}
		}
		
	}
}
