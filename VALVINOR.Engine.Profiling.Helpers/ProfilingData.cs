/*
 * Records one script step's identity, fixed when constructed, together with a call count and a
 * total of elapsed milliseconds that only code in the same assembly can create or change.
 */
namespace VALVINOR.Engine.Profiling.Helpers
{
    public class ProfilingData
    {
        public string ScriptName { get; private set; }
        public string ScriptPath { get; private set; }
        public string StepId { get; private set; }
        public string StepTitle { get; private set; }
        /// <summary>
        /// Both counters start at zero; no average is stored, so readers must divide the total by
        /// this count.
        /// </summary>
        public int CallCount { get; internal set; }
        public long TotalMilliseconds { get; internal set; }

        internal ProfilingData(string scriptName, string scriptPath, string stepId, string stepTitle)
        {
            ScriptName = scriptName;
            ScriptPath = scriptPath;
            StepId = stepId;
            StepTitle = stepTitle;
        }
    }
}
