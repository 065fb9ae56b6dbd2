/*
 * Stores named counter values in one small XML file per sensor, alongside general helpers.
 * Utils.findCounterHistory opens the file at path + name + ".xml", creating the directory and an
 * empty Counters root if needed, and returns a SensorSetting bound to that path. SensorSetting
 * loads the file from disk at the start of every counter read or write, and writes save at once,
 * so each call works on the latest saved state. Each counter is a Counter element holding one
 * attribute named by its key. GetCounter turns that attribute's text into a typed value through
 * Utils.Convert.
 */
using System;
using System.Xml;
using System.IO;
using Paessler.Logging;
using Paessler.Config;

namespace NetAppUtils
{
    /// <summary>
    /// Pairs a name with a result string; the parameterless constructor starts both as empty
    /// strings rather than null.
    /// </summary>
    public class ResultCounter
    {
    public ResultCounter()
        {
            Result = "";
            Name = "";
        }
        public ResultCounter(string name, string result)
        {
            Result = result;
            Name = name;
        }

        public String Result { get; set; }
        public String Name { get; set; }
    }

    public class SensorSetting
    {
        private readonly string fileName;
        private readonly XmlDocument localFile;
        private readonly string path;

        public SensorSetting(string path, string name)
        {
            localFile = new XmlDocument();
            fileName = name;
            // The parts are joined as plain strings, so path must end with a separator: "C:\data\"
            // and "s1" give "C:\data\s1.xml".
            this.path = path + fileName + ".xml";
        }

        public void AddCounter(string key, string value)
        {
            try
            {
                // Load replaces whatever the document held in memory with the file's current
                // contents.
                localFile.Load(path);
                XmlElement nd = localFile.CreateElement("Counter");
                // The key becomes the attribute name, so it must be a valid XML name. Existing
                // keys are not checked, so adding a key twice creates a second element, and the
                // lookups below stop at the first one.
                XmlAttribute att = localFile.CreateAttribute(key);
                att.Value = value;
                nd.Attributes.Append(att);
                // InsertAfter with the root's last child appends at the end; on an empty root
                // LastChild is null and the node goes in at the start.
                localFile.DocumentElement.InsertAfter(nd, localFile.DocumentElement.LastChild);
                localFile.Save(path);
            }
            catch (Exception ex)
            {
                throw new Exception("Error adding a Counter", ex);
            }
        }

        /// <summary>
        /// Only the first element carrying the key is changed; an unknown key leaves the content as
        /// it was, but the file is still saved. Only XmlException is wrapped here, so I/O errors
        /// reach the caller unwrapped.
        /// </summary>
        public void SetCounter(string key, string value)
        {
            try
            {
                localFile.Load(path);
                foreach (XmlElement counter in localFile.DocumentElement.ChildNodes)
                {
                    if (counter.HasAttribute(key))
                    {
                        counter.SetAttribute(key, value);
                        break;
                    }
                }
                localFile.Save(path);
            }
            catch (XmlException ex)
            {
                throw new Exception("Error in SetCounter", ex);
            }
        }

        /// <summary>
        /// If no element has the key, counter stays on the last element, whose GetAttribute returns
        /// an empty string, so conversion of "" fails for types such as int.
        /// </summary>
        public T GetCounter<T>(string key)
        {
            localFile.Load(path);
            XmlElement counter=null;
            foreach (XmlNode childNode in localFile.DocumentElement.ChildNodes)
            {
                counter = (XmlElement) childNode;
                if (counter.HasAttribute(key))
                {
                    break;
                }
            }
            return Utils.Convert<T>(counter.GetAttribute(key), "convert " + key);
        }

        /// <summary>
        /// Builds on the constructor's empty document without loading, then overwrites any file at
        /// path with the declaration and an empty Counters root.
        /// </summary>
        public void CreateFile()
        {
            try
            {
                XmlNode decl = localFile.CreateXmlDeclaration("1.0", "UTF-8", null);
                localFile.AppendChild(decl);
                XmlElement nd = localFile.CreateElement("Counters");
                localFile.AppendChild(nd);
                localFile.Save(path);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not create Counter-File", ex);
            }
        }

