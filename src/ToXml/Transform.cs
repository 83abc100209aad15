/*
 * Builds a new XML file from a source XML document by walking a template document whose "Elemento"
 * entries each describe one output element or attribute. GeneraArchivo loads both inputs and hands
 * each top-level template entry to CreateNode. CreateNode recurses through the template, pairing
 * each entry with a current source node, and a LoopCampo XPath makes it repeat an entry once for
 * each source node that the XPath selects. Values come from GetDataSource, and namespace prefixes
 * resolve to URIs through the template's Namespaces list. The documents live in fields, so the
 * helpers depend on GeneraArchivo having loaded them first.
 */
using System.Xml;

namespace SYRELIN.RosettaNet.ToXml
{
	public class Transform
	{

		private XmlDocument _xmlTarger;
		private XmlDocument _xmlTransform;
		private XmlDocument _xmlSource;
		private XmlNode _actualNode;

		public void GeneraArchivo(string XMLSource, string XMLTransform, string XMLTarger)
		{
			if (! System.IO.File.Exists(XMLSource)) throw new System.IO.FileNotFoundException("XMLSource File not exist", XMLSource);
			if (! System.IO.File.Exists(XMLTransform)) throw new System.IO.FileNotFoundException("XMLTransform File not exist", XMLTransform);

			_xmlSource = new XmlDocument();
			_xmlSource.Load(XMLSource);
			
			_actualNode = _xmlSource.DocumentElement;

			_xmlTransform = new XmlDocument();
			_xmlTransform.Load(XMLTransform);

			_xmlTarger = new XmlDocument();
			
			XmlNode temp_node;
			// Only type 'node' entries directly under the template root become output, and each is
			// built against the source root.
			foreach(XmlNode n in _xmlTransform.DocumentElement.SelectNodes("Elemento[@type='node']"))
			{
				temp_node = CreateNode(n, _xmlSource.DocumentElement);
				if (temp_node != null) _xmlTarger.AppendChild(temp_node);
			}

			_xmlTarger.Save(XMLTarger);
		}

		private XmlNode CreateNode(XmlNode Element, XmlNode NodeSource)
		{
			XmlNode targer_node;
			string add_ns = GetInnerText(Element, "addns", "attribute");
			string always_present = GetInnerText(Element, "AlwaysPresent");
			string prefix = GetInnerText(Element, "prefix", "attribute");

			// With a prefix, the element goes into the namespace GetURI finds for it, and that URI
			// is "" when no Namespace entry matches.
			if (prefix != "")
				targer_node = _xmlTarger.CreateElement(prefix, Element.Attributes["name"].InnerText, GetURI(prefix));
			else	
				targer_node = _xmlTarger.CreateElement(Element.Attributes["name"].InnerText);

			// With addns "1", every template Namespace that has a non-empty uri becomes a
			// declaration: id "ns" with uri U gives xmlns:ns="U", and an empty id gives a plain
			// xmlns="U".
			if (add_ns == "1")
			{
				foreach(XmlNode node_ns in _xmlTransform.DocumentElement.SelectNodes("Namespaces/Namespace"))
				{
					string id = GetInnerText(node_ns, "id", "attribute");
					string uri = GetInnerText(node_ns, "uri", "attribute");
					if (uri != "")
					{
						if (id.Length > 0)
							id = "xmlns:" + id;
						else
							id = "xmlns";

						XmlAttribute atrib_ns = _xmlTarger.CreateAttribute(id);
					atrib_ns.InnerText = uri;

					targer_node.Attributes.Append(atrib_ns);
					}
				}
			}

			XmlAttribute temp_att;
			foreach (XmlNode n in Element.SelectNodes("Elemento[@type='attribute']"))
			{
				temp_att = CreateAttribute(n, NodeSource);
				if (temp_att != null) targer_node.Attributes.Append(temp_att);
			}

			string loop;
			XmlNode temp_node;
			// A child entry without LoopCampo reuses the current source node. With LoopCampo, it
			// is built once for each node the XPath selects relative to NodeSource, so zero
			// matches produce no child.
			foreach (XmlNode n in Element.SelectNodes("Elemento[@type='node']"))
			{
				loop = GetInnerText(n, "LoopCampo");
				if (loop == "")
				{
					temp_node = CreateNode(n, NodeSource);
                    if (temp_node != null) targer_node.AppendChild(temp_node);
				}
				else 
				{	//Loop:
					foreach (XmlNode new_node in NodeSource.SelectNodes(loop))
					{
						temp_node = CreateNode(n, new_node);
						if (temp_node != null) targer_node.AppendChild(temp_node);
					}
				}
			}

			// Text is filled only when no child markup was produced, so a data value and child
			// elements never mix.
			if (targer_node.InnerXml == "") 
				targer_node.InnerText = GetDataSource(Element, NodeSource);

            // An element is dropped when it ends with no content and no attribute value (namespace
            // declarations aside), unless the template marks it AlwaysPresent = "1"; an empty text
            // value counts as no content.
            if (targer_node.InnerXml == "" & targer_node.SelectNodes("@*").Count == 0 & always_present != "1")
				targer_node = null;

			return targer_node;
		}

