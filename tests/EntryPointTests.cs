/*
 * Runs the built EntryPoint program as a child process on the sample assembly and checks its exit
 * code, its stdout lines and the summary line on stderr. One run passes, one throws, one gives a
 * cref that breaks the page script, and one covers bad arguments. The run helper captures both
 * streams and waits for exit before returning the code.
 */
using System;
using System.Diagnostics;
using System.IO;
using TestDriven.TestRunner.Framework;
using Xunit;

// Every run places its files beside the sample assembly, so runs must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SilverlightExecute.TestRunner.Tests {
    public class EntryPointTests {
        [Fact]
        public void PassingMethodExitsZeroAndRemovesPlacedFiles() {
            string output, error;
            Assert.Equal(0, run(sample + " M:SilverlightExecute.TestRunner.Tests.Samples.Pass", out output, out error));
            Assert.Contains("Pass ran", output);
            // After a successful run, none of the four files placed beside the sample assembly may
            // remain.
            foreach (string file in new string[] { "SilverlightExecute.Proxy.dll", "Page.xaml", "Default.html", "Silverlight.js" }) {
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(sample), file)), file);
            }
        }

        [Fact]
        public void ThrowingMethodExitsOneWithItsMessage() {
            string output, error;
            Assert.Equal(1, run(sample + " M:SilverlightExecute.TestRunner.Tests.Samples.Throw", out output, out error));
            // Stderr must hold nothing but the summary line that Page.Execute writes with ToLine,
            // so FromLine can read it back after Trim.
            TestResultSummary summary = TestResultSummaryUtilities.FromLine(error.Trim());
            Assert.True(summary.IsFailure);
            Assert.Equal("a & b = c", summary.Message);
        }

        [Fact]
        public void FailingPageScriptExitsNonzero() {
            string output, error;
            // The apostrophe ends the string that the browser evaluates, so the script throws.
            Assert.NotEqual(0, run(sample + " \"M:T.M'\"", out output, out error));
        }

        [Fact]
        public void BadArgumentsExitOneWithTheirMessage() {
            string output, error;
            Assert.Equal(1, run("", out output, out error));
            Assert.Equal("Please specify a .NET assembly and cref.", output.Trim());

            // A path in the temp folder that the test does not create, which the program must name
            // in its message.
            string missing = Path.Combine(Path.GetTempPath(), "missing.dll");
            Assert.Equal(1, run(missing + " M:T.M", out output, out error));
            Assert.Equal("Couldn't find file '" + missing + "'", output.Trim());

            string text = Path.Combine(Path.GetTempPath(), "text.dll");
            // A file with a .dll name but text content, so loading it as an assembly fails.
            File.WriteAllText(text, "no assembly");
            Assert.Equal(1, run(text + " M:T.M", out output, out error));
            Assert.Equal("Invalid Image", output.Trim());
        }

        private static int run(string arguments, out string output, out string error) {
            ProcessStartInfo startInfo = new ProcessStartInfo(localPath(typeof(EntryPoint)), arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            using (Process process = Process.Start(startInfo)) {
                error = process.StandardError.ReadToEndAsync().Result;
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // The test runner runs shadow copies; CodeBase is where the built files lie.
        internal static string localPath(Type type) {
            return new Uri(type.Assembly.CodeBase).LocalPath;
        }

        /// <summary>
        /// Path of the assembly that holds Samples, which is where the runs load their crefs from.
        /// </summary>
        internal static string sample = localPath(typeof(Samples));
    }
}
