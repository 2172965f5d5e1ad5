/*
 * Saves an object to an XML file with XmlSerializer, using its runtime type, and loads one back as
 * T. A missing file loads as default(T), which is null for classes.
 */
using System.IO;
using System.Xml.Serialization;

namespace lanrilin.Files
{
    /// <summary>
    /// 对象的XML保存和读取
    /// </summary>
    public static class XmlManager
    {
        public static void SaveFile(object obj, string path)
        {
            // StreamWriter creates or overwrites the file at path.
            using (StreamWriter writer = new StreamWriter(path))
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            }
        }

        /// <summary>
        /// 文件不存在时返回默认值
        /// </summary>
        public static T Load<T>(string path)
        {
            if (!File.Exists(path))
                return default(T);
            using (StreamReader reader = new StreamReader(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
