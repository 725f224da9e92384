/*
 * Converts objects to and from XML with XmlSerializer, and reads the PATH and MD5 attributes of a
 * list file's FILE entries into LST records. Each method catches every exception and logs it,
 * adding details only when extensive logging is on. It then returns a fallback: the type default,
 * an empty string or an empty list. The methods do not depend on each other and need no call
 * order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;

namespace USBRecoveryCreator.Common
{
    public static class RecoveryParser
    {
        private static string SerializedString = string.Empty;

        public static T XMLDeserialize<T>(string rawXml)
        {
            // For reference types, default is null, so malformed input reaches callers as null.
            T result = default;
            try
            {
                StringReader reader = new StringReader(rawXml);
                XmlSerializer deserializer = new XmlSerializer(typeof(T));
                result = (T)deserializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("There was an exception caused during deserialization of data:", ex);
                }
                Logger.Log("Deserialization of data failed");
            }
            return result;
        }


        public static string Serialize<T>(T source)
        {
            string xmlData = string.Empty;
            try
            {

                using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
                {
                    using (XmlWriter writer = XmlWriter.Create(stringWriter))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        serializer.Serialize(writer, source);
                        
                    }
                    // ToString is read only after the XmlWriter is disposed, which flushes its
                    // buffered output into the StringWriter; reading it earlier could give
                    // incomplete XML.
                    xmlData = stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("There was an exception caused during serialization of data:", ex);
                }
                Logger.Log("Deserialization of data failed");
            }
            return xmlData;
        }

        public static List<LST> ParseLST(string fileName)
        {
            List<LST> lstValues = new List<LST>();
            try
            {
                XDocument md5Doc = XDocument.Load(fileName);

                // Every FILE element at any depth becomes an LST whose validity starts as the
                // string Invalid; one FILE lacking PATH or MD5 throws, and the catch returns an
                // empty list, dropping all entries.
                lstValues = md5Doc.Descendants("FILE").Select(lst => new LST
                {
                    Name = lst.Attribute("PATH").Value,
                    FileLevelMD5 = lst.Attribute("MD5").Value,
                    IsFileLevelMD5Valid = "Invalid"
                }).ToList();
            }
            catch (Exception ex)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("There was an exception caused during parsing of lst file", ex);
                }
                Logger.Log("Parsing of list file failed");
            }
            return lstValues;
        }
    }
}
