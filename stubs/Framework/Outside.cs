// Stand-ins for outside code that can't be had here: the element highlighter (Recorder), the global
// keyboard hook (MouseKeyHook) and Citrix's WFAPI. Nothing is drawn or hooked; the one ICA session
// belongs to the user who runs the process, and its virtual channels are the process's standard
// input and output. Only the members that the parts call are here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using WfApiLib.Interop;

namespace Recorder.UIElementTracking
{
    /// <summary>
    /// Draws nothing; it only keeps whether it would be shown.
    /// </summary>
    public sealed class ElementHighlighter : IDisposable
    {
        public bool IsOnScreen { get; private set; }

        public int ProcessIdWindow => Process.GetCurrentProcess().Id;

        public void Show(Rectangle rectangle, string text, int milliseconds) => IsOnScreen = true;

        public void Pause() => IsOnScreen = false;

        public void Resume()
        {
        }

        public void Dispose() => IsOnScreen = false;
    }
}

namespace Gma.System.MouseKeyHook
{
    public interface IKeyboardMouseEvents : IDisposable
    {
        event KeyEventHandler KeyDown;

        event KeyEventHandler KeyUp;
    }

    public static class Hook
    {
        /// <summary>
        /// Hooks nothing, so no key event is raised.
        /// </summary>
        public static IKeyboardMouseEvents GlobalEvents() => new NoGlobalEvents();

        private sealed class NoGlobalEvents : IKeyboardMouseEvents
        {
            public event KeyEventHandler KeyDown { add { } remove { } }

            public event KeyEventHandler KeyUp { add { } remove { } }

            public void Dispose()
            {
            }
        }
    }
}

namespace WfApiLib.Interop
{
    public enum WF_INFO_CLASS
    {
        WFUserName,
        WFDomainName,
        WFClientAddress,
        WFClientAddressFamily,
    }
}

namespace WfApiLib
{
    /// <summary>
    /// The server with one ICA session, that of the user who runs the process.
    /// </summary>
    public sealed class WfServer
    {
        private readonly WfSession _session = new WfSession(Process.GetCurrentProcess().SessionId);

        public static WfServer Current { get; } = new WfServer();

        public IEnumerable<WfSession> GetSessions() => new[] { _session };

        public object QuerySessionInformation(int sessionId, WF_INFO_CLASS infoClass)
        {
            switch (infoClass)
            {
                case WF_INFO_CLASS.WFDomainName:
                    return Environment.UserDomainName;
                case WF_INFO_CLASS.WFUserName:
                    return Environment.UserName;
                case WF_INFO_CLASS.WFClientAddressFamily:
                    return (int)AddressFamily.InterNetwork;
                default:
                    return IPAddress.Loopback.ToString();
            }
        }

        public WfVirtualChannelStream OpenVirtualChannel(int sessionId, string channelName) => new WfVirtualChannelStream();
    }

    public sealed class WfSession
    {
        public WfSession(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public string WinStationName => "ICA-CGP#" + Id;
    }

    public sealed class WfSessionConnectInfo
    {
        public WfSessionConnectInfo(WfSession session, string clientAddress, string domain, int clientAddressFamily, string user)
        {
            Id = session.Id;
        }

        public int Id { get; }
    }

    /// <summary>
    /// A virtual channel: what the other side writes is read from standard input, and what is
    /// written goes to standard output.
    /// </summary>
    public sealed class WfVirtualChannelStream : Stream
    {
        private Stream _input;
        private Stream _output;

        public void Connect()
        {
            _input = Console.OpenStandardInput();
            _output = Console.OpenStandardOutput();
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) => _input.Read(buffer, offset, count);

        public override void Write(byte[] buffer, int offset, int count) => _output.Write(buffer, offset, count);

        public override void Flush() => _output.Flush();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
