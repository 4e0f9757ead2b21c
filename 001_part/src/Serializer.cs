/*
 * Converts objects to and from XML strings with XmlSerializer, and copies a GameObject's transform
 * and main texture name into a GameObjectParameters value and back. SerializeObject and
 * DeserializeObject are round-trip partners for the same type T. GetParameters and
 * ModifyGameObject form another pair, and ModifyGameObject reloads the texture by name from
 * Resources rather than keeping a reference.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;

public class Serializer
{
   
    public static string SerializeObject<T>(T obj) {

        // Tab-indented output with an XML declaration; newlines inside text are written as
        // character entities so they survive being read back.
        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings() {
            Indent = true,
            IndentChars = "\t",
            OmitXmlDeclaration = false,
            Encoding = Encoding.UTF8,
            NewLineHandling = NewLineHandling.Entitize,
            NewLineChars = "\r\n"
        };
       
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T) );

        StringWriter stringWriter = new StringWriter();
        stringWriter.NewLine = "\r\n";

        XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings);

        xmlSerializer.Serialize(xmlWriter, obj);

        string res = stringWriter.ToString();

        xmlWriter.Close();
        stringWriter.Close();
        return res;        
    }

    public static T DeserializeObject<T>(string xml) {

        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T) );
        StringReader stringReader = new StringReader(xml);

        XmlTextReader textReader = new XmlTextReader(stringReader);
        // A null resolver stops the reader from fetching external DTDs or entities that the input
        // refers to.
        textReader.XmlResolver = null;

        // XmlSerializer throws InvalidOperationException when the XML does not match T.
        T res = (T)xmlSerializer.Deserialize( textReader );

        textReader.Close();
        stringReader.Close();
        return res;
    }

    public static GameObjectParameters GetParameters(GameObject go)
    {
        // Throws if go lacks a Renderer or its material has no main texture; id and materialName
        // keep their defaults.
        return new GameObjectParameters()
        {
            position = go.transform.position,
            rotation = go.transform.rotation,
            scale = go.transform.localScale,
            textureName = go.GetComponent<Renderer>().material.mainTexture.name
        };
    }

    public static void ModifyGameObject(GameObjectParameters par, ref GameObject go)
    {
        go.transform.position = par.position;
        // Rebuilding the quaternion from its x, y, z and w components gives the same rotation as
        // assigning par.rotation.
        go.transform.rotation = new Quaternion(par.rotation.x,
                                        par.rotation.y,
                                        par.rotation.z,
                                        par.rotation.w);
        go.transform.localScale = par.scale;
        // Loads by Resources path prefix plus textureName; a missing asset yields null and clears
        // the texture, and a non-Texture2D asset makes the cast throw.
        go.GetComponent<Renderer>().material.mainTexture = (Texture2D)Resources.Load(
                                                                "Fendavo/BackGrounds/" + par.textureName);
    }

}
