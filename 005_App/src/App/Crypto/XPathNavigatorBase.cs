/*
 * Adds XML navigation to a TransferSession using two XmlDocumentHandle objects. Document parses
 * each delivered response and answers XPath queries. Settings collects the attributes added
 * through the AddSetting helpers. Refresh runs from the constructor and from Reset; it rebuilds
 * Settings, reconfigures Document through ApplyOptions, and clears the scratch buffer.
 * DeliverResponse reconfigures Document again before each parse. The Try and PathExists helpers
 * move the current XPath.
 */
namespace App.Crypto {
    using SharedCore;

    internal abstract class XPathNavigatorBase: TransferSession {

		// Fields

        protected internal XmlDocumentHandle Settings;
        protected internal XmlDocumentHandle Document;
        private TextBuffer scratch = new TextBuffer();
        protected internal bool PreserveWhitespace;

        public XPathNavigatorBase(object owner, object context): base(owner, context) {
            this.Settings = new XmlDocumentHandle(owner, context);
            this.Document = new XmlDocumentHandle(owner, context);
            // Refresh runs while PreserveWhitespace still holds its default false, so ApplyOptions
            // configures Document without whitespace preservation.
            this.Refresh();
            this.PreserveWhitespace = false;
        }

        /// <summary>
        /// Settings is rebuilt before Document is reconfigured. Scratch is cleared last, so
        /// leftovers from ToInt, ToLong or MatchesFilter do not carry over.
        /// </summary>
        protected internal void Refresh() {
            this.ResetSettings();
            this.ApplyOptions();
            this.scratch.Clear();
        }

        public ObjectList GetNodes() {
            return this.Document.GetChildren();
        }

        public int GetChildCount() {
            return this.Document.GetChildCount();
        }

        public string GetElementName() {
            return this.Document.GetElementName();
        }

        public string GetParentPath() {
            return this.Document.GetParentPath();
        }

        public string GetXPath() {
            return this.Document.GetXPath();
        }

        public void SetXPath(string path) {
            this.Document.SetXPath(path);
        }

        public string GetSubTree() {
            return this.Document.GetSubTree();
        }

        public string GetText() {
            return this.Document.GetText();
        }

        public override void Reset() {
            base.Reset();
            this.Refresh();
        }

        /// <summary>
        /// A get on a matched name returns its value. A set on XPath moves the current node, and a
        /// set on XMLPreserveWhitespace stores the flag. Other sets on matched names are ignored
        /// and return an empty string. Unmatched names go to the base class.
        /// </summary>
        protected internal override string ReadConfiguration(ArgumentReader request) {
            if (request.NameIs("XChildCount")) {
                if (request.IsGet()) {
                    return "" + this.GetChildCount();
                }
            } else if (request.NameIs("XChildName")) {
                if (request.IsGet()) {
                    int index = request.GetIndex();
                    // The index must fall between 0 and child count minus 1. With 3 children,
                    // index 3 skips the lookup and the method returns an empty string.
                    if (index >= 0 && index < this.GetChildCount()) {
                        return ((ChildNode)this.GetNodes().Get(index)).GetName();
                    }
                }
            } else if (request.NameIs("XChildXText")) {
                if (request.IsGet()) {
                    int index = request.GetIndex();
                    if (index >= 0 && index < this.GetChildCount()) {
                        return ((ChildNode)this.GetNodes().Get(index)).GetText();
                    }
                }
            } else if (request.NameIs("XElement")) {
                if (request.IsGet()) {
                    return this.GetElementName();
                }
            } else if (request.NameIs("XParent")) {
                if (request.IsGet()) {
                    return this.GetParentPath();
                }
            } else if (request.NameIs("XPath")) {
                if (request.IsGet()) {
                    return this.GetXPath();
                }
                this.SetXPath(request.GetValue());
            } else if (request.NameIs("XSubTree")) {
                if (request.IsGet()) {
                    return this.GetSubTree();
                }
            } else if (request.NameIs("XText")) {
                if (request.IsGet()) {
                    return this.GetText();
                }
            } else if (request.NameIs("XMLPreserveWhitespace")) {
                if (request.IsGet()) {
                    if (!this.PreserveWhitespace) {
                        return "False";
                    }
                    return "True";
                }
                // The flag takes effect only when ApplyOptions next runs, at Refresh or the next
                // DeliverResponse, and not on the document already parsed.
                this.PreserveWhitespace = request.GetBoolValue();
            } else {
                return base.ReadConfiguration(request);
            }
            return "";
        }

