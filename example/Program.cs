using System;
using Activities.Desktop;
using Activities.Desktop.Core;
using VALVINOR.Engine.Profiling.Helpers;

namespace Example
{
    /// <summary>
    /// Runs a short script on the stand-in desktop that STUB_DESKTOP names (stubs/desktop.xml is a
    /// sample): waits for the combo box, selects its items in each of the four ways, waits until a
    /// window that isn't there is gone, then prints the profiling records.
    /// </summary>
    internal static class Program
    {
        private const string ComboBoxXPath = "//Window[@Name='Order']/ComboBox[@AutomationId='FruitCombo']";

        private static void Main()
        {
            var runner = new ScriptRunner("Example", "example/Program.cs", new ProfilingRecorder());
            var comboBox = (UIElement)new WindowsDesktopProvider().GetElementByXPathAsync(ComboBoxXPath).Result;

            runner.RunStep("1", new WaitWhileUIElement { XPath = ComboBoxXPath, Timeout = 5 }, 0);
            runner.RunStep("2", new SelectItemComboBox { XPath = ComboBoxXPath, ItemIndex = 1 }, 0);
            runner.RunStep("3", new SelectItemComboBox { Element = comboBox, ItemIndex = 2 }, 1);
            runner.RunStep("4", new SelectItemComboBox { XPath = ComboBoxXPath, ItemName = "Apple" }, 2);
            runner.RunStep("5", new SelectItemComboBox { Element = comboBox, ItemName = "Banana" }, 3);
            runner.RunStep("6", new SelectItemComboBox { Element = comboBox, ItemName = "Mango" }, 3);
            runner.RunStep("7", new WaitWhileUIElement { XPath = "//Window[@Name='Progress']", Timeout = 5 }, 1);
            runner.RunStep("2", new SelectItemComboBox { XPath = ComboBoxXPath, ItemIndex = 0 }, 0);

            Console.WriteLine("profiling records:");
            foreach (var data in runner.Recorder.Records)
            {
                Console.WriteLine($"{data.ScriptName} {data.StepId} '{data.StepTitle}': {data.CallCount} run(s), {data.TotalMilliseconds} ms");
            }
        }
    }
}
