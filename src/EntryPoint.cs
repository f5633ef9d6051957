/*
 * Runs one test by its cref inside a browser-hosted page and returns the page's answer as the
 * process exit code. Main checks the two arguments and hands them to SilverlightExecutor. Execute
 * copies four embedded resources next to the assembly and loads the copied HTML page in a WinForms
 * WebBrowser. It then blocks in a message loop until the DocumentCompleted handler calls the
 * script function TestInvoke with the assembly's full name and the cref, stores the parsed result
 * and ends the loop. Dispose deletes the files Execute created. Exit codes are 1 for bad input, -3
 * for any exception, otherwise the script's value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SilverlightExecute.TestRunner {
    public class EntryPoint {
        /// <summary>
        /// WebBrowser hosts an ActiveX control, which must run on a single-threaded apartment
        /// thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args) {
            try {
                if (args.Length < 2) {
                    Console.WriteLine("Please specify a .NET assembly and cref.");
                    return 1;
                }

                string assemblyFile = args[0];
                string cref = args[1];

                // The using block makes Dispose delete the copied files even when Execute throws;
                // that exception then reaches the catch below and becomes -3.
                using (SilverlightExecutor executor = new SilverlightExecutor(assemblyFile, cref)) {
                    return executor.Execute();
                }
            }
            catch (Exception exception) {
                Trace.WriteLine(exception);
                return -3;
            }
        }
    }

    internal class ResourceUtilities {
        internal static string ReadAllText(Type type, string resourceName) {
            // This overload prefixes the name with the type's namespace, so "Page.xaml" is looked
            // up as "SilverlightExecute.TestRunner.Page.xaml".
            Stream stream = type.Assembly.GetManifestResourceStream(type, resourceName);
            using (StreamReader sr = new StreamReader(stream)) {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Streams the resource to disk in 1024-byte chunks; FileMode.Create overwrites any
        /// existing file at path.
        /// </summary>
        internal static void Copy(Type type, string resourceName, string path) {
            byte[] buffer = new Byte[1024];

            using (Stream stream = type.Assembly.GetManifestResourceStream(type, resourceName))
            using(FileStream fs = new FileStream(path, FileMode.Create)) {
                while (true) {
                    int bytes = stream.Read(buffer, 0, buffer.Length);
                    // Read returns 0 only at the end of the stream.
                    if (bytes == 0) break;

                    fs.Write(buffer, 0, bytes);
                }
            }
        }
    }

    internal class SilverlightExecutor : IDisposable {
        public SilverlightExecutor(string assemblyFile, string cref) {
            // Resolved once against the current directory so that later directory lookups and
            // copies use an absolute path.
            this.assemblyFile = Path.GetFullPath(assemblyFile);
            this.cref = cref;
        }

        public int Execute() {
            if (!File.Exists(assemblyFile)) {
                Console.WriteLine("Couldn't find file '" + assemblyFile + "'");
                return 1;
            }

            // An .exe input also gets a .dll copy beside it, for example Tests.exe gives
            // Tests.dll. An old copy is deleted first because File.Copy without overwrite throws
            // when the target exists.
            if (assemblyFile.ToLower().EndsWith(".exe")) {
                dllCopyFile = Path.ChangeExtension(assemblyFile, "dll");

                if (File.Exists(dllCopyFile)) {
                    File.Delete(dllCopyFile);
                }

                File.Copy(assemblyFile, dllCopyFile);
            }

            try {
                // Reads the assembly's identity without loading it; a non-.NET file throws here
                // and yields exit code 1.
                assemblyName = AssemblyName.GetAssemblyName(assemblyFile);
            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
                return 1;
            }

            string directory = Path.GetDirectoryName(assemblyFile);

            string proxyResource = "SilverlightExecute.Proxy.dll";
            proxyFile = Path.Combine(directory, proxyResource);
            // All four resources land in the assembly's directory, replacing files of the same
            // names, and Dispose deletes them afterwards.
            ResourceUtilities.Copy(GetType(), proxyResource, proxyFile);

            string pageResource = "Page.xaml";
            pageFile = Path.Combine(directory, pageResource);
            ResourceUtilities.Copy(GetType(), pageResource, pageFile);

            string htmlResource = "Default.html";
            htmlFile = Path.Combine(directory, htmlResource);
            ResourceUtilities.Copy(GetType(), htmlResource, htmlFile);

            string scriptResource = "Silverlight.js";
            scriptFile = Path.Combine(directory, scriptResource);
            ResourceUtilities.Copy(GetType(), scriptResource, scriptFile);

            using(WebBrowser browser = new WebBrowser()) {
                browser.Navigate(htmlFile);
                browser.DocumentCompleted += documentCompleted;
                // Application.Run without a form pumps messages until Application.Exit; the
                // navigation's events arrive through this loop.
                Application.Run();
            }

            // Stays 0 unless documentCompleted assigned it.
            return exitCode;
        }

        void documentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            try {
                WebBrowser browser = (WebBrowser) sender;
                // Whatever TestInvoke returns is turned into text and parsed; a script returning 0
                // gives "0" and exit code 0, while a null or non-numeric result throws and becomes
                // -3.
                exitCode = int.Parse(browser.Document.InvokeScript("TestInvoke", new object[] { assemblyName.ToString(), cref }).ToString());
            }
            catch (Exception exception) {
                Trace.WriteLine(exception);
                exitCode = -3;
            }

            // Ends the message loop so Execute can return exitCode.
            Application.Exit();
        }

        /// <summary>
        /// Null entries are skipped because Execute can return before assigning paths, and
        /// dllCopyFile is set only for .exe inputs.
        /// </summary>
        public void Dispose() {
            string[] filenames = new String[] { 
                dllCopyFile, proxyFile, pageFile, htmlFile, scriptFile 
            };

            foreach(string filename in filenames) {
                if (filename != null && File.Exists(filename)) {
                    File.Delete(filename);
                }
            }
        }

        private string assemblyFile;
        private string cref;

        private int exitCode;

        private string dllCopyFile;
        private string proxyFile;
        private string pageFile;
        private string htmlFile;
        private string scriptFile;
        private AssemblyName assemblyName;
    }
}
