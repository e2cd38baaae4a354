/*
 * Runs whole chip operations with each socket wired as one programmer plus its chip, all reporting
 * to one Listener. Each test sets up devices through Drives, sometimes seeds chip contents with
 * Drives.SetChip, then calls Read, Write, Verify or Stop and checks what the Listener recorded,
 * with Ended giving the outcome. The Stop tests hold the operation inside a Listener callback
 * until IsRunning turns false, so Stop is sure to land mid-run. The drives collection keeps these
 * tests from running in parallel with each other.
 */
using System;
using System.Threading;
using Fenbevel.Chip;
using Fenbevel.Hardware;
using Fenbevel.Interfaces;
using Fenbevel.Loggers;
using Xunit;

namespace Fenbevel.Tests
{
    /// <summary>
    /// Sockets joined as ICSlot joins them, without the View, against the programmer stand-in.
    /// </summary>
    [Collection("drives")]
    public class ChipTests
    {
        static readonly Ilog log = Logger.getInstance();

        /// <summary>
        /// Every listener is registered before Detect runs, so the USB state Detect reports is
        /// already recorded; the detection test reads it back through Listener.Usb.
        /// </summary>
        static IC1645 socket(BaseProgrammator prg, IC1645 ic, Listener listener)
        {
            prg.UccListener = listener;
            prg.UsbStateListener = listener;
            ic.ProgressListener = listener;
            prg.ProgressListener = listener;
            ic.ActionListener = listener;
            ic.ReadResultListener = listener;
            ic.WriteResultListener = listener;
            ic.VerificationResultListener = listener;
            ic.MessageListener = listener;
            prg.Detect();
            return ic;
        }

        /// <summary>
        /// Pairs a chip with a programmer of its own family on the given channel; rt5 does the same
        /// for RT5.
        /// </summary>
        static IC1645 rt4(byte channel, Listener listener)
        {
            var prg = new prog_rt4(channel, log);
            return socket(prg, new RT4(prg, log), listener);
        }

        static IC1645 rt5(byte channel, Listener listener)
        {
            var prg = new prog_rt5(channel, log);
            return socket(prg, new RT5(prg, log), listener);
        }

        /// <summary>
        /// Gives a non-constant pattern so misplaced bytes show up: byte i is (i * 7 + 1) mod 256,
        /// so i = 0 gives 1, i = 36 gives 253 and i = 37 wraps to 4.
        /// </summary>
        static byte[] image(int length)
        {
            var data = new byte[length];
            for (int i = 0; i < length; i++)
                data[i] = (byte)(i * 7 + 1);
            return data;
        }

        [Fact]
        public void FindsTheProgrammerAndDetectsItsChannels()
        {
            Drives.PlugIn(Drives.RT5, 7);
            Assert.False(new prog_rt4(0, log).IsAnyDeviceConnected());
            Assert.True(new prog_rt5(0, log).IsAnyDeviceConnected());

            var plugged = new Listener();
            var prg = new prog_rt5(3, log);
            socket(prg, new RT5(prg, log), plugged);
            Assert.Equal(UsbState.connected, plugged.Usb);
            Assert.True(prg.IsConnected);
            var missing = new Listener();
            rt5(8, missing);
            Assert.Equal(UsbState.error, missing.Usb);
        }

        [Fact]
        public void ReadBytesGivesAShortArrayTheLengthAsked()
        {
            Drives.PlugIn(Drives.RT4, 1);
            var sector = new Ralrono.Sector(Drives.RT4 + 1);
            sector.DeviceDetected += found => { };
            Assert.True(sector.DetectDeviceHandle());
            var bytes = new byte[16];

            // The array is passed by ref because ReadBytes may replace it: the 16-byte buffer
            // comes back as a 512-byte one.
            Assert.True(sector.ReadBytes(ref bytes, 0xE00, 512));

            Assert.Equal(512, bytes.Length);
            Assert.Equal((byte)Drives.RT4[0], bytes[0]);
            sector.Close();
        }

        [Fact]
        public void WritesTheLoadedImageToABlankChip()
        {
            Drives.PlugIn(Drives.RT4, 8);
            var listener = new Listener();
            var ic = rt4(2, listener);
            var data = image(2048);
            // onChecked must come first, since the operations throw NotCheckedException without
            // it.
            ic.onChecked(true);
            ic.onLoad(data);

            ic.Write();

            Assert.Equal("written", listener.Ended());
            Assert.Equal(data, Drives.Chip(2, 0xF8, 2048));
        }

