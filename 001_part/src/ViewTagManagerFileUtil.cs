/*
 * Saves and loads a list of view tags as an XML file of View elements, each with a tag attribute.
 * ReadXML loads the file as a Resources text asset. When no asset exists, it writes an empty file
 * through WriteXML, which only acts in the editor.
 */
using System.Collections.Generic;
using System.Xml;
using System.IO;
using UnityEngine;

public class ViewTagManagerFileUtil {
  private static readonly string xmlEditorPath = "Assets/Unify/Resources/ViewTags.xml";
  /// <summary>
  /// Passing false leaves the byte-order mark out of the written file.
  /// </summary>
  private static readonly System.Text.Encoding encodingUTF8 = new System.Text.UTF8Encoding(false);

  public static void WriteXML(List<string> itemsList) {
    if (!Application.isEditor) {
      return;
    }

    using (MemoryStream memoryStream = new MemoryStream()) {
      using (XmlWriter writer = XmlWriter.Create(memoryStream, MasterData.m_sXMLSettings)) {
        writer.WriteStartDocument();
        writer.WriteComment(string.Empty);
        writer.WriteStartElement("ViewTags");
        writer.WriteComment(string.Empty);

        foreach (string tag in itemsList) {
          writer.WriteStartElement("View");
          writer.WriteAttributeString("tag", tag);
          writer.WriteEndElement();
        }

        writer.WriteComment(string.Empty);
        writer.WriteEndElement();
        writer.WriteEndDocument();
      }

      // The bytes are decoded and written back as UTF-8 text. For the tags {"Main", "Menu"}, the
      // file holds two View elements in list order.
      string xmlString = encodingUTF8.GetString(memoryStream.ToArray());
      File.WriteAllText(xmlEditorPath, xmlString, encodingUTF8);
    }
  }

  public static List<string> ReadXML() {
    List<string> itemsList = new List<string>();

    // Resources.Load takes the name without its extension, so this loads "ViewTags" from a
    // Resources folder.
    TextAsset textAsset = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(xmlEditorPath));

    if (textAsset == null) {
      WriteXML(itemsList);
      return itemsList;
    }

    string xmlString = textAsset.text;

    XmlReaderSettings readerSettings = new XmlReaderSettings();
    // Drops the comments that WriteXML adds.
    readerSettings.IgnoreComments = true;

    using (var stringReader = new StringReader(xmlString)) {
      using (XmlReader xmlReader = XmlReader.Create(stringReader, readerSettings)) {
        XmlDocument doc = new XmlDocument();
        doc.Load(xmlReader);

        foreach (XmlNode node in doc.SelectNodes("ViewTags/View")) {
          // Every View element needs a tag attribute, since one without it throws here.
          itemsList.Add(node.Attributes["tag"].Value);
        }
      }
    }

    return itemsList;
  }
}
