using System;
using System.Diagnostics;
using BR.Core;
using VALVINOR.Engine.Profiling.Helpers;

namespace Example
{
    /// <summary>
    /// Does the robot engine's part: runs activities as the steps of one script and reports each
    /// run to the profiling helper.
    /// </summary>
    public sealed class ScriptRunner
    {
        private readonly string _scriptName;
        private readonly string _scriptPath;

        public ScriptRunner(string scriptName, string scriptPath, ProfilingRecorder recorder)
        {
            _scriptName = scriptName;
            _scriptPath = scriptPath;
            Recorder = recorder;
        }

        public ProfilingRecorder Recorder { get; }

        /// <summary>
        /// Runs one step with the option chosen for it, prints its outcome and reports its run.
        /// </summary>
        /// <returns>The exception the step ended with, or null.</returns>
        public Exception? RunStep(string stepId, Activity activity, int? option)
        {
            var title = activity.GetRepresentation(option);
            var stopwatch = Stopwatch.StartNew();
            Exception? error = null;
            try
            {
                activity.Execute(option);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            Recorder.ReportRun(_scriptName, _scriptPath, stepId, title, stopwatch.ElapsedMilliseconds);
            Console.WriteLine($"step {stepId} '{title}': {(error is null ? "done" : "failed: " + error.Message)}");
            return error;
        }
    }
}
