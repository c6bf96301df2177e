/*
 * Checks that the shipped XML data under src holds every node the code reads. One test resolves
 * each quoted /MakeMe3D/ path found in the source files against MakeMe3D.xml. The other resolves
 * fixed relative paths through Select in every profile file, checks number formats and requires
 * one default profile per folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace MakeMe3D.Tests
{
    public class DataFilesTests
    {
        // "a|b" means: select a, take its FirstChild, then select b there (as SyncVideoProfile does).
        static readonly string[] VideoPaths =
        {
            "@sName", "@m_dwDefaultProfile", "m_CmDevice/vDeviceScreenSizes/*/@sName",
            "m_CmDevice/vDeviceFrameRate/@vlValues",
            "m_CmFile/m_CmVideo/vEncoders|iBitrate/@minValue", "m_CmFile/m_CmVideo/vEncoders|iBitrate/@maxValue",
            "m_CmFile/m_CmVideo/vEncoders|iBitrate/@value", "m_CmFile/m_CmVideo/vEncoders|iResize_width/@value",
            "m_CmFile/m_CmVideo/vEncoders|iResize_height/@value", "m_CmFile/dFrameRate/@value",
            "m_CmFile/m_CmAudio/vEncoders|eStereoMode/@dwUserChoice",
            "m_CmFile/m_CmAudio/vEncoders|vSampletrate/@vlValues", "m_CmFile/m_CmAudio/vEncoders|vSampletrate/@lUserChoice",
            "m_CmFile/m_CmAudio/vEncoders|vBitrate/@vlValues", "m_CmFile/m_CmAudio/vEncoders|vBitrate/@lUserChoice",
            "m_CmFile/eImageEnhanceMode/@dwUserChoice", "m_CmFile/eResizeMode/@dwUserChoice",
            "m_CmFile/bChangeFrameRate/@value", "m_CmFile/llSplittingSize/@value",
            "m_CmFile/llSplittingSize/@hrChangeable", "m_CmFile/sFileExt/@defValue",
        };
        static readonly string[] In2OutPaths = { "@sName", "@m_dwDefaultProfile", "m_CmFile/sFileExt/@defValue" };

        /// <summary>
        /// Walks up from the test's base directory to the first ancestor holding a src folder.
        /// </summary>
        static string SrcDir()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "src")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "src");
        }

        /// <summary>
        /// A missing node at either step gives null, which the tests report as an unresolved path.
        /// </summary>
        static XmlNode Select(XmlElement root, string path)
        {
            string[] parts = path.Split('|');
            XmlNode node = root.SelectSingleNode(parts[0]);
            return parts.Length == 1 || node == null ? node : node.FirstChild?.SelectSingleNode(parts[1]);
        }

        [Fact]
        public void EveryTextTheCodeSelectsIsInMakeMe3DXml()
        {
            string src = SrcDir();
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(src, "MakeMe3D.xml"));
            string[] paths = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"(/MakeMe3D/[^\"]*)\"").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToArray();
            // Keeps the next assertion from passing when the regex matches nothing.
            Assert.NotEmpty(paths);
            // A failure prints every path that selects nothing or a blank Value; an element's
            // Value is null, so each path must end at an attribute or text node.
            Assert.Equal("", string.Join(", ", paths.Where(p => string.IsNullOrWhiteSpace(doc.SelectSingleNode(p)?.Value))));
        }

        [Fact]
        public void ShippedProfilesHoldWhatTheCodeSelects()
        {
            string src = SrcDir();
            foreach (var set in new[] { Tuple.Create("Profiles/Video", VideoPaths), Tuple.Create("In2Out", In2OutPaths) })
            {
                string[] files = Directory.GetFiles(Path.Combine(src, set.Item1), "*.xml");
                // An empty folder fails here instead of passing with no file checked.
                Assert.NotEmpty(files);
                // Reset for each set, so each folder needs exactly one default file.
                int defaults = 0;
                foreach (string file in files)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file);
                    XmlElement root = doc.DocumentElement;
                    Assert.Equal(new string[0], set.Item2.Where(p => Select(root, p) == null).Select(p => Path.GetFileName(file) + ": " + p).ToArray());
                    if (root.GetAttribute("m_dwDefaultProfile") == "1") defaults++;
                    // In2Out files stop after the path check.
                    if (set.Item2 != VideoPaths) continue;
                    foreach (XmlNode size in root.SelectNodes("m_CmDevice/vDeviceScreenSizes/*/@sName"))
                    {
                        // A name with a colon loses its last word, so "640 x 480 4:3" becomes "640
                        // x 480"; its first and last words must then parse as decimal integers, or
                        // the thrown exception fails the test.
                        string s = size.Value.Contains(":") ? size.Value.Remove(size.Value.LastIndexOf(' ')) : size.Value;
                        Convert.ToInt32(s.Remove(s.IndexOf(' ')), 10);
                        Convert.ToInt32(s.Substring(s.LastIndexOf(' ') + 1), 10);
                    }
                    // Both attributes passed the presence check above, so Value is never read from
                    // null.
                    foreach (string list in new[] { "m_CmDevice/vDeviceFrameRate/@vlValues", "m_CmFile/m_CmAudio/vEncoders|vBitrate/@vlValues" })
                        Assert.All(Select(root, list).Value.Split(';'), v => Convert.ToInt32(v, 10));
                    Assert.Equal(6, Select(root, "m_CmFile/m_CmAudio/vEncoders|vBitrate/@vlValues").Value.Split(';').Length);
                }
                Assert.Equal(1, defaults);
            }
        }
    }
}
