using System;
using System.Xml;
using System.Globalization;

namespace DRAVEVIO.Robotics.RWS.Xhtml.Parser
{
    /// <summary>
    /// Static helpers that run namespace-aware XPath queries over XHTML documents. Every element
    /// name in a query carries the "xhtml" prefix, so elements outside the XHTML namespace are
    /// never matched. Each method returns null for a null input instead of throwing.
    /// </summary>
    public static class XPathParser
    {
        // XML namespace for XMLDocuments containing XHTML content.
        public static readonly string XhtmlNamespaceUri = "http://www.w3.org/1999/xhtml";


        /// <summary>
        /// Attempts to get the base URL of the element.
        /// </summary>
        /// <param name="xmlDoc">XML element with base URL to parse.</param>
        /// <returns>Base URL of the element, or null if unable to parse.</returns>
        public static Uri GetBaseUrl(XmlDocument xmlDoc)
        {
            if (xmlDoc != null)
            {
                // A new namespace manager is built on every call from the document's own name
                // table, so the prefix binding always matches the queried document.
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlDoc.NameTable);
                // The search is document-wide, and only the first base element counts.
                XmlNode node = xmlDoc.SelectSingleNode("//xhtml:base", ns);
                if (node != null && node.Attributes["href"] != null)
                {
                    return new Uri(node.Attributes["href"].Value, UriKind.RelativeOrAbsolute);
                }
            }
            return null;
        }

