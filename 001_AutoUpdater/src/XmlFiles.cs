/*
 * XmlDocument that loads its file in the constructor, so a missing or malformed file throws at
 * construction.
 */
using System.Xml;

namespace AutoUpdater
{
    /// <summary>
    /// 从文件加载的xml文档
    /// </summary>
    public class XmlFiles : XmlDocument
    {
        public XmlFiles(string xmlFile)
        {
            this.Load(xmlFile);
        }
    }
}
