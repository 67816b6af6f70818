/*
 * Holds one patient's exam fields as strings and moves them between a GDT file and those fields,
 * using an XML document whose elements sit under root/ECGPatInfo as the go-between. GetPatient
 * decodes the file with the chosen encoding and lets GDTReadAndWrite turn it into that XML. It
 * then copies seven elements back into the fields. SetPatient builds the XML from fifteen fields
 * and hands it to GDTReadAndWrite to write. Both methods take "ANSI" for the system default
 * encoding and otherwise any name Encoding.GetEncoding knows. The fields are shared state, so a
 * read overwrites only the seven parsed fields and leaves the others as they were set.
 */
using System.Text;
using System.Xml;

namespace GDTCSharpConvertLib
{
    /// <summary>
    /// GDT组件C#版本操作类
    /// </summary>
    public class GDTConverter
    {
        /// <summary>
        /// Backing fields for the properties below; each holds raw text with no format check and is
        /// null until it is set or filled from a file.
        /// </summary>
        private string _receiverID;
        private string _senderID;
        private string _softwareName;
        private string _softwareVersion;
        private string _patientID;
        private string _prefixName;
        private string _name;
        private string _firstName;
        private string _sex;
        private string _birthday;
        private string _stature;
        private string _weight;
        private string _examItem;
        private string _examinationDate;
        private string _examinationTime;
        private string _diagnoseResult;
        /// <summary>
        /// These two are written under the element names Version and Type, not under their property
        /// names.
        /// </summary>
        private string _gdtVersion;
        private string _gdtCharacterSet;


        #region C#公共类属性

        /// <summary>
        /// 接收者ID,可以为空
        /// </summary>
        public string ReceiverID
        {
            get { return _receiverID; }
            set { _receiverID = value; }
        }

        /// <summary>
        /// 发送者ID,可以为空
        /// </summary>
        public string SenderID
        {
            get { return _senderID; }
            set { _senderID = value; }
        }

        /// <summary>
        /// 软件名称，可以为空
        /// </summary>
        public string SoftwareName
        {
            get { return _softwareName; }
            set { _softwareName = value; }
        }

        /// <summary>
        /// 软件版本，可以为空
        /// </summary>
        public string SoftwareVerion
        {
            get { return _softwareVersion; }
            set { _softwareVersion = value; }
        }

        /// <summary>
        /// 患者ID
        /// </summary>
        public string PatientID
        {
            get { return _patientID; }
            set { _patientID = value; }
        }

        /// <summary>
        /// 病人前缀名称，可以为空
        /// </summary>
        public string PrefixName
        {
            get { return _prefixName; }
            set { _prefixName = value; }
        }

        /// <summary>
        /// 患者名字
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// 患者姓氏
        /// </summary>
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        /// <summary>
        /// 患者全称
        /// </summary>
        public string FullName
        {
            // Joins Name and FirstName with one space and skips any part that is null or empty.
            // For example, Name "Li" and FirstName "Wei" give "Li Wei", Name alone gives "Li", and
            // FirstName alone gives " Wei" with a leading space.
            get
            {
                string fullName = "";
                if (_name != null && _name.Length > 0)
                    fullName = _name;
                if (_firstName != null && _firstName.Length > 0)
                {
                    fullName += " ";
                    fullName += _firstName;
                }
                return fullName;
            }
        }

        /// <summary>
        /// 病人性别
        /// </summary>
        public string Sex
        {
            get { return _sex; }
            set { _sex = value; }
        }

        /// <summary>
        /// 病人生日
        /// </summary>
        public string Birthday
        {
            get { return _birthday; }
            set { _birthday = value; }
        }

        /// <summary>
        /// 病人的身高
        /// </summary>
        public string Stature
        {
            get { return _stature; }
            set { _stature = value; }
        }

        /// <summary>
        /// 病人的体重
        /// </summary>
        public string Weight
        {
            get { return _weight; }
            set { _weight = value; }
        }

        /// <summary>
        /// 检查项目
        /// </summary>
        public string ExamItem
        {
            get { return _examItem; }
            set { _examItem = value; }
        }

        /// <summary>
        /// 检查日期
        /// </summary>
        public string ExaminationDate
        {
            get { return _examinationDate; }
            set { _examinationDate = value; }
        }

        /// <summary>
        /// 检查时间
        /// </summary>
        public string ExaminationTime
        {
            get { return _examinationTime; }
            set { _examinationTime = value; }
        }

        /// <summary>
        /// 诊断结果
        /// </summary>
        public string DiagnoseResult
        {
            get { return _diagnoseResult; }
            set { _diagnoseResult = value; }
        }

        /// <summary>
        /// GDT版本
        /// </summary>
        public string GDTVersion
        {
            get { return _gdtVersion; }
            set { _gdtVersion = value; }
        }

        /// <summary>
        /// GDT编码
        /// </summary>
        public string GDTCharacterSet
        {
            get { return _gdtCharacterSet; }
            set { _gdtCharacterSet = value; }
        }

        #endregion

        /// <summary>
        /// 解析GDT文件
        /// </summary>
        /// <param name="strGDTFilePath">GDT文件的全路径</param>
        /// <param name="strFormat">GDT文件编码格式</param>
        public bool GetPatient(string strGDTFilePath, string strFormat)
        {
            bool ret = true;
            string strXML = "";
            // "ANSI" is the only name mapped to Encoding.Default; other names go to GetEncoding,
            // which throws for an unknown name, and because this runs before the try, that
            // exception reaches the caller instead of becoming false.
            Encoding encoding = Encoding.Default;
            if (strFormat != "ANSI")
            {
                encoding = System.Text.Encoding.GetEncoding(strFormat);
            }

            // Any exception from reading or converting the file, such as a missing file, is
            // reduced to a false result.
            try
            {
                strXML = GDTReadAndWrite.ReadInfoFromGDTFile(strGDTFilePath, encoding);
            }
            catch
            {
                ret = false;
            }

            if (!ret)
                return false;

            // The string from GDTReadAndWrite is built with root/ECGPatInfo, so ParseXML fails
            // only if the text cannot be loaded as XML.
            return ParseXML(strXML);
        }

