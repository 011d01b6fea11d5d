using BR.Remote.IO;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WfApiLib;
using WfApiLib.Interop;

namespace RemoteExecutor.Channels
{
    /// <summary>
    /// Used for getting stream to wrapped ICA channel.
    /// </summary>
    public class IcaChannelFactory : IRemoteStreamFactory
    {
        private readonly string _domain;
        private readonly string _user;

        /// <summary>
        /// Initializes a new instance of the <see cref="IcaChannelFactory"/> class.
        /// </summary>
        /// <param name="domain">User's domain</param>
        /// <param name="user">User</param>
        public IcaChannelFactory(string domain, string user)
        {
            _domain = domain;
            _user = user;
        }

        /// <summary>
        /// Gets the stream to wrapped ICA channel.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The result of task is a stream wrapped to ICA channel.</returns>
        public Task<Stream> OpenStreamAsync(CancellationToken cancellationToken = default)
        {
            // Only sessions whose station name has the ICA-CGP# prefix are considered.
            var wfSessions = WfServer.Current.GetSessions().Where(x => x.WinStationName.StartsWith("ICA-CGP#")).ToList();

            foreach (var session in wfSessions)
            {
                // A failing query yields "Unsupported" and a null value yields "<null>", so such
                // sessions never match the expected domain and user.
                var sessionDomainName = GetWFInformation(session, WF_INFO_CLASS.WFDomainName).ToString();
                var sessionUsername = GetWFInformation(session, WF_INFO_CLASS.WFUserName).ToString();

                if (sessionDomainName != this._domain || sessionUsername != this._user)
                    continue;

                // The cast assumes the query returned an int; the fallback strings would make it
                // throw.
                var clientAddressFamily = (int)GetWFInformation(session, WF_INFO_CLASS.WFClientAddressFamily);
                var clientAddress = GetWFInformation(session, WF_INFO_CLASS.WFClientAddress).ToString();

                var wfConnectionInfo = new WfSessionConnectInfo(session, clientAddress, sessionDomainName, clientAddressFamily, sessionUsername);
                // Opens the virtual channel named CTXPIX on the first session that matches both
                // domain and user.
                var stream = WfServer.Current.OpenVirtualChannel(wfConnectionInfo.Id, "CTXPIX");

                try
                {
                    stream.Connect();
                }
                catch
                {
                    // A channel that was opened but could not be connected is closed again.
                    stream.Dispose();
                    throw;
                }

                return Task.FromResult<Stream>(stream);
            }
            // Reported as a faulted task instead of being thrown, so callers see the failure when
            // they await.
            return Task.FromException<Stream>(new IOException("Cannot connect to virtual channel."));
        }

        private static object GetWFInformation(WfSession session, WF_INFO_CLASS wf_info)
        {
            try
            {
                // Null is swapped for a placeholder so the ToString calls above never get null.
                return WfServer.Current.QuerySessionInformation(session.Id, wf_info) ?? "<null>";
            }
            catch
            {
                return "Unsupported";
            }
        }
    }
}
