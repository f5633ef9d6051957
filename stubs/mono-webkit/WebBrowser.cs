// Stand-in browser engine for Mono's WebBrowser control (a renderer that can't be had here), chosen
// by MONO_BROWSER_ENGINE=webkit: it draws nothing, runs the page's scripts with Jint, and makes a
// Silverlight stand-in of each plug-in <object> that a script writes into an element.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Browser;
using Jint;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit {
    public class WebBrowser : IWebBrowser, INavigation, IDocument {
        public bool Load(IntPtr handle, int width, int height) { return true; }

        /// <summary>
        /// Runs the page's scripts in order; "document" in them is this browser. LoadFinished is
        /// posted to the message loop, as the caller subscribes to it after Go returns.
        /// </summary>
        public void Go(string url) {
            folder = Path.GetDirectoryName(url);
            string html = File.ReadAllText(url);
            // Elements come only from id="..." attributes found by regex in the raw text, each an
            // empty Element. A browser builds its elements by parsing the whole document.
            foreach (Match id in Regex.Matches(html, "id=\"([^\"]*)\"")) {
                elements[id.Groups[1].Value] = new Element(this);
            }

            engine = new Engine();
            engine.SetValue("document", this);
            // Every script tag runs in document order in one Jint engine, and a src script is read
            // as a file beside the page, where a browser fetches it by URL.
            foreach (Match script in Regex.Matches(html, "<script([^>]*)>(.*?)</script>", RegexOptions.Singleline)) {
                Match src = Regex.Match(script.Groups[1].Value, "src=\"([^\"]*)\"");
                engine.Execute(src.Success ? File.ReadAllText(Path.Combine(folder, src.Groups[1].Value)) : script.Groups[2].Value);
            }

            SynchronizationContext.Current.Post(delegate { LoadFinished(this, new LoadFinishedEventArgs(url)); }, null);
        }

        public object GetElementById(string id) {
            object element;
            elements.TryGetValue(id, out element);
            return element;
        }

        public string InvokeScript(string script) {
            return engine.Execute(script).GetCompletionValue().ToString();
        }

        internal void addPlugins(string markup) {
            foreach (Match plugin in Regex.Matches(markup, "<object id=\"([^\"]*)\".*?<param name=\"source\" value=\"([^\"]*)\"", RegexOptions.Singleline)) {
                elements[plugin.Groups[1].Value] = new WebApplication(Path.Combine(folder, plugin.Groups[2].Value));
            }
        }

        public event LoadFinishedEventHandler LoadFinished;

        // Members that the control calls or may call, doing nothing.
        public INavigation Navigation => this;
        public IDocument Document => this;
        public bool Initialized => true;
        public IWindow Window => null;
        public bool Offline { get; set; }
        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void Render(byte[] data) { }
        public void Render(string html) { }
        public void Render(string html, string uri, string contentType) { }
        public void ExecuteScript(string script) { }
        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp, Click, DoubleClick, MouseOver, OnFocus, OnBlur;
        public event EventHandler Focus, LoadStopped;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;

        public bool CanGoBack => false;
        public bool CanGoForward => false;
        public int HistoryCount => 0;
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public void Home() { }
        public void Reload() { }
        public void Reload(ReloadOption option) { }
        public void Stop() { }
        public void Go(int index) { }
        public void Go(int index, bool relative) { }
        public void Go(string url, LoadFlags flags) { Go(url); }

        public IElement Active => null;
        public string ActiveLinkColor { get; set; }
        public IElementCollection Anchors => null;
        public IElementCollection Applets => null;
        public string Background { get; set; }
        public string BackColor { get; set; }
        public IElement Body => null;
        public string Charset { get; set; }
        public string Cookie { get; set; }
        public IElement DocumentElement => null;
        public IDocumentType DocType => null;
        public string Domain => null;
        public string ForeColor { get; set; }
        public IElementCollection Forms => null;
        public IElementCollection Images => null;
        public IDOMImplementation Implementation => null;
        public string LinkColor { get; set; }
        public IElementCollection Links => null;
        public IStylesheetList Stylesheets => null;
        public string Title { get; set; }
        public string Url => null;
        public string VisitedLinkColor { get; set; }
        public IAttribute CreateAttribute(string name) { return null; }
        public IElement CreateElement(string tagName) { return null; }
        /// <summary>
        /// Callers through IDocument get null for every id. Only the public GetElementById, which
        /// scripts reach as document, finds elements.
        /// </summary>
        IElement IDocument.GetElementById(string id) { return null; }
        public IElement GetElement(int x, int y) { return null; }
        public IElementCollection GetElementsByTagName(string name) { return null; }
        public void Write(string text) { }

        public IAttributeCollection Attributes => null;
        public INodeList ChildNodes => null;
        public INode FirstChild => null;
        public INode LastChild => null;
        public string LocalName => null;
        public INode Next => null;
        public IDocument Owner => null;
        public INode Parent => null;
        public INode Previous => null;
        public NodeType Type => NodeType.Document;
        public string Value { get; set; }
        public IntPtr AccessibleObject => IntPtr.Zero;
        public INode InsertBefore(INode child, INode refChild) { return null; }
        public INode ReplaceChild(INode child, INode oldChild) { return null; }
        public INode RemoveChild(INode child) { return null; }
        public INode AppendChild(INode child) { return null; }
        public void FireEvent(string name) { }
        public void AttachEventHandler(string name, EventHandler handler) { }
        public void DetachEventHandler(string name, EventHandler handler) { }
        public void AttachEventHandler(string name, Delegate handler) { }
        public void DetachEventHandler(string name, Delegate handler) { }

        private string folder;
        private Engine engine;
        private Dictionary<string, object> elements = new Dictionary<string, object>();
    }

    /// <summary>
    /// An element of the page; the plug-ins in markup written to its innerHTML become elements too.
    /// </summary>
    public class Element {
        internal Element(WebBrowser browser) {
            this.browser = browser;
        }

        public string InnerHTML {
            get { return innerHTML; }
            set {
                innerHTML = value;
                browser.addPlugins(value);
            }
        }

        private WebBrowser browser;
        private string innerHTML;
    }
}
