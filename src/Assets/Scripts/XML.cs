using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

public class XML {
    /// <summary>
    /// Create the user XML, making its folders.
    /// </summary>
    public static void CreateUserXML(string fileName, string data) {
        FileInfo file = new FileInfo(Application.persistentDataPath + "/" + fileName);
        file.Directory.Create();
        File.WriteAllText(file.FullName, data);
    }

    /// <summary>
    /// Loads the user XML; "" when the file is missing.
    /// </summary>
    public static string LoadUserXML(string fileName) {
        string filePath = Application.persistentDataPath + "/" + fileName;
        if (!File.Exists(filePath)) {
            return "";
        }
        return File.ReadAllText(filePath).TrimStart('\uFEFF');
    }

    /// <summary>
    /// Loads the app bundle XML through WWW, as DAT does; "" when the file is missing.
    /// </summary>
    public static string LoadAppBundleXML(string fileName) {
        string filePath = Application.streamingAssetsPath + "/" + fileName;
        using (WWW www = new WWW(filePath)) {
            while (!www.isDone) ;
            if (www.error != null) {
                Utils.LogWarning("XML:LoadAppBundleXML() filePath:" + filePath + " ERROR:" + www.error);
                return "";
            }
            return www.text.TrimStart('\uFEFF');
        }
    }

    public static XmlElement LoadAppBundleXmlElement(string fileName) {
        string data = LoadAppBundleXML(fileName);
        if (data == "") {
            return null;
        }
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(data);
        return doc.DocumentElement;
    }

    public static string SerializeObject(object obj, string typeName) {
        XmlSerializer serializer = new XmlSerializer(obj != null ? obj.GetType() : FindType(typeName));
        using (StringWriter writer = new Utf8StringWriter()) {
            serializer.Serialize(writer, obj);
            return writer.ToString();
        }
    }

    /// <summary>
    /// Deserializes the XML as the class named typeName; null when it fails.
    /// </summary>
    public static object DeserializeObject(string xml, string typeName) {
        try {
            XmlSerializer serializer = new XmlSerializer(FindType(typeName));
            using (StringReader reader = new StringReader(xml.TrimStart('\uFEFF'))) {
                return serializer.Deserialize(reader);
            }
        } catch (Exception e) {
            Utils.LogWarning("XML:DeserializeObject() " + typeName + " ERROR:" + e.Message);
            return null;
        }
    }

    private static Type FindType(string typeName) {
        foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
            Type type = assembly.GetType(typeName);
            if (type != null) {
                return type;
            }
        }
        return null;
    }

    private class Utf8StringWriter : StringWriter {
        public override Encoding Encoding {
            get { return Encoding.UTF8; }
        }
    }
}
