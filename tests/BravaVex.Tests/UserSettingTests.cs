/*
 * Each test gets its own temporary XML file, made by UserSetting.CreateXml for a speaker and
 * deleted in Dispose, and checks what Save writes there. Shared values go to the Setting entry
 * whose Speaker is "None", while latency goes to the named speaker's entry. A new speaker gets an
 * entry of its own. Nodes that an older file lacks are added back. Nothing is written when the
 * file does not exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BravaVex.Settings;
using Xunit;

namespace BravaVex.Tests
{
    public class UserSettingTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test class instance gives every test its own file, since xUnit builds a
        /// new instance for each test.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "BravaVexSetting_" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, which matters after the test in which
            // Save writes no file.
            File.Delete(path);
        }

        private XElement entry(string speaker)
        {
            // Single throws on zero or several matches, so each lookup also checks that the
            // speaker has exactly one entry.
            return XDocument.Load(path).Root.Elements("Setting").Single(e => (string)e.Attribute("Speaker") == speaker);
        }

        [Fact]
        public void Save_WritesSharedValuesToNoneAndUpdatesTheSpeakersLatency()
        {
            UserSetting.CreateXml(path, "Speakers");
            UserSetting setting = new UserSetting { playMode = 2, beatStyle = 2, beatReverb = 3, mainPower = 40, movieTheme = 1, lowfVibrationSensitivity_game = 90, highfVibrationSensitivity_movie = 150, supportStereo = false, latency = 12 };

            setting.Save(path, "Speakers", setting);

            XElement shared = entry("None");
            Assert.Equal("2", shared.Element("playMode").Value);
            Assert.Equal("3", shared.Element("beatReverb").Value);
            Assert.Equal("40", shared.Element("mainPower").Value);
            Assert.Equal("1", shared.Element("movieTheme").Value);
            // The game-mode low-frequency sensitivity is stored under the node named
            // lowfVibrationSensitivity.
            Assert.Equal("90", shared.Element("lowfVibrationSensitivity").Value);
            Assert.Equal("150", shared.Element("highfVibrationSensitivity_movie").Value);
            Assert.Equal("False", shared.Element("supportStereo").Value);
            // Latency belongs to each speaker, so the shared entry has no latency node.
            Assert.Null(shared.Element("latency"));
            Assert.Equal("12", entry("Speakers").Element("latency").Value);
        }

        [Fact]
        public void Save_GivesANewSpeakerItsOwnEntryAndKeepsTheOthers()
        {
            UserSetting.CreateXml(path, "Speakers");
            UserSetting setting = new UserSetting { mainPower = 100, latency = 7 };

            setting.Save(path, "Headphones", setting);

            // The first speaker keeps latency 0, as CreateXml wrote it; the three entries are
            // None, Speakers and Headphones.
            Assert.Equal("0", entry("Speakers").Element("latency").Value);
            Assert.Equal("7", entry("Headphones").Element("latency").Value);
            Assert.Equal(3, XDocument.Load(path).Root.Elements("Setting").Count());
        }

        [Fact]
        public void Save_AddsTheNodesThatAnOlderFileLacks()
        {
            UserSetting.CreateXml(path, "Speakers");
            XDocument old = XDocument.Load(path);
            XElement none = old.Root.Elements("Setting").First();
            // Removing these six nodes from the shared entry imitates a file written before they
            // existed.
            foreach (string name in new[] { "lowfVibrationSensitivity", "highfVibrationSensitivity", "lowfVibrationSensitivity_movie", "highfVibrationSensitivity_movie", "supportStereo", "cycleDetectionMode" })
            {
                none.Element(name).Remove();
            }
            old.Save(path);
            UserSetting setting = new UserSetting { cycleDetectionMode = false };

            setting.Save(path, "Speakers", setting);

            XElement shared = entry("None");
            // The restored nodes come back as 120, 140, 110, 110 and True, while
            // cycleDetectionMode takes the False held by the setting.
            Assert.Equal("120", shared.Element("lowfVibrationSensitivity").Value);
            Assert.Equal("140", shared.Element("highfVibrationSensitivity").Value);
            Assert.Equal("110", shared.Element("lowfVibrationSensitivity_movie").Value);
            Assert.Equal("110", shared.Element("highfVibrationSensitivity_movie").Value);
            Assert.Equal("True", shared.Element("supportStereo").Value);
            Assert.Equal("False", shared.Element("cycleDetectionMode").Value);
        }

        [Fact]
        public void Save_WritesNothingWithoutAFile()
        {
            UserSetting setting = new UserSetting();

            setting.Save(path, "Speakers", setting);

            // Save must not create the file when it is missing.
            Assert.False(File.Exists(path));
        }
    }
}
