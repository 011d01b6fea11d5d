// Stand-in for the maker's BR.Remote framework: the robot's remote messages, their JSON-lines
// serialization and the setup of activities around it, and the metadata and XPath types they use.
// Only the members that the parts call are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BR.Core;
using BR.Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BR.Remote
{
    /// <summary>
    /// Runs an activity somewhere other than the robot's own machine.
    /// </summary>
    public interface IRemoteRuntimer
    {
    }
}

namespace BR.Remote.IO
{
    /// <summary>
    /// Opens the stream over which the robot and a remote executor talk.
    /// </summary>
    public interface IRemoteStreamFactory
    {
        Task<Stream> OpenStreamAsync(CancellationToken cancellationToken = default);
    }
}

namespace BR.Remote.Commands
{
    /// <summary>
    /// Base of every message; Version is the sender's version.
    /// </summary>
    public class RemoteMessageBase
    {
        public Version Version { get; set; }
    }

    public class RemoteRuntimeResponse : RemoteMessageBase
    {
        public ExceptionInfo ExceptionInfo { get; set; }
    }

    public class ExecuteActivityRequest : RemoteMessageBase
    {
        public Activity Activity { get; set; }

        public int? Option { get; set; }

        /// <summary>
        /// Property names of the activity, each with the plain value to store there as a SecureString.
        /// </summary>
        public Dictionary<string, string> SecueStringToReplace { get; set; }
    }

    public class ExecuteActivityResponse : RemoteRuntimeResponse
    {
        public Activity Activity { get; set; }
    }

    /// <summary>
    /// What a response tells of an exception: its type and message.
    /// </summary>
    public class ExceptionInfo
    {
        public ExceptionInfo()
        {
        }

        public ExceptionInfo(Exception exception)
        {
            Type = exception.GetType().FullName;
            Message = exception.Message;
        }

        public string Type { get; set; }

        public string Message { get; set; }
    }
}

namespace BR.Metadata
{
    /// <summary>
    /// One property of an object: its declared type and its value.
    /// </summary>
    public interface IObjectProperty
    {
        Type Type { get; }

        object Value { get; set; }
    }
}

namespace BR.XPath
{
    /// <summary>
    /// The XPath that finds a chosen element again.
    /// </summary>
    public class XPathSettings
    {
        public string XPath { get; set; }
    }
}

namespace BR.Remote.Serialization
{
    /// <summary>
    /// Prepares the properties of one kind for serialization.
    /// </summary>
    public abstract class PropertyConverter
    {
        public bool IsMatch(IObjectProperty property) => IsMatchCore(property);

        public void PrepareProperty(IObjectProperty property) => PreparePropertyCore(property);

        protected abstract bool IsMatchCore(IObjectProperty property);

        protected abstract void PreparePropertyCore(IObjectProperty property);
    }

    /// <summary>
    /// Prepares an activity on one side of the channel.
    /// </summary>
    public interface IActivitySetup
    {
        void Setup(Activity activity);
    }

    /// <summary>
    /// Runs its converters over each public property of an activity: every converter that matches
    /// a property prepares it.
    /// </summary>
    public sealed class ActivitySetup : IActivitySetup
    {
        private readonly PropertyConverter[] _converters;

        public ActivitySetup(params PropertyConverter[] converters)
        {
            _converters = converters;
        }

        public void Setup(Activity activity)
        {
            var properties = activity.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0);

            foreach (var info in properties)
            {
                var property = new ObjectProperty(activity, info);
                foreach (var converter in _converters.Where(c => c.IsMatch(property)))
                {
                    converter.PrepareProperty(property);
                }
            }
        }

        private sealed class ObjectProperty : IObjectProperty
        {
            private readonly object _owner;
            private readonly PropertyInfo _info;

            internal ObjectProperty(object owner, PropertyInfo info)
            {
                _owner = owner;
                _info = info;
            }

            public Type Type => _info.PropertyType;

            public object Value
            {
                get => _info.GetValue(_owner);
                set => _info.SetValue(_owner, value);
            }
        }
    }

    /// <summary>
    /// The JSON of one message a line, with the type names that let the other side rebuild it.
    /// </summary>
    public static class RemoteMessageSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Converters = { new VersionConverter() }
        };

        public static string Serialize(object message) =>
            JsonConvert.SerializeObject(message, typeof(object), Formatting.None, Settings);

        public static object Deserialize(string line) =>
            JsonConvert.DeserializeObject<object>(line, Settings);
    }

    /// <summary>
    /// Reads one message a line from a stream.
    /// </summary>
    public sealed class RemoteMessageReader
    {
        private readonly StreamReader _reader;

        public RemoteMessageReader(Stream stream)
        {
            _reader = new StreamReader(stream, new UTF8Encoding(false));
        }

        /// <summary>
        /// The next message, or null once the stream is closed.
        /// </summary>
        public async Task<object> ReadAsync()
        {
            var line = await _reader.ReadLineAsync().ConfigureAwait(false);
            return line == null ? null : RemoteMessageSerializer.Deserialize(line);
        }
    }

    /// <summary>
    /// Writes one message a line to a stream.
    /// </summary>
    public sealed class RemoteMessageWriter
    {
        private readonly StreamWriter _writer;

        public RemoteMessageWriter(Stream stream)
        {
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
        }

        public Task WriteAsync(object message) => _writer.WriteLineAsync(RemoteMessageSerializer.Serialize(message));
    }
}
