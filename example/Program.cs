/*
 * Command-line tool that reads a patient from one GDT file, prints its fields and writes them to a
 * second GDT file through the same GDTConverter instance, so the written record carries what
 * GetPatient filled in.
 */
using System;
using GDTCSharpConvertLib;

namespace GDTExample
{
    /// <summary>
    /// Reads a patient from one GDT file and writes it as a 6310 record to another.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: GDTExample <in.gdt> <out.gdt> [encoding]");
                return 1;
            }
            // The optional third argument names the text encoding for both reading and writing;
            // without it "ANSI" is passed.
            string encodingName = args.Length > 2 ? args[2] : "ANSI";

            GDTConverter converter = new GDTConverter();
            if (!converter.GetPatient(args[0], encodingName))
            {
                Console.WriteLine("Could not read " + args[0]);
                return 1;
            }

            Console.WriteLine("PatientID:       " + converter.PatientID);
            Console.WriteLine("FullName:        " + converter.FullName);
            Console.WriteLine("Sex:             " + converter.Sex);
            Console.WriteLine("Birthday:        " + converter.Birthday);
            Console.WriteLine("ExaminationDate: " + converter.ExaminationDate);
            Console.WriteLine("ExaminationTime: " + converter.ExaminationTime);

            // Exit code 1 on any failure, 0 only after both steps succeed.
            if (!converter.SetPatient(args[1], encodingName))
            {
                Console.WriteLine("Could not write " + args[1]);
                return 1;
            }
            Console.WriteLine("Written to " + args[1]);
            return 0;
        }
    }
}
