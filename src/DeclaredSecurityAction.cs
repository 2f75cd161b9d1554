/*
 * Holds one declarative security action with its permission data, which arrives either as a binary
 * attribute blob (leading '.') or as UTF-16 XML. Conversions are lazy and cached: GetAttributeSet
 * parses the blob once, and GetPermSetOrCollection builds a PermissionSet from those attributes or
 * otherwise from the XML. GetXml serializes that set back to XML when only a blob was given. The
 * static helpers turn an XML string into a PermissionSet by copying the XmlDocument tree into
 * SecurityElement nodes.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Xml;

namespace ManagedMD
{
    public class DeclaredSecurityAction
    {
        public readonly SecurityAction Action;
        private object                 m_permSetOrCollection;
        private AttributeSet           m_attrSet;
        private string                 m_xml;
        private byte[]                 m_blob;

        public DeclaredSecurityAction(SecurityAction action, byte[] blob)
        {
            Action = action;
            m_permSetOrCollection = null;
            m_attrSet = null;
            // A '.' first byte marks the binary attribute format; any other content, including an
            // empty array, is decoded as UTF-16 XML.
            if (blob != null && blob.Length > 0 && blob[0] == '.')
            {
                m_blob = blob;
                m_xml = null;
            }
            else
            {
                m_blob = null;
                m_xml = Encoding.Unicode.GetString(blob);
            }
        }

        public override string ToString()
        {
            string buffer = "Action: " + System.Enum.GetName(typeof(SecurityAction), Action);
            if (m_xml != null)
                buffer += " Xml: " + m_xml;
            else
                buffer += " Blob: " + m_blob.ToString();
            return buffer;
        }

        public string GetXml(Module m)
        {
            if (m_xml == null)
                m_xml = ((PermissionSet)GetPermSetOrCollection(m)).ToXml().ToString();

            return m_xml;
        }

        public object GetPermSetOrCollection(Module m)
        {
            // Null means not yet computed; if both sources yield null, the field stays null and
            // the work is repeated on the next call.
            if (m_permSetOrCollection == null)
            {
                AttributeSet attrs = GetAttributeSet(m);
                if (attrs != null)
                {
                    m_permSetOrCollection = AttributeSetParser.AttrSetToPermissionSet(attrs, m, Action);
                }
                else if (m_xml != null)
                {
                    m_permSetOrCollection = DeclaredSecurityAction.XmlToPermSetOrCollection(m_xml, Action);
                }
            }
            return m_permSetOrCollection;
        }

        public AttributeSet GetAttributeSet(Module m)
        {
            if (m_attrSet == null && m_blob != null)
                m_attrSet = AttributeSetParser.ParseAttributeSet(Action, m_blob, m);
            return m_attrSet;
        }

        public static bool IsChoiceAction(SecurityAction action)
        {
            return false;
        }

        // This is the actual workhorse of the retreive the xml
        // once we have the SecurityAction and the XML associated
        // with it
        // by input are xml and a action
        // output is a permission set

        public static object XmlToPermSetOrCollection(string xml, SecurityAction action)
        {
            return XmlToPermSet(xml);
        }

        // convert a xml code string to a permission set
        public static PermissionSet XmlToPermSet(string xml)
        {
            if (xml == null || xml.Length == 0)
                return null;

            try
            {
                // load the xml
                XmlDocument doc = new XmlDocument();
                // Clearing the resolver stops the document from fetching external entities or DTDs
                // while it loads.
                doc.XmlResolver = null;
                doc.LoadXml(xml);

                // convert it to a permission set
                SecurityElement root = XmlToSecurityElement(doc.DocumentElement);
                PermissionSet set = new PermissionSet(PermissionState.None);
                set.FromXml(root);
                return set;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Recursively copies the element name, child elements, text and attributes; when an
        /// element has several text nodes the last one wins, and comments or other node types
        /// throw.
        /// </summary>
        public static SecurityElement XmlToSecurityElement(XmlNode xml)
        {
            SecurityElement elem = new SecurityElement(xml.Name);

            foreach (XmlNode child in xml.ChildNodes)
            {
                if (child is XmlElement)
                    // has to be a child
                    elem.AddChild(XmlToSecurityElement((XmlElement)child));
                else if (child is XmlText)
                    // has to be just text
                    elem.Text = ((XmlText)child).Value;
                else
                    // panic
                    throw new System.InvalidOperationException("Cannot convert XML with nodes of type " + child.GetType());
            }
            // add the attributes
            foreach (XmlAttribute attr in xml.Attributes)
                elem.AddAttribute(attr.Name, attr.Value);

            return elem;
        }
    }
}
