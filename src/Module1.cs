/*
 * Converts an ASCII STL mesh named by the first command-line argument into a binary STL file named
 * by the second. Main checks that the input exists and that its second line mentions "facet".
 * ReadSTLASCIIFile then collects the vertex coordinates of each "outer loop" block into one flat
 * double array, nine values per triangle. WriteSTLBinaryFile writes that array out as 50-byte
 * triangle records, while GetFields splits each text line into space-separated tokens for the
 * reader. ReadSTLBinaryFile goes the other way, loading a binary STL into flat coordinate and
 * index arrays, and failures come back as booleans that Main turns into console messages.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Globalization;
using System.IO;

namespace STL2BIN
{
    internal static class Module1
    {
        //*******************************************************************************
        //*******************************************************************************
        // Change log
        // -v1.0b Initial coding
         
        //*******************************************************************************
        //*******************************************************************************

        //*******************************************************************************
        // Main()
        //*******************************************************************************
        [STAThread()]
        public static void Main()
        {
            string LineFields, InputFilename;

            // Any exception not handled inside the helpers ends in the generic "Error while
            // processing" message, including a missing first or second argument, which makes the
            // array index out of range.
            try
            {
                // Get Parameters
                InputFilename = Environment.GetCommandLineArgs()[1];
                var OutputFilename = Environment.GetCommandLineArgs()[2];

                Console.WriteLine("");
                Console.WriteLine("-----------------------------------------");
                Console.WriteLine("STL2BIN 1.0b -  (c) 2014-2016 QuabeZa");
                Console.WriteLine("-----------------------------------------");
                Console.WriteLine("");

                // Check input file
                if (!File.Exists(InputFilename))
                {
                    Console.WriteLine("Input file cannot be found");
                    Console.WriteLine(">>> Conversion aborted <<<");
                    Console.WriteLine("-----------------------------------------");
                    Console.WriteLine("");
                    return;
                }

                Console.WriteLine("Start converting...");
                Console.WriteLine("");

                // Check input file type by looking in first two lines

                var ReadFile = new StreamReader(InputFilename);

                // Only the second line is tested, since in ASCII STL the first holds the solid
                // header and the second opens the first facet. A file with fewer than two lines
                // leaves LineFields null, so Contains throws into the catch below.
                LineFields = ReadFile.ReadLine();
                LineFields = ReadFile.ReadLine();
                ReadFile.Close();

                // ASCII file found
                if (LineFields.Contains("facet"))
                {
                    // First reconstruct vertex coordinates
                    var dArray = new double[] { };
                    // dArray is replaced inside ReadSTLASCIIFile through ref, so the empty initial
                    // array is never read.
                    if (ReadSTLASCIIFile(InputFilename, ref dArray))
                    {
                        // Write binary output file
                        if (!WriteSTLBinaryFile(OutputFilename, ref dArray))
                        {
                            Console.WriteLine("Cannot write binary file");
                            Console.WriteLine(">>> Conversion aborted <<<");
                            Console.WriteLine("-----------------------------------------");
                            Console.WriteLine("");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Error reading ASCII file");
                        Console.WriteLine(">>> Conversion aborted <<<");
                        Console.WriteLine("-----------------------------------------");
                        Console.WriteLine("");
                    }
                }
                else
                {
                    Console.WriteLine(Operators.AddObject(InputFilename, " is not a valid ASCII STL file"));
                    Console.WriteLine(">>> Conversion aborted <<<");
                    Console.WriteLine("-----------------------------------------");
                    Console.WriteLine("");
                }
            }
            catch(Exception e)
            {
                Console.WriteLine("Error while processing");
                Console.WriteLine(">>> Conversion aborted <<<");
                Console.WriteLine("-----------------------------------------");
                Console.WriteLine("");
            }
        }

        //*******************************************************************************
        // WriteSTLBinaryFile(ByVal Filename as String, ByRef vertexCoords as Double())
        //*******************************************************************************
        public static bool WriteSTLBinaryFile(string Filename, ref double[] vertexCoords)
        {
            // The facet normal is written as a zero vector for every triangle, and no normal is
            // computed from the vertices.
            const float fn1 = 0;
            const float fn2 = 0;
            const float fn3 = 0;
            BinaryWriter bwStl;
            FileStream fsStlOpen = null;

            bwStl = null;

            try
            {
                fsStlOpen = new FileStream(Filename, FileMode.Create, FileAccess.Write);
                bwStl = new BinaryWriter(fsStlOpen);

                // The header must be exactly 80 bytes. BinaryWriter's default UTF-8 encoding
                // stores these ASCII letters and the trailing zero chars as one byte each, so the
                // 80-char array yields 80 bytes.
                var cHeader = new char[80];
                new[]
                {
                    's',
                    't',
                    'l',
                    ' ',
                    'b',
                    'i',
                    'n',
                    'a',
                    'r',
                    'y'
                }.CopyTo(cHeader, 0);

                bwStl.Write(cHeader);
                // The triangle count is the coordinate count divided by nine, that is three
                // vertices of x, y and z. ReadSTLASCIIFile returns a multiple of nine on success,
                // so the division is exact: 18 values give 2 triangles.
                uint nNumberTriangles = Conversions.ToUInteger(System.Math.Round(unchecked((double)vertexCoords.Length / 9.0)));
                bwStl.Write(nNumberTriangles);

                // Each record is 50 bytes: 12 float32 values (the normal, then three vertices) and
                // a 2-byte attribute count. Two triangles therefore make an 84 + 100 = 184-byte
                // file, and coordinates are narrowed from double to float.
                for (int iCount1 = 0; iCount1 <= unchecked((int)nNumberTriangles - 1); iCount1++)
                {
                    bwStl.Write(fn1);
                    bwStl.Write(fn2);
                    bwStl.Write(fn3);
                    bwStl.Write((float)vertexCoords[unchecked(iCount1 * 9)]);
                    bwStl.Write((float)vertexCoords[unchecked(iCount1 * 9 + 1)]);
                    bwStl.Write((float)vertexCoords[unchecked(iCount1 * 9 + 2)]);
                    bwStl.Write((float)vertexCoords[unchecked(iCount1 * 9 + 3)]);
                    bwStl.Write((float)vertexCoords[unchecked(iCount1 * 9 + 4)]);
                    bwStl.Write((float)vertexCoords[unchecked(iCount1 * 9 + 5)]);
                    bwStl.Write((float)vertexCoords[unchecked(iCount1 * 9 + 6)]);
                    bwStl.Write((float)vertexCoords[unchecked(iCount1 * 9 + 7)]);
                    bwStl.Write((float)vertexCoords[unchecked(iCount1 * 9 + 8)]);
                    // The two zero bytes form the little-endian uint16 attribute byte count that
                    // ends every record.
                    byte AttrByteCount = 0x00;
                    bwStl.Write(AttrByteCount);
                    bwStl.Write(AttrByteCount);
                }

                // Closing the writer also closes the FileStream and flushes buffered data, so
                // without it the file can be left incomplete.
                bwStl.Close();

                Console.WriteLine("Successfully converted to binary file :-)");
                Console.WriteLine("-----------------------------------------");
                Console.WriteLine("");

                return true;
            }
            catch(Exception e)
            {
                // No message is printed here; Main reports the failure from the false result.
                return false;
            }
        }

        //*******************************************************************************
        // ReadSTLBinaryFile(ByVal Filename as String, ByRef vertexCoords as Double(), ByRef vertexIndices as Integer())
        //*******************************************************************************
        public static bool ReadSTLBinaryFile(string Filename, ref double[] vertexCoords, ref int[] vertexIndices)
        {
            BinaryReader brStlTempRead;
            FileStream fsStlOpen = null;

            brStlTempRead = null;

            try
            {
                fsStlOpen = new FileStream(Filename, FileMode.Open, FileAccess.Read);
                brStlTempRead = new BinaryReader(fsStlOpen);

                int iLastProgressValue = -1;

                byte[] bHeader = brStlTempRead.ReadBytes(80);
                // The count is read as a signed little-endian int32 straight after the 80-byte
                // header, whose contents are ignored.
                int nNumberSurfaces = brStlTempRead.ReadInt32();

                int counter = 0;
                // Arrays are sized from the declared count at nine coordinates and three indices
                // per triangle, so 2 triangles give 18 doubles and 6 ints. The "+ -1 + 1" leaves
                // the size unchanged.
                vertexCoords = new double[unchecked(nNumberSurfaces * 3 * 3 + -1 + 1)];
                vertexIndices = new int[unchecked(nNumberSurfaces * 3 + -1 + 1)];

                // counter counts vertices, so vertex k fills vertexCoords[3k] to [3k+2] and its
                // index entry is k + 1. This gives 1-based indices 1, 2, 3 and so on, with no
                // vertex shared between triangles.
                for (int i = 1; i <= nNumberSurfaces; i++)
                {
                    int iProgressValue = Conversions.ToInteger(System.Math.Round(unchecked((double)fsStlOpen.Position / (double)fsStlOpen.Length * (double)100)));
                    if (iProgressValue != iLastProgressValue)
                        iLastProgressValue = iProgressValue;

                    // Normalenvektor
                    float fn1 = brStlTempRead.ReadSingle();
                    float fn2 = brStlTempRead.ReadSingle();
                    float fn3 = brStlTempRead.ReadSingle();
                    // 1. Vertice
                    vertexCoords[unchecked(counter * 3)] = brStlTempRead.ReadSingle();
                    vertexCoords[unchecked(counter * 3 + 1)] = brStlTempRead.ReadSingle();
                    vertexCoords[unchecked(counter * 3 + 2)] = brStlTempRead.ReadSingle();
                    vertexIndices[counter] = unchecked(counter + 1);
                    counter = unchecked(counter + 1);
                    // 2. Vertice
                    vertexCoords[unchecked(counter * 3)] = brStlTempRead.ReadSingle();
                    vertexCoords[unchecked(counter * 3 + 1)] = brStlTempRead.ReadSingle();
                    vertexCoords[unchecked(counter * 3 + 2)] = brStlTempRead.ReadSingle();
                    vertexIndices[counter] = unchecked(counter + 1);
                    counter = unchecked(counter + 1);
                    // 3. Vertice
                    vertexCoords[unchecked(counter * 3)] = brStlTempRead.ReadSingle();
                    vertexCoords[unchecked(counter * 3 + 1)] = brStlTempRead.ReadSingle();
                    vertexCoords[unchecked(counter * 3 + 2)] = brStlTempRead.ReadSingle();
                    vertexIndices[counter] = unchecked(counter + 1);
                    counter = unchecked(counter + 1);
                    // The two attribute bytes are read only to advance to the next 50-byte record.
                    byte AttrByteCount;
                    AttrByteCount = brStlTempRead.ReadByte();
                    AttrByteCount = brStlTempRead.ReadByte();
                }

                brStlTempRead.Close();
                return true;
            }
            catch(EndOfStreamException e)
            {
                // A file shorter than its declared count ends here and still reports success.
                // Array slots past the last record read stay zero.
                brStlTempRead.Close();
                fsStlOpen.Close();
               return true;
            }
            catch(Exception e)
            {
                // Either object may still be null if opening the file failed, hence the checks
                // before closing.
                if (brStlTempRead != null)
                    brStlTempRead.Close();
                if (fsStlOpen != null)
                    fsStlOpen.Close();

                return false;
            }
        }

        //*******************************************************************************
        // ReadSTLASCIIFile(ByVal Filename as String, ByRef vertexCoords() as Double)
        //*******************************************************************************
        public static bool ReadSTLASCIIFile(string Filename, ref double[] vertexCoords)
        {
            int fct;
            string[] Tokens;
            var counter = 0;
            // MAXFCT is a vertex capacity, not a facet count: the array holds MAXFCT * 3 doubles,
            // starting at 99 vertices (297 values). After the loop the array is trimmed to counter
            // * 3 values.
            var MAXFCT = 99;

            //Change array dimensions, here it is assumed 99 vertices
            vertexCoords = new double[unchecked(MAXFCT * 3 + -1 + 1)];
            StreamReader ReadFile = null;

            try
            {
                var Infile = new FileInfo(Filename);
                var FileLength = Infile.Length;

                ReadFile = Infile.OpenText();
                long byteCounter = 0;
                int LastProgressValue = -1;
                do
                {
                    var LineFields = ReadFile.ReadLine();

                    if (ReadFile.EndOfStream)
                        byteCounter = FileLength;
                    else
                        byteCounter = unchecked(byteCounter + LineFields.Length);

                    int ProgressValue = Conversions.ToInteger(System.Math.Round(unchecked((double)byteCounter / (double)FileLength * (double)100)));
                    if (ProgressValue != LastProgressValue)
                        LastProgressValue = ProgressValue;

                    // ReadLine returns null only at end of stream, so a null line is skipped
                    // rather than tokenized.
                    if (LineFields != null)
                    {
                        // GetFields returns a single empty token for a blank or all-space line, so
                        // Tokens[0] can always be read, and an empty value marks a line to skip.
                        Tokens = GetFields(LineFields);
                        // parse position of coordinates, STL format is fixed format !!!
                        if (Operators.CompareString(Tokens[0], "", false) != 0)
                        {
                            // Lower-casing accepts "OUTER" or "Outer". Trim strips tabs left on
                            // the token, since GetFields splits only on spaces.
                            var TempString = Tokens[0].ToLower().Trim();
                            if (Operators.CompareString(TempString, "outer", false) == 0)
                            {
                                // Change array length if necessary
                                fct = unchecked(counter + 3);
                                // Each "outer loop" adds three vertices. When they would pass the
                                // capacity, it grows by 99 vertices, which always covers three
                                // more. With counter = 96, fct = 99 still fits; with counter = 99,
                                // fct = 102 exceeds 99 and capacity becomes 198.
                                if (fct > MAXFCT)
                                {
                                    MAXFCT = unchecked(MAXFCT + 99);
                                    // Utils.CopyArray copies the existing coordinates into the
                                    // larger array, so earlier vertices are kept.
                                    vertexCoords = (double[])Utils.CopyArray(vertexCoords, new double[unchecked(MAXFCT * 3 + -1 + 1)]);
                                }

                                // The three lines after "outer loop" are taken as vertex lines by
                                // position alone, and token 0 is not checked. Tokens 1 to 3 are
                                // parsed with the invariant culture, so "." is the decimal
                                // separator whatever the machine's locale: "vertex 1.5 -2 3e1"
                                // gives 1.5, -2 and 30. A missing line leaves LineFields null,
                                // which throws and returns false.
                                LineFields = ReadFile.ReadLine();
                                byteCounter = unchecked(byteCounter + LineFields.Length);
                                Tokens = GetFields(LineFields);
                                vertexCoords[unchecked(counter * 3)] = double.Parse(Tokens[1], CultureInfo.InvariantCulture);
                                vertexCoords[unchecked(counter * 3 + 1)] = double.Parse(Tokens[2], CultureInfo.InvariantCulture);
                                vertexCoords[unchecked(counter * 3 + 2)] = double.Parse(Tokens[3], CultureInfo.InvariantCulture);
                                counter = unchecked(counter + 1);

                                LineFields = ReadFile.ReadLine();
                                byteCounter = unchecked(byteCounter + LineFields.Length);
                                Tokens = GetFields(LineFields);
                                vertexCoords[unchecked(counter * 3)] = double.Parse(Tokens[1], CultureInfo.InvariantCulture);
                                vertexCoords[unchecked(counter * 3 + 1)] = double.Parse(Tokens[2], CultureInfo.InvariantCulture);
                                vertexCoords[unchecked(counter * 3 + 2)] = double.Parse(Tokens[3], CultureInfo.InvariantCulture);
                                counter = unchecked(counter + 1);

                                LineFields = ReadFile.ReadLine();
                                byteCounter = unchecked(byteCounter + LineFields.Length);
                                Tokens = GetFields(LineFields);
                                vertexCoords[unchecked(counter * 3)] = double.Parse(Tokens[1], CultureInfo.InvariantCulture);
                                vertexCoords[unchecked(counter * 3 + 1)] = double.Parse(Tokens[2], CultureInfo.InvariantCulture);
                                vertexCoords[unchecked(counter * 3 + 2)] = double.Parse(Tokens[3], CultureInfo.InvariantCulture);
                                counter = unchecked(counter + 1);
                            }
                        }
                    }
                }
                while (!ReadFile.EndOfStream);

                // Exact array length
                vertexCoords = (double[])Utils.CopyArray(vertexCoords, new double[unchecked(counter * 3 + -1 + 1)]);
                ReadFile.Close();

                return true;
            }
            catch(Exception e)
            {
                if (ReadFile != null)
                    ReadFile.Close();

                // The array may already hold partial coordinates, but Main does not use it after a
                // false result.
                return false;
            }
        }

        //*******************************************************************************
        // Return array of fields
        //*******************************************************************************
        private static string[] GetFields(string InputString)
        {
            //parse the string, sorting out the fields
            var FullString = Strings.Split(InputString, " ");
            // GetFields makes two passes over the split parts: the first counts the non-empty
            // parts and the second copies them in order. Consecutive spaces produce empty parts,
            // so "  vertex 1 2" splits into "", "", "vertex", "1", "2" and yields the three tokens
            // vertex, 1 and 2.
            int counter = 0;
            // count fields, ignore empty ones, they are separators

            for (var i = 0; i <= Information.UBound(FullString, 1); i++)
            {
                if (Operators.CompareString(FullString[i], "", false) != 0)
                    counter = unchecked(counter + 1);
            }
            // now put them in array
            if (counter > 0)
            {
                // The array is sized to exactly the number of non-empty parts counted in the first
                // pass.
                var Tokens = new string[unchecked(counter - 1 + 1)];
                counter = 0;

                for (var j = 0; j <= Information.UBound(FullString, 1); j++)
                {
                    if (Operators.CompareString(FullString[j], "", false) != 0)
                    {
                        Tokens[counter] = FullString[j];
                        counter = unchecked(counter + 1);
                    }
                }

                return Tokens;
            }
            else // Blank Line
            {
                // A line with no non-empty parts, including an empty string, gets one empty token
                // instead of an empty array, so callers can always index [0].
                var Tokens = new string[1];
                Tokens[0] = "";
                return Tokens;
            }
        }

    }
}
