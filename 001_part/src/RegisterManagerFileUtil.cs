/*
 * Converts register definitions and values between files and RegisterData lists. WriteXML saves
 * slot definitions, in the editor only. ReadXML loads them from a Resources text asset.
 * ImportInitData builds a key/value map from an ini-style text. ReadRuntimeVariablesXML loads
 * stored values per location, keeps only registers that ReadXML still defines, and copies each
 * one's name, scope and type from that definition. The database methods and ExportInitData only
 * return empty results or do nothing.
 */
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;
using Path = System.IO.Path;

public class RegisterManagerFileUtil {

	/// <summary>
	/// Readers pass only the file name without extension to Resources.Load, so these paths must
	/// stay inside a Resources folder for writes and reads to refer to the same file.
	/// </summary>
	public static readonly string xmlEditorPath = "Assets/Unify/Resources/RegisterGroups.xml";
	public static readonly string iniEditorPath = "Assets/Unify/Resources/RegisterValues.txt"; //Writer is disabled
	public static readonly string runtimeVariablesEditorPath = "Assets/Unify/Resources/RegisterData.xml";

	/// <summary>
	/// A multi-character separator, so "1[;]2[;]3" splits into three values and empty text gives
	/// one empty value.
	/// </summary>
	public static readonly string valuesSeparatorString = "[;]";

	/// <summary>
	/// Passing false means no byte-order mark is written.
	/// </summary>
	private static readonly Encoding encodingUTF8 = new UTF8Encoding(false);

	/// <summary>
	/// Builds the XML in memory using the MasterData settings, then overwrites the file as UTF-8.
	/// Scope and type are written as enum names so that Enum.Parse in the readers accepts them.
	/// </summary>
	public static void WriteXML(List<RegisterData> itemsList) {
		if(!Application.isEditor) return;
		using(MemoryStream stream = new MemoryStream()) {
			using(XmlWriter writer = XmlWriter.Create(stream, MasterData.m_sXMLSettings)) {
				writer.WriteStartDocument();
				writer.WriteComment(string.Empty);
				writer.WriteStartElement("Registers");
				writer.WriteComment(string.Empty);
				foreach(RegisterData input in itemsList) {
					writer.WriteStartElement("Slot");
					writer.WriteAttributeString("key", input.key);
					writer.WriteAttributeString("name", input.name);
					writer.WriteAttributeString("lines", input.valuesLineCount.ToString());
					writer.WriteAttributeString("columns", input.valuesColumnCount.ToString());
					writer.WriteAttributeString("scope", input.scope.ToString());
					writer.WriteAttributeString("type", input.type.ToString());
					writer.WriteEndElement();
				}
				writer.WriteComment(string.Empty);
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}

			string text = encodingUTF8.GetString(stream.ToArray());
			File.WriteAllText(xmlEditorPath, text, encodingUTF8);
		}
	}

