using Microsoft.Win32;
using Xunit;

namespace SilverlightExecute.TestRunner.Tests {
    public class SilverlightTestRunnerTests {
        [Fact]
        public void AvailableFollowsTheClsidKey() {
            SilverlightTestRunner runner = new SilverlightTestRunner();
            bool installed = runner.Available;
            string key = @"SOFTWARE\Classes\CLSID\{32C73088-76AE-40F7-AC40-81F62CB2C1DA}\InprocServer32";
            try {
                Registry.LocalMachine.CreateSubKey(key).Close();
                Assert.True(runner.Available);
                Registry.LocalMachine.DeleteSubKey(key);
                Assert.False(runner.Available);
            }
            finally {
                if (installed) Registry.LocalMachine.CreateSubKey(key).Close();
            }
        }
    }
}
