/*
 * Turns a TestResultSummary into one line of text and back, so results can cross a line-based
 * stream such as the error stream ErrorReader reads. ToLine writes a fixed prefix and then
 * name=value pairs joined by '&'. Name and the three flags are always written, while Message and
 * StackTrace appear only when non-null and are escaped. FromLine returns null for any line without
 * the prefix, reads known names and ignores unknown ones.
 */
using System;

using TestDriven.TestRunner.Framework;

namespace SilverlightExecute.TestRunner {
    public class TestResultSummaryUtilities {
        private const string prefix = "TestResultSummary?";

        /// <summary>
        /// Example: Name "A" passing gives
        /// "TestResultSummary?Name=A&amp;IsSuccess=True&amp;IsFailure=False&amp;IsExecuted=True",
        /// since bool prints as True or False.
        /// </summary>
        public static string ToLine(TestResultSummary testResultSummary) {
            string line = prefix + "Name=" + testResultSummary.Name 
                                 + "&IsSuccess=" + testResultSummary.IsSuccess
                                 + "&IsFailure=" + testResultSummary.IsFailure
                                 + "&IsExecuted=" + testResultSummary.IsExecuted;

            if (testResultSummary.Message != null) {
                line = line + "&Message=" + escapeValue(testResultSummary.Message);
            }
            if (testResultSummary.StackTrace != null) {
                line = line + "&StackTrace=" + escapeValue(testResultSummary.StackTrace);
            }

            return line;
        }

        public static TestResultSummary FromLine(string line) {
            if (!line.StartsWith(prefix)) {
                return null;
            }

            TestResultSummary testResultSummary = new TestResultSummary();

            // Only the text after the prefix holds pairs.
            string body = line.Substring(prefix.Length);

            // Message and StackTrace carry '&' and '=' escaped. A pair lacking '=' makes items[1] throw.
            string[] nameValuePairs = body.Split("&".ToCharArray());
            foreach(string nameValuePair in nameValuePairs) {
                string[] items = nameValuePair.Split("=".ToCharArray());

                string name = items[0];
                string value = items[1];

                switch(name) {
                    case "Name":
                        testResultSummary.Name = value;
                        break;
                    case "IsExecuted":
                        // bool.Parse accepts "True" or "False" in any case and throws
                        // FormatException on anything else.
                        testResultSummary.IsExecuted = bool.Parse(value);
                        break;
                    case "IsSuccess":
                        testResultSummary.IsSuccess = bool.Parse(value);
                        break;
                    case "IsFailure":
                        testResultSummary.IsFailure = bool.Parse(value);
                        break;
                    case "Message":
                        testResultSummary.Message = unescapeValue(value);
                        break;
                    case "StackTrace":
                        testResultSummary.StackTrace = unescapeValue(value);
                        break;
                }
            }

            return testResultSummary;
        }

        private static string escapeValue(string str) {
            // The markers keep multi-line text on one line and '&' and '=' out of the pairs. Text
            // that already contains a marker comes back as what it stands for.
            return str.Replace("\r", "<<<Return>>>").Replace("\n", "<<<NewLine>>>").Replace("&", "<<<And>>>").Replace("=", "<<<Equals>>>");
        }

        /// <summary>
        /// Reverses escapeValue marker by marker, for example
        /// "x&lt;&lt;&lt;Return&gt;&gt;&gt;&lt;&lt;&lt;NewLine&gt;&gt;&gt;y" becomes "x\r\ny" and
        /// "a&lt;&lt;&lt;Equals&gt;&gt;&gt;b" becomes "a=b".
        /// </summary>
        private static string unescapeValue(string value) {
            return value.Replace("<<<Equals>>>", "=").Replace("<<<And>>>", "&").Replace("<<<NewLine>>>", "\n").Replace("<<<Return>>>", "\r");
        }
    }
}
