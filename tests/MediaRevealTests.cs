/*
 * xUnit tests for MediaReveal. Analyzing a sample video is expected to fill its string fields and
 * whole-second duration with known figures. Analyzing an unreadable file after a good one is
 * expected to clear every field again. IsCSS, given a VIDEO_TS.IFO path, is expected to tell
 * scrambled VOB data in the same folder from clear data.
 */
using System;
using System.IO;
using Xunit;

namespace MakeMe3D.Tests
{
    public class MediaRevealTests
    {
        /// <summary>
        /// Resolved from the test run's base directory, so the sample must sit in a Data folder
        /// beside the test assembly.
        /// </summary>
        private static readonly string sSample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "sample.mp4");

        [Fact]
        public void AnalyzeFileGivesTheSampleVideosFigures()
        {
            MediaReveal cMedia = new MediaReveal();
            cMedia.AnalyzeFile(sSample);

            // Duration is checked twice: as an hh:mm:ss string and as a whole number, 2 for
            // "00:00:02".
            Assert.Equal("00:00:02", cMedia.sFileDuration);
            Assert.Equal(2, cMedia.lFileDuration);
            Assert.Equal("160 x 120", cMedia.sScreenSize);
            Assert.Equal("25 fps", cMedia.sFramerate);
            Assert.Equal("2", cMedia.sChannels);
            Assert.Equal("48000 Hz", cMedia.sSampleRate);
            // Only the unit suffix is checked for the bitrates, so their exact figures may vary.
            Assert.EndsWith(" kbps", cMedia.sFileBitrate);
            Assert.EndsWith(" kbps", cMedia.sVideoBitrate);
            Assert.EndsWith(" kbps", cMedia.sAudioBitrate);
            Assert.Equal("Sample Artist", cMedia.sMetaArtist);
            Assert.Equal("Sample Title", cMedia.sMetaTitle);
            Assert.Equal("Sample Album", cMedia.sMetaAlbum);
            Assert.Equal("Sample Comment", cMedia.sMetaComment);
        }

        [Fact]
        public void AnalyzeFileOnAnUnreadableFileAfterAGoodOneLeavesEverythingEmpty()
        {
            // A random name in the temp folder keeps runs apart; the .mp4 extension on plain text
            // checks that content, not extension, decides.
            string sText = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mp4");
            File.WriteAllText(sText, "This is not a video.");
            try
            {
                MediaReveal cMedia = new MediaReveal();
                // Analyzing the good sample first proves the second call clears stale values
                // rather than never setting them.
                cMedia.AnalyzeFile(sSample);
                cMedia.AnalyzeFile(sText);

                Assert.Equal(0, cMedia.lFileDuration);
                foreach (string sValue in new[] { cMedia.sFileDuration, cMedia.sFileBitrate, cMedia.sScreenSize, cMedia.sFramerate,
                    cMedia.sChannels, cMedia.sSampleRate, cMedia.sVideoBitrate, cMedia.sAudioBitrate,
                    cMedia.sMetaArtist, cMedia.sMetaTitle, cMedia.sMetaAlbum, cMedia.sMetaComment })
                {
                    Assert.Equal("", sValue);
                }
            }
            finally
            {
                File.Delete(sText);
            }
        }

        [Fact]
        public void IsCSSTellsAScrambledTitleSetFromAClearOne()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string sIfo = Path.Combine(sFolder, "VIDEO_TS.IFO");
            Directory.CreateDirectory(sFolder);
            try
            {
                File.WriteAllText(sIfo, "DVDVIDEO-VMG");
                MediaReveal cMedia = new MediaReveal();
                // With only the IFO present there is no VOB to inspect, and the result must be
                // false.
                Assert.False(cMedia.IsCSS(sIfo));

                WriteVob(Path.Combine(sFolder, "VTS_01_1.VOB"), 0x00);
                Assert.False(cMedia.IsCSS(sIfo));

                // Overwrites the same VOB, now with 0x10 set in the last pack.
                WriteVob(Path.Combine(sFolder, "VTS_01_1.VOB"), 0x10);
                Assert.True(cMedia.IsCSS(sIfo));
            }
            finally
            {
                Directory.Delete(sFolder, true);
            }
        }

        // Three packs: a pack header, then one video PES filling the pack; only the last PES
        // carries the given scrambling bits.
        private static void WriteVob(string sPath, byte bScrambling)
        {
            byte[] aVob = new byte[3 * 2048];
            for (int iPack = 0; iPack < 3; iPack++)
            {
                int iPos = iPack * 2048;
                new byte[] { 0, 0, 1, 0xBA, 0x44, 0, 4, 0, 4, 1, 1, 0x89, 0xC3, 0xF8 }.CopyTo(aVob, iPos);
                new byte[] { 0, 0, 1, 0xE0, 0x07, 0xEC, 0x80, 0, 0 }.CopyTo(aVob, iPos + 14);
            }
            // 2 * 2048 + 20 = 4116, six bytes into the third pack's PES header at offset 14; OR
            // keeps the bits already written there.
            aVob[2 * 2048 + 20] |= bScrambling;
            File.WriteAllBytes(sPath, aVob);
        }
    }
}
