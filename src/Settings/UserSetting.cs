/*
 * Keeps user preferences in an XML file whose root "Settings" holds "Setting" elements, each keyed
 * by a Speaker attribute. The element whose Speaker is "None" holds the shared options: play and
 * beat modes, powers, themes, vibration sensitivities, stereo and cycle detection. Every other
 * element holds only one speaker's latency. CreateXml writes a fresh file, Save updates an
 * existing file in place and adds elements it lacks, and Read builds an object from the "None"
 * element plus the requested speaker's latency, appending a latency entry for a speaker it has not
 * seen. Save returns without writing when the file is absent, so a file must first exist, for
 * example from CreateXml.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace BravaVex.Settings
{
    /// <summary>
    /// One in-memory settings set: the shared values plus one speaker's latency. The initializers
    /// on the sensitivity and flag properties match the file defaults. A bare new UserSetting()
    /// still leaves beatStyle, beatReverb, mainPower and subPower at 0, while CreateXml writes 1,
    /// 1, 100 and 100.
    /// </summary>
    public class UserSetting : INotifyPropertyChanged
    {
        public int playMode { get; set; }
        public int beatStyle { get; set; }
        public int beatReverb { get; set; }
        public int rhythmMode { get; set; }
        public int mainPower { get; set; }
        public int subPower { get; set; }
        public bool fastBeat { get; set; }

        /// <summary>
        /// Backing field for latency, the only property here that raises PropertyChanged; setting
        /// any other property notifies no listener.
        /// </summary>
        private int _latency;
        public int latency
        {
            get { return _latency; }
            set { _latency = value; OnPropertyChanged("latency"); }
        }
        public int gameTheme { get; set; }
        public int movieTheme { get; set; }

        /// <summary>
        /// Saved under the element names "lowfVibrationSensitivity" and
        /// "highfVibrationSensitivity", without the _game suffix. The movie pair keeps its suffix
        /// in the file.
        /// </summary>
        public int lowfVibrationSensitivity_game { get; set; } = 120;
        public int highfVibrationSensitivity_game { get; set; } = 140;
        public int lowfVibrationSensitivity_movie { get; set; } = 110;
        public int highfVibrationSensitivity_movie { get; set; } = 110;
        public bool supportStereo { get; set; } = true;
        public bool cycleDetectionMode { get; set; } = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so callers can raise the event for any name; with no subscribers the null check
        /// makes this a no-op.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Creates or overwrites the file at path. The first element (Speaker "None") carries the
        /// shared defaults; the second, for the given speaker, carries only latency 0.
        /// </summary>
        public static void CreateXml(string path, string speaker)
        {
            XDocument Xdoc = new XDocument(
                new XDeclaration("1.0", "UTF-8", null)
            );

            XElement root = new XElement("Settings");
            Xdoc.Add(root);

            // The shared defaults written here are the same numbers Read's fallback branches and
            // catch block use, so the three places need to change together.
            XElement Setting = new XElement("Setting", new XAttribute("Speaker", "None"),
                                       new XElement("playMode", 0),
                                       new XElement("beatStyle", 1),
                                       new XElement("beatReverb", 1),
                                       new XElement("rhythmMode", 0),
                                       new XElement("mainPower", 100),
                                       new XElement("subPower", 100),
                                       new XElement("gameTheme", 0),
                                       new XElement("movieTheme", 0),
                                       new XElement("fastBeat", false),
                                       new XElement("lowfVibrationSensitivity", 120),
                                       new XElement("highfVibrationSensitivity", 140),
                                       new XElement("lowfVibrationSensitivity_movie", 110),
                                       new XElement("highfVibrationSensitivity_movie", 110),
                                       new XElement("supportStereo", true),
                                       new XElement("cycleDetectionMode", true)
                                       );
            root.Add(Setting);

            Setting = new XElement("Setting", new XAttribute("Speaker", speaker),
                                       new XElement("latency", 0)
                                       );
            root.Add(Setting);
            Xdoc.Save(path);
        }

        /// <summary>
        /// Writes the values of the userSetting argument, not of this instance. The "None" element
        /// takes the shared values and the speaker's element takes latency; the whole document is
        /// then saved back to path.
        /// </summary>
        public void Save(string path, string speaker, UserSetting userSetting)
        {
            // No file means nothing is created or written; the call simply returns.
            if (!File.Exists(path))
            {
                return;
            }
            bool bExisted = false;

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources that the document refers
            // to.
            doc.XmlResolver = null;
            doc.Load(path);
            XmlNodeList nodeSetting = doc.SelectNodes("Settings/Setting");

            // A file without any Setting element skips all updates and is rewritten with its
            // content unchanged.
            if (nodeSetting.Count > 0)
            {
                foreach (XmlNode node in nodeSetting)
                {
                    if (node.Attributes["Speaker"].Value.CompareTo("None") == 0)
                    {
                        node.SelectSingleNode("playMode").InnerText = userSetting.playMode.ToString();

                        node.SelectSingleNode("beatStyle").InnerText = userSetting.beatStyle.ToString();

                        node.SelectSingleNode("beatReverb").InnerText = userSetting.beatReverb.ToString();

                        node.SelectSingleNode("rhythmMode").InnerText = userSetting.rhythmMode.ToString();

                        node.SelectSingleNode("mainPower").InnerText = userSetting.mainPower.ToString();

                        node.SelectSingleNode("subPower").InnerText = userSetting.subPower.ToString();

                        node.SelectSingleNode("gameTheme").InnerText = userSetting.gameTheme.ToString();

                        node.SelectSingleNode("movieTheme").InnerText = userSetting.movieTheme.ToString();

                        // bool.ToString writes "True" or "False", while CreateXml writes
                        // lowercase; bool.Parse in Read accepts both because it ignores case.
                        node.SelectSingleNode("fastBeat").InnerText = userSetting.fastBeat.ToString();

                        //기존에 저장된 값이 없으면
                        if (node.SelectSingleNode("lowfVibrationSensitivity") == null)
                        {
                            // Only the low element's presence is checked, so a file lacking it
                            // gets both the low and the high game elements appended to the "None"
                            // element.
                            XmlElement lowNode = doc.CreateElement("lowfVibrationSensitivity");
                            lowNode.InnerText = userSetting.lowfVibrationSensitivity_game.ToString();
                            node.AppendChild(lowNode);

                            XmlElement highNode = doc.CreateElement("highfVibrationSensitivity");
                            highNode.InnerText = userSetting.highfVibrationSensitivity_game.ToString();
                            node.AppendChild(highNode);
                        }
                        else 
                        {
                            node.SelectSingleNode("lowfVibrationSensitivity").InnerText = userSetting.lowfVibrationSensitivity_game.ToString();
                            node.SelectSingleNode("highfVibrationSensitivity").InnerText = userSetting.highfVibrationSensitivity_game.ToString();
                        }

                        //기존에 저장된 값이 없으면
                        if (node.SelectSingleNode("lowfVibrationSensitivity_movie") == null)
                        {
                            // Same add-or-update rule for the movie pair; files from before these
                            // elements existed gain them on their first Save.
                            XmlElement lowNode = doc.CreateElement("lowfVibrationSensitivity_movie");
                            lowNode.InnerText = userSetting.lowfVibrationSensitivity_movie.ToString();
                            node.AppendChild(lowNode);

                            XmlElement highNode = doc.CreateElement("highfVibrationSensitivity_movie");
                            highNode.InnerText = userSetting.highfVibrationSensitivity_movie.ToString();
                            node.AppendChild(highNode);
                        }
                        else
                        {
                            node.SelectSingleNode("lowfVibrationSensitivity_movie").InnerText = userSetting.lowfVibrationSensitivity_movie.ToString();
                            node.SelectSingleNode("highfVibrationSensitivity_movie").InnerText = userSetting.highfVibrationSensitivity_movie.ToString();
                        }
                        if (node.SelectSingleNode("supportStereo") == null)
                        {
                            // supportStereo and cycleDetectionMode each get the same add-or-update
                            // treatment on their own.
                            XmlElement movieNode = doc.CreateElement("supportStereo");
                            movieNode.InnerText = userSetting.supportStereo.ToString();
                            node.AppendChild(movieNode);
                        }
                        else
                        {
                            node.SelectSingleNode("supportStereo").InnerText = userSetting.supportStereo.ToString();
                        }
                        if (node.SelectSingleNode("cycleDetectionMode") == null)
                        {
                            XmlElement cdmNode = doc.CreateElement("cycleDetectionMode");
                            cdmNode.InnerText = userSetting.cycleDetectionMode.ToString();
                            node.AppendChild(cdmNode);
                        }
                        else
                        {
                            node.SelectSingleNode("cycleDetectionMode").InnerText = userSetting.cycleDetectionMode.ToString();
                        }

                        // Only the first "None" element is updated; any later one is left as it
                        // was.
                        break;
                    }
                }

                // A second pass finds the speaker's own element; the shared values and latency
                // live in different elements, so one pass cannot stop at the first match for both.
                foreach (XmlNode node in nodeSetting)
                {
                    if (node.Attributes["Speaker"].Value == speaker)
                    {
                        // Expects the matched element to already contain a latency child.
                        node.SelectSingleNode("latency").InnerText = userSetting.latency.ToString();
                        bExisted = true;
                        break;
                    }
                }

                // Speaker not found: a new Setting element holding only latency is added at the
                // end of the root. The next Save then finds and updates it.
                if (bExisted == false)
                {
                    XmlElement EleSetting = doc.CreateElement("Setting");
                    XmlAttribute atbSetting = doc.CreateAttribute("Speaker");
                    atbSetting.Value = speaker;
                    EleSetting.Attributes.Append(atbSetting);
                    doc.DocumentElement.AppendChild(EleSetting);

                    XmlElement latencyNode = doc.CreateElement("latency");
                    latencyNode.InnerText = userSetting.latency.ToString();
                    EleSetting.AppendChild(latencyNode);
                }
            }

            // The XmlTextWriter overwrites the file, saving the document as indented UTF-8.
            using (XmlTextWriter writer = new XmlTextWriter(path, System.Text.Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                doc.Save(writer);
            }
        }

        /// <summary>
        /// Reads the shared values from every "None" element, then the latency of the first element
        /// matching speaker. For example, with speaker "B" and no "B" element, the shared values
        /// come from the file, latency becomes 0, and a "B" element with latency 0 is appended and
        /// saved.
        /// </summary>
        public static UserSetting Read(string path, string speaker)
        {
            try
            {
                UserSetting userSetting = new UserSetting();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path);
                XmlNodeList nodeSetting = doc.SelectNodes("Settings/Setting");
                // No break here, so if several "None" elements exist, the last one's values win.
                foreach (XmlNode node in nodeSetting)
                {
                    if (node.Attributes["Speaker"].Value == "None")
                    {
                        // The XmlNode indexer returns the first child element with that name, or
                        // null when there is none.
                        userSetting.playMode = int.Parse(node["playMode"].InnerText);
                        userSetting.beatStyle = int.Parse(node["beatStyle"].InnerText);
                        userSetting.beatReverb = int.Parse(node["beatReverb"].InnerText);
                        userSetting.rhythmMode = int.Parse(node["rhythmMode"].InnerText);
                        userSetting.mainPower = int.Parse(node["mainPower"].InnerText);
                        userSetting.subPower = int.Parse(node["subPower"].InnerText);
                        userSetting.gameTheme = int.Parse(node["gameTheme"].InnerText);                   
                        userSetting.movieTheme = int.Parse(node["movieTheme"].InnerText);
                        userSetting.fastBeat = bool.Parse(node["fastBeat"].InnerText);
                        //기존에 저장된 값이 없으면
                        if (node["lowfVibrationSensitivity"] == null) {
                            // Fallback for files written before these elements existed; the values
                            // match the property initializers and CreateXml.
                            userSetting.lowfVibrationSensitivity_game = 120;
                            userSetting.highfVibrationSensitivity_game = 140;
                        }
                        else {
                            userSetting.lowfVibrationSensitivity_game = int.Parse(node["lowfVibrationSensitivity"].InnerText);
                            userSetting.highfVibrationSensitivity_game = int.Parse(node["highfVibrationSensitivity"].InnerText);
                        }

                        //기존에 저장된 값이 없으면
                        if (node["lowfVibrationSensitivity_movie"] == null)
                        {
                            userSetting.lowfVibrationSensitivity_movie = 110;
                            userSetting.highfVibrationSensitivity_movie = 110;
                        }
                        else
                        {
                            userSetting.lowfVibrationSensitivity_movie = int.Parse(node["lowfVibrationSensitivity_movie"].InnerText);
                            userSetting.highfVibrationSensitivity_movie = int.Parse(node["highfVibrationSensitivity_movie"].InnerText);
                        }

                        if (node["supportStereo"] == null)
                        {
                            userSetting.supportStereo = true;
                        }
                        else {
                            // bool.Parse accepts "true" or "True", so files written by either
                            // CreateXml or Save read back correctly.
                            userSetting.supportStereo = bool.Parse(node["supportStereo"].InnerText);
                        }

                        //기존에 저장된 값이 없으면
                        if (node["cycleDetectionMode"] == null)
                        {
                            userSetting.cycleDetectionMode = true;
                        }
                        else
                        {
                            userSetting.cycleDetectionMode = bool.Parse(node["cycleDetectionMode"].InnerText);
                        }
                    }
                    
                }

                // Returns at the first element whose Speaker equals speaker, with its latency
                // parsed as an int.
                foreach (XmlNode node in nodeSetting)
                {
                    if (node.Attributes["Speaker"].Value == speaker)
                    {
                        userSetting.latency = int.Parse(node["latency"].InnerText);
                        return userSetting;
                    }
                }
                // The file is loaded again into a separate document, and the new speaker element
                // is appended to that copy before it is written back.
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                xdoc.Load(path);
                XmlElement EleSetting = xdoc.CreateElement("Setting");
                XmlAttribute atbSetting = xdoc.CreateAttribute("Speaker");
                atbSetting.InnerText = speaker;
                EleSetting.Attributes.Append(atbSetting);
                xdoc.DocumentElement.AppendChild(EleSetting);

                XmlElement latencyNode = xdoc.CreateElement("latency");
                // A new speaker starts at latency 0, matching the value CreateXml writes.
                latencyNode.InnerText = "0";
                EleSetting.AppendChild(latencyNode);

                using (XmlTextWriter writer = new XmlTextWriter(path, System.Text.Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    xdoc.Save(writer);
                }
                
                // No handler is attached yet to this fresh object, so the PropertyChanged this
                // raises reaches no one.
                userSetting.latency = 0;
                return userSetting;
            }
            catch (System.ArgumentException ex)
            {
                // Only ArgumentException is handled here: the exception text is shown in a message
                // box, the file is left untouched, and defaults are returned. Exceptions of other
                // types leave the method to the caller.
                MessageBox.Show("XML 문제 발생" + "\r\n" + ex );

                //디폴트 설정 대입하기
                UserSetting returnVal = new UserSetting();
                // Same defaults as the Setting element CreateXml writes, plus latency 0, so a
                // failed read behaves like a freshly created file.
                returnVal.playMode = 0;
                returnVal.beatStyle = 1;
                returnVal.beatReverb = 1;
                returnVal.rhythmMode = 0;
                returnVal.mainPower = 100;
                returnVal.subPower = 100;
                returnVal.latency = 0;
                returnVal.gameTheme = 0;
                returnVal.movieTheme = 0;
                returnVal.fastBeat = false;
                returnVal.lowfVibrationSensitivity_game = 120;
                returnVal.highfVibrationSensitivity_game = 140;
                returnVal.lowfVibrationSensitivity_movie = 110;
                returnVal.highfVibrationSensitivity_movie = 110;
                returnVal.supportStereo = true;
                returnVal.cycleDetectionMode = true;
                return returnVal;
            }
        }
    }
}
