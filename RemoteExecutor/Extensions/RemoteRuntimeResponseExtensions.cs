/*
 * Stores an exception on a response as ExceptionInfo, or clears that info when the exception is
 * null.
 */
using System;
using BR.Remote;
using BR.Remote.Commands;

namespace RemoteExecutor.Extensions
{
    internal static class RemoteRuntimeResponseExtensions
    {
        internal static void SetException(this RemoteRuntimeResponse response, Exception exception)
        {
            response.ExceptionInfo = exception != null ? new ExceptionInfo(exception) : null;
        }
    }
}
