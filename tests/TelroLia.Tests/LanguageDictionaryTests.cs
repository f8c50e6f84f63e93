/*
 * Checks the language XAML dictionaries in the source tree, found by walking up from the test
 * binaries to the folder holding src/TelroLia.csproj. Each code App.xaml.cs passes to
 * LanguageSupport.Add must be compiled into the app. Every dictionary must match English in keys,
 * markers and empty entries. Every Lan key named in code or views must exist in English.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace TelroLia.Tests
{
    /// <summary>
    /// The dictionaries LanguageManager.ChangeCulture loads for the codes App startup chooses.
    /// </summary>
    public class LanguageDictionaryTests
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string SourceFolder = FindSourceFolder();
        private static readonly string LanguageFolder = Path.Combine(SourceFolder, "Resources", "Language");

        /// <summary>
        /// The markers the code replaces; the four website markers count as one.
        /// </summary>
        private static readonly Regex Marker = new Regex(@"<%(app_name|Decline|BRIVERIA_PP|I agree)%>|%(anonymous data|BRIVERIA_PP)%|""URL""|%URL%|\(URL\)|（URL）");

        [Fact]
        public void EveryChosenCodeHasADictionaryBuiltIntoTheApp()
        {
            string app = File.ReadAllText(Path.Combine(SourceFolder, "App.xaml.cs"));
            // Captures the quoted argument of each LanguageSupport.Add call in the source text,
            // e.g. LanguageSupport.Add("de") gives de; a call written with a variable is not
            // found.
            List<string> codes = Regex.Matches(app, @"LanguageSupport\.Add\(""([^""]+)""\)").Select(m => m.Groups[1].Value).ToList();

            HashSet<string> built = new HashSet<string>();
            // WPF compiles each XAML page into g.resources as a lowercase .baml entry, so
            // resources/language/de.baml shows that de.xaml was built in.
            using (Stream resources = typeof(GlobalVariable).Assembly.GetManifestResourceStream("TelroLia.g.resources"))
            using (ResourceReader reader = new ResourceReader(resources))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    built.Add((string)entry.Key);
                }
            }

            // Checking the count keeps a regex that finds nothing from passing the All check with
            // an empty list.
            Assert.Equal(19, codes.Count);
            Assert.All(codes, code => Assert.Contains($"resources/language/{code}.baml", built));
        }

        [Fact]
        public void EveryDictionaryHasTheEnglishKeysAndMarkers()
        {
            Dictionary<string, string> english = ReadDictionary("en");

            foreach (string file in Directory.GetFiles(LanguageFolder, "*.xaml"))
            {
                Dictionary<string, string> texts = ReadDictionary(Path.GetFileNameWithoutExtension(file));
                Assert.Equal(english.Keys.OrderBy(k => k), texts.Keys.OrderBy(k => k));
                foreach (KeyValuePair<string, string> text in texts)
                {
                    // Markers sorts the matches, so languages may order markers differently, but
                    // each must occur as often as in English.
                    Assert.True(Markers(english[text.Key]) == Markers(text.Value), $"{Path.GetFileName(file)} {text.Key}: {text.Value}");
                    Assert.Equal(english[text.Key].Length == 0, text.Value.Length == 0);
                }
            }
        }

        [Fact]
        public void EveryKeyTheCodeAndViewsAskForIsInEnglish()
        {
            Dictionary<string, string> english = ReadDictionary("en");
            HashSet<string> asked = new HashSet<string>();
            foreach (string file in Directory.GetFiles(SourceFolder, "*.*", SearchOption.AllDirectories)
                .Where(f => (f.EndsWith(".cs") || f.EndsWith(".xaml")) && !f.StartsWith(LanguageFolder)))
            {
                asked.UnionWith(Regex.Matches(File.ReadAllText(file), @"\bLan\d{4}_\w+").Select(m => m.Value));
            }
            // PolicyPages builds its paragraph keys from a counter.
            for (int i = 0; i < 11; ++i)
            {
                // i from 0 to 10 gives Lan0035_PP1 through Lan0045_PP11.
                asked.Add($"Lan00{i + 35}_PP{i + 1}");
            }

            Assert.Contains("Lan0003_LaunchAfterInstall", asked);
            Assert.All(asked, key => Assert.True(english.ContainsKey(key), key));
            Assert.NotEmpty(english["Lan0035_PP1"]);
        }

        private static Dictionary<string, string> ReadDictionary(string code)
        {
            XElement root = XDocument.Load(Path.Combine(LanguageFolder, code + ".xaml")).Root;
            // ToDictionary throws on a repeated x:Key, and on an entry without x:Key, whose key is
            // null.
            return root.Elements().ToDictionary(
                e => (string)e.Attribute(Xaml + "Key"),
                e => e.Name.LocalName == "Static" && (string)e.Attribute("Member") == "sys:String.Empty" ? string.Empty : TextOf(e));
        }

        private static string TextOf(XElement entry)
        {
            // Apart from x:Static of sys:String.Empty, only String entries are accepted; any other
            // element fails here.
            Assert.Equal("String", entry.Name.LocalName);
            return entry.Value;
        }

        private static string Markers(string text)
        {
            // Every URL form counts as URL, so a translation may use %URL% where English has
            // (URL); e.g. "See (URL) in <%app_name%>" gives the sorted pair <%app_name%> and URL.
            return string.Join(" ", Marker.Matches(text).Select(m => m.Value.Contains("URL") ? "URL" : m.Value).OrderBy(m => m));
        }

        private static string FindSourceFolder()
        {
            DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "src", "TelroLia.csproj")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "src");
        }
    }
}