	/// <summary>
	/// In the editor, a missing resource causes an empty Registers file to be written, and an empty
	/// list is returned. Missing attributes keep RegisterData defaults. Bad enum text is logged and
	/// left at its default, and non-numeric lines or columns are ignored.
	/// </summary>
	public static List<RegisterData> ReadXML() {
		var itemsList = new List<RegisterData>();
		var resourceFile = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(xmlEditorPath));
		if(resourceFile == null) {
			WriteXML(itemsList);
			return itemsList;
		}
		var text = resourceFile.text;
		XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true };

		using(StringReader textReader = new StringReader(text))
		using(XmlReader reader = XmlReader.Create(textReader, settings)) {
			XmlDocument doc = new XmlDocument();
			doc.Load(reader);
			foreach(XmlNode xmlNode in doc.SelectNodes("Registers/Slot")) {
				var rd = new RegisterData();
				if(xmlNode.Attributes["key"] != null)
					rd.key = xmlNode.Attributes["key"].Value;
				if(xmlNode.Attributes["name"] != null)
					rd.name = xmlNode.Attributes["name"].Value;
				if(xmlNode.Attributes["scope"] != null) {
					try {
						rd.scope = (RegisterScope)Enum.Parse(typeof(RegisterScope), xmlNode.Attributes["scope"].Value);
					} catch(Exception e) {
						UnifyDebugger.LogException(e);
					}
				}
				if(xmlNode.Attributes["type"] != null) {
					try {
						rd.type = (RegisterType)Enum.Parse(typeof(RegisterType), xmlNode.Attributes["type"].Value);
					} catch(Exception e) {
						UnifyDebugger.LogException(e);
					}
				}

				int lines, columns;
				if(xmlNode.Attributes["lines"] != null && Int32.TryParse(xmlNode.Attributes["lines"].Value, out lines)) {
					rd.valuesLineCount = lines;
				}
				if(xmlNode.Attributes["columns"] != null && Int32.TryParse(xmlNode.Attributes["columns"].Value, out columns)) {
					rd.valuesColumnCount = columns;
				}

				itemsList.Add(rd);
			}
		}
		return itemsList;
	}

	public static void ExportInitData(Dictionary<string, string> initData) {
	}

	/// <summary>
	/// Importa data do arquivo RegisterValues.txt.
	/// Estes são os valores iniciais de Register.
	/// Quando o aplicativo está rodando em runtime,
	/// este método procura no mesmo diretório do executável
	/// por um arquivo chamado config.ini; se o arquivo
	/// existir, ele prefere as configurações e valores
	/// deste arquivo em vez dos valores do RegisterValues.txt.
	/// </summary>
	/// <returns></returns>
	public static Dictionary<string, string> ImportInitData() {
		var initData = new Dictionary<string, string>();
		string text = string.Empty;

		// Outside the web player, config.ini is preferred over a local RegisterValues.txt. Empty
		// or missing text then falls back to the Resources asset.
		if(!Application.isWebPlayer) {
			if(IDEFileUtil.FileExists("config.ini")) {
				text = IDEFileUtil.ReadAllText("config.ini");
			} else if(IDEFileUtil.FileExists(Path.GetFileName(iniEditorPath))) {
				text = IDEFileUtil.ReadAllText(Path.GetFileName(iniEditorPath));
			}
		}

		if(string.IsNullOrEmpty(text)) {
			var resourceFile = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(iniEditorPath));
			if(resourceFile != null) {
				text = resourceFile.text;
			}
		}

		if(string.IsNullOrEmpty(text)) return initData;

		using(StringReader reader = new StringReader(text)) {
			string line;
			while((line = reader.ReadLine()) != null) {
				// Skips blank lines and lines starting with //, ;, #, ' or =. A line starting with
				// = would have an empty key.
				if(string.IsNullOrEmpty(line) || line.StartsWith("//") || line.StartsWith(";") || line.StartsWith("#") || line.StartsWith("'") || line.StartsWith("=")) continue;

				try {
					// A line without '=' gives -1, and Substring(0, -1) throws. The catch logs the
					// error and the line is skipped.
					int separator = line.IndexOf('=');
					string key = line.Substring(0, separator).Trim();
					string value = line.Substring(separator + 1).Trim();

					//Remove aspas da string
					if((value.StartsWith("\"") && value.EndsWith("\"")) || (value.StartsWith("'") && value.EndsWith("'"))) {
						value = value.Substring(1, value.Length - 2);
					}

					// A repeated key keeps the last value read.
					if(!initData.ContainsKey(key)) {
						initData.Add(key, value);
					} else {
						initData[key] = value;
					}
				} catch(Exception) {
					UnifyDebugger.LogError("Error while parsing register init file on line: " + line);
				}
			}
		}

		return initData;
	}

	public static void WriteToDatabase(List<RegisterData> itemsList) {
		if(!Application.isEditor) return;
	}

	public static List<RegisterData> ReadFromDatabase() {
		var itemsList = new List<RegisterData>();
		return itemsList;
	}

	/// <summary>
	/// Lê o arquivo que armazena as últimas informações dos valores de registers.
	/// Esses valores serão carregados pelo RegisterManager na inicialização.
	/// </summary>
	/// <returns>The runtime variables XML.</returns>
	public static List<RegisterData> ReadRuntimeVariablesXML() {
		var itemList = new List<RegisterData>();

		var resourceFile = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(runtimeVariablesEditorPath));
		if(resourceFile == null)
			return itemList;

		var text = resourceFile.text;
		XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true };

		using(StringReader textReader = new StringReader(text))
		using(XmlReader reader = XmlReader.Create(textReader, settings)) {
			XmlDocument doc = new XmlDocument();
			doc.Load(reader);
			foreach(XmlNode xmlNode in doc.SelectNodes("RegisterData/Reg")) {
				if(xmlNode.Attributes["key"] == null) continue;
				foreach(XmlNode dataNode in xmlNode.SelectNodes("Data")) {
					var rd = new RegisterData();
					rd.key = xmlNode.Attributes["key"].Value;
					if(xmlNode.Attributes["scope"] != null) {
						try {
							rd.scope = (RegisterScope)Enum.Parse(typeof(RegisterScope), xmlNode.Attributes["scope"].Value);
						} catch(Exception e) {
							UnifyDebugger.LogException(e);
						}
					}
					if(xmlNode.Attributes["type"] != null) {
						try {
							rd.type = (RegisterType)Enum.Parse(typeof(RegisterType), xmlNode.Attributes["type"].Value);
						} catch(Exception e) {
							UnifyDebugger.LogException(e);
						}
					}
					if(dataNode.Attributes["location"] != null) {
						rd.location = dataNode.Attributes["location"].Value;
					}
					int lines, columns;
					if(dataNode.Attributes["lines"] != null && Int32.TryParse(dataNode.Attributes["lines"].Value, out lines)) {
						rd.valuesLineCount = lines;
					}
					if(dataNode.Attributes["columns"] != null && Int32.TryParse(dataNode.Attributes["columns"].Value, out columns)) {
						rd.valuesColumnCount = columns;
					}

					rd.values = dataNode.InnerText.Split(new[] { valuesSeparatorString }, StringSplitOptions.None);

					itemList.Add(rd);
				}
			}
		}

		//Importa informações da estrutura dos registers (nome, tipo, escopo, quantidade de valores)
		var registers = ReadXML();
		for(int i = 0; i < itemList.Count; i++) {
			var register = registers.Find(reg => reg.key == itemList[i].key);
			if(register != null) {
				itemList[i].name = register.name;
				itemList[i].scope = register.scope;
				itemList[i].type = register.type;
			} else {
				// i-- undoes the loop increment after a removal, so the element that shifted into
				// slot i is still checked.
				itemList.RemoveAt(i--);
			}
		}

		return itemList;
	}
}
