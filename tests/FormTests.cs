/*
 * Runs the log viewer's jobs through a real, shown frmMain, reaching its private controls and
 * handlers by reflection and feeding it .sil logs that SilLog writes into a temporary folder.
 * xUnit builds a new instance for each test, so each test gets its own form and folder, and both
 * are removed in Dispose. Browse repeats what the form does once its file dialog returns, and
 * Process clicks the Process button and returns the non-empty output lines. The assembly attribute
 * makes the tests run one at a time, so one test's clipboard reads are not disturbed by another
 * test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneLin.Tests
{
    /// <summary>
    /// The jobs of the log viewer, through the real form (the display is Xvfb's).
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// Date and time of SilLog.T0 as the output prefixes it; the tests that use it keep their
        /// entries within T0's second.
        /// </summary>
        private const string Header = "03/15/26 10:30:00 ";

        /// <summary>
        /// A unique folder per test instance, so the logs of different tests never collide; Dispose
        /// deletes it with every file in it.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        private readonly frmMain form = new frmMain();

        public FormTests()
        {
            // Shown so the controls are visible; PerformClick acts only on a control that can be
            // selected, which the buttons of a hidden form cannot be.
            this.form.Show();
        }

        public void Dispose()
        {
            this.form.Dispose();
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// Reads a private field by name; if the field is renamed, GetField returns null and the
        /// test fails with a NullReferenceException instead of an assertion.
        /// </summary>
        private T Control<T>(string name)
        {
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.form);
        }

        /// <summary>
        /// Exceptions thrown by the invoked method arrive wrapped in a TargetInvocationException.
        /// </summary>
        private object Call(string name, params object[] args)
        {
            return typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.form, args);
        }

        /// <summary>What Browse does once its (modal) file dialog returns a file.</summary>
        private void Browse(string path)
        {
            // The list must start empty, since a later test expects exactly four items; the first
            // item stands for all controllers.
            var controllers = this.Control<ComboBox>("cbxControllers");
            controllers.Items.Add("All Controllers");
            this.Control<TextBox>("txtFileName").Text = path;
            var found = (Dictionary<int, ControllerData>)this.Call("FindControllerAddresses", path);
            // Ascending order, so the traffic log lists 1, 2, 12 rather than the order the
            // controllers were found in.
            foreach (var no in found.Keys.OrderBy(n => n))
            {
                controllers.Items.Add(found[no]);
            }

            controllers.SelectedIndex = 0;
        }

        private string[] Process()
        {
            this.Control<Button>("btnProcess").PerformClick();
            // Blank lines are dropped, so the line counts in the tests are of non-empty lines.
            return this.Control<TextBox>("txtLog").Lines.Where(l => l.Length > 0).ToArray();
        }

        private string TrafficLog()
        {
            // Bytes 4 to 7 hold the IP address, byte 10 the mask bits (8), and bytes 24 and 25 the
            // server port with the low byte first: 0x1F90 = 8080.
            var config = new byte[128];
            new byte[] { 192, 168, 1, 50 }.CopyTo(config, 4);
            config[10] = 8;
            config[24] = 0x90;
            config[25] = 0x1F;
            return SilLog.Write(
                this.folder,
                (0, "Application started"),
                (100, "Controller 1 Transmitting IV: " + SilLog.Hex(SilLog.Frame(1, 0x22, 0xA0, 0xDE, 0xA7, 0xAD))),
                (350, "Controller 1 Received 16 01 01 01 00 18"),
                (400, "Controller 12 Transmitted " + SilLog.Hex(SilLog.Frame(12, 0xA0))),
                (650, "Controller 12 Received 16 01 0C CA 28 03 0F 0A 1E 2D 21 08 " + SilLog.Card + " 00 00"),
                (700, "Controller 12 Received 16 01 0C CA 28 03 0F 0A 1E 2D 00 00 " + SilLog.Card + " 00 00"),
                (900, "Controller 2 TCP Configuration (0xC0) sent: " + SilLog.Hex(config)));
        }

        /// <summary>
        /// The first five decoded lines of TrafficLog; &gt; marks a sent line and &lt; a received
        /// one. The bracketed figure is the time since the previous printed line, 0 for the first:
        /// 350 - 100 = 250, 400 - 350 = 50, 650 - 400 = 250, 700 - 650 = 50. The Application
        /// started entry prints nothing.
        /// </summary>
        private static readonly string[] Traffic =
        {
            Header + "(000000.00ms) [1] >Set Date/Time  3/15/2024 10:30:45",
            Header + "(000250.00ms) [1] <ACK",
            Header + "(000050.00ms) [12] >Poll ",
            Header + "(000250.00ms) [12] <Accept/Prox\t   AA          (00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-2A) [03/15/24 10:30:45]",
            Header + "(000050.00ms) [12] <StatusChange/NoCardData\t               (00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-2A) [03/15/24 10:30:45]",
        };

        [Fact]
        public void StartShowsTheVersionAndEnablesProcessOnlyForAnExistingFile()
        {
            // Process must stay disabled until the file name box names a file that exists.
            Assert.Equal(typeof(frmMain).Assembly.GetName().Version.ToString(), this.Control<Label>("lblVersion").Text);
            var process = this.Control<Button>("btnProcess");
            Assert.False(process.Enabled);
            this.Control<TextBox>("txtFileName").Text = Path.Combine(this.folder, "missing.sil");
            Assert.False(process.Enabled);
            this.Control<TextBox>("txtFileName").Text = this.TrafficLog();
            Assert.True(process.Enabled);
        }

        [Fact]
        public void BrowseFindsEachControllerOnceAndPresetsTheTimeRangeUnticked()
        {
            var start = this.Control<DateTimePicker>("dtpStart");
            var end = this.Control<DateTimePicker>("dtpEnd");
            start.Checked = end.Checked = true;
            // Entries are out of time order and the first entry is not the earliest, so the preset
            // start, T0, must be the smallest timestamp; the end is T0 + 5 s.
            var path = SilLog.Write(
                this.folder,
                (1000, "Controller 12 Received 16 01 0C 01 00 23"),
                (0, "Service started"),
                (2000, "Controller 3 Transmitted 10 02 03 A0 00 B5"),
                (3000, "Controller 12 Transmitted 10 02 0C A0 00 BE"),
                (5000, "Service stopped"));

            var found = (Dictionary<int, ControllerData>)this.Call("FindControllerAddresses", path);

            // Controller 12 appears in two entries but is found once; entries without a controller
            // add none.
            Assert.Equal(new[] { 3, 12 }, found.Keys.OrderBy(n => n));
            Assert.Equal(12, found[12].CtrlNo);
            Assert.Equal(SilLog.T0, start.Value);
            Assert.Equal(SilLog.T0.AddSeconds(5), end.Value);
            // Both pickers are unticked after reading, even though they were ticked before.
            Assert.False(start.Checked);
            Assert.False(end.Checked);

            // A log with no entry has no span to preset.
            Assert.Empty((Dictionary<int, ControllerData>)this.Call("FindControllerAddresses", SilLog.Write(this.folder)));
        }

        [Fact]
        public void ProcessAllControllersDecodesSentReceivedAndConfigurationLines()
        {
            this.Browse(this.TrafficLog());

            var lines = this.Process();

            Assert.Equal(Traffic, lines.Take(5));
            // Config lines carry no > or < and show 200 ms, the gap from the 700 ms entry to the
            // 900 ms one.
            Assert.Contains(Header + "(000200.00ms) [2] Config IP Address: 192.168.1.50", lines);
            Assert.Contains(Header + "(000200.00ms) [2] Config Subnet Mask Bits: 8, 255.255.255.0", lines);
            Assert.Contains(Header + "(000200.00ms) [2] Config Server Port: 8080", lines);
            // Five traffic lines plus seventeen more; the label is expected to read one more than
            // these 22 non-empty lines.
            Assert.Equal(5 + 17, lines.Length);
            Assert.Equal("23 lines", this.Control<Label>("lblLineCount").Text);
        }

        [Fact]
        public void ProcessOneControllerKeepsOnlyItsOwnTraffic()
        {
            this.Browse(this.TrafficLog());
            var controllers = this.Control<ComboBox>("cbxControllers");
            Assert.Equal(new[] { "All Controllers", "1", "2", "12" }, controllers.Items.Cast<object>().Select(i => i.ToString()));
            // Index 1 is controller 1; only sent and received lines are compared, so the check
            // leaves out the other lines.
            controllers.SelectedIndex = 1;

            var traffic = this.Process().Where(l => l.Contains("] >") || l.Contains("] <"));

            Assert.Equal(Traffic.Take(2), traffic);
        }

        [Fact]
        public void TickedTimeRangeKeepsEntriesUpToTheLastMillisecondOfTheEnd()
        {
            this.Browse(SilLog.Write(
                this.folder,
                (100, "Controller 1 Received 16 01 01 01 00 18"),
                (1200, "Controller 1 Received 16 01 01 02 00 19"),
                (2700, "Controller 1 Received 16 01 01 03 00 1A"),
                (3100, "Controller 1 Received 16 01 01 04 00 1B")));
            var start = this.Control<DateTimePicker>("dtpStart");
            var end = this.Control<DateTimePicker>("dtpEnd");
            // With the range 10:30:01 to 10:30:02, the 1200 ms entry is kept at 0 ms. The 2700 ms
            // entry (10:30:02.7) is kept at 1500 ms because the end reaches the last millisecond
            // of its second. The 100 ms and 3100 ms entries fall outside.
            start.Value = SilLog.T0.AddSeconds(1);
            end.Value = SilLog.T0.AddSeconds(2);
            start.Checked = end.Checked = true;

            Assert.Equal(
                new[] { "03/15/26 10:30:01 (000000.00ms) [1] <NAK", "03/15/26 10:30:02 (001500.00ms) [1] <Reject" },
                this.Process());
        }

        [Fact]
        public void CopyLeavesOutStatusChangesAndPollsOnlyWhenTicked()
        {
            this.Browse(this.TrafficLog());
            this.Process();
            var log = this.Control<TextBox>("txtLog");
            var copy = this.Control<Button>("btnCopyToClipboard");

            // With Only Events ticked, the Poll and StatusChange lines (Traffic[2] and Traffic[4])
            // are left out, so the copy has two lines fewer than the log; the clipboard text is
            // split at line feeds, with carriage returns trimmed.
            copy.PerformClick();
            var copied = Clipboard.GetText().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            Assert.Equal(new[] { Traffic[0], Traffic[1], Traffic[3] }, copied.Take(3));
            Assert.Equal(log.Lines.Length - 2, copied.Count);

            // Unticked, the clipboard must hold exactly the log text.
            this.Control<CheckBox>("chkOnlyEvents").Checked = false;
            copy.PerformClick();
            Assert.Equal(log.Text, Clipboard.GetText());

            this.Control<CheckBox>("chkOnlyEvents").Checked = true;
            // A selection is copied as it stands, 20 characters from offset 18, even with the box
            // ticked.
            log.Select(18, 20);
            copy.PerformClick();
            Assert.Equal(log.Text.Substring(18, 20), Clipboard.GetText());
        }

        [Fact]
        public void CtrlASelectsTheWholeLog()
        {
            var log = this.Control<TextBox>("txtLog");
            log.Text = "first line\r\nsecond line";
            var keys = new KeyEventArgs(Keys.Control | Keys.A);

            // The handler is called directly; it must select every character and suppress the key
            // press.
            this.Call("txtLog_KeyDown", log, keys);

            Assert.Equal(log.Text, log.SelectedText);
            Assert.True(keys.SuppressKeyPress);
        }

        [Fact]
        public void LinesThatCannotBeDecodedArePrintedRaw()
        {
            // Each entry is odd in a different way: a wrong checksum, Set Date/Time with no
            // payload, a frame starting 16 02, non-hex bytes, a response ending after 2F 00, and
            // no hex at all.
            this.Browse(SilLog.Write(
                this.folder,
                (0, "Controller 1 Transmitted 10 02 01 A0 00 00"),
                (10, "Controller 1 Transmitted " + SilLog.Hex(SilLog.Frame(1, 0x22))),
                (20, "Controller 1 Transmitted 16 02 01 A0 00 B9"),
                (30, "Controller 1 Transmitted 10 02 01 ZZ"),
                (40, "Controller 5 Received 16 01 05 2F 00"),
                (50, "Controller 5 Received garbage")));

            // Each line keeps its text. Sent lines still show [1] > and the whole title, while the
            // non-hex line loses its tag. Received lines show [5] with the Controller 5 prefix
            // removed.
            Assert.Equal(
                new[]
                {
                    Header + "(000000.00ms) [1] >Controller 1 Transmitted 10 02 01 A0 00 00",
                    Header + "(000010.00ms) [1] >Controller 1 Transmitted 10 02 01 22 00 35",
                    Header + "(000010.00ms) [1] >Controller 1 Transmitted 16 02 01 A0 00 B9",
                    Header + "(000010.00ms) Controller 1 Transmitted 10 02 01 ZZ",
                    Header + "(000010.00ms) [5] Received 16 01 05 2F 00",
                    Header + "(000010.00ms) [5] Received garbage",
                },
                this.Process());
        }
    }
}
