/*
 * Drives SilverlightTestRunner in process, with the test class itself as both listeners. Finished
 * summaries and trace lines go into lists, and the first trace also sets an event. xUnit makes a
 * new instance per test, so the lists start empty each time. The tests cover a pass, a throw, an
 * abort of a blocking method, and Available following a registry key.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using TestDriven.TestRunner.Framework;
using Xunit;

namespace SilverlightExecute.TestRunner.Tests {
    public class SilverlightTestRunnerTests : ITestListener, ITraceListener {
        [Fact]
        public void RunReportsPassingMethod() {
            TestRunResult result = runner.Run(this, this, EntryPointTests.sample, "M:SilverlightExecute.TestRunner.Tests.Samples.Pass");
            Assert.True(result.IsSuccess);
            Assert.False(result.IsFailure);
            Assert.True(summaries[0].IsSuccess);
            // The sample's console output comes back as the only trace line.
            Assert.Equal(new string[] { "Pass ran" }, traces);
        }

        [Fact]
        public void RunReportsThrowingMethod() {
            TestRunResult result = runner.Run(this, this, EntryPointTests.sample, "M:SilverlightExecute.TestRunner.Tests.Samples.Throw");
            Assert.False(result.IsSuccess);
            Assert.True(result.IsFailure);
            Assert.Equal("M:SilverlightExecute.TestRunner.Tests.Samples.Throw", summaries[0].Name);
            Assert.Equal("a & b = c", summaries[0].Message);
        }

        [Fact]
        public void AbortEndsTheRunInProgress() {
            TestRunResult result = null;
            // Run blocks, so it goes on another thread and this thread can call Abort.
            Thread run = new Thread(delegate() {
                result = runner.Run(this, this, EntryPointTests.sample, "M:SilverlightExecute.TestRunner.Tests.Samples.Block");
            });
            run.Start();
            // The first trace, Block's own line, shows the method is running before Abort.
            Assert.True(traced.WaitOne(30000));
            runner.Abort();
            // The sample blocks for a minute.
            Assert.True(run.Join(10000));
            Assert.True(result.IsFailure);
            Assert.Empty(summaries);
        }

        [Fact]
        public void AvailableFollowsTheClsidKey() {
            bool installed = runner.Available;
            string key = @"SOFTWARE\Classes\CLSID\{32C73088-76AE-40F7-AC40-81F62CB2C1DA}\InprocServer32";
            try {
                // Writing under HKEY_LOCAL_MACHINE needs administrator rights, so this test fails
                // without them.
                Registry.LocalMachine.CreateSubKey(key).Close();
                Assert.True(runner.Available);
                Registry.LocalMachine.DeleteSubKey(key);
                Assert.False(runner.Available);
            }
            finally {
                // The key is put back only if it was there at the start. Otherwise the delete
                // above has already left things as they were.
                if (installed) Registry.LocalMachine.CreateSubKey(key).Close();
            }
        }

        public void TestFinished(TestResultSummary summary) {
            summaries.Add(summary);
        }

        public void WriteLine(string text) {
            traces.Add(text);
            traced.Set();
        }

        public void WriteLine(string text, string category) { }

        private SilverlightTestRunner runner = new SilverlightTestRunner();
        private List<TestResultSummary> summaries = new List<TestResultSummary>();
        private List<string> traces = new List<string>();
        private ManualResetEvent traced = new ManualResetEvent(false);
    }
}
