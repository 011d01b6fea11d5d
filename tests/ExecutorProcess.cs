using System;
using System.Diagnostics;
using System.IO;
using BR.Remote.Serialization;

namespace Tests
{
    /// <summary>
    /// The remote executor started as a program (mono RemoteExecutor.exe) on a desktop file; its
    /// standard input and output are its channel.
    /// </summary>
    public sealed class ExecutorProcess : IDisposable
    {
        private readonly Process _process;

        public ExecutorProcess(string desktopPath)
        {
            var start = new ProcessStartInfo("mono", "RemoteExecutor.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["STUB_DESKTOP"] = desktopPath;
            _process = Process.Start(start);
            _process.ErrorDataReceived += (_, _) => { };
            _process.BeginErrorReadLine();
        }

        /// <summary>
        /// Writes one request line and reads the response line.
        /// </summary>
        public T Send<T>(object request)
        {
            _process.StandardInput.WriteLine(RemoteMessageSerializer.Serialize(request));
            _process.StandardInput.Flush();
            return (T)RemoteMessageSerializer.Deserialize(_process.StandardOutput.ReadLine());
        }

        /// <summary>
        /// Closes the channel and gives the exit code.
        /// </summary>
        public int Close()
        {
            _process.StandardInput.Close();
            if (!_process.WaitForExit(10000))
            {
                throw new TimeoutException("The executor did not stop.");
            }

            return _process.ExitCode;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }

            _process.Dispose();
        }
    }
}