        protected internal bool MatchesFilter() {
            // Goes through scratch, so it overwrites whatever ToInt or ToLong left there.
            this.scratch.SetValue(this.GetContentType());
            return this.scratch.Matches(this.XmlMimeType);
        }

        protected internal override void DeliverResponse(TextBuffer response) {
            // ApplyOptions calls Document.Reset before the length check, so Document is reset even
            // when the response is empty and nothing is parsed.
            this.ApplyOptions();
            if (response.Length() == 0) {
                return;
            }
            this.Document.SetInput(response.GetValue());
            this.Document.Parse();
        }

        internal void ResetSettings() {
            this.Settings.Reset();
            // BuildDom is switched on again after every reset of Settings.
            this.Settings.SetBuildDom(true);
        }

        internal void AddSetting(string name, string value) {
            this.Settings.AddAttribute(name, "", value);
        }

        internal void AddSettingIfValid(string name, string value) {
            // Skips the setting when the name or value is null or GetLength reports 0 or less, so
            // no attribute gets an empty name or value.
            if (name == null || this.GetLength(name) <= 0 || value == null || this.GetLength(value) <= 0) {
                return;
            }
            this.AddSetting(name, value);
        }

        internal void AddBoolSetting(string name, bool value) {
            // Writes lowercase "true" or "false", while ReadConfiguration reports "True" or
            // "False".
            this.AddSetting(name, (value ? "true" : "false"));
        }

        internal void AddIntSetting(string name, int value) {
            this.AddSetting(name, "" + value);
        }

        internal void AddLongSetting(string name, long value) {
            this.AddSetting(name, "" + value);
        }

        internal void ApplyOptions() {
            this.Document.Reset();
            this.Document.SetBuildDom(true);
            this.Document.Config("StringProcessingOptions=1");
            if (this.PreserveWhitespace) {
                this.Document.Config("PreserveWhitespace=true");
            } else {
                this.Document.Config("PreserveWhitespace=false");
            }
            this.Document.Config("ResolveXPathOnSet=False");
        }

        /// <summary>
        /// Compares the current node's text with "true" ignoring case, so "TRUE" gives true and "1"
        /// gives false.
        /// </summary>
        internal bool IsTrue() {
            return this.CompareIgnoreCase("true", this.GetText()) == 0;
        }

        internal int ToInt() {
            this.scratch.SetValue(this.GetText());
            return this.scratch.ToInt();
        }

        internal long ToLong() {
            this.scratch.SetValue(this.GetText());
            return this.scratch.ToLong();
        }

        internal bool IsNull() {
            return this.CompareIgnoreCase("null", this.GetText()) == 0;
        }

        internal void AppendPath(string basePath, string relativePath) {
            this.SetXPath(basePath + relativePath);
        }

        internal void SelectIndex(string basePath, int index) {
            this.SelectIndexedPath(basePath, index, "");
        }

        internal void SelectIndexedPath(string basePath, int index, string suffix) {
            // For basePath "/a", index 2 and suffix "/b", the XPath set is "/a/[2]/b".
            this.SetXPath(basePath + "/[" + index + "]" + suffix);
        }

        internal bool Exists(string path) {
            return this.Document.XPathExists(path);
        }

        internal bool ExistsAt(string basePath, string relativePath) {
            return this.Exists(basePath + relativePath);
        }

        internal bool TryReadValues(string path, string attributeName, TextBuffer result) {
            // The saved path is restored only after a successful move. When the path is missing,
            // the method returns false straight away.
            string previousPath = this.Document.GetXPath();
            if (!this.PathExists(path)) {
                return false;
            }
            result.SetValue(this.Document.GetAttribute(attributeName));
            this.Document.SetXPath(previousPath);
            // Returns false when the attribute text has length 0, even though the path existed.
            return result.Length() > 0;
        }

        internal bool TryReadText(string path, TextBuffer result) {
            string previousPath = this.Document.GetXPath();
            if (!this.PathExists(path)) {
                return false;
            }
            result.SetValue(this.Document.GetText());
            this.Document.SetXPath(previousPath);
            // Unlike TryReadValues, this returns true even when the node's text is empty.
            return true;
        }

        internal bool PathExists(string path) {
            // Uses TrySetXPath, so a successful check also moves the current node to path. Callers
            // that need the old position must save it first, as the Try methods do.
            return this.Document.TrySetXPath(path);
        }

        internal bool PathExistsAt(string basePath, string relativePath) {
            return this.PathExists(basePath + relativePath);
        }

        internal bool PathExistsIndexed(string basePath, int index, string suffix) {
            return this.PathExists(basePath + "/[" + index + "]" + suffix);
        }
    }
}
