using System.Threading;
using System.Threading.Tasks;
using BR.Remote.Commands;

namespace RemoteExecutor
{
    /// <summary>
    /// Describes a remote executor request processor.
    /// </summary>
    public interface IRequestProcessor
    {
        /// <summary>
        /// Processes an incoming request.
        /// </summary>
        /// <param name="request">The request to process</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The remote runtime response.</returns>
        Task<RemoteRuntimeResponse> ProcessAsync(object request, CancellationToken cancellationToken = default);
    }
}
