/*
 * Reads a localisation XML stream into a dictionary that maps each LocalInfo/String element's Id
 * attribute to its value attribute.
 */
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
            XmlNodeList stringNodes = resXML.SelectNodes("LocalInfo/String");
            Dictionary<string, string> localinfo = new Dictionary<string, string>();
            foreach (XmlNode stringNode in stringNodes)
            {
                // Add throws on a repeated Id, and a missing attribute throws too; neither is
                // caught here.
                localinfo.Add(stringNode.Attributes["Id"].Value, stringNode.Attributes["value"].Value);
            }
            return localinfo;
        }
    }
}
