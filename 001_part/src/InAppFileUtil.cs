/*
 * Saves the list of in-app items as XML to a fixed asset path, and reads it back by name through
 * Resources. Writing happens only in the editor. When the resource is missing, ReadXML returns an
 * empty list and, in the editor, writes an empty file in its place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using UnityEngine.Assertions;

public class InAppFileUtil
{
	private static readonly string xmlEditorPath = "Assets/Unify/Resources/InApp.xml";

	private static readonly Encoding encodingUTF8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

	public static void WriteXML(List<InAppItem> itemsList)
	{
		if (!Application.isEditor)
		{
			return;
		}
		using MemoryStream memoryStream = new MemoryStream();
		using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, MasterData.m_sXMLSettings))
		{
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteComment(string.Empty);
			xmlWriter.WriteStartElement("Market");
			xmlWriter.WriteComment(string.Empty);
			foreach (InAppItem items in itemsList)
			{
				xmlWriter.WriteStartElement("Item");
				xmlWriter.WriteAttributeString("id", items.id);
				// The type is lowercased so that InAppItem's constructor matches "consumable" on
				// the way back.
				xmlWriter.WriteAttributeString("type", items.type.ToString().ToLower());
				xmlWriter.WriteElementString("name", items.name);
				xmlWriter.WriteElementString("description", items.description);
				xmlWriter.WriteEndElement();
				xmlWriter.WriteComment(string.Empty);
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
		}
		string contents = encodingUTF8.GetString(memoryStream.ToArray());
		File.WriteAllText(xmlEditorPath, contents, encodingUTF8);
	}

	public static List<InAppItem> ReadXML()
	{
		List<InAppItem> list = new List<InAppItem>();
		// Resources.Load takes the name without an extension, so this loads "InApp" from the
		// Resources folder.
		TextAsset textAsset = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(xmlEditorPath));
		if ((bool)!textAsset)
		{
			WriteXML(list);
			return list;
		}
		string text = textAsset.text;
		XmlReaderSettings settings = new XmlReaderSettings
		{
			IgnoreComments = true
		};
		using (StringReader input = new StringReader(text))
		{
			using XmlReader reader = XmlReader.Create(input, settings);
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(reader);
			foreach (XmlNode item in xmlDocument.SelectNodes("Market/Item"))
			{
				// Each Item needs `id` and `type` attributes and `name` and `description`
				// children; if any is missing, a NullReferenceException is thrown.
				list.Add(new InAppItem(item.Attributes["id"].Value, item.Attributes["type"].Value, item.SelectSingleNode("name").InnerText, item.SelectSingleNode("description").InnerText));
			}
		}
		return list;
	}
}
