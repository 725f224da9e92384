using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using USBRecoveryCreator.Utilities;

namespace USBRecoveryCreator.Common
{
    public class LanguageParser
    {
        public static Dictionary<string, string> ParseLanguageXML(Stream fileStream)
        {
            XmlDocument resXML = new XmlDocument();
            resXML.Load(fileStream);
            XmlNodeList listNodeString = resXML.SelectNodes("LocalInfo/String");
            Dictionary<string, string> localinfo = new Dictionary<string, string>();
            foreach (XmlNode compNode in listNodeString)
            {
                localinfo.Add(compNode.Attributes["Id"].Value, compNode.Attributes["value"].Value);
            }
            return localinfo;
        }
    }
}
