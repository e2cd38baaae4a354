/*
 * Builds per-channel drive files for a programmer in a fresh temp folder and gives tests a
 * Listener that collects what an operation reports. Drives publishes its folder through the
 * STUB_DRIVES environment variable the first time Drives is used. PlugIn writes each channel's ID
 * and blank memory, SetChip seeds memory at a block address, and Chip reads it back. A Listener
 * records events under a lock, and Ended blocks until a final report (fail, break or a result)
 * arrives, then returns the newest event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Fenbevel.Hardware;
using Fenbevel.Interfaces;
using Fenbevel.Loggers;
using Xunit;

namespace Fenbevel.Tests
{
    /// <summary>
    /// The drive files that stubs/kernel32 plays the programmer from: one a channel, its ID at the
    /// start of sector 7 and the chip's memory from 0x1000, 256 bytes a block address.
    /// </summary>
    static class Drives
    {
        public const string RT4 = "FenbevelUSBProgrammator 1645RT4n";
        public const string RT5 = "FenbevelUSBProgrammator 1645RT5n";
        /// <summary>
        /// 0xE00 is 3584, which is 7 × 512, the start of sector 7 with 512-byte sectors.
        /// </summary>
        const int ID_OFFSET = 0xE00;
        const int CHIP_MEMORY = 0x1000;
        /// <summary>
        /// A new GUID per process keeps separate test runs from sharing drive files.
        /// </summary>
        static readonly string folder = Path.Combine(Path.GetTempPath(), "fenbevel-drives-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The variable is set only once Drives is first touched, so that must happen before the
        /// drive files are looked up.
        /// </summary>
        static Drives()
        {
            Environment.SetEnvironmentVariable("STUB_DRIVES", folder);
        }

        static string path(int channel)
        {
            return Path.Combine(folder, "PHYSICALDRIVE" + channel);
        }

        /// <summary>
        /// Unplugs whatever was plugged in, then plugs in channels 1 .. channels of a programmer
        /// with blank chips.
        /// </summary>
        public static void PlugIn(string family, int channels)
        {
            // Deleting the whole folder drops channels from an earlier PlugIn, so plugging in
            // fewer channels leaves no stale drives.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            for (int channel = 1; channel <= channels; channel++)
            {
                var drive = new byte[CHIP_MEMORY];
                // With RT4 and channel 2 the ID reads "FenbevelUSBProgrammator 1645RT4n2", written
                // one byte per character and followed by zeros.
                var id = family + channel;
                for (int i = 0; i < id.Length; i++)
                    drive[ID_OFFSET + i] = (byte)id[i];
                File.WriteAllBytes(path(channel), drive);
            }
        }

        public static void SetChip(int channel, byte blockAddress, byte[] memory)
        {
            // OpenWrite does not truncate, so only the written range changes and a write past the
            // end grows the file; block 2 starts at 0x1000 + 512 = 0x1200.
            using (var drive = File.OpenWrite(path(channel)))
            {
                drive.Position = CHIP_MEMORY + blockAddress * 256;
                drive.Write(memory, 0, memory.Length);
            }
        }

        public static byte[] Chip(int channel, byte blockAddress, int length)
        {
            var memory = new byte[length];
            var drive = File.ReadAllBytes(path(channel));
            // Array.Copy throws if the range runs past the file's end, as it does for a block
            // never written with SetChip.
            Array.Copy(drive, CHIP_MEMORY + blockAddress * 256, memory, 0, length);
            return memory;
        }
    }

    /// <summary>
    /// Records what a chip and its programmator report, as the socket's View receives it, and
    /// hands the chip's debug log lines to OnLog.
    /// </summary>
    class Listener : IActionListener, IReadResultListener, IWriteResultListener, IVerificationResultListener,
                     IMessageListener, IProgressListener, IUccListener, IUsbStateListener, Ilog
    {
        public readonly List<string> Events = new List<string>();
        public byte[] ReadData;
        public List<VError> Errors;
        public UsbState Usb;
        public Action<Ucc> OnUcc = ucc => { };
        public Action<string> OnLog = text => { };
        /// <summary>
        /// Nothing resets this, so one Listener serves a single operation.
        /// </summary>
        readonly ManualResetEventSlim ended = new ManualResetEventSlim();

        void record(string e, bool end)
        {
            lock (Events)
                Events.Add(e);
            if (end)
                ended.Set();
        }

        public void onStart(RunAction action) { record("start " + action, false); }
        public void onFail(RunAction action) { record("fail " + action, true); }
        public void onBreak(RunAction action) { record("break " + action, true); }
        /// <summary>
        /// ReadData is stored before the event is recorded, so it is in place once Ended returns.
        /// </summary>
        void IReadResultListener.onResult(byte[] data) { ReadData = data; record("read", true); }
        void IWriteResultListener.onResult() { record("written", true); }
        public void onResult(List<VError> errList, int biterrs) { Errors = errList; record("verified", true); }
        public void onMessage(MessageType message) { record("message " + message, false); }
        public void onProgress(float progress) { }
        public void onUccSwitch(Ucc uprog) { OnUcc(uprog); }
        public void onUsbState(UsbState state, byte prog_number) { Usb = state; }
        public bool showDbg { get; set; }
        public void logdbg(byte id, string text) { OnLog(text); }
        public void loginfi(byte id, string text) { }
        public void loginfo(byte id, string text) { }
        public void logerr(byte id, string text) { }
        public void logok(byte id, string text) { }
        public void clear() { }

        /// <summary>
        /// Waits for the operation's last report and returns it.
        /// </summary>
        public string Ended()
        {
            // The wait is bounded at 60 seconds, so a hung operation fails the test instead of
            // blocking it.
            Assert.True(ended.Wait(TimeSpan.FromSeconds(60)), "the operation did not end");
            lock (Events)
                return Events[Events.Count - 1];
        }
    }
}
