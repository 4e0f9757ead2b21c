using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;

/// <summary>
/// Debug tool: writes one component's reflected properties to an XML file and reads them back into
/// a fresh copy taken from the toolbox.
/// </summary>
public class SceneDumper : MonoBehaviour
{
    public BaseComponent testComponent;
    public ToolboxBar toolboxBar;

    private string xmlEditorPath = "Assets/Unify/Resources/qualquerCoisa.xml";

    System.Text.Encoding encodingUTF8 = new System.Text.UTF8Encoding(false);

    public void WriteXml(BaseComponent component)
    {
        List<SuperTriggerReflectionItem> properties = component.GetProperties(false);

        // The settings object is shared through MasterData, so its OmitXmlDeclaration flag is
        // saved here and put back at the end of the method.
        bool tempXmlDeclaration = MasterData.m_sXMLSettings.OmitXmlDeclaration;
        var settings = MasterData.m_sXMLSettings;
        // This changes the shared settings object itself, not a copy, so every other writer that
        // uses it sees the change until it is restored.
        settings.OmitXmlDeclaration = true;

        using (MemoryStream stream = new MemoryStream())
        {
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("scene");
                // The component's name becomes the element name, and ReadXml later finds the
                // prefab again by this same name.
                writer.WriteStartElement(component.name);
                writer.WriteAttributeString("guid", component.guid.ToString());

                foreach (SuperTriggerReflectionItem item in properties)
                {
                    PropertyInfo propertyInfo = item.memberInfo as PropertyInfo;

                    //Handle Arrays
                    if (propertyInfo.PropertyType.IsSubclassOf(typeof(System.Array)))
                    {
                        System.Object propertyValue = propertyInfo.GetGetMethod().Invoke(component, null);
                        System.Array propertyArray = (System.Array)propertyValue;
                        writer.WriteStartElement(propertyInfo.Name);

                        for(int i = 0; i < propertyArray.Length; i++)
                        {
                            if (propertyArray.GetValue(i) == null)
                            {
                                // The element name "Elementi" has no space, so it is a valid
                                // XML name.
                                writer.WriteElementString("Element" + i, "null");
                            }
                            else
                            {
                                writer.WriteElementString("Element" + i, propertyArray.GetValue(i).ToString());
                            }
                        }

                        writer.WriteEndElement();
                    }
                    else if (propertyInfo.GetGetMethod().Invoke(component, null) == null)
                    {
                        writer.WriteElementString(propertyInfo.Name, "null");
                    }
                    else
                    {
                        writer.WriteElementString(propertyInfo.Name, propertyInfo.GetGetMethod().Invoke(component, null).ToString());
                    }
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            // The encoding has no BOM, so the decoded string does not start with a byte-order
            // mark.
            string xmlText = encodingUTF8.GetString(stream.ToArray());

            File.WriteAllText(xmlEditorPath, xmlText, encodingUTF8);
#if UNITY_EDITOR
            UnityEditor.AssetDatabase.ImportAsset(xmlEditorPath);
#endif
        }

        // This line is reached only if nothing above throws; after an exception the shared flag
        // keeps the value true.
        MasterData.m_sXMLSettings.OmitXmlDeclaration = tempXmlDeclaration;
    }

    public void ReadXml()
    {
        // The file is loaded through Resources by its file name without extension, so it is found
        // only because it was written under a Resources folder; WriteXml imports it in the
        // editor, so a Read right after a Write sees the new file.
        TextAsset textAsset = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(xmlEditorPath));

        if (textAsset == null)
        {
            return;
        }

        string content = textAsset.text;

        using (StringReader reader = new StringReader(content))
        {
            using (XmlReader xmlReader = XmlReader.Create(reader))
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(xmlReader);

                // Each child of the scene element is one component: the element name selects the
                // prefab and the guid attribute is copied onto the new copy.
                XmlNodeList nodes = xmlDocument.SelectSingleNode("/scene").ChildNodes;

                foreach (XmlNode node in nodes)
                {
                    // This returns null when no toolbox item has the given name, and the next line
                    // then dereferences it.
                    BaseComponent component = FindComponent(node.Name);
                    component.guid = node.Attributes["guid"].Value;
                    List<SuperTriggerReflectionItem> properties = component.GetProperties(false);

                    foreach (SuperTriggerReflectionItem item in properties)
                    {
                        PropertyInfo propertyInfo = item.memberInfo as PropertyInfo;

                        // Only string, int and float properties are restored; properties of any
                        // other type are skipped.
                        if (propertyInfo.PropertyType == typeof(string))
                        {
                            // The lookup uses the first element with this component's name, so if
                            // two components share a name, the second one gets the first one's
                            // values.
                            propertyInfo.GetSetMethod().Invoke(component, new object[] { xmlDocument.SelectSingleNode("/scene/" + component.name).SelectSingleNode(propertyInfo.Name).InnerText });
                        }
                        else if (propertyInfo.PropertyType == typeof(int))
                        {
                            // The number is parsed with the current culture, so a float written
                            // with one decimal separator may not parse under another culture.
                            propertyInfo.GetSetMethod().Invoke(component, new object[] { int.Parse(xmlDocument.SelectSingleNode("/scene/" + component.name).SelectSingleNode(propertyInfo.Name).InnerText) });
                        }
                        else if(propertyInfo.PropertyType == typeof(float))
                        {
                            propertyInfo.GetSetMethod().Invoke(component, new object[] { float.Parse(xmlDocument.SelectSingleNode("/scene/" + component.name).SelectSingleNode(propertyInfo.Name).InnerText) });
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes a new copy of the first toolbox prefab whose BaseComponent has the given name, and
    /// places it at this object's position under the same parent.
    /// </summary>
    private BaseComponent FindComponent(string name)
    {
        foreach (ToolboxItem tItem in toolboxBar.items)
        {
            if (tItem.gameObject.GetComponent<BaseComponent>() != null)
            {
                BaseComponent component = null;

                if (tItem.gameObject.GetComponent<BaseComponent>().name == name)
                {
                    component = Instantiate(tItem.GetComponent<BaseComponent>());
                    component.transform.position = transform.position;
                    component.transform.SetParent(transform.parent);

                    return component;
                }
            }
        }

        return null;
    }

    private void OnGUI()
    {
        if (GUILayout.Button("Write"))
        {
            WriteXml(testComponent);
        }

        if (GUILayout.Button("Read"))
        {
            ReadXml();
        }
    }
}
