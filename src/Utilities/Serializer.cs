using USBRecoveryCreator.Common;

namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// Reads the support site's XML answers into model objects.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Deserializes an XML text through RecoveryParser; callable as a string extension.
        /// </summary>
        /// <typeparam name="T">Type of the root element.</typeparam>
        /// <param name="xml">The XML text.</param>
        /// <returns>The object, or default(T) when the text is not a T.</returns>
        public static T Deserialize<T>(this string xml)
        {
            return RecoveryParser.XMLDeserialize<T>(xml);
        }
    }
}
