/*
 * Checks that ProfilingRecorder keeps one record per step, adding up its runs.
 */
using System.Linq;
using VALVINOR.Engine.Profiling.Helpers;
using Xunit;

namespace Tests
{
    public class ProfilingRecorderTests
    {
        [Fact]
        public void EachStepKeepsItsCountAndTotal()
        {
            var recorder = new ProfilingRecorder();

            recorder.ReportRun("Main", "scripts/main.json", "1", "Select item", 40);
            recorder.ReportRun("Main", "scripts/main.json", "2", "Wait", 5);
            // Step 1 runs twice, so its record has a count of 2 and a total of 40 + 60 = 100 ms,
            // and two records cover the three reports.
            recorder.ReportRun("Main", "scripts/main.json", "1", "Select item", 60);

            var first = recorder.Records.Single(r => r.StepId == "1");
            var second = recorder.Records.Single(r => r.StepId == "2");
            Assert.Equal(2, recorder.Records.Count);
            Assert.Equal((2, 100L, "Select item"), (first.CallCount, first.TotalMilliseconds, first.StepTitle));
            Assert.Equal((1, 5L, "Main"), (second.CallCount, second.TotalMilliseconds, second.ScriptName));
        }
    }
}
