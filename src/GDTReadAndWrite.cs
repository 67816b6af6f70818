/*
 * Converts between a GDT text file and the root/ECGPatInfo XML used by GDTConverter, driven by two
 * XML templates loaded once from disk when the class is first used. Each template lists fields
 * under root/ECGPatInfo: an element's name is the XML label, and the text before the first colon
 * in its value is the GDT key. Reading turns the file into a key-to-value dictionary through Core
 * and emits one element per read-template field. Writing maps each incoming element to its key
 * through the write template and hands the key-value pairs to Core.Serialize.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using GDTLib;


namespace GDTCSharpConvertLib
{
    class GDTReadAndWrite
    {
        #region private static readonly templates


        /// <summary>
        /// Template texts read by the static constructor; each call parses them again, so every
        /// call works on its own XDocument.
        /// </summary>
        private static readonly string FormatRead;
        private static readonly string FormatWrite;

        static GDTReadAndWrite()
        {
            // A missing template file makes this constructor throw, and the class then fails with
            // TypeInitializationException on every later use.
            string strFormatFilePath = GetFormatFilePath();
            FormatRead = File.ReadAllText(strFormatFilePath + "\\" + @"B1Read.xml");
            FormatWrite = File.ReadAllText(strFormatFilePath + "\\" + @"B1Write.xml");
        }

        private static string GetFormatFilePath()
        {
            // For example, with "C:\App\host.exe" the last backslash is at index 6, Remove(7)
            // keeps "C:\App\", and the result is "C:\App\GDTFolder001\format"; with no backslash
            // the index is -1, Remove(0) gives "", and the path is relative.
            string fileName = Process.GetCurrentProcess().MainModule.FileName;
            int len = fileName.LastIndexOf('\\');
            string path = fileName.Remove(len + 1);

            return path + "GDTFolder001\\format";
        }

        #endregion

        #region  public static methods

        public static string ReadInfoFromGDTFile(string strGDTFilePath, Encoding encoding = null)
        {
            if (!File.Exists(strGDTFilePath))
            {
                throw new FileNotFoundException("所给的路径GDT文件不存在");
            }

            string contents = null;
            // Without an encoding, File.ReadAllText detects a byte-order mark and otherwise reads
            // UTF-8.
            if (encoding == null)
            {
                contents = File.ReadAllText(strGDTFilePath);
            }
            else
            {
                contents = File.ReadAllText(strGDTFilePath, encoding);
            }

            Dictionary<string, string> gdtDictionary = Core.Deserialize(contents);

            XDocument gdtTemplate = XDocument.Parse(FormatRead);

            XDocument examInfo = new XDocument
            (
                new XElement(XName.Get("root"), new XElement(XName.Get("ECGPatInfo")))
            );

            // Output follows the read template: one element per template field, in template order
            // and with the field's name, whatever the file holds.
            IEnumerable<XElement> fields = gdtTemplate.Element(XName.Get("root")).Element(XName.Get("ECGPatInfo")).Elements();
            XElement destParent = examInfo.Element(XName.Get("root")).Element(XName.Get("ECGPatInfo"));

            foreach (XElement field in fields)
            {
                // For example, a field whose text is "K:label" gives key "K"; text with no colon
                // is used whole.
                string keyName = field.Value.Split(':')[0];

                if (gdtDictionary.ContainsKey(keyName))
                {
                    if (gdtDictionary[keyName].Contains("\u000B"))
                    {
                        string[] values = gdtDictionary[keyName].Split('\u000B');
                        string value = string.Join("\n", values);
                        destParent.Add(new XElement(field.Name, value));
                    }
                    else
                    {
                        destParent.Add(new XElement(field.Name, gdtDictionary[keyName]));
                    }
                }
                else
                {
                    destParent.Add(new XElement(field.Name, ""));
                }
            }

            // XDocument.ToString omits the declaration, so the template's declaration is
            // prepended; a template without one leaves only the leading newline.
            return (gdtTemplate.Declaration + Environment.NewLine + examInfo);
        }

        /// <summary>
        /// 将检查信息以GDT文件格式保存到文件中
        /// </summary>
        /// <param name="strGDTFilePath">GDT文件的完整路径</param>
        /// <param name="strExamInfo">检查信息(标准XML文档)</param>
        /// <param name="encoding">编码</param>
        /// <returns></returns>
        public static bool SaveInfoToGDTFile(string strGDTFilePath, string strExamInfo, Encoding encoding = null)
        {
            try
            {
                XDocument gdtTemplate = XDocument.Parse(FormatWrite);
                XDocument examInfo = XDocument.Parse(strExamInfo);

                IEnumerable<XElement> fields = gdtTemplate.Element(XName.Get("root")).Element(XName.Get("ECGPatInfo")).Elements();
                IEnumerable<XElement> items = examInfo.Element(XName.Get("root")).Element(XName.Get("ECGPatInfo")).Elements();

                List<Tuple<string, string>> tuples = new List<Tuple<string, string>>();

                // Each incoming element is matched by local name against the write template, and
                // the first match supplies the key.
                foreach (XElement item in items)
                {
                    bool hasColumn = false;     //这里可以判断DICOM格式检查信息与GDT格式的配置文件是否匹配
                    string key = "";
                    string value = "";

                    foreach (XElement field in fields)
                    {
                        if (field.Name.LocalName == item.Name.LocalName)
                        {
                            hasColumn = true;
                            key = field.Value.Split(':')[0];
                            value = item.Value;
                            break;
                        }
                    }

                    if (hasColumn)
                    {
                        // Multi-line values become one pair per line under the same key, so "a\nb"
                        // gives (key,"a") and (key,"b"); an empty value still yields one pair with
                        // an empty string.
                        string[] lines = value.Split('\n');
                        tuples.AddRange(lines.Select(v => new Tuple<string, string>(key, v)));
                    }
                    else
                    {
                        // Elements the template lacks are logged and left out instead of failing
                        // the save.
                        Trace.WriteLine(string.Format("未在配置模板中配置该Label:{0}", item.Name.LocalName));
                    }
                }

                string contents = Core.Serialize(tuples, "6310");

                // Without an encoding, File.WriteAllText writes UTF-8 without a byte-order mark.
                if (encoding == null)
                {
                    File.WriteAllText(strGDTFilePath, contents);
                }
                else
                {
                    File.WriteAllText(strGDTFilePath, contents, encoding);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including malformed input XML or a write error, is traced and
                // turned into false.
                Trace.WriteLine(string.Format("异常信息：{0}", ex.Message));
                return false;
            }
        }


        #endregion

    }
}
