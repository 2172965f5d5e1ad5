/*
 * Tests the program's device entry points without hardware: each port such as
 * /tmp/lanrilin/ttyS-scale is paired with a far end ttyS-scale.dev, which a test opens to read
 * what the program wrote or to write a frame for it to read. Card numbers come from the file named
 * by LANRILIN_CARD_FILE and speech from the WAV file named by LANRILIN_SPEECH_WAV. Whether a port
 * is open is judged by counting this process's descriptors in /proc/self/fd that link to the same
 * pty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using lanrilin.Controls;
using POS.SerialPort;
using POS.SerialPort.ACS;
using Xunit;

namespace lanrilin.Tests
{
    [Collection("program")]
    public class DeviceTests
    {
        const string Dir = "/tmp/lanrilin/";
        readonly ProgramFixture program;

        public DeviceTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void IsConnectedAnswersTrue() => Assert.True(program.External.isConnected());

        [Fact]
        public void CardOnTheReaderReachesThePageOnceUntilTheReaderIsStopped()
        {
            string card = Environment.GetEnvironmentVariable("LANRILIN_CARD_FILE");
            try
            {
                // Emptied first so no card is present before the reader starts.
                File.WriteAllText(card, "");
                int from = program.Scripts.Count;
                var done = new Callback();
                program.External.SetVipCardReader(1, done);
                Assert.Equal("SetVipCardReader_Start success", done.Next()[0]);
                Assert.Equal("1", SQLiteHelper.GetSettingByKey("useCardReader"));
                File.WriteAllText(card, "A1B2C3D4");
                program.Scripts.WaitFor(from, "demo.$store.commit('SET_SHOW',{cardNo: \"A1B2C3D4\"})");
                // After the first script arrives, 2.5 seconds more with the same number still in
                // the file must not produce a second one.
                Thread.Sleep(2500);
                Assert.Equal(1, program.Scripts.CountOf(from, "A1B2C3D4"));

                program.External.SetVipCardReader(0);
                File.WriteAllText(card, "11223344");
                // After the reader is stopped, a new number in the file gets no script within the
                // same 2.5 seconds.
                Thread.Sleep(2500);
                Assert.Equal(0, program.Scripts.CountOf(from, "11223344"));
            }
            finally
            {
                // Stopping again in finally also runs when an assertion failed, so the reader
                // never stays on for other tests.
                program.External.SetVipCardReader(0);
                File.Delete(card);
            }
        }

        [Fact]
        public void ExecScaleOpensThePortAndClosesIt()
        {
            Assert.Contains("\"DaHuaACS\"", program.External.getScaleList());
            Assert.Contains("\"HongHaiACS\"", program.External.getScaleList());
            Assert.NotNull(program.External.getPortNames());
            string port = Dir + "ttyS-scale";
            program.External.execScale(new Dictionary<string, object> { ["exec"] = "open", ["scaleName"] = "DaHuaACS", ["port"] = port,
                ["baudrate"] = 9600, ["databits"] = 8, ["parity"] = 0, ["stopBits"] = 1, ["script"] = "setWeight('{0}')" });
            // Exactly one descriptor on the pty while open, and none after close, so close
            // releases the port.
            Assert.Equal(1, OpenCount(port));
            program.External.execScale(new Dictionary<string, object> { ["exec"] = "close" });
            Assert.Equal(0, OpenCount(port));
        }

        [Fact]
        public void DaHuaLineAndHongHaiStableFrameGiveTheirWeights()
        {
            // The text line yields 1.250: the fields before it, the sign, the spaces and the unit
            // are dropped.
            Assert.Equal(new[] { "1.250" }, Weights("DaHuaACS", Encoding.ASCII.GetBytes("ST,GS,+  1.250kg\r\n")));
            byte[] frame = { 0x01, 0x02, 0x53, 0x2B, (byte)'0', (byte)'1', (byte)'.', (byte)'2', (byte)'5', (byte)'0', (byte)'k', (byte)'g', 0x20, 0x20, 0x0D, 0x0A };
            // The digits of the frame come back with the decimal point removed, giving 01250.
            Assert.Equal(new[] { "01250" }, Weights("HongHaiACS", frame));
            frame[2] = 0x55;
            // Changing only the byte at index 2 makes the parser hand on nothing, so that byte
            // decides whether a weight is produced.
            Assert.Empty(Weights("HongHaiACS", frame));
        }

        [Fact]
        public void CashDrawerGetsEscP0EEAndAnUnknownPortFails()
        {
            using (var far = Far("drawer"))
            {
                var done = new Callback();
                program.External.OpenCashBox_separate(Dir + "ttyS-drawer", 9600, 8, done);
                Assert.Equal("OpenCashBox success", done.Next()[0]);
                // Read waits for exactly six bytes, so a shorter write times out after 5 seconds
                // instead of passing.
                Assert.Equal(new byte[] { 0x1B, 0x70, 0x00, 0x45, 0x45, 0x0A }, Read(far, 6));
            }
            var fail = new Callback();
            // A port with no pty behind it must call the failure callback; the success callback is
            // null.
            program.External.OpenCashBox_separate(Dir + "ttyS-none", 9600, 8, null, fail);
            Assert.NotNull(fail.Next()[0]);
        }

        [Theory]
        [InlineData(2, "12.50", "\x1Bs2\x1BQA12.50\r")]
        [InlineData(0, "", "\x0C")]
        public void CustomerDisplayShowsTheValueUnderItsLampOrClears(int type, string data, string sent)
        {
            using (var far = Far("display"))
            {
                var done = new Callback();
                program.External.customerdisplay(new Dictionary<string, object> { ["port"] = Dir + "ttyS-display", ["baudrate"] = 9600,
                    ["databits"] = 8, ["stopBits"] = "1", ["displaytype"] = type, ["displaydata"] = data }, done);
                Assert.Equal("success", done.Next()[0]);
                // Exactly sent.Length bytes are read, so extra bytes from the program would be
                // left unread and go unchecked.
                Assert.Equal(sent, Encoding.ASCII.GetString(Read(far, sent.Length)));
            }
        }

        [Fact]
        public void PlayVoiceSpeaksTheText()
        {
            string wav = Environment.GetEnvironmentVariable("LANRILIN_SPEECH_WAV");
            // Deleted first so a WAV left over from an earlier run cannot satisfy the wait.
            File.Delete(wav);
            var fail = new Callback();
            program.External.PlayVoice("晚上好", fail);
            // 44 bytes is the size of a canonical WAV header, so a longer file holds some audio.
            ProgramFixture.Wait(() => File.Exists(wav) && new FileInfo(wav).Length > 44);
            Assert.False(fail.Called(0));
            File.Delete(wav);
        }

        /// <summary>The weights a scale's RS232 hands on after its far end sent the frame (Mono raises no DataReceived).</summary>
        static List<string> Weights(string scale, byte[] frame)
        {
            var weights = new List<string>();
            var rs232 = new RS232(Dir + "ttyS-scale", 9600, 8, Parity.None, StopBits.One, scale);
            rs232.ExecuteResponse += weights.Add;
            try
            {
                // With a read timeout the parser's reads give up after 5 seconds rather than block
                // the test.
                rs232.SerialPort.ReadTimeout = 5000;
                // Drops bytes left over from earlier use of the port so only this frame is parsed.
                rs232.SerialPort.DiscardInBuffer();
                using (var far = new FileStream(Dir + "ttyS-scale.dev", FileMode.Open, FileAccess.Write)) far.Write(frame, 0, frame.Length);
                // Waits until the whole frame is readable, since the parser is called only once.
                ProgramFixture.Wait(() => rs232.SerialPort.BytesToRead >= frame.Length, 5);
                // The parser is a private field of RS232, so reflection fetches it to call its
                // handler by hand.
                var acs = (BaseACS)typeof(RS232).GetField("electronicScale", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rs232);
                acs.CommDataReceived(rs232.SerialPort, null);
            }
            finally
            {
                // Closing in finally frees the port for the next use even when a step throws.
                rs232.ClosePort();
            }
            return weights;
        }

        static SerialPort Far(string device)
        {
            // The timeout makes Read throw instead of hanging when the program sends too few
            // bytes.
            var far = new SerialPort(Dir + "ttyS-" + device + ".dev", 9600) { ReadTimeout = 5000 };
            far.Open();
            far.DiscardInBuffer();
            return far;
        }

        static byte[] Read(SerialPort far, int count)
        {
            var buffer = new byte[count];
            // Read may return fewer bytes than asked, so each call fills from offset n until count
            // bytes are in.
            for (int n = 0; n < count; n += far.Read(buffer, n, count - n)) { }
            return buffer;
        }

        /// <summary>How many of this process's descriptors are open on the pty that <paramref name="port"/> links to.</summary>
        static int OpenCount(string port)
        {
            string pty = ReadLink(port);
            // Counts the fds whose link target equals the port's, which is 1 while the program
            // holds the port open.
            return Directory.GetFileSystemEntries("/proc/self/fd").Count(fd => ReadLink(fd) == pty);
        }

        static string ReadLink(string path)
        {
            var buffer = new byte[256];
            int n = readlink(path, buffer, buffer.Length);
            // readlink returns the length without a terminator and a negative number on error,
            // which becomes null; targets over 256 bytes are cut short.
            return n < 0 ? null : Encoding.UTF8.GetString(buffer, 0, n);
        }

        [DllImport("libc")]
        static extern int readlink(string path, byte[] buffer, int size);
    }
}
