/*
 * Persists the audio group list as XML. WriteXML runs only in the editor and writes the groups to
 * a file under the project's Resources folder, while ReadXML loads that file as a TextAsset
 * through Resources.Load. When no asset is found, ReadXML builds four default groups with fresh
 * GUIDs and volume 1.0, tries to save them, and returns them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System.Globalization;

/// <summary>
/// AudioManagerFileUtilの説明.
/// </summary>
public class AudioManagerFileUtil
{
    public AudioManagerFileUtil ()
    {
    }

    /// <summary>
    /// This path is the write target and, reduced to its bare file name, the Resources.Load key.
    /// Both sides agree only while the file sits directly under a Resources folder.
    /// </summary>
    static private readonly string xmlEditorPath = "Assets/Unify/Resources/" + "AudioGroups" + ".xml";
    /// <summary>
    /// Passing false omits the UTF-8 byte order mark from the decoded text and from the written
    /// file.
    /// </summary>
    static private readonly Encoding encodingUTF8 = new UTF8Encoding(false);

    public static void WriteXML(List<AudioGroup> itemsList)
    {
        // Outside the editor nothing is written, so the default groups created by ReadXML in a
        // built player are never saved.
        if(!Application.isEditor)
            return;

        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, MasterData.m_sXMLSettings))
            {
                xmlWriter.WriteStartDocument();
                // ReadXML sets IgnoreComments, so these empty comments have no effect when the
                // file is read back.
                xmlWriter.WriteComment(string.Empty);

                xmlWriter.WriteStartElement("AudioGroups");

                xmlWriter.WriteComment(string.Empty);
                foreach(AudioGroup group in itemsList)
                {
                    xmlWriter.WriteStartElement("Group");
                    xmlWriter.WriteAttributeString("guid", group.guid);
                    xmlWriter.WriteElementString("name", group.name);
                    xmlWriter.WriteElementString("volume", group.volume.ToString());
                    xmlWriter.WriteElementString("type", ((int)group.groupType).ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteComment(string.Empty);
                }

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndDocument();
            }

            // The XmlWriter has been disposed by this point, so all of its output is already in
            // the stream.
            string computerXml = encodingUTF8.GetString(memoryStream.ToArray());

            File.WriteAllText(xmlEditorPath, computerXml, encodingUTF8);
        }
    }

    public static List<AudioGroup> ReadXML()
    {
        List<AudioGroup> itemsList = new List<AudioGroup>();
        // Resources.Load returns null when no asset has that name, which routes to the default
        // list below.
        TextAsset asset = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(xmlEditorPath));
        if (asset == null)
        {
            // These GUIDs are new on every call that reaches this branch, so the default groups
            // differ between runs until a saved file is found.
            itemsList.Add(new AudioGroup(Guid.NewGuid().ToString(), "Default BGM", 1.0f, AudioManager.SoundType.BGM));
            itemsList.Add(new AudioGroup(Guid.NewGuid().ToString(), "Default BGS", 1.0f, AudioManager.SoundType.BGS));
            itemsList.Add(new AudioGroup(Guid.NewGuid().ToString(), "Default MFX", 1.0f, AudioManager.SoundType.MFX));
            itemsList.Add(new AudioGroup(Guid.NewGuid().ToString(), "Default SFX", 1.0f, AudioManager.SoundType.SFX));
            WriteXML(itemsList);
            return itemsList;
        }

        string computerXml = asset.text;
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.IgnoreComments = true;
        // With no resolver, external DTDs or entities referenced in the text are not fetched.
        settings.XmlResolver = null;
        using (StringReader stringReader = new StringReader(computerXml))
        {
            using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlReader);

                // Groups are added in document order.
                foreach (XmlNode games in xmlDoc.SelectNodes("AudioGroups/Group"))
                {
                    // A missing guid attribute or child element throws NullReferenceException.
                    // volume.ToString in WriteXML uses the editor's culture, so a comma or a dot
                    // is read as the decimal mark. type is cast without range checking.
                    itemsList.Add(new AudioGroup(games.Attributes["guid"].Value, games.SelectSingleNode("name").InnerText
                        , float.Parse(games.SelectSingleNode("volume").InnerText.Replace(',', '.'), CultureInfo.InvariantCulture), (AudioManager.SoundType)int.Parse(games.SelectSingleNode("type").InnerText)));
                }
            }
        }
        return itemsList;
    }
}
