using System;
using System.IO;
using JSD60Lib.Model;
using Xunit;

namespace JSD60.Tests
{
    // Load reports through the auditorium's status message (PresentationCore), so these read the
    // file through the parse that Load keeps or refuses it by.
    public class DownloadTests
    {
        private static string WriteHexFile(params string[] lines)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void GoodHexFileGivesItsRecordsInOrder()
        {
            string file = WriteHexFile(":10010000214601360121470136007EFE09D2190140", ":0300300002337A1E", ":00000001FF");
            try
            {
                Assert.Equal(new[] { ":10010000214601360121470136007EFE09D2190140", ":0300300002337A1E", ":00000001FF" },
                    Download.ReadHexFile(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData(":0300300002337A1E", ":0300300002337A1F", ":00000001FF")]  // checksum off by one
        [InlineData(":0300300002337A1E", "0300300002337A1E", ":00000001FF")]   // not a record: no leading colon
        [InlineData("", "  ")]                                                // no record at all
        public void MalformedHexFileIsRefused(params string[] lines)
        {
            string file = WriteHexFile(lines);
            try
            {
                Assert.Throws<FormatException>(() => Download.ReadHexFile(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