        /// <summary>
        /// Any load or parse failure is rethrown with the file path in its message.
        /// </summary>
        public bool CounterExists(string key)
        {
            try
            {
                localFile.Load(path);
                foreach (XmlElement counter in localFile.DocumentElement.ChildNodes)
                {
                    if (counter.HasAttribute(key))
                        return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed loading Counter from File in path " + path, ex);
            }
        }
    }

    public static class Utils
    {
        /// <summary>
        ///   Converts a string value to given type (using type's Parse method).
        /// </summary>
        /// <typeparam name="T">Type.</typeparam>
        /// <param name="value">String value to convert.</param>
        /// <returns>Converted value.</returns>
        public static T Convert<T>(string value)
        {
            return Convert<T>(value, "[undefined]");
        }

        /// <summary>
        /// Looks up a public static Parse(string) on T and invokes it: T = int and "42" give 42. A
        /// type without such a method and a value Parse rejects both end in the catch below, which
        /// reports value, field and type but does not attach the inner exception.
        /// </summary>
        public static T Convert<T>(string value, string fieldName)
        {
            try
            {
                var method = typeof (T).GetMethod("Parse", new[] {typeof (string)});
                return (T) method.Invoke(null, new object[] {value});
            }
            catch (Exception)
            {
                throw new Exception(string.Format(
                                        "CONVERSION FAILED - failed to convert value \"{0}\" of field \"{1}\" to \"{2}\".",
                                        value, fieldName, typeof (T).Name));
            }
        }

        public static SensorSetting findCounterHistory(string path, string fileName)
        {
            // An existing file is reused untouched; otherwise CreateDirectory (which does nothing
            // if the directory exists) runs before the new file is written.
            if (Directory.Exists(path) && File.Exists(path + fileName + ".xml"))
            {
                return new SensorSetting(path, fileName);
            }
            try
            {
                Directory.CreateDirectory(path);
                var file = new SensorSetting(path, fileName);
                file.CreateFile();
                return file;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed creating new counter file", ex);
            }
        }

        public static void WriteDebug(string path, string text)
        {
            try
            {
                // Both branches write the same block; appending keeps earlier entries. Lines end
                // in "\n" only, and text is followed directly by the closing rule, so text should
                // end with its own newline.
                if (File.Exists(path))
                {
                    var strBld = new System.Text.StringBuilder();
                    strBld.AppendFormat("Date {0} \n", DateTime.Now);
                    strBld.AppendFormat("=========================================== \n");
                    strBld.Append(text);
                    strBld.AppendFormat("=========================================== \n");
                    File.AppendAllText(path, strBld.ToString());
                }
                else
                {
                    var strBld = new System.Text.StringBuilder();
                    strBld.AppendFormat("Date {0} \n", DateTime.Now);
                    strBld.AppendFormat("=========================================== \n");
                    strBld.Append(text);
                    strBld.AppendFormat("=========================================== \n");
                    File.WriteAllText(path, strBld.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not create log-file.", ex);
            }
        }

        /// <summary>
        /// Converts UNIXtime that is given as a long into DateTime measured in UTC
        /// </summary>
        public static DateTime FromUnixTime(this long unixTime)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // AddSeconds also takes negative values, which land before the epoch; 86400 yields
            // exactly one day after it, with Kind Utc.
            return epoch.AddSeconds(unixTime);
        }

        /// <summary>
        /// Converts DateTime that is given in local timezone into UNIXtime
        /// </summary>
        public static long ToUnixTime(this DateTime date)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // ToUniversalTime treats an Unspecified date as local and leaves a Utc one unchanged;
            // ToInt64 rounds fractional seconds to even, so 2.5 becomes 2.
            return System.Convert.ToInt64((date.ToUniversalTime() - epoch).TotalSeconds);
        }

        public static Logger CreateLogger(Config cfg)
        {
            // A "debug" entry turns on the second Logger argument and names its file, with ".txt"
            // swapped for ".log".
            if (cfg["debug"] != null)
            {
                var fileName = cfg["debug"] as string;
                return new Logger(fileName.Replace(".txt",".log"), true);
            }
            return new Logger(null, false);
        }
    }
}
