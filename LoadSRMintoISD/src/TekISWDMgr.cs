using System;
using System.Xml;
using System.IO;


/// <summary>
/// Reads and writes the XML file that cfgFile names: an SRM being read or the ISD being written.
/// </summary>
public class TekISWDMgr
{
	// RemoveWorkProduct never sets this, so it starts at the default ISD.
	public static string cfgFile = getISWDPath();

	/// <summary>
	/// The default ISD, a file in the program's own folder.
	/// </summary>
	public static string getISWDPath()
	{
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstalledSoftwareDatabase.xml");
	}

	public static string GetValue(string xpath)
	{
		return getNode(xpath).InnerText;
	}

	public static XmlNode getNode(string xpath)
	{
		return Load().SelectSingleNode(xpath);
	}

	/// <summary>
	/// The element that xpath matches is replaced by node; where none matches, node is appended
	/// to the document element.
	/// </summary>
	public static void replaceElement(string xpath, XmlNode node)
	{
		XmlDocument doc = Load();
		XmlNode newNode = doc.ImportNode(node, true);
		XmlNode oldNode = doc.SelectSingleNode(xpath);
		if(oldNode != null)
			oldNode.ParentNode.ReplaceChild(newNode, oldNode);
		else
			doc.DocumentElement.AppendChild(newNode);
		doc.Save(cfgFile);
	}

	/// <summary>
	/// Where nothing matches, the file stays as it was.
	/// </summary>
	public static void removeElement(string xpath)
	{
		XmlDocument doc = Load();
		XmlNode oldNode = doc.SelectSingleNode(xpath);
		if(oldNode != null)
		{
			oldNode.ParentNode.RemoveChild(oldNode);
			doc.Save(cfgFile);
		}
	}

	private static XmlDocument Load()
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(cfgFile);
		return doc;
	}
}
