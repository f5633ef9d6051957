// Stand-in for the test-runner host's framework assembly (the host program that loads
// ITestRunner plug-ins can't be had here): only the members that this project uses.
namespace TestDriven.TestRunner.Framework {
    public interface ITestRunner {
        TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath);
        void Abort();
    }

    public interface IDynamicTestRunner {
        bool Available { get; }
    }

    public interface ITestListener {
        void TestFinished(TestResultSummary summary);
    }

    public interface ITraceListener {
        void WriteLine(string text);
        void WriteLine(string text, string category);
    }

    public class TestRunResult {
        public bool IsExecuted { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsFailure { get; set; }
        public string TestRunner { get; set; }
        public int TotalTests { get; set; }
    }

    public class TestResultSummary {
        public string Name { get; set; }
        public bool IsExecuted { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsFailure { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }
}
