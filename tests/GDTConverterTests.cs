/*
 * xUnit tests that run GDTConverter against real temporary files: reading a hand-built patient
 * record, writing a 6310 record and comparing its exact text, returning false for a missing file
 * or folder, and a Latin-1 round trip of a non-ASCII name. Each test uses its own file name, so
 * the tests share no state.
 */
using System;
using System.IO;
using System.Text;
using GDTCSharpConvertLib;
using Xunit;

namespace GDTCSharpConvertLib.Tests
{
    public class GDTConverterTests
    {
        /// <summary>
        /// A fresh GUID in "N" form, 32 hex digits without hyphens, keeps every call's file name
        /// distinct; no file is created here.
        /// </summary>
        private static string TempGDTPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".gdt");
        }

        [Fact]
        public void GetPatient_ReadsTemplateFieldsOfTheFile()
        {
            string path = TempGDTPath();
            // Each line is a three-digit length, a four-digit field id and the value, e.g.
            // 0153101Muster is 3 + 4 + 6 + 2 = 15 counting CR LF; the 8100 value 00125 is the byte
            // count of all nine lines.
            File.WriteAllText(path,
                "01380006301\r\n" +
                "014810000125\r\n" +
                "0143000P4711\r\n" +
                "0153101Muster\r\n" +
                "0133102Anna\r\n" +
                "017310315041970\r\n" +
                "01031102\r\n" +
                "0123622178\r\n" +
                "017620001122026\r\n");

            GDTConverter converter = new GDTConverter();
            Assert.True(converter.GetPatient(path, "ANSI"));

            Assert.Equal("P4711", converter.PatientID);
            Assert.Equal("Muster", converter.Name);
            Assert.Equal("Anna", converter.FirstName);
            Assert.Equal("Muster Anna", converter.FullName);
            Assert.Equal("2", converter.Sex);
            Assert.Equal("15041970", converter.Birthday);
            Assert.Equal("01122026", converter.ExaminationDate);
            // The file has no 6201 line, so the time is expected to come back empty rather than
            // null.
            Assert.Equal("", converter.ExaminationTime);
        }

        [Fact]
        public void SetPatient_WritesRecord6310InWriteOrder()
        {
            string path = TempGDTPath();
            GDTConverter converter = new GDTConverter
            {
                ReceiverID = null,
                SenderID = "ECG01",
                SoftwareName = "ECGView",
                SoftwareVerion = "1.0",
                PatientID = "P4711",
                Name = "Muster",
                FirstName = "Anna",
                Sex = "2",
                Birthday = "15041970",
                ExamItem = "EKG",
                ExaminationDate = "01122026",
                ExaminationTime = "093000",
                DiagnoseResult = "Sinus rhythm\nNormal ECG",
                GDTVersion = "02.10",
                GDTCharacterSet = "2"
            };

            Assert.True(converter.SetPatient(path, "ANSI"));

            // The expected text fixes the write order, with sex before birthday; the null
            // ReceiverID still yields an empty 8315 line of length 009, and the newline in
            // DiagnoseResult splits it into two 6220 lines.
            Assert.Equal(
                "01380006310\r\n" +
                "014810000255\r\n" +
                "0098315\r\n" +
                "0148316ECG01\r\n" +
                "0160103ECGView\r\n" +
                "01201321.0\r\n" +
                "0143000P4711\r\n" +
                "0153101Muster\r\n" +
                "0133102Anna\r\n" +
                "01031102\r\n" +
                "017310315041970\r\n" +
                "0128402EKG\r\n" +
                "017620001122026\r\n" +
                "0156201093000\r\n" +
                "0216220Sinus rhythm\r\n" +
                "0196220Normal ECG\r\n" +
                "014921802.10\r\n" +
                "01092062\r\n",
                File.ReadAllText(path));
        }

        [Fact]
        public void GetPatient_MissingFile_ReturnsFalse()
        {
            Assert.False(new GDTConverter().GetPatient(TempGDTPath(), "ANSI"));
        }

        [Fact]
        public void SetPatient_FolderDoesNotExist_ReturnsFalse()
        {
            // The GUID folder is never created, so the write must fail and return false without
            // throwing.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "out.gdt");
            Assert.False(new GDTConverter { PatientID = "P4711" }.SetPatient(path, "ANSI"));
        }

        [Fact]
        public void SetPatient_Latin1_WritesOneBytePerUmlautAndReadsItBack()
        {
            string path = TempGDTPath();
            Assert.True(new GDTConverter { Name = "Müller" }.SetPatient(path, "ISO-8859-1"));

            byte[] bytes = File.ReadAllBytes(path);
            // The 015 length fits six characters because ISO-8859-1 stores ü as one byte, so
            // characters and bytes count alike here.
            Assert.Contains("0153101M\u00FCller\r\n", Encoding.GetEncoding("ISO-8859-1").GetString(bytes));

            GDTConverter reader = new GDTConverter();
            Assert.True(reader.GetPatient(path, "ISO-8859-1"));
            Assert.Equal("Müller", reader.Name);
        }
    }
}
