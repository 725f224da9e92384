using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using USBRecoveryCreator.Common;
using Xunit;

namespace USBRecoveryCreator.Tests
{
    /// <summary>
    /// The language file holds every text the code reads.
    /// </summary>
    public class LanguageFileTests
    {
        [Fact]
        public void LanguageFileHoldsEveryKeyTheCodeReads()
        {
            // The repository root is the folder above the test output that holds src/Language/en-US.xml.
            DirectoryInfo root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up one folder at a time; if no ancestor holds the file, Parent becomes null
            // and the test stops with a NullReferenceException.
            while (!System.IO.File.Exists(Path.Combine(root.FullName, "src", "Language", "en-US.xml")))
            {
                root = root.Parent;
            }
            string src = Path.Combine(root.FullName, "src");

            Dictionary<string, string> languageInfo;
            using (Stream stream = System.IO.File.OpenRead(Path.Combine(src, "Language", "en-US.xml")))
            {
                languageInfo = LanguageParser.ParseLanguageXML(stream);
            }

            // LanguageInfo["key"] in the code, {x:Static app:App.LanguageInfo}, Path=[key] in the views.
            List<string> usedKeys = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .Concat(Directory.GetFiles(src, "*.xaml", SearchOption.AllDirectories))
                .SelectMany(file => Regex.Matches(System.IO.File.ReadAllText(file), "LanguageInfo(?:\\[\"|\\}, Path=\\[)([^\"\\]]+)").Cast<Match>())
                .Select(match => match.Groups[1].Value)
                .Distinct()
                .ToList();
            // Only keys written literally in the two forms above are found.
            List<string> missingKeys = usedKeys.Where(key => !languageInfo.ContainsKey(key)).ToList();

            // Guards against the search matching nothing, which would let the missing-keys check
            // pass without testing any key.
            Assert.NotEmpty(usedKeys);
            Assert.Empty(missingKeys);
        }
    }
}
