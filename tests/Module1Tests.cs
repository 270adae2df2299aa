/*
 * Tests run the built converter as a separate process under mono, feed it ASCII STL text and check
 * both what it prints and the binary file it writes. The constructor gives each test instance its
 * own temp directory. Convert writes in.stl there, and Run uses that directory as the working
 * directory, so relative file names resolve inside it. The binary checks expect an 84-byte header
 * with the triangle count at offset 80, followed by 50-byte records. Module1.ReadSTLBinaryFile is
 * also called in-process to read the written file back.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace STL2BIN.Tests
{
    public class Module1Tests
    {
        /// <summary>
        /// Corner values match Value(t, k): the first facet holds 0.5 to 4.5 and the second holds
        /// 1.5 to 5.5, so Value(1, 8) = 1 + 4.5 = 5.5.
        /// </summary>
        private const string TwoFacets = "solid t\n facet normal 0 0 1\n  outer loop\n   vertex 0.5 1 1.5\n   vertex 2 2.5 3\n   vertex 3.5 4 4.5\n  endloop\n endfacet\n"
            + " facet normal 0 0 1\n  outer loop\n   vertex 1.5 2 2.5\n   vertex 3 3.5 4\n   vertex 4.5 5 5.5\n  endloop\n endfacet\nendsolid t\n";

        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// When this is null, the child process inherits the environment unchanged; otherwise
        /// LC_ALL is set to it.
        /// </summary>
        private string locale;

        public Module1Tests()
        {
            Directory.CreateDirectory(dir);
        }

        // Corner value k (0..8) of triangle t, as Mesh writes it.
        private static float Value(int t, int k)
        {
            // For example, Value(1, 2) = 1 + 1.5 = 2.5; every value is a multiple of 0.5, so it is
            // exact as a float and prints without rounding.
            return t + 0.5f * (k + 1);
        }

        private static string Mesh(int triangles)
        {
            var text = new StringBuilder("solid t\n");
            for (int t = 0; t < triangles; t++)
            {
                text.Append(" facet normal 0 0 1\n  outer loop\n");
                for (int c = 0; c < 3; c++)
                    text.AppendFormat(CultureInfo.InvariantCulture, "   vertex {0} {1} {2}\n", Value(t, c * 3), Value(t, c * 3 + 1), Value(t, c * 3 + 2));
                text.Append("  endloop\n endfacet\n");
            }
            return text.Append("endsolid t\n").ToString();
        }

        // Starts the built program under mono, as a user does, and returns what it printed.
        private string Run(params string[] args)
        {
            var exe = typeof(Module1).Assembly.Location;
            // Each argument is quoted because ProcessStartInfo takes one command-line string here,
            // so paths with spaces stay single arguments.
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = dir
            };
            if (locale != null)
                start.EnvironmentVariables["LC_ALL"] = locale;
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit so that a full pipe buffer cannot
                // block the child while the test waits.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private string Convert(string text, string output = "out.stl")
        {
            File.WriteAllText(Path.Combine(dir, "in.stl"), text);
            return Run("in.stl", output);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("de_DE.UTF-8")]
        public void Converts_ascii_mesh_to_binary_records(string userLocale)
        {
            locale = userLocale;
            Assert.Contains("Successfully converted to binary file :-)", Convert(TwoFacets));

            var bytes = File.ReadAllBytes(Path.Combine(dir, "out.stl"));
            // Each 50-byte record holds 12 bytes of normal, 36 bytes of three vertices and a
            // 2-byte attribute count.
            Assert.Equal(84 + 2 * 50, bytes.Length);
            Assert.Equal("stl binary", Encoding.ASCII.GetString(bytes, 0, 10));
            Assert.Equal(2u, BitConverter.ToUInt32(bytes, 80));
            for (int t = 0; t < 2; t++)
            {
                int record = 84 + t * 50;
                for (int n = 0; n < 3; n++)
                    Assert.Equal(0f, BitConverter.ToSingle(bytes, record + n * 4));
                for (int k = 0; k < 9; k++)
                    Assert.Equal(Value(t, k), BitConverter.ToSingle(bytes, record + 12 + k * 4));
                Assert.Equal(0, bytes[record + 48] | bytes[record + 49]);
            }
        }

        [Fact]
        public void Reads_back_binary_file_the_program_wrote()
        {
            Convert(TwoFacets);
            var bytes = File.ReadAllBytes(Path.Combine(dir, "out.stl"));
            // A multi-byte character in the header must not shift the triangle count.
            Encoding.UTF8.GetBytes("é").CopyTo(bytes, 10);
            File.WriteAllBytes(Path.Combine(dir, "out.stl"), bytes);
            var coords = new double[] { };
            var indices = new int[] { };

            Assert.True(Module1.ReadSTLBinaryFile(Path.Combine(dir, "out.stl"), ref coords, ref indices));

            Assert.Equal(new double[] { 0.5, 1, 1.5, 2, 2.5, 3, 3.5, 4, 4.5, 1.5, 2, 2.5, 3, 3.5, 4, 4.5, 5, 5.5 }, coords);
            // Indices are 1-based, one per vertex in file order.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, indices);
        }

        [Fact]
        public void Converts_mesh_past_the_readers_first_99_vertices_whole()
        {
            // 40 triangles give 120 vertices; flat coordinate i maps to Value(i / 9, i % 9), so i
            // = 100 gives triangle 11, k = 1, value 12.
            Convert(Mesh(40));
            var coords = new double[] { };
            var indices = new int[] { };

            Module1.ReadSTLBinaryFile(Path.Combine(dir, "out.stl"), ref coords, ref indices);

            Assert.Equal(Enumerable.Range(0, 40 * 9).Select(i => (double)Value(i / 9, i % 9)), coords);
        }

        [Theory]
        [InlineData(null, "out.stl", "Input file cannot be found")]
        [InlineData("solid t\nendsolid t\n", "out.stl", "in.stl is not a valid ASCII STL file")]
        [InlineData("solid t\n facet normal 0 0 1\n  outer loop\n   vertex 1 2\n", "out.stl", "Error reading ASCII file")]
        [InlineData(TwoFacets, "missing/out.stl", "Cannot write binary file")]
        [InlineData(TwoFacets, null, "Error while processing")]
        public void Each_error_prints_its_message_and_writes_nothing(string input, string output, string message)
        {
            if (input != null)
                File.WriteAllText(Path.Combine(dir, "in.stl"), input);

            // A null output runs the program with no arguments at all.
            var printed = output == null ? Run() : Run("in.stl", output);

            Assert.Contains(message + Environment.NewLine + ">>> Conversion aborted <<<", printed);
            // Only in.stl may remain, or nothing when no input was written, so no output file was
            // created.
            Assert.Equal(input == null ? 0 : 1, Directory.GetFiles(dir).Length);
        }
    }
}