        [Fact]
        public void VerifyReportsTheOneByteThatDiffers()
        {
            Drives.PlugIn(Drives.RT4, 8);
            var data = image(2048);
            var chip = (byte[])data.Clone();
            // Trace: image byte 0x123 is (291 * 7 + 1) mod 256 = 0xF6, and flipping bit 4 leaves
            // 0xE6 on the chip, so exactly one address differs.
            chip[0x123] ^= 0x10;
            Drives.SetChip(5, 0xF8, chip);
            var listener = new Listener();
            var ic = rt4(5, listener);
            ic.onChecked(true);
            ic.onLoad(data);

            ic.Verify();

            // The mismatch comes back as an error entry while the run still ends as verified.
            Assert.Equal("verified", listener.Ended());
            var error = Assert.Single(listener.Errors);
            Assert.Equal(0x123u, error.eAddress);
            Assert.Equal(data[0x123], error.expVal);
            Assert.Equal(chip[0x123], error.actVal);
        }

        [Fact]
        public void ReadsTheChipIntoItsSocket()
        {
            Drives.PlugIn(Drives.RT5, 8);
            var data = image(8192);
            Drives.SetChip(1, 0x00, data);
            var listener = new Listener();
            var ic = rt5(1, listener);
            ic.onChecked(true);

            ic.Read();

            Assert.Equal("read", listener.Ended());
            Assert.Equal(data, listener.ReadData);
            Assert.True(ic.IsLoaded);
            // number starts at 0 and GetMemory sets it through ref; after the read it is 1.
            byte number = 0;
            Assert.Equal(data, ic.GetMemory(ref number));
            Assert.Equal(1, number);
        }

        [Fact]
        public void OperationsNeedACheckedChipAndWriteAndVerifyNeedData()
        {
            Drives.PlugIn(Drives.RT4, 1);
            var ic = rt4(1, new Listener());
            Assert.Throws<NotCheckedException>(() => ic.Read());
            // Write throws NotCheckedException although nothing is loaded either, so the checked
            // state is tested before the data.
            Assert.Throws<NotCheckedException>(() => ic.Write());
            Assert.Throws<NotCheckedException>(() => ic.Verify());

            ic.onChecked(true);
            Assert.Throws<NotLoadedException>(() => ic.Write());
            Assert.Throws<NotLoadedException>(() => ic.Verify());
        }

        [Fact]
        public void WritingOverAProgrammedOneFailsAsAnOverwrite()
        {
            Drives.PlugIn(Drives.RT4, 1);
            // The chip already holds 0x80, which has bit 7 set where the image byte 0x01 has a
            // zero, so the write ends as a failure with an overwrite message.
            Drives.SetChip(1, 0xF8, new byte[] { 0x80 });
            var listener = new Listener();
            var ic = rt4(1, listener);
            ic.onChecked(true);
            ic.onLoad(new byte[] { 0x01 });

            ic.Write();

            Assert.Equal("fail " + RunAction.write, listener.Ended());
            Assert.Contains("message " + MessageType.overwrite, listener.Events);
        }

        [Fact]
        public void StopBreaksARunningRead()
        {
            Drives.PlugIn(Drives.RT5, 1);
            var listener = new Listener();
            var ic = rt5(1, listener);
            var reading = new ManualResetEventSlim();
            // Holds the read inside its first switch to 3.3 V until Stop has cleared the run flag.
            listener.OnUcc = ucc =>
            {
                // The IsSet test lets only the first 3.3 V switch block; later switches pass
                // straight through.
                if (ucc == Ucc._3_3 && !reading.IsSet)
                {
                    reading.Set();
                    SpinWait.SpinUntil(() => !ic.IsRunning);
                }
            };
            ic.onChecked(true);

            ic.Read();
            // The 60 s limit turns a read that never reaches 3.3 V into a failed assertion instead
            // of a hung run.
            Assert.True(reading.Wait(TimeSpan.FromSeconds(60)));
            // Stop clears the run flag, which releases the spin in the callback, and the read then
            // ends as a break.
            ic.Stop();

            Assert.Equal("break " + RunAction.read, listener.Ended());
        }

        [Fact]
        public void StopDuringTheWriteVerificationReportsOnlyTheBreak()
        {
            Drives.PlugIn(Drives.RT4, 1);
            var listener = new Listener();
            var prg = new prog_rt4(1, log);
            // The chip gets the listener as its logger instead of log, so its log lines reach
            // OnLog.
            var ic = socket(prg, new RT4(prg, listener), listener);
            var verifying = new ManualResetEventSlim();
            // Holds the write after its first verification read until Stop has cleared the run flag.
            listener.OnLog = text =>
            {
                if (text.StartsWith("ver i=0") && !verifying.IsSet)
                {
                    verifying.Set();
                    SpinWait.SpinUntil(() => !ic.IsRunning);
                }
            };
            ic.onChecked(true);
            ic.onLoad(image(2048));

            ic.Write();
            Assert.True(verifying.Wait(TimeSpan.FromSeconds(60)));
            ic.Stop();

            Assert.Equal("break " + RunAction.write, listener.Ended());
            // A break during the write's verification must not also produce a write failure.
            Assert.DoesNotContain("fail " + RunAction.write, listener.Events);
        }
    }
}
