/*
 * Reads SmartInspect log files (.sil) and turns the controller traffic in them into a readable,
 * time-stamped transcript in the large text box. Browse scans the chosen file once with
 * FindControllerAddresses. That scan fills the controller list, with "All Controllers" at index 0,
 * and presets the time pickers to the file's span. Process builds title patterns and optional time
 * bounds from those controls and passes them to AnalyzeFile. AnalyzeFile re-reads the file and
 * decodes transmit, receive and TCP configuration entries through the Extract helpers, MelraviaCmd
 * and ProcessRawResponse. The Copy button can drop status-change and poll lines before filling the
 * clipboard.
 */
namespace BelneLin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Gurock.SmartInspect;
    using Gurock.SmartInspect.SDK;
    using System.Net.Sockets;
    using BelneLin.Properties;

    public partial class frmMain : Form
    {
        /// <summary>
        /// Controls built by InitializeComponent; txtFileName is created disabled, so its text
        /// changes only when the Browse handler sets it.
        /// </summary>
        private GroupBox groupBox1;
        private ComboBox cbxControllers;
        private Button btnBrowse;
        private Label label1;
        private TextBox txtFileName;
        private Label lblLineCount;
        private Button btnCopyToClipboard;
        private Button btnProcess;
        private TextBox txtLog;
        private OpenFileDialog openFileDialog1;
        private Label label3;
        private DateTimePicker dtpEnd;
        private Label label2;
        private DateTimePicker dtpStart;
        private CheckBox chkOnlyEvents;
        private Label lblVersion;
        /// <summary>
        /// Process stays disabled until a file name passes the existence check in
        /// txtFileName_TextChanged. The open dialog starts in the last folder saved to settings,
        /// falls back to a folder under the shared Documents directory, and keeps its default when
        /// neither exists.
        /// </summary>
        public frmMain()
        {
            this.InitializeComponent();
            this.btnProcess.Enabled = false;
            this.lblLineCount.Text = "";
            if (Directory.Exists(Settings.Default.LastPath))
            {
                this.openFileDialog1.InitialDirectory = Settings.Default.LastPath;
            }
            else
            {
                var docs = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
                docs = Path.Combine(docs, "PrilaRio, Inc", "Melravia", "Log Files");
                if (Directory.Exists(docs))
                {
                    this.openFileDialog1.InitialDirectory = docs;
                }
            }
        }

        /// <summary>
        /// The three buttons are disabled while the file is decoded and re-enabled in finally, so
        /// the form stays usable even when an exception escapes the analysis.
        /// </summary>
        private void btnProcess_Click(object sender, EventArgs e)
        {
            this.txtLog.Clear();
            this.btnProcess.Enabled = false;
            this.btnBrowse.Enabled = false;
            this.btnCopyToClipboard.Enabled = false;

            try
            {
                // Index 0 is the "All Controllers" string that btnBrowse_Click adds first, and
                // every later item is a ControllerData, which is what makes the cast below valid.
                if(this.cbxControllers.SelectedIndex == 0)
                {
                    this.AnalyzeEntireFile(this.txtFileName.Text);
                }
                else
                {
                    this.AnalyzeSingleController(this.txtFileName.Text, (ControllerData)this.cbxControllers.SelectedItem);
                }
            }
            finally
            {
                this.btnProcess.Enabled = true;
                this.btnBrowse.Enabled = true;
                this.btnCopyToClipboard.Enabled = true;
            }
        }

        private void AnalyzeEntireFile(string fileName)
        {
            // The \d+ accepts any controller number, the ^ anchor requires the title to start with
            // the prefix, and AnalyzeFile matches without regard to case.
            var sendPattern = "^Controller \\d+ Transmit.*";
            var recvPattern = "^Controller \\d+ Receiv.*";
            var dtStart = this.StartTime();
            var dtEnd = this.EndTime();
            this.AnalyzeFile(fileName, sendPattern, recvPattern, dtStart, dtEnd);
        }

        private void AnalyzeSingleController(string fileName, ControllerData item)
        {
            // The space after the number keeps controller 1 from matching titles of controller 12
            // or 13. The verbatim form on the next line yields the same text, because neither
            // pattern contains a backslash.
            var sendPattern = $"^Controller {item.CtrlNo} Transmit.*";
            var recvPattern = $@"^Controller {item.CtrlNo} Receiv.*";
            var dtStart = this.StartTime();
            var dtEnd = this.EndTime();
            this.AnalyzeFile(fileName, sendPattern, recvPattern, dtStart, dtEnd);
        }

        /// <summary>
        /// The picker shows whole seconds, so the end bound is pushed to the last millisecond of
        /// the chosen second. For example, 10:15:30 becomes 10:15:30.999, and an entry stamped
        /// 10:15:30.400 is still kept. An unchecked picker returns null, which means no upper
        /// bound.
        /// </summary>
        private DateTime? EndTime()
        {
            DateTime? dtEnd = null;
            if (this.dtpEnd.Checked)
            {
                dtEnd = new DateTime(this.dtpEnd.Value.Year, this.dtpEnd.Value.Month, this.dtpEnd.Value.Day,
                                     this.dtpEnd.Value.Hour, this.dtpEnd.Value.Minute, this.dtpEnd.Value.Second, 999);
            }

            return dtEnd;
        }

        /// <summary>
        /// Unlike EndTime, the picker value is used as is, with no rounding. An unchecked picker
        /// returns null, which means no lower bound.
        /// </summary>
        private DateTime? StartTime()
        {
            DateTime? dtStart = null;
            if (this.dtpStart.Checked)
            {
                dtStart = this.dtpStart.Value;
            }

            return dtStart;
        }

        /// <summary>
        /// Walks every packet of the file once and keeps only log entries inside the optional time
        /// bounds. It appends one output line per matched transmit or receive entry and a block of
        /// lines per TCP configuration entry. Output is gathered in a StringBuilder and written to
        /// the text box only after the whole file has been read.
        /// </summary>
        private void AnalyzeFile(string fileName, string xmitString, string rcvString, DateTime? startTime, DateTime? endTime)
        {
            // Holds the title of the last entry that passed the time filter, so the error box can
            // point at the entry being handled when processing stopped.
            var latestMessage = "";
            using (ILog smartInspectLogFile = new LogFile(fileName))
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    // Timestamp of the previous transmit or receive entry; the gap printed on each
                    // line is measured from it.
                    DateTime? lastTime = null;
                    var isFirstTime = true;
                    foreach (var pv in smartInspectLogFile)
                    {
                        if (pv.PacketType == PacketType.LogEntry)
                        {
                            // The PacketType check above makes this cast succeed.
                            var logLine = pv as LogEntry;

                            // The HasValue test makes a missing bound accept every entry, and the
                            // comparison with the nullable bound is lifted.
                            if (startTime.HasValue == true && logLine.Timestamp < startTime)
                            {
                                continue;
                            }

                            if (endTime.HasValue == true && logLine.Timestamp > endTime)
                            {
                                continue;
                            }

                            // Until the first transmit or receive match, every kept entry resets
                            // lastTime to its own time, so the first printed line shows a gap of
                            // zero. After that, only transmit and receive matches move lastTime;
                            // configuration entries and other lines do not.
                            if (lastTime == null || isFirstTime)
                            {
                                lastTime = logLine.Timestamp;
                            }

                            // Example: a transmit at 10:00:00.000 followed by a receive at
                            // 10:00:00.250 prints (000250.00ms) on the receive line, with six
                            // integer and two fractional digits.
                            TimeSpan diff = logLine.Timestamp - (DateTime)lastTime;
                            latestMessage = logLine.Title;
                            if (Regex.IsMatch(logLine.Title, xmitString, RegexOptions.IgnoreCase))
                            {
                                isFirstTime = false;
                                lastTime = logLine.Timestamp;
                                try
                                {
                                    var bytes = this.ExtractCommandBytes(logLine.Title);
                                    var controllerNo = this.ExtractControllerFromText(logLine.Title);
                                    // When the first byte is not 0x10 and the second is 0x02, the
                                    // title is printed raw instead of being decoded. An array
                                    // shorter than two bytes makes this test throw, and the outer
                                    // catch handles it.
                                    if (bytes[0] != 0x10 && bytes[1] == 0x02)
                                    {
                                        sb.Append($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] >{logLine.Title}\r\n");
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // A command that MelraviaCmd marks as not valid, or
                                            // whose construction throws, is printed with its raw
                                            // title, so no transmit line is dropped.
                                            MelraviaCmd cmd = new MelraviaCmd(bytes, logLine.Timestamp, controllerNo);
                                            if (cmd.IsValid == false)
                                            {
                                                sb.Append($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] >{logLine.Title}\r\n");
                                            }
                                            else
                                            {
                                                sb.Append($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] >{cmd}\r\n");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            sb.Append($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] >{logLine.Title}\r\n");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Reached when no marker was found and the empty array failed
                                    // the index test, or when a token was not valid hex. This
                                    // fallback line carries no controller tag.
                                    var cno = this.ExtractControllerFromText(logLine.Title);
                                    sb.Append($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) {logLine.Title}\r\n");
                                }
                            }
                            else if (Regex.IsMatch(logLine.Title, rcvString, RegexOptions.IgnoreCase))
                            {
                                isFirstTime = false;
                                lastTime = logLine.Timestamp;
                                int controllerNo = 0;
                                try
                                {
                                    // controllerNo is declared outside the try, so the fallback
                                    // line still carries the number when decoding the bytes fails.
                                    controllerNo = this.ExtractControllerFromText(logLine.Title);
                                    var bytes = this.ExtractReceivedBytes(logLine.Title).ToList<byte>();
                                    var s = this.ProcessRawResponse(controllerNo, bytes, logLine.Timestamp);
                                    sb.Append($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] <{s}\r\n");
                                }
                                catch (Exception ex)
                                {
                                    // On failure only the text from "Received " onward is written,
                                    // without the '<' direction mark that decoded lines carry.
                                    sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] {this.ExtractReceiveMessageOnly(logLine.Title)}\r\n");
                                    continue;
                                }
                            }
                            else if (Regex.IsMatch(logLine.Title, @"Controller\s\d+\sTCP Configuration \(0xC0\)", RegexOptions.IgnoreCase))
                            {
                                // The configuration dump is read up to byte 127 with no local try.
                                // A shorter dump throws out to the outer catch, which shows a
                                // message and discards everything gathered so far, because the
                                // text box is filled only after the loop.
                                var controllerNo = this.ExtractControllerFromText(logLine.Title);
                                var bytes = this.ExtractConfigurationBytes(logLine.Title);
                                // Gives the value handed to IPNetwork.ToNetmask: a stored 8 gives
                                // 32 - 8 = 24. The byte cast wraps when the stored value exceeds
                                // 32; for example, 40 becomes 248.
                                byte cmask = (byte)(32 - bytes[10]);
                                // A zero in byte 1 is shown as Yes.
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Reboot {((bytes[1] == 0) ? "Yes" : "No")}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config IP Address: {bytes[4]}.{bytes[5]}.{bytes[6]}.{bytes[7]}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Active Doors: {bytes[9]:x2}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Subnet Mask Bits: {bytes[10]}, {IPNetwork.ToNetmask(cmask, System.Net.Sockets.AddressFamily.InterNetwork)}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Gateway: {bytes[16]}.{bytes[17]}.{bytes[18]}.{bytes[19]}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config PortSpeed: {bytes[21]}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Keep Alive: {bytes[22]}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Controller Mode: {((bytes[23] == 0) ? "Server" : "Client")} ({bytes[23]})\r\n");
                                // Two-byte fields are stored low byte first: bytes 24 = 0x90 and
                                // 25 = 0x1F give 0x1F90 = 8080. The client port and packet timeout
                                // below are read the same way.
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Server Port: {bytes[25] << 8 | bytes[24]}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Keypad Config: {bytes[27]:x2}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config ASC IP: {bytes[28]}.{bytes[29]}.{bytes[30]}.{bytes[31]}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Client Port: {bytes[75] << 8 | bytes[74]}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Remote Host IP:{bytes[28]}.{bytes[29]}.{bytes[30]}.{bytes[31]}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config DNS:{bytes[111]}.{bytes[112]}.{bytes[113]}.{bytes[114]}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config IP Packet Timeout: {bytes[117] << 8 | bytes[116]}\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config DHCP: {((bytes[118] == 0) ? "Off" : "On")} ({bytes[118]})\r\n");
                                sb.AppendFormat($"{logLine.Timestamp:MM/dd/yy HH:mm:ss} ({diff.TotalMilliseconds:000000.00}ms) [{controllerNo}] Config Password: {bytes[124]:X2}{bytes[125]:X2}{bytes[126]:X2}{bytes[127]:X2}\r\n");
                            }
                        }
                    }

                    // Text += appends to whatever the box already holds; btnProcess_Click clears
                    // it first. Setting Text raises TextChanged, which refreshes the line count.
                    if (sb.Length > 0)
                        this.txtLog.Text += sb.ToString();
                }
                catch (Exception ex)
                {
                    // Any exception not handled per entry, including one raised while enumerating
                    // the file, stops the pass, and none of the lines gathered up to then are
                    // shown.
                    MessageBox.Show("Exception during processing: " + ex.Message + " Message:" + latestMessage);
                }
            }
        }

        /// <summary>
        /// Returns the title from "Received " to its end, or an empty string when the marker is
        /// absent; it is used only for fallback lines.
        /// </summary>
        private string ExtractReceiveMessageOnly(string txt)
        {
            var s = "";
            var startMsg = "Received ";
            var index = txt.IndexOf(startMsg, StringComparison.Ordinal);
            if (index > -1)
            {
                s = txt.Substring(index);
            }

            return s;
        }

        /// <summary>
        /// Tries three markers in turn, "Transmiting IV", "Transmitting IV", then "Transmitted",
        /// and keeps the first one found. It skips the rest of that token, then everything up to
        /// the first decimal digit, and parses the space-separated remainder as hex bytes. Example:
        /// "Controller 3 Transmitting IV: 10 02 03" skips ":" and the space, leaving "10 02 03",
        /// which gives {0x10, 0x02, 0x03}. With no marker the result is empty, and a token that is
        /// not hex throws FormatException to the caller.
        /// </summary>
        private byte[] ExtractCommandBytes(string txt) // extracts bytes from a "Transmitting IV:" command
        {
            char[] delimiterChars = { ' ' };
            var s = "";
            var startMsg = "Transmiting IV";
            var startMsgLen = startMsg.Length;
            var index = txt.IndexOf(startMsg, StringComparison.Ordinal);
            if (index < 0)
            {
                startMsg = "Transmitting IV";
                startMsgLen = startMsg.Length;
                index = txt.IndexOf(startMsg, StringComparison.Ordinal);
            }

            if (index < 0)
            {
                startMsg = "Transmitted";
                startMsgLen = startMsg.Length;
                index = txt.IndexOf(startMsg, StringComparison.Ordinal);
            }

            if (index > -1)
            {
                var len = txt.Length;
                // The first loop passes the characters attached to the marker, such as a colon,
                // and the second moves on to the first digit. Both stop at the end of the text,
                // which leaves the substring empty.
                while (index + startMsgLen < len && char.IsWhiteSpace(txt, index + startMsgLen) == false)
                {
                    index += 1;
                }

                while (index + startMsgLen < len && char.IsDigit(txt, index + startMsgLen) == false)
                {
                    index += 1;
                }

                s = txt.Substring(index + startMsgLen);
            }

            var cmdBytesHex = s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            List<byte> cmd = new List<byte>();
            foreach (var bt in cmdBytesHex)
            {
                cmd.Add(Convert.ToByte(bt, 16));
            }

            return cmd.ToArray();
        }

        /// <summary>
        /// Parses the space-separated hex after "(0xC0) sent:". With no marker the result is empty,
        /// and a token that is not hex throws FormatException.
        /// </summary>
        private byte[] ExtractConfigurationBytes(string txt)
        {
            char[] delimiterChars = { ' ' };
            var s = "";
            var startMsg = "(0xC0) sent:";
            var startMsgLen = startMsg.Length;
            var index = txt.IndexOf(startMsg, StringComparison.Ordinal);
            if (index > -1)
            {
                s = txt.Substring(index + startMsgLen);
            }

            return s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Select(c => Convert.ToByte(c, 16)).ToArray();
        }

        /// <summary>
        /// The two specific markers are checked after the plain default, so when present they
        /// replace "Received " and their descriptive words are not parsed as bytes. If a title
        /// holds both, the later check wins.
        /// </summary>
        private byte[] ExtractReceivedBytes(string txt)
        {
            char[] delimiterChars = { ' ' };
            var s = "";
            var startMsg = "Received ";

            if (txt.Contains("Received set encryption response:"))
                startMsg = "Received set encryption response:";

            if (txt.Contains("Received configuration response:"))
                startMsg = "Received configuration response:";

            var startMsgLen = startMsg.Length;
            var index = txt.IndexOf(startMsg, StringComparison.Ordinal);

            // Titles reaching this method start with "Controller", so the marker is never at
            // position 0. A missing marker leaves s empty, and the result is an empty array.
            if (index > 0)
            {
                s = txt.Substring(index + startMsgLen);
            }

            var cmdBytesHex = s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            List<byte> resp = new List<byte>();
            foreach (var bt in cmdBytesHex)
            {
                // The ReadComplete and ReadCompleteError status words are skipped whatever their
                // case; every other token must be hex.
                var lwr = bt.ToLower();
                if (lwr == "readcomplete" || lwr == "readcompleteerror")
                    continue;

                resp.Add(Convert.ToByte(bt, 16));
            }

            return resp.ToArray();
        }

        /// <summary>
        /// Reads the number between the first "Controller " and the next space: "Controller 12
        /// Receiving ..." gives 12. Returns 0 when the marker is missing, when no space follows the
        /// number, or when the text there is not an integer. The last two cases are caught and
        /// reported on the console.
        /// </summary>
        private int ExtractControllerFromText(string txt)
        {
            int controllerNo = 0;
            var startMarker = "Controller ";
            var len = startMarker.Length;
            var idx = txt.IndexOf(startMarker, StringComparison.Ordinal);
            if (idx > -1)
            {
                idx = idx + len;
                var edx = txt.IndexOf(" ", idx, StringComparison.Ordinal);
                try
                {
                    controllerNo = Convert.ToInt32(txt.Substring(idx, edx - idx));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error extracting Controller from " + txt);
                }

            }

            return controllerNo;
        }

        /// <summary>
        /// Reads the whole file once. It collects each controller number that appears in a title,
        /// keyed by number so repeats are ignored, and tracks the earliest and latest timestamps of
        /// all log entries, which preset the time pickers. The map's keys feed the controller list.
        /// </summary>
        private Dictionary<int, ControllerData> FindControllerAddresses(string fileName)
        {
            var controllers = new Dictionary<int, ControllerData>();

            // Starting min at the largest value and max at the smallest lets the first entry set
            // both. If no entry is seen they stay crossed, which the check below detects.
            DateTime min = DateTime.MaxValue;
            DateTime max = DateTime.MinValue;
            using (ILog smartInspectLogFile = new LogFile(fileName))
            {
                foreach (var pv in smartInspectLogFile)
                {
                    if (pv.PacketType == PacketType.LogEntry)
                    {
                        var logLine = pv as LogEntry;
                        if (logLine.Timestamp < min)
                            min = logLine.Timestamp;
                        if (logLine.Timestamp > max)
                            max = logLine.Timestamp;

                        if (Regex.IsMatch(logLine.Title, @"Controller\s\d+\s", RegexOptions.IgnoreCase))
                        {
                            try
                            {
                                // A title whose number cannot be read still yields 0 from
                                // ExtractControllerFromText, so such a title adds controller 0 to
                                // the list.
                                var no = this.ExtractControllerFromText(logLine.Title);
                                if (controllers.ContainsKey(no) == false)
                                {
                                    controllers[no] = new ControllerData()
                                    {
                                        CtrlNo = no,
                                        IPAddress = "",
                                        MACAddress = "",

                                    };
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }
            }

            // The pickers are preset to the file's span but left unchecked, so nothing is filtered
            // until the user ticks one. A file with no log entry has no span, and they show the
            // current time.
            if (min > max)
            {
                min = max = DateTime.Now;
            }

            this.dtpStart.Value = min;
            this.dtpStart.Checked = false;
            this.dtpEnd.Value = max;
            this.dtpEnd.Checked = false;

            return controllers;
        }

        /// <summary>
        /// Refills the controller list from the chosen file: the "All Controllers" string first,
        /// then the controllers in ascending number order, with index 0 selected. Setting
        /// txtFileName.Text raises TextChanged, which enables Process when the file exists. The
        /// file's folder is saved to settings and becomes the dialog's next starting folder.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                this.cbxControllers.Items.Clear();
                this.cbxControllers.Items.Add("All Controllers");
                this.txtFileName.Text = this.openFileDialog1.FileName;
                var controllers = this.FindControllerAddresses(this.txtFileName.Text);
                List<int> cNos = controllers.Keys.ToList<int>();
                cNos.Sort();
                foreach (int no in cNos)
                {
                    this.cbxControllers.Items.Add(controllers[no]);
                }
                this.cbxControllers.SelectedIndex = 0;

                Settings.Default.LastPath = Path.GetDirectoryName(this.openFileDialog1.FileName);
                Settings.Default.Save();
                if (Directory.Exists(Settings.Default.LastPath))
                {
                    this.openFileDialog1.InitialDirectory = Settings.Default.LastPath;
                }
            }
        }

        /// <summary>
        /// Decodes an event report payload, the response bytes after the four-byte header, into one
        /// line. The line holds the result and card source, five flag columns, the card bytes in
        /// hex and the event time. Shorter payloads return an empty string.
        /// </summary>
        private string ProcessEventReport(List<byte> messageDataBytes, bool storedEvent)
        {
            var airmsg = "";
            DateTime eventTimeLocal = DateTime.MinValue;
            if (messageDataBytes.Count >= 6 + 16)
            {
                try
                {
                    // Bytes 0 to 5 are year offset, month, day, hour, minute and second: 40, 3,
                    // 15, 9, 5, 0 gives 03/15/24 09:05:00. Values that form no valid date fall
                    // back to 1 Jan 1970.
                    eventTimeLocal = new DateTime(1984 + messageDataBytes[0], messageDataBytes[1], messageDataBytes[2],
                                                  messageDataBytes[3], messageDataBytes[4], messageDataBytes[5], DateTimeKind.Local);
                }
                catch (Exception)
                {
                    eventTimeLocal = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
                }

                MelraviaProtocolMessageAcceptReject acceptReject = MelraviaProtocolMessageAcceptReject.None;
                // The top three bits of byte 6 pick the result and the low four bits the card
                // source. For example, 0x21 gives (0x20 >> 5) = 1, Accept, and 1, Prox. Values not
                // listed, such as result 5, map to None.
                switch ((messageDataBytes[6] & 0xE0) >> 5)
                {
                    case 0: acceptReject = MelraviaProtocolMessageAcceptReject.StatusChange; break;
                    case 1: acceptReject = MelraviaProtocolMessageAcceptReject.Accept; break;
                    case 2: acceptReject = MelraviaProtocolMessageAcceptReject.RejectNoBadge; break;
                    case 3: acceptReject = MelraviaProtocolMessageAcceptReject.RejectNoTimezone; break;
                    case 4: acceptReject = MelraviaProtocolMessageAcceptReject.RejectLockdown; break;
                    case 6: acceptReject = MelraviaProtocolMessageAcceptReject.RejectDatabaseTimeout; break;
                    case 7: acceptReject = MelraviaProtocolMessageAcceptReject.RejectInternalError; break;
                    default: acceptReject = MelraviaProtocolMessageAcceptReject.None; break;
                }

                MelraviaProtocolMessageCardDataOrigin cardDataOrigin = MelraviaProtocolMessageCardDataOrigin.None;
                switch ((messageDataBytes[6] & 0x0f))
                {
                    case 0: cardDataOrigin = MelraviaProtocolMessageCardDataOrigin.NoCardData; break;
                    case 1: cardDataOrigin = MelraviaProtocolMessageCardDataOrigin.Prox; break;
                    case 2: cardDataOrigin = MelraviaProtocolMessageCardDataOrigin.Keypad; break;
                    case 4: cardDataOrigin = MelraviaProtocolMessageCardDataOrigin.External; break;
                    case 9: cardDataOrigin = MelraviaProtocolMessageCardDataOrigin.SmartCard; break;
                    default: cardDataOrigin = MelraviaProtocolMessageCardDataOrigin.None; break;
                }

                // Each set bit of byte 7 prints a two-letter tag and each clear bit prints two
                // spaces, so the columns line up from line to line.
                bool resetDetected = ((messageDataBytes[7] & 0x80) > 0);
                bool accessAcceptSent = ((messageDataBytes[7] & 0x08) > 0);
                bool transactionSent = ((messageDataBytes[7] & 0x04) > 0);
                bool xRexSent = ((messageDataBytes[7] & 0x02) > 0);
                bool dfsEvtSent = ((messageDataBytes[7] & 0x01) > 0);
                // Bytes 8 to 23 are the card data, printed by BitConverter as dash-separated hex
                // pairs such as 01-2A-FF.
                List<byte> cardDataBytes = new List<byte>(messageDataBytes.GetRange(8, 16));
                var sb = new StringBuilder();
                sb.AppendFormat("{0}/{1}\t", acceptReject, cardDataOrigin);
                sb.AppendFormat("{0} ", (resetDetected ? "RA" : "  "));
                sb.AppendFormat("{0} ", (accessAcceptSent ? "AA" : "  "));
                sb.AppendFormat("{0} ", (transactionSent ? "TA" : "  "));
                sb.AppendFormat("{0} ", (xRexSent ? "XA" : "  "));
                sb.AppendFormat("{0} ", (dfsEvtSent ? "DA" : "  "));
                sb.AppendFormat("({0})", BitConverter.ToString(cardDataBytes.ToArray()));
                sb.AppendFormat(" [{0:MM/dd/yy HH:mm:ss}]", eventTimeLocal);
                airmsg = sb.ToString();
            }

            return airmsg;
        }

        /// <summary>
        /// Decodes a response into a short description, chosen by the command byte at index 3.
        /// Cases that read bytes past index 4 throw on shorter messages, and AnalyzeFile's catch
        /// then writes the raw "Received" text instead.
        /// </summary>
        private string ProcessRawResponse(int controllerNo, List<byte> messageBytes, DateTime logTime)
        {
            var airmsg = "(NA)";
            // if there are less than 5 bytes in the message then we can't decode it. Minimum is 16 01 Controller# command checksum
            if (messageBytes.Count >= 5)
            {
                switch (messageBytes[3])
                {
                    case 0x01: airmsg = "ACK"; break;
                    case 0x02: airmsg = "NAK"; break;
                    case 0x03: airmsg = "Reject"; break;
                    case 0x04: airmsg = "Unsupported"; break;
                    case 0x11: airmsg = "Load Control"; break;
                    case 0x1D: airmsg = "Device Type Report"; break;
                    case 0x2D: airmsg = "GetSerialPortCommSettings"; break;
                    case 0x2F:
                        {
                            // Each set bit of byte 7 adds its setting name and a comma, so the
                            // text ends in ", " whenever any bit is set.
                            var sb = new StringBuilder("GetExtendedSettings: ");
                            if ((messageBytes[7] & 0x80) == 0x80) { sb.Append("Rex Led Disable, "); }
                            if ((messageBytes[7] & 0x40) == 0x40) { sb.Append("Aux Status Only, "); }
                            if ((messageBytes[7] & 0x20) == 0x20) { sb.Append("No Pluse on Rex, "); }
                            if ((messageBytes[7] & 0x10) == 0x10) { sb.Append("Cut Short on Close, "); }
                            if ((messageBytes[7] & 0x08) == 0x08) { sb.Append("Cut Short on Open, "); }
                            if ((messageBytes[7] & 0x04) == 0x04) { sb.Append("Fail Secure, "); }
                            if ((messageBytes[7] & 0x02) == 0x02) { sb.Append("Keypad Backlight On RC04, "); }
                            if ((messageBytes[7] & 0x01) == 0x01) { sb.Append("Use Rex As Aux, "); }
                            airmsg = sb.ToString();
                            break;
                        }
                    case 0x38: airmsg = "Get Switch Status"; break;
                    case 0x3C:
                        // Only bit 0 of byte 4 is tested.
                        var lockdown = ((messageBytes[4] & 0x01) == 0x01 ? "Locked down" : "Not Locked Down");
                        airmsg = "Get Lock Down Status: " + lockdown; break;
                    case 0x4B:
                        // A zero in byte 4 reads Off and anything else On, followed by bytes 5 to
                        // 8 as one lowercase hex value.
                        var isoInfo = $"{(messageBytes[4]==0?"Off":"On")} 0x{messageBytes[5]:x2}{messageBytes[6]:x2}{messageBytes[7]:x2}{messageBytes[8]:x2}";
                        airmsg = "Get Lock Isolator Info: " + isoInfo; break;
                    case 0x7B: airmsg = "Get Unlock Interval"; break;
                    case 0xC1:
                    case 0xCE:
                    case 0xEA:
                        airmsg = "Get Comm Config With History"; break;
                    case 0xAB:
                    case 0xCA:
                    case 0xCB:
                    case 0xCD:
                    case 0xDA:
                        // Drops the four header bytes, including the command byte, so the event
                        // payload starts at index 0 as ProcessEventReport expects.
                        airmsg = this.ProcessEventReport(messageBytes.GetRange(4, messageBytes.Count - 4), false);


                        break;
                    case 0xDF:
                        airmsg = "Event Reports (0xDF)";
                        break;
                    case 0xEC: airmsg = "Get MAC Address"; break;
                    case 0x71: airmsg = "Get Outputs"; break;
                    case 0x1B:
                        // X2 pads each byte to two digits: 0x01 and 0x0A give "01.0A".
                        string devVer = $"{messageBytes[4]:X2}.{messageBytes[5]:X2}";
                        airmsg = "Get Freescale and Bootloader Versions: " + devVer; break;
                    case 0x78:
                        airmsg = "Get Override Mode"; break;
                    case 0xF0:
                        // Plain X does not pad: bytes 01 0A 00 05 give "1A.05", because 0x00
                        // prints as "0".
                        var vmajor = $"{messageBytes[4]:X}{messageBytes[5]:X}";
                        var vminor = $"{messageBytes[6]:X}{messageBytes[7]:X}";
                        var version = $"{vmajor}.{vminor}";
                        airmsg = "Get Microcode Version: " + version; break;
                    case 0x52: airmsg = "Get Date/Time"; break;
                    case 0x73: airmsg = "Get TimeZone Interval"; break;
                    case 0xCC: airmsg = "Get Card Block"; break;
                    case 0xE3: airmsg = $"Get Access Database: Primary {messageBytes[4]}, Command {messageBytes[5]}"; break;
                    case 0x6C: airmsg = string.Format("Get Auto Unlock Time Zone {0}", messageBytes[4]); break;
                    case 0x69: airmsg = string.Format("Get Badge Unlock Time Zone {0}", messageBytes[4]); break;
                    case 0xB0: airmsg = "Configuration Response"; break;
                    case 0xB1: airmsg = "Encryption Response"; break;
                    // The command byte is shown as two lowercase hex digits; for example, 0x9F
                    // prints as "9f".
                    default: airmsg = $"Unknown command: {messageBytes[3]:x2}"; break;
                }
            }

            return airmsg ?? "";
        }

        /// <summary>
        /// Process is enabled only for a non-empty name of a file that exists at the moment of the
        /// change.
        /// </summary>
        private void txtFileName_TextChanged(object sender, EventArgs e)
        {
            var valid = false;
            if (!string.IsNullOrEmpty(this.txtFileName.Text))
            {
                valid = File.Exists(this.txtFileName.Text);
            }

            this.btnProcess.Enabled = valid;
        }

        /// <summary>
        /// Refreshes the count whenever the box text changes, including when AnalyzeFile appends
        /// its output.
        /// </summary>
        private void txtLog_TextChanged(object sender, EventArgs e)
        {
            this.lblLineCount.Text = $"{this.txtLog.Lines.Length} lines";
        }

        /// <summary>
        /// With no selection, the whole log is copied; when the check box is ticked (its default),
        /// lines containing "&lt;StatusChange" or "&gt;Poll" are dropped first. A selection is
        /// copied as is, without filtering.
        /// </summary>
        private void btnCopyToClipboard_Click(object sender, EventArgs e)
        {
            if (this.txtLog.SelectionLength == 0)
            {
                var txt = "";
                if (this.chkOnlyEvents.Checked)
                {
                    StringBuilder newTxt = new StringBuilder();
                    using (StringReader sr = new StringReader(this.txtLog.Text))
                    {
                        string line = sr.ReadLine();
                        while (line != null)
                        {
                            // "<StatusChange" catches received event lines whose result decoded as
                            // StatusChange, since decoded receive text follows the '<' mark.
                            // ">Poll" catches transmit lines whose text after the '>' mark begins
                            // with Poll.
                            if (!Regex.IsMatch(line, ".*\\<StatusChange.*") &&
                                !Regex.IsMatch(line, ".*>Poll"))
                            {
                                newTxt.AppendLine(line);
                            }
                            line = sr.ReadLine();
                        }
                    }

                    txt = newTxt.ToString();
                }
                else
                {
                    txt = this.txtLog.Text;
                }

                try
                {
                    Clipboard.SetText(txt);
                }
                catch (Exception ex)
                {
                    // If the clipboard rejects the text, that possibly filtered text replaces the
                    // log box contents and the error message is shown.
                    this.txtLog.Text = txt;
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                Clipboard.SetText(this.txtLog.SelectedText);
            }
        }

        /// <summary>
        /// Handles Ctrl+A for the multiline box, and SuppressKeyPress keeps the keystroke from
        /// going on to the control.
        /// </summary>
        private void txtLog_KeyDown(object sender, KeyEventArgs e)
        {
            // select whole text when ctrl + A
            if (e.Control && e.KeyCode == Keys.A)
            {
                (sender as TextBox)?.SelectAll();
                e.SuppressKeyPress = true;
            }
        }
        /// <summary>
        /// Read from the running assembly's version; frmMain_Load shows it in place of the
        /// designer's "1.0".
        /// </summary>
        public string CurrentVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
        private void frmMain_Load(object sender, EventArgs e)
        {
            lblVersion.Text = CurrentVersion;
        }
    }
}
