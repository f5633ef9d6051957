using System;
using System.Threading;

namespace SilverlightExecute.TestRunner.Tests {
    /// <summary>
    /// Plain methods that the runs execute inside the page.
    /// </summary>
    public class Samples {
        public void Pass() {
            Console.WriteLine("Pass ran");
        }

        public static void Throw() {
            throw new InvalidOperationException("a & b = c");
        }

        public void Block() {
            Console.WriteLine("Block ran");
            Thread.Sleep(60000);
        }
    }
}
