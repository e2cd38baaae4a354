/*
 * Follows a file into a loaded RT4: HexAdaptor parses Intel HEX into one mask entry per byte,
 * DialogFileOpener's private getBytesFromFile, reached by reflection, turns the file into a byte
 * array, and onLoad places that array in the chip's memory. Also checks that a file without an end
 * record yields nothing and that oversized data is refused.
 */
using System;
using System.IO;
using System.Reflection;
using Fenbevel.Chip;
using Fenbevel.Files;
using Fenbevel.Hardware;
using Fenbevel.Loggers;
using Ralrono;
using Xunit;

namespace Fenbevel.Tests
{
    /// <summary>
    /// Loading a file image into a socket, as "Загрузить" does once its dialog has a path.
    /// </summary>
    public class LoadTests
    {
        static string file(string name, params string[] lines)
        {
            // A fresh folder named by a GUID for each call keeps files of different tests and runs
            // apart.
            var folder = Path.Combine(Path.GetTempPath(), "fenbevel-load-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        static RT4 chip()
        {
            return new RT4(new prog_rt4(1, Logger.getInstance()), Logger.getInstance());
        }

        [Fact]
        public void AnIntelHexImageLandsAtItsAddressesAndIsPaddedToTheChip()
        {
            // Intel HEX records: an extended linear address of 0x0000, four bytes DE AD BE EF at
            // 0x0010, two bytes A5 5A at 0x0100, then the end-of-file record.
            var path = file("image.hex",
                ":020000040000FA",
                ":04001000DEADBEEFB4",
                ":02010000A55AFE",
                ":00000001FF");

            var adaptor = new HexAdaptor(path);
            var mask = adaptor.ReadMaskFromHex();
            Assert.Equal(new uint[] { 0x10, 0x11, 0x12, 0x13, 0x100, 0x101 }, mask.ConvertAll(m => m.GetAddr()));
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0xA5, 0x5A }, mask.ConvertAll(m => m.GetValue()));
            Assert.Equal(0x101u, adaptor.MaskMaxAddr);

            // Invoke copies the out parameter back into args, so args[1] holds the byte array
            // afterwards.
            var args = new object[] { path, null };
            Assert.True((bool)typeof(DialogFileOpener).GetMethod("getBytesFromFile", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new DialogFileOpener(), args));
            var ic = chip();
            ic.onLoad((byte[])args[1]);

            byte number = 0;
            var memory = ic.GetMemory(ref number);
            Assert.True(ic.IsLoaded);
            // The bytes sit at their own addresses in a 2048-byte memory, and 0x102, past the last
            // data byte, reads as 0.
            Assert.Equal(2048, memory.Length);
            Assert.Equal(0xEF, memory[0x13]);
            Assert.Equal(0x5A, memory[0x101]);
            Assert.Equal(0, memory[0x102]);
        }

        [Fact]
        public void AHexFileWithNoEndRecordGivesNothing()
        {
            var path = file("cut.hex", ":020000040000FA", ":04001000DEADBEEFB4");
            // Data records are present, but without the end-of-file record the mask comes back
            // empty.
            Assert.Empty(new HexAdaptor(path).ReadMaskFromHex());
        }

        [Fact]
        public void DataLargerThanTheChipIsRefusedAndTheChipKeepsItsData()
        {
            var ic = chip();
            ic.onLoad(new byte[] { 0x42 });

            // 2049 bytes is one more than the 2048 of RT4 memory; the refused load leaves the
            // earlier 0x42 in place.
            Assert.Throws<IllegalDataSizeException>(() => ic.onLoad(new byte[2049]));

            byte number = 0;
            Assert.Equal(0x42, ic.GetMemory(ref number)[0]);
        }
    }
}