        /// <summary>
        /// Attempts to get the title of the element.
        /// </summary>
        /// <param name="xmlDoc">XML element with title to parse.</param>
        /// <returns>Title of the element, or null if unable to parse.</returns>
        public static String GetTitle(XmlDocument xmlDoc)
        {
            if (xmlDoc != null)
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlDoc.NameTable);
                XmlNode node = xmlDoc.SelectSingleNode("//xhtml:title", ns);
                if (node != null)
                {
                    // InnerText joins the text of all descendants, so markup inside the title is
                    // flattened.
                    return node.InnerText;
                }
            }
            return null;
        }

        /// <summary>
        /// Attempts to get a form with a name.
        /// </summary>
        /// <param name="xmlDoc">XML element with form to parse.</param>
        /// <param name="formName">Form name.</param>
        /// <returns>Form element, or null if no form node could be found.</returns>
        public static XmlNode GetFormWithName(XmlDocument xmlDoc, String formName)
        {
            if (xmlDoc != null && !string.IsNullOrEmpty(formName))
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlDoc.NameTable);
                // The name is inserted into the XPath literal unescaped. A name containing an
                // apostrophe makes the expression invalid and throws XPathException.
                return xmlDoc.SelectSingleNode(string.Format(".//xhtml:form[@name='{0}']", formName), ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get a div element with a specific class.
        /// </summary>
        /// <param name="xmlDoc">XML element with div element to parse.</param>
        /// <param name="className">Class name of div element.</param>
        /// <returns>Div element, or null if no node could be found.</returns>
        public static XmlNode GetDivWithClass(XmlDocument xmlDoc, String className)
        {
            if (xmlDoc != null && !string.IsNullOrEmpty(className))
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlDoc.NameTable);
                // The match is exact on the whole class attribute. For example, class="status
                // extra" does not match "status".
                return xmlDoc.SelectSingleNode(string.Format(".//xhtml:div[@class='{0}']", className), ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get all the forms in the XML element.
        /// </summary>
        /// <param name="xmlNode">XML element with form elements to parse.</param>
        /// <returns>Form XML elements, or null if unable to parse.</returns>
        public static XmlNodeList GetFormsInElement(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                // OwnerDocument is null when the node is an XmlDocument itself, so passing the
                // document here throws. Callers must pass an element.
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlNode.OwnerDocument.NameTable);
                return xmlNode.SelectNodes(".//xhtml:form", ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get the form fields (inputs and selects) of the XML form element. 
        /// Any fieldset elements are ignored.
        /// </summary>
        /// <param name="xmlNode">XML element containing the form element.</param>    
        /// <returns>XmlNodeList containing form fields elements.</returns>
        public static XmlNodeList GetFormFields(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlNode.OwnerDocument.NameTable);
                // The axis is child-only, so inputs nested inside fieldsets are left out.
                // GetFieldSetFormFields collects those separately.
                return xmlNode.SelectNodes("xhtml:input | xhtml:select", ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get all form fields of the XML fieldset element.
        /// </summary>
        /// <param name="xmlNode">XML element list of XML fieldset elements.</param>
        /// <returns>XmlNodeList containing all form fields.</returns>
        public static XmlNodeList GetFieldSetFormFields(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlNode.OwnerDocument.NameTable);
                // The descendant axis also reaches inputs in fieldsets nested inside this one, so
                // those inputs can appear under more than one fieldset.
                return xmlNode.SelectNodes(".//xhtml:input | .//xhtml:select", ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get all the fieldsets in the XML element.
        /// </summary>
        /// <param name="xmlNode">XML element that contains fieldset elements.</param>
        /// <returns>XmlNodeList containing all the fieldset XML elements.</returns>
        public static XmlNodeList GetFieldSets(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlNode.OwnerDocument.NameTable);
                return xmlNode.SelectNodes(".//xhtml:fieldset", ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get a list of resources in a ul element from the XML element.
        /// </summary>
        /// <param name="xmlNode">XML element with Ul elements to parse.</param>
        /// <returns>Ul XML node, or null if no node could be found.</returns>
        public static XmlNode GetList(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlNode.OwnerDocument.NameTable);
                // Only the first ul anywhere below the node is returned. Callers use it as a
                // presence check.
                return xmlNode.SelectSingleNode(".//xhtml:ul", ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get all links in the XmlElement.
        /// </summary>
        /// <param name="xmlNode">XmlElement to get links from.</param>
        /// <returns>All links in the XmlElement, or null if no links were found.</returns>
        public static XmlNodeList GetLinks(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlNode.OwnerDocument.NameTable);
                // The descendant axis includes links of nested list items. AddLinksToResource
                // therefore also sees a child resource's links on its parent.
                return xmlNode.SelectNodes(".//xhtml:a", ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get the links that are direct children of the XmlElement.
        /// </summary>
        /// <param name="xmlNode">XmlElement to get links from.</param>
        /// <returns>Direct child links of the XmlElement, or null if unable to parse.</returns>
        public static XmlNodeList GetTopLevelLinks(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlNode.OwnerDocument.NameTable);
                // Only direct children are returned, so links inside list items are left to the
                // resource parsing.
                return xmlNode.SelectNodes("xhtml:a", ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get the list items of the ul elements that are direct children of the XmlElement.
        /// </summary>
        /// <param name="xmlNode">XmlElement containing ul elements.</param>
        /// <returns>List item elements, or null if unable to parse.</returns>
        public static XmlNodeList GetListItems(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlNode.OwnerDocument.NameTable);
                // Only list items of directly owned ul elements are returned. Deeper lists are
                // reached by calling this again on each item.
                return xmlNode.SelectNodes("xhtml:ul/xhtml:li", ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get the link element with a relation type. 
        /// If unable to parse, returns null.
        /// </summary>
        /// <param name="xmlNode">XML element that contains xhtml:link elements.</param>
        /// <param name="relation">Relation type to look for.</param>
        /// <returns>Link XML element.</returns>
        public static XmlNode GetLinkWithRelation(XmlNode xmlNode, string relation)
        {
            if (xmlNode != null && !string.IsNullOrEmpty(relation))
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlNode.OwnerDocument.NameTable);
                // The descendant axis returns the first match anywhere under the node, including
                // links inside resource list items.
                return xmlNode.SelectSingleNode(string.Format(new CultureInfo("en-US"), ".//xhtml:a[@rel='{0}']", relation), ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get all spans in the XML element. 
        /// </summary>
        /// <param name="xmlNode">XML element that contains span elements.</param>
        /// <returns>All span elements contained in the XML element, or null (if unable to parse).</returns>
        public static XmlNodeList GetSpans(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                XmlNamespaceManager ns = GetXmlNamespaceManager("xhtml", xmlNode.OwnerDocument.NameTable);
                // Spans are collected at any depth. A parent resource therefore also picks up the
                // spans of its nested resources as properties.
                return xmlNode.SelectNodes(".//xhtml:span", ns);
            }
            return null;
        }

        /// <summary>
        /// Attempts to get the XML namespace manager.
        /// </summary>
        /// <param name="xhtmlPrefix">Namespace prefix to use.</param>
        /// <param name="xmlNameTable">NameTable associated with this implementation.</param>
        /// <returns>XmlNamespaceManager object.</returns>
        private static XmlNamespaceManager GetXmlNamespaceManager(String xhtmlPrefix, XmlNameTable xmlNameTable)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(xmlNameTable);
            ns.AddNamespace(xhtmlPrefix, XhtmlNamespaceUri);
            return ns;
        }
    }
}
