/*
 * Runs a test in a separate process and reports the outcome to the test framework's listeners. Run
 * starts the program file this class's assembly was loaded from, passing the assembly path and
 * test path as the two arguments EntryPoint.Main reads. Two reader threads drain the child's
 * output, sending standard output to the trace listener. Error-stream lines that parse as result
 * summaries go to the test listener, and all others are traced as errors. Once the process ends,
 * its exit code becomes a pass or fail result. Available checks one registry key, and Abort kills
 * the process started by the latest Run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

using TestDriven.TestRunner.Framework;

namespace SilverlightExecute.TestRunner {
    public class SilverlightTestRunner : ITestRunner, IDynamicTestRunner {
        public void Abort() {
            process.Kill();
        }

        public TestRunResult Run(ITestListener testListener, 
                                 ITraceListener traceListener, 
                                 string assemblyPath, string testPath) {
            DateTime startTime = DateTime.Now;

            // CodeBase is a file URI; LocalPath turns it into a plain file path.
            string exe = new Uri(GetType().Assembly.CodeBase).LocalPath;
            ProcessStartInfo startInfo = new ProcessStartInfo(exe);

            // Redirecting the standard streams requires UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            // Each path is wrapped in quotes so that spaces inside it keep it a single argument.
            startInfo.Arguments = "\"" + assemblyPath + "\" \"" + testPath + "\"";

            process = Process.Start(startInfo);

            // Each stream is read on its own thread, so the child never blocks on a full pipe
            // buffer while this side waits on the other stream.
            OutputReader outputReader = new OutputReader(process.StandardOutput, traceListener);
            outputReader.Start();

            ErrorReader errorReader = new ErrorReader(process.StandardError, testListener, traceListener);
            errorReader.Start();

            // Both readers are joined before WaitForExit, so every output line reaches the
            // listeners before the result is built.
            outputReader.Join();
            errorReader.Join();

            process.WaitForExit();

            long exitCode = process.ExitCode;
            TestRunResult testRunResult = new TestRunResult();
            testRunResult.IsExecuted = true;
            // Only 0 counts as success; EntryPoint's 1 and -3 and any nonzero script value are
            // failures.
            if (exitCode == 0) {
                testRunResult.IsSuccess = true;
                testRunResult.IsFailure = false;
            }
            else {
                testRunResult.IsSuccess = false;
                testRunResult.IsFailure = true;
            }

            testRunResult.TestRunner = GetType().FullName;
            // Fixed at 1, however many summaries arrived on the error stream.
            testRunResult.TotalTests = 1;
            
            return testRunResult;
        }

        private class OutputReader {
            public OutputReader(StreamReader streamReader, ITraceListener traceListener) {
                this.streamReader = streamReader;
                this.traceListener = traceListener;
                thread = new Thread(run);
            }

            public void Start() {
                thread.Start();
            }

            public void Join() {
                thread.Join();
            }

            /// <summary>
            /// ReadLine returns null once the child closes its output, which ends the thread.
            /// </summary>
            private void run() {
                while(true) {
                    string line = streamReader.ReadLine();
                    if (line == null) return;

                    traceListener.WriteLine(line);
                }
            }

            private StreamReader streamReader;
            private ITraceListener traceListener;
            private Thread thread;
        }

        private class ErrorReader {
            public ErrorReader(StreamReader streamReader, ITestListener testListener, ITraceListener traceListener) {
                this.streamReader = streamReader;
                this.testListener = testListener;
                this.traceListener = traceListener;
                thread = new Thread(run);
            }

            public void Start() {
                thread.Start();
            }

            public void Join() {
                thread.Join();
            }

            private void run() {
                while(true) {
                    string line = streamReader.ReadLine();
                    if (line == null) return;
                    // FromLine returns null for lines without its prefix, so those lines are
                    // traced under the "Error" category instead.
                    TestResultSummary testResultSummary = TestResultSummaryUtilities.FromLine(line);
                    if (testResultSummary != null) {
                        testListener.TestFinished(testResultSummary);
                    }
                    else {
                        traceListener.WriteLine(line, "Error");
                    }
                }
            }

            private StreamReader streamReader;
            private ITestListener testListener;
            private ITraceListener traceListener;
            private Thread thread;
        }

        /// <summary>
        /// True only when the key under HKEY_LOCAL_MACHINE opens; OpenSubKey returns null for a
        /// missing key, and a using block accepts null.
        /// </summary>
        public bool Available {
            get {
                string registryKey = @"SOFTWARE\Classes\CLSID\" +
                                    @"{32C73088-76AE-40F7-AC40-81F62CB2C1DA}\" +
                                    @"InprocServer32";
                using(RegistryKey registry = Registry.LocalMachine.OpenSubKey(registryKey)) {
                    return registry != null;
                }
            }
        }

        private Process process;
    }
}