		private XmlAttribute CreateAttribute(XmlNode Element, XmlNode NodeSource)
		{
			XmlAttribute targer_att = null;
			string always_present = GetInnerText(Element, "AlwaysPresent");
			string inner_text = GetDataSource(Element, NodeSource);
			string prefix = GetInnerText(Element, "prefix", "attribute");
			string uri = GetInnerText(Element, "uri", "attribute");
		
			// A missing value still yields an attribute, with empty text, when AlwaysPresent is
			// "1". Otherwise null is returned and the caller skips it.
			if (inner_text != "" | always_present == "1")
			{
				if (prefix != "")
					targer_att = _xmlTarger.CreateAttribute(prefix, Element.Attributes["name"].InnerText, GetURI(prefix));
				else
					targer_att = _xmlTarger.CreateAttribute(Element.Attributes["name"].InnerText);
				targer_att.InnerText = inner_text;

			}
			
			return targer_att;
		}

		private string GetDataSource(XmlNode Element, XmlNode DataSource)
		{
			string txt = "";
			string valor_default = GetInnerText(Element, "Texto");
			string campo_origen = GetInnerText(Element, "Campo");

			// Campo is an XPath evaluated against the current source node. If Campo "Qty" finds
			// nothing and Texto is "0", the result is "0".
			if (campo_origen != "")
			{
				txt = GetInnerText(DataSource, campo_origen);
				if (txt == "" && valor_default != "") txt = valor_default;
			}
			else
				txt = valor_default;

			return txt;
		}

		private string GetInnerText(XmlNode Node, string ElementName, string ElementType)
		{
			string v = "";

			// Any lookup failure, such as a missing node or attribute, is caught and gives "", so
			// absence and empty text look the same to callers.
			try
			{
				if (ElementType == "node")
				{
					v = Node.SelectSingleNode(ElementName).InnerText;
				}
				else if (ElementType == "attribute")
				{
					v = Node.Attributes[ElementName].InnerText;
				}
				else 
					v = "";
			}
			catch
			{
				v = "";
			}

			return v;
		}

		private string GetInnerText(XmlNode Node, string ElementName) { return GetInnerText(Node, ElementName, "node"); }

		private string GetURI(string Prefix) 
		{
			string uri = "";
			try
			{

				XmlNode node_ns = _xmlTransform.DocumentElement.SelectSingleNode(string.Format("Namespaces/Namespace[@id = '{0}']", Prefix));
				if (node_ns != null) uri = GetInnerText(node_ns, "uri", "attribute");
			}
			catch
			{
				uri = "";
			}
			return uri;
		}
	}
}
