/*
 * Console host that checks Silverlight is available and runs the test named by args[0] (assembly
 * path) and args[1] (cref) through SilverlightTestRunner. The Program instance serves as both
 * listeners, printing each finished summary and each trace line. Ctrl+C calls Abort, and the exit
 * code is 0 only when the run succeeded.
 */
using System;

using SilverlightExecute.TestRunner;
using TestDriven.TestRunner.Framework;

namespace SilverlightExecute.ExampleHost {
    /// <summary>
    /// The host's part: runs one test through the plug-in and prints what arrives. Ctrl+C stops
    /// the run, as the host's stop button does.
    /// </summary>
    public class Program : ITestListener, ITraceListener {
        private static int Main(string[] args) {
            SilverlightTestRunner runner = new SilverlightTestRunner();
            if (!runner.Available) {
                Console.WriteLine("Silverlight is not installed.");
                return 1;
            }

            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) {
                // Cancelling the key press keeps the process alive, so Run can return after Abort
                // and the result line still prints.
                e.Cancel = true;
                runner.Abort();
            };

            Program listener = new Program();
            TestRunResult result = runner.Run(listener, listener, args[0], args[1]);
            Console.WriteLine("Result: " + (result.IsSuccess ? "passed" : "failed"));
            return result.IsSuccess ? 0 : 1;
        }

        public void TestFinished(TestResultSummary summary) {
            Console.WriteLine(summary.Name + ": " + (summary.IsSuccess ? "passed" : "failed") + " " + summary.Message);
        }

        public void WriteLine(string text) {
            Console.WriteLine(text);
        }

        public void WriteLine(string text, string category) {
            Console.WriteLine(category + ": " + text);
        }
    }
}
