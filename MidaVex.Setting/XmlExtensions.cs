/*
 * Helpers for finding and merging the direct child elements of an XmlNode, matched by element name
 * and a name attribute.
 */
using System;
using System.Xml;

namespace MidaVex.Setting
{
	internal static class XmlExtensions
	{
		public static void AppendOrReplaceChildWithPrefix(this XmlNode parent, string prefix, XmlElement child, bool replace = true)
		{
			var nsURI = parent.GetNamespaceOfPrefix(prefix);
			var name = child.GetAttribute("name", nsURI);
			var nodeName = child.Name;
			// Two elements count as the same entry only when the qualified element name and the
			// namespaced name attribute both match. If a match exists and replace is false, the
			// existing element is kept and child is not added. ReplaceChild needs child to belong
			// to parent's document.
			var found = parent.FindChildElementWithAttribute(nodeName, "name", nsURI, name);
			if (found != null)
			{
				if (replace)
					parent.ReplaceChild(child, found);
			}
			else
			{
				parent.AppendChild(child);
			}
		}
		public static XmlElement FindChildElementWithAttribute(this XmlNode parent, string nodeName, string attributeName, string nsURI = null, string attributeValue = null)
		{
			for (var node = parent.FirstChild; node != null; node = node.NextSibling)
			{
				// Only direct children are scanned, and the first match is returned; Name includes
				// any prefix.
				if (node is XmlElement element && element.Name.Equals(nodeName))
				{
					// A null nsURI reads the attribute by its plain name; otherwise the attribute
					// is looked up by local name in that namespace.
					if (nsURI == null)
					{
						if (element.GetAttribute(attributeName) == attributeValue)
						{
							return element;
						}
					}
					else
					{
						if (element.GetAttribute(attributeName, nsURI) == attributeValue)
						{
							return element;
						}
					}
				}
			}
			return null;
		}

		public static XmlNode FindChildNode(this XmlNode parent, string name)
		{
			for (var node = parent.FirstChild; node != null; node = node.NextSibling)
			{
				if (node.Name.Equals(name))
				{
					return node;
				}
			}
			return null;
		}
	}
}
