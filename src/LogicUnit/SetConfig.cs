/*
 * Reads and writes the value attribute of an element named after the key under
 * configuration/appSettings in user.config in the application base directory. Each call loads the
 * file again, and any error is swallowed.
 */
using System;
using System.Xml;

namespace SolteTra.LogicUnit
{
    public class SetConfig
    {
        static XmlDocument doc;
        static string strValue=string.Empty;

        public static void setConfig(string key, string value)
        {
            try
            {
                doc = new XmlDocument();
                // With no resolver, external resources such as DTDs are not fetched while loading.
                doc.XmlResolver = null;
                string fileName = System.AppDomain.CurrentDomain.BaseDirectory + "user.config";	// 设置文档路径
                doc.Load(fileName);                                                         // 加载 XML 文档
                // The key is an element name in the path: "appVer" selects
                // configuration/appSettings/appVer, not an add element with a key attribute.
                XmlNode _xn = doc.SelectSingleNode("configuration/appSettings/" + key);     // 查找节点
                XmlElement _xe = (XmlElement)_xn;
                // A missing node leaves _xe null, so this throws, the catch swallows it and the
                // file is not saved.
                _xe.SetAttribute("value", value);                                           // 设置节点的 value 属性值
                doc.Save(fileName);                                                         // 保存xml文档                  
            } 
            catch { }
        }
        /// <summary>
        /// flag picks the default for a missing or empty value: 1 gives "false", 2 gives "0", and
        /// any other value an empty string.
        /// </summary>
        public static string GetConfig(string key,int flag)       //GetConfig("appVer", 2)
        {
            strValue = string.Empty;
            try
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                string fileName = System.AppDomain.CurrentDomain.BaseDirectory + "user.config";	
                doc.Load(fileName);                                                         
                XmlNode _xn = doc.SelectSingleNode("configuration/appSettings/" + key);     
                XmlElement _xe = (XmlElement)_xn;                                
                strValue = _xe.Attributes["value"].Value;                                  
            }
            catch {  }
            // A missing file, node or attribute, or an empty value, all end here with strValue
            // empty.
            if (strValue == string.Empty )
            {
                if (flag == 1)
                    return "false";
                else if (flag == 2)
                    return "0";
            }
            return strValue;
        }
    }
}
