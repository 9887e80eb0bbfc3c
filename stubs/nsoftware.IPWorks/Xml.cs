// Stand-in for the IPWorks XML component (nsoftware.IPWorks.Xml), called members only, handing on to
// System.Xml: parse InputData, move to an element with a simple XPath ("/a/b/c", "b[2]"), read its XText.
// A step without a prefix matches the element's local name, whatever its namespace.
using System.Xml;

namespace nsoftware.IPWorks
{
    public class IPWorksXmlException : Exception
    {
        public IPWorksXmlException(string message) : base(message)
        {
        }
    }

    public class Xml
    {
        private XmlDocument document;
        private XmlElement current;
        private string xpath = string.Empty;

        public string InputData { get; set; } = string.Empty;

        public void Parse()
        {
            document = new XmlDocument();
            document.LoadXml(InputData);
            current = document.DocumentElement;
            xpath = "/";
        }

        /// <summary>Setting it moves to the element it names; throws if there is none.</summary>
        public string XPath
        {
            get => xpath;
            set
            {
                if (document == null)
                    throw new IPWorksXmlException("No document parsed.");
                XmlNode node = value.StartsWith('/') ? document : current;
                foreach (string step in value.Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    string name = step;
                    int index = 1;
                    int bracket = step.IndexOf('[');
                    if (bracket > 0 && step.EndsWith(']') && int.TryParse(step.Substring(bracket + 1, step.Length - bracket - 2), out index))
                        name = step.Substring(0, bracket);
                    node = node.ChildNodes.OfType<XmlElement>()
                        .Where(e => name == "*" || (name.Contains(':') ? e.Name == name : e.LocalName == name))
                        .Skip(index - 1).FirstOrDefault()
                        ?? throw new IPWorksXmlException($"XPath '{value}' does not match any element.");
                }
                current = node as XmlElement ?? document.DocumentElement;
                xpath = value;
            }
        }

        /// <summary>The text of the current element.</summary>
        public string XText => current?.InnerText ?? string.Empty;
    }
}
