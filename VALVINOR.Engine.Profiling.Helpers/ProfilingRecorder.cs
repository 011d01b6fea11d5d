using System.Collections.Generic;

namespace VALVINOR.Engine.Profiling.Helpers
{
    /// <summary>
    /// Through this the engine reports each run of a script step; it keeps one
    /// <see cref="ProfilingData"/> a step, keyed by script path and step id.
    /// </summary>
    public class ProfilingRecorder
    {
        private readonly Dictionary<(string ScriptPath, string StepId), ProfilingData> _records = new();

        /// <summary>
        /// The records in the order their steps first ran.
        /// </summary>
        public IReadOnlyCollection<ProfilingData> Records => _records.Values;

        /// <summary>
        /// Reports one run of a step: its first run creates its record, and every run adds 1 to
        /// CallCount and the elapsed time to TotalMilliseconds.
        /// </summary>
        public ProfilingData ReportRun(string scriptName, string scriptPath, string stepId, string stepTitle, long elapsedMilliseconds)
        {
            if (!_records.TryGetValue((scriptPath, stepId), out var data))
            {
                data = new ProfilingData(scriptName, scriptPath, stepId, stepTitle);
                _records.Add((scriptPath, stepId), data);
            }

            data.CallCount++;
            data.TotalMilliseconds += elapsedMilliseconds;
            return data;
        }
    }
}
