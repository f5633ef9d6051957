using System;
using System.Reflection;
using System.Windows.Browser;

using SilverlightExecute.TestRunner;
using TestDriven.TestRunner.Framework;

namespace SilverlightExecute.Proxy {
    /// <summary>
    /// The Silverlight side, created from Page.xaml: runs the test that the page script names and
    /// writes its summary to stderr.
    /// </summary>
    public class Page {
        public Page() {
            WebApplication.Current.RegisterScriptableObject("Proxy", this);
        }

        /// <summary>
        /// Runs the public parameterless method named by an "M:Namespace.Type.Method" cref, static
        /// or on a new instance. Returns 0 when it ran without throwing, else 1.
        /// </summary>
        [Scriptable]
        public int Execute(string assemblyName, string cref) {
            TestResultSummary testResultSummary = new TestResultSummary();
            testResultSummary.Name = cref;
            testResultSummary.IsExecuted = true;
            try {
                run(assemblyName, cref);
                testResultSummary.IsSuccess = true;
            }
            catch (Exception exception) {
                if (exception is TargetInvocationException) exception = exception.InnerException;
                testResultSummary.IsFailure = true;
                testResultSummary.Message = exception.Message;
                testResultSummary.StackTrace = exception.StackTrace;
            }

            Console.Error.WriteLine(TestResultSummaryUtilities.ToLine(testResultSummary));
            return testResultSummary.IsSuccess ? 0 : 1;
        }

        private void run(string assemblyName, string cref) {
            string name = cref.Substring(cref.IndexOf(':') + 1);
            int dot = name.LastIndexOf('.');
            Type type = Assembly.Load(assemblyName).GetType(name.Substring(0, dot), true);
            MethodInfo method = type.GetMethod(name.Substring(dot + 1), Type.EmptyTypes);
            if (method == null) {
                throw new MissingMethodException(type.FullName, name.Substring(dot + 1));
            }
            method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), null);
        }
    }
}