        /// <summary>
        /// 解析XML文档
        /// </summary>
        /// <param name="strXML">XML文档</param>
        private bool ParseXML(string strXML)
        {
            // A null document means LoadXml rejected the text; in that case no field is changed.
            XmlDocument xmlDoc = GetXMLDocument(strXML);
            if (xmlDoc == null)
                return false;

            // Only these seven fields are refreshed. An element absent from the XML sets its field
            // to an empty string rather than null, while fields such as ExamItem or DiagnoseResult
            // keep their earlier values.
            _patientID = GetXMLItem(xmlDoc, "PatientID");
            _firstName = GetXMLItem(xmlDoc, "FirstName");
            _name = GetXMLItem(xmlDoc, "Name");
            _sex = GetXMLItem(xmlDoc, "Sex");

            _birthday = GetXMLItem(xmlDoc, "BirthDate");
            _examinationDate = GetXMLItem(xmlDoc, "ExaminationDate");
            _examinationTime = GetXMLItem(xmlDoc, "ExaminationTime");

            return true;
        }

        /// <summary>
        /// 得到XMLDocument对象
        /// </summary>
        /// <param name="strXML">String XML</param>
        /// <returns>XmlDocument对象,失败返回null</returns>
        private XmlDocument GetXMLDocument(string strXML)
        {
            // Any load error, such as malformed text, is swallowed and reported as null, so
            // callers test for null instead of catching.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strXML);
                return xmlDoc;
            }
            catch
            {
                return null;
            }
        }

        private string GetXMLItem(XmlDocument xml, string strName)
        {
            // Looks up a direct child of root/ECGPatInfo by element name; for example, "Sex"
            // selects root/ECGPatInfo/Sex and returns its text, or an empty string when that
            // element does not exist.
            XmlNode xn = xml.SelectSingleNode("root/ECGPatInfo/" + strName);
            if (xn != null)
                return xn.InnerText;
            else
                return "";
        }

        /// <summary>
        /// 写入检查信息到GDT文件
        /// </summary>
        /// <param name="strGDTFilePath">GDT文件路径</param>
        /// <param name="strFormat">GDT文件的编码格式</param>
        public bool SetPatient(string strGDTFilePath, string strFormat)
        {
            // Null means building the XML threw an exception; nothing is written in that case.
            string xmlDoc = GetPatientXMLString();
            if (xmlDoc == null)
                return false;

            // The same encoding choice as in GetPatient; an unknown name throws here, before
            // anything is written.
            Encoding encoding = Encoding.Default;
            if (strFormat != "ANSI")
            {
                encoding = System.Text.Encoding.GetEncoding(strFormat);
            }
            // Encoding and decoding the text once leaves only what the chosen encoding can
            // represent, because characters it lacks are replaced by its fallback before the file
            // is written.
            byte[] infos = encoding.GetBytes(xmlDoc);
            xmlDoc = encoding.GetString(infos);

            // The same encoding is passed on, so GDTReadAndWrite writes the file with it.
            return GDTReadAndWrite.SaveInfoToGDTFile(strGDTFilePath, xmlDoc, encoding);
        }

        /// <summary>
        /// 得到患者信息对象
        /// </summary>
        /// <returns>XML Patient对象,失败返回NULL</returns>
        private string GetPatientXMLString()
        {
            try
            {
                // Builds root containing ECGPatInfo, preceded by an XML declaration; the
                // declaration is inserted before root after root is appended, so it ends up first
                // in the document.
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-16", null);
                XmlNode node = xmlDoc.CreateElement("root");
                xmlDoc.AppendChild(node);
                xmlDoc.InsertBefore(xmldecl, node);

                XmlNode xNode = xmlDoc.CreateElement("ECGPatInfo");
                node.AppendChild(xNode);

                // GDTReadAndWrite matches these element names against its write template and drops
                // any name the template lacks, so renaming one here stops that value from being
                // written.
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "ReceiverID", _receiverID));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "SenderID", _senderID));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "SoftwareName", _softwareName));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "SoftwareVersion", _softwareVersion));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "PatientID", _patientID));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "Name", _name));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "FirstName", _firstName));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "Sex", _sex));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "BirthDate", _birthday));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "ExamItem", _examItem));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "ExaminationDate", _examinationDate));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "ExaminationTime", _examinationTime));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "DiagnoseResult", _diagnoseResult));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "Version", _gdtVersion));
                xNode.AppendChild(CreatePatientItemNode(xmlDoc, "Type", _gdtCharacterSet));

                // InnerXml returns the declaration and markup as one string, which GDTReadAndWrite
                // parses again.
                return xmlDoc.InnerXml;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Makes one element named nodeName whose only child is a text node holding value; the text
        /// node escapes markup characters when serialized, so a value like "a&lt;b" stays text.
        /// </summary>
        private XmlNode CreatePatientItemNode(XmlDocument xmlDoc, string nodeName, string value)
        {
            //根据传入的nodeName参数,创建节点的名字
            XmlNode node = xmlDoc.CreateElement(nodeName);
            //创建节点的值
            XmlNode newText = xmlDoc.CreateTextNode(value);

            node.AppendChild(newText);

            return node;
        }

    }
}
