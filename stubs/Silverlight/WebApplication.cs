// Stand-in for the Silverlight plug-in (a host that can't be had here): the browser stand-in makes
// a WebApplication of each <object> whose source is a XAML file; it creates the XAML's x:Class, and
// the objects that class registers are the plug-in's Content for the page script.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace System.Windows.Browser {
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public class ScriptableAttribute : Attribute {
    }

    public class WebApplication {
        public WebApplication(string xamlFile) {
            string folder = Path.GetDirectoryName(xamlFile);
            // Assemblies loaded by name come from beside the page, as Silverlight fetches them.
            AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs e) {
                string file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            Match xClass = Regex.Match(File.ReadAllText(xamlFile), "x:Class=\"([^;\"]*);assembly=([^\"]*)\"");
            Current = this;
            Assembly.LoadFrom(Path.Combine(folder, xClass.Groups[2].Value)).CreateInstance(xClass.Groups[1].Value);
        }

        public static WebApplication Current { get; private set; }

        public Dictionary<string, object> Content { get; } = new Dictionary<string, object>();

        public void RegisterScriptableObject(string scriptKey, object instance) {
            Content[scriptKey] = instance;
        }
    }
}
