/*
 * Loads one XML file, usually a Web.config, into an in-memory XmlDocument. It reads and rewrites
 * connection strings, appSettings entries and any XPath target in that document, then writes the
 * result back to the same path. The typed constructor resolves the path and loads the document at
 * once. Every edit method then works on that shared document, and nothing reaches disk until Save
 * is called. The parameterless constructor loads nothing, so XMLDoc and XMLDocumentPath must be
 * set before any other member is used.
 */
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace Setup
{
    public class SIXmlHelper
    {
        /// <summary>
        /// Shared in-memory document that every query and edit method works on; it is null until a
        /// constructor loads it or XMLDoc is set.
        /// </summary>
        private XmlDocument _xmlDoc;
        private XmlType _xmlType;
        /// <summary>
        /// Used both for loading and by Save; setting it after loading changes where Save writes
        /// but does not reload the document.
        /// </summary>
        private string _xmlDocumentPath = string.Empty;
        public string XMLDocumentPath
        {
            get
            {
                return this._xmlDocumentPath;
            }
            set
            {
                this._xmlDocumentPath = value;
            }
        }
        public XmlDocument XMLDoc
        {
            get
            {
                return this._xmlDoc;
            }
            set
            {
                this._xmlDoc = value;
            }
        }

        /// <summary>
        /// Loads nothing and leaves the document null, so calling a query or edit method before
        /// assigning XMLDoc throws NullReferenceException.
        /// </summary>
        public SIXmlHelper() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="xmlType"></param>
        /// <param name="xmlPath">文件目录</param>
        public SIXmlHelper(XmlType xmlType, string xmlPath)
        {
            this._xmlType = xmlType;
            // For WebConfig, xmlPath is a directory and the file name is appended, e.g. C:\site
            // becomes C:\site\Web.config; for the other types, xmlPath must already name the file.
            if (xmlType == XmlType.WebConfig)
            {
                this._xmlDocumentPath = Path.Combine(xmlPath, "Web.config");
            }
            else
            {
                this._xmlDocumentPath = xmlPath;
            }
            // Loading happens inside the constructor, so a missing or malformed file makes
            // construction itself throw.
            this.Initialize();
        }

        #region 公共方法
        /// <summary>
        /// 初始化
        /// </summary>
        private void Initialize()
        {
            this._xmlDoc = new XmlDocument();
            this._xmlDoc.Load(this._xmlDocumentPath);
        }
        /// <summary>
        /// 读取web.config
        /// </summary>
        /// <param name="strKeyName"></param>
        /// <returns></returns>
        public string GetConnectionString(string strKeyName)
        {
            // Looks up the add element under connectionStrings whose name attribute equals the
            // key; a missing entry yields an empty string rather than null.
            string strXpath = string.Format("/configuration/connectionStrings/add[@name='{0}']", strKeyName);

            XmlNode attributeNode = _xmlDoc.SelectSingleNode(strXpath);
            if (attributeNode != null)
            {
                return attributeNode.Attributes["connectionString"].InnerText;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 修改web.config
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="strValue"></param>
        public void ModifyWebConfigConnectionString(string keyName, string strValue)
        {
            string strXpath = "/configuration/connectionStrings/add[@name='" + keyName + "']";

            XmlNode attributeNode = _xmlDoc.SelectSingleNode(strXpath);
            // An unknown key is ignored silently, and no connection string entry is created.
            if (attributeNode != null)
            {
                attributeNode.Attributes["connectionString"].InnerText = strValue;
            }
        }

        public void ModifyWebConfigAppSettings(IDictionary<string, string> keyValues)
        {
            string strXpath = "/configuration/appSettings/add[@key='{0}']";
            XmlNode attributeNode;
            // Each pair is updated on its own; keys with no matching add element are skipped
            // without error, and nothing is added for them.
            foreach (var item in keyValues)
            {
                attributeNode = _xmlDoc.SelectSingleNode(string.Format(strXpath, item.Key));
                if (attributeNode != null)
                {
                    attributeNode.Attributes["value"].InnerText = item.Value;
                }
            }
        }

        /// <summary>
        /// 配置文件修改
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void ModifyWebConfigAppSettings(string key, string value)
        {
            string strXpath = "/configuration/appSettings/add[@key='{0}']";

            XmlNode attributeNode = _xmlDoc.SelectSingleNode(string.Format(strXpath, key));

            if (attributeNode != null)
            {
                attributeNode.Attributes["value"].InnerText = value;
            }
        }
        /// <summary>
        /// AddOrUpdateAppSettings AppSetting
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddOrUpdateWebConfigAppSttings(string key, string value)
        {
            // If the appSettings section itself is absent, nothing is written and no error is
            // raised.
            XmlNode appSetting = _xmlDoc.SelectSingleNode("/configuration/appSettings");
            if (appSetting != null)
            {
                XmlNode keyNode = appSetting.SelectSingleNode(string.Format("add[@key='{0}']", key));
                if (keyNode != null)
                {
                    keyNode.Attributes["value"].InnerText = value;
                }
                else
                {
                    XmlElement ele = _xmlDoc.CreateElement("add");
                    ele.SetAttribute("key", key);
                    ele.SetAttribute("value", value);
                    // The new entry is inserted before the existing children, so it becomes the
                    // first add element in appSettings.
                    appSetting.PrependChild(ele);
                }
            }
        }
        /// <summary>
        /// 配置文件修改
        /// </summary>
        /// <param name="xpath"></param>
        /// <param name="value"></param>
        public void ModifyByXPath(string xpath, string value)
        {
            XmlNode attributeNode = _xmlDoc.SelectSingleNode(xpath);

            if (attributeNode != null)
            {
                // For an attribute XPath this replaces the attribute value; for an element it
                // replaces all of its child content with plain text.
                attributeNode.InnerText = value;
            }
        }
        /// <summary>
        /// 配置文件修改
        /// </summary>
        /// <param name="xpath"></param>
        /// <param name="value"></param>
        public void AppendByXPath(string xpath, string value)
        {
            XmlNode attributeNode = _xmlDoc.SelectSingleNode(xpath);

            if (attributeNode != null)
            {
                // Concatenates onto the current text, e.g. "a;b" plus ";c" gives "a;b;c"; repeated
                // calls keep appending.
                attributeNode.InnerText += value;
            }
        }
        /// <summary>
        /// 保存文件
        /// </summary>
        public void Save()
        {
            // Writes all in-memory edits back to the stored path, overwriting the file there.
            this._xmlDoc.Save(this._xmlDocumentPath);
        }

        /// <summary>
        /// 获取配置文件根节点
        /// </summary>
        /// <returns></returns>
        public XmlElement GetParentNode()
        {
            // Returns the document's root element, which is the configuration element for a config
            // file.
            return XMLDoc.DocumentElement;
        }

        /// <summary>
        /// 读取节点信息
        /// </summary>
        /// <param name="xpath"></param>
        /// <returns></returns>
        public XmlNodeList GetNodes(string xpath)
        {
            // Runs the XPath against the whole document and returns every match.
            return XMLDoc.SelectNodes(xpath);
        }
        #endregion
    }

    /// <summary>
    /// Controls how the constructor treats its path argument; only WebConfig appends a file name.
    /// </summary>
    public enum XmlType
    {
        WebConfig,
        AppConfig,
        XmlDoc
    }
}
