using System;
using System.Threading.Tasks;
using BR.Remote.Serialization;
using NLog;
using RemoteExecutor.Channels;
using RemoteExecutor.Serialization;

namespace RemoteExecutor
{
    /// <summary>
    /// Start of the remote executor in the user's Citrix session.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Serves the robot's requests over the CTXPIX channel of the current user's ICA session
        /// until the channel closes.
        /// </summary>
        /// <returns>0 once the channel closes, 1 when the executor fails.</returns>
        private static async Task<int> Main()
        {
            var logger = LogManager.GetCurrentClassLogger();
            var incomingSetup = new ActivitySetup(new RemoteElementPropertyConverter(), new RemoteElementListPropertyConverter());
            var outgoingSetup = new ActivitySetup(new UIElementPropertyConverter(), new UIElementListPropertyConverter(), new DataTablePropertyConverter());
            var requestProcessor = new RequestProcessor(incomingSetup, outgoingSetup, logger);
            var channelFactory = new IcaChannelFactory(Environment.UserDomainName, Environment.UserName);

            try
            {
                await new LoopRunner(channelFactory, requestProcessor, logger).RunAsync().ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                return 1;
            }
            finally
            {
                LogManager.Shutdown();
            }
        }
    }
}
