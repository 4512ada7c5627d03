// Stands in for Office's custom XML parts (Microsoft.Office.Core: CustomXMLParts, CustomXMLPart,
// CustomXMLPrefixMappings, CustomXMLNode) over System.Xml. As in Office, a namespace the XML
// declares without a prefix gets one ("ns0", "ns1", ...) for use in XPath.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace Microsoft.Office.Core
{
    public class CustomXMLParts : IEnumerable
    {
        private readonly List<CustomXMLPart> list = new List<CustomXMLPart>();

        public int Count => list.Count;

        /// <summary>Adds a part holding the XML text (SchemaCollection is not modelled).</summary>
        public CustomXMLPart Add([Optional] object XML, [Optional] object SchemaCollection)
        {
            var part = new CustomXMLPart((string)XML);
            list.Add(part);
            return part;
        }

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class CustomXMLPart
    {
        private readonly XmlDocument document = new XmlDocument();

        internal CustomXMLPart(string xml)
        {
            document.LoadXml(xml);
            NamespaceManager = new CustomXMLPrefixMappings(document.NameTable);
            NamespaceManager.Map(document.DocumentElement);
        }

        /// <summary>The namespace of the root element.</summary>
        public string NamespaceURI => document.DocumentElement.NamespaceURI;

        public CustomXMLPrefixMappings NamespaceManager { get; }

        /// <summary>The part's XML text.</summary>
        public string XML => document.OuterXml;

        /// <summary>The first node the XPath (with the part's prefixes) selects, or null.</summary>
        public CustomXMLNode SelectSingleNode(string XPath)
        {
            XmlNode node = document.SelectSingleNode(XPath, NamespaceManager.Manager);
            return node == null ? null : new CustomXMLNode(this, node);
        }
    }

    public class CustomXMLPrefixMappings
    {
        internal readonly XmlNamespaceManager Manager;
        private int generated;

        internal CustomXMLPrefixMappings(XmlNameTable names)
        {
            Manager = new XmlNamespaceManager(names);
        }

        public string LookupPrefix(string NamespaceURI) => Manager.LookupPrefix(NamespaceURI);

        /// <summary>Gives every namespace used under the node a prefix, its own or the next "nsN".</summary>
        internal void Map(XmlNode node)
        {
            foreach (XmlNode n in node.SelectNodes("descendant-or-self::* | descendant-or-self::*/@*"))
            {
                if (n.NamespaceURI.Length > 0 && n.Prefix != "xmlns" && n.Name != "xmlns" && Manager.LookupPrefix(n.NamespaceURI) == null)
                {
                    Manager.AddNamespace(n.Prefix.Length > 0 ? n.Prefix : "ns" + generated++, n.NamespaceURI);
                }
            }
        }
    }

    public class CustomXMLNode
    {
        private readonly CustomXMLPart part;
        private readonly XmlNode node;

        internal CustomXMLNode(CustomXMLPart part, XmlNode node)
        {
            this.part = part;
            this.node = node;
        }

        public string Text
        {
            get { return node.InnerText; }
            set { node.InnerText = value; }
        }

        public void Delete()
        {
            node.ParentNode.RemoveChild(node);
        }

        public void RemoveChild(CustomXMLNode Child)
        {
            node.RemoveChild(Child.node);
        }

        /// <summary>Appends the XML element (with its children) as the node's last child.</summary>
        public void AppendChildSubtree(string XML)
        {
            var subtree = new XmlDocument();
            subtree.LoadXml(XML);
            XmlNode added = node.AppendChild(node.OwnerDocument.ImportNode(subtree.DocumentElement, true));
            part.NamespaceManager.Map(added);
        }
    }
}
