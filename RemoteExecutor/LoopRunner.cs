using System.Threading;
using System.Threading.Tasks;
using BR.Remote.IO;
using BR.Remote.Serialization;
using NLog;

namespace RemoteExecutor
{
    /// <summary>
    /// Serves the robot's requests over the channel: reads a request, processes it and writes the
    /// response, until the channel closes.
    /// </summary>
    internal sealed class LoopRunner
    {
        private readonly IRemoteStreamFactory _streamFactory;
        private readonly IRequestProcessor _requestProcessor;
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoopRunner"/> class.
        /// </summary>
        /// <param name="streamFactory">Opens the channel.</param>
        /// <param name="requestProcessor">Answers each request.</param>
        /// <param name="logger">Logger.</param>
        internal LoopRunner(IRemoteStreamFactory streamFactory, IRequestProcessor requestProcessor, ILogger logger)
        {
            _streamFactory = streamFactory;
            _requestProcessor = requestProcessor;
            _logger = logger;
        }

        /// <summary>
        /// What the loop is doing now.
        /// </summary>
        internal ExecutorState State { get; private set; }

        /// <summary>
        /// Opens the channel and serves requests until it closes.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        internal async Task RunAsync(CancellationToken cancellationToken = default)
        {
            using var stream = await _streamFactory.OpenStreamAsync(cancellationToken).ConfigureAwait(false);
            var reader = new RemoteMessageReader(stream);
            var writer = new RemoteMessageWriter(stream);
            _logger.Info("Channel open");

            while (!cancellationToken.IsCancellationRequested)
            {
                State = ExecutorState.Reading;
                var request = await reader.ReadAsync().ConfigureAwait(false);
                if (request == null)
                {
                    break;
                }

                State = ExecutorState.Executing;
                var response = await _requestProcessor.ProcessAsync(request, cancellationToken).ConfigureAwait(false);

                State = ExecutorState.Wrinting;
                await writer.WriteAsync(response).ConfigureAwait(false);
            }

            _logger.Info("Channel closed");
        }
    }
}
