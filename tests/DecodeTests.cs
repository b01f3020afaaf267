/*
 * Checks the text that payloads decode to, without reading any log. Sent frames are built by
 * SilLog.Frame and rendered by MelraviaCmd.ToString, and responses go through the form's private
 * ProcessRawResponse on a throwaway frmMain. Each case pins the exact text, spaces and tabs
 * included.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BelneLin.Tests
{
    /// <summary>
    /// The decoding rules that Process rests on: sent frames (MelraviaCmd) and received responses.
    /// </summary>
    public class DecodeTests
    {
        private static readonly string NL = Environment.NewLine;

        private static string Decode(byte cmd, string payload)
        {
            // Always address 1 and time T0; the frame's checksum is correct, so only the payload
            // is under test.
            return new MelraviaCmd(SilLog.Frame(1, cmd, SilLog.Bytes(payload)), SilLog.T0, 1).ToString();
        }

        private static string Response(string hex)
        {
            using (var form = new frmMain())
            {
                // Reflection is needed because the method is private; the arguments are controller
                // 1, the bytes as a list, and T0.
                return (string)typeof(frmMain).GetMethod("ProcessRawResponse", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { 1, SilLog.Bytes(hex).ToList(), SilLog.T0 });
            }
        }

        [Fact]
        public void ChecksumAllowsOneForEachStuffedByteWhichIsDropped()
        {
            // 10 02 01 7A 00 01 2C sums to 0xBA, so the frame ends 00 BA.
            Assert.True(new MelraviaCmd(SilLog.Frame(1, 0x7A, 0x00, 0x01, 0x2C), SilLog.T0, 1).IsValid);

            var stuffed = SilLog.Frame(1, 0x7A, 0x10, 0x00, 0x2C).ToList();
            // The 0x01 inserted after the payload's 0x10 is outside the checksum (0xC9 over the
            // unstuffed bytes), yet the frame must be valid and Data must lose that byte.
            stuffed.Insert(5, 0x01);
            var cmd = new MelraviaCmd(stuffed.ToArray(), SilLog.T0, 1);
            Assert.True(cmd.IsValid);
            Assert.Equal(new byte[] { 0x10, 0x00, 0x2C }, cmd.Data);

            var wrong = SilLog.Frame(1, 0x7A, 0x00, 0x01, 0x2C);
            // Raising the checksum's low byte from BA to BB must make the frame invalid.
            wrong[wrong.Length - 1]++;
            Assert.False(new MelraviaCmd(wrong, SilLog.T0, 1).IsValid);
        }

        [Theory]
        [InlineData(0x22, "A0 DE A7 AD", "Set Date/Time  3/15/2024 10:30:45")]
        [InlineData(0xD6, "00 00 00 00 00 00 00 00 00 00 00 00 00 00 01 02 00 00 01 05 0A", "Add Stored Card  Card: 258(MP)\tTimeZones: 1,3,9")]
        [InlineData(0x7A, "00 01 2C", "Set Unlock Interval  300 seconds")]
        [InlineData(0xE2, "01 07", "Set Access Databases Primary: 1, Command: No Change")]
        [InlineData(0xE7, "02", "Set Wiegand Mode Wiegand (HID)")]
        [InlineData(0xE7, "09", "Set Wiegand Mode Unknown Mode: 9")]
        [InlineData(0x5F, "", "Unknown 5f ")]
        public void SentPayloadsAreDecoded(byte cmd, string payload, string expected)
        {
            Assert.Equal(expected, Decode(cmd, payload));
        }

        [Fact]
        public void HolidayListSkipsEmptyEntries()
        {
            // Sixteen two-byte entries; the fourteen all-zero ones between the two dates must give
            // no line.
            var payload = "A0 DE " + string.Join(" ", Enumerable.Repeat("00 00", 14)) + " 9E 42";

            Assert.Equal("Set Holiday List " + NL + "3/15/2024" + NL + "9/1/2023" + NL, Decode(0x6E, payload));
        }

        [Fact]
        public void TimeScheduleListsDaysAndIntervalsUnlessDisabled()
        {
            var pad = new string(' ', 36);
            // Seven six-byte entries, one per day row; StartsWith leaves the last four rows
            // unchecked.
            var entries = "80 70 80 00 E1 00 40 00 00 01 51 80 " + string.Join(" ", Enumerable.Repeat("00 00 00 00 00 00", 5));

            Assert.StartsWith(
                "Set Time Interval  Zone: 1, Interval: 2, Disabled: No, Days Valid:  Sun  Sat " + NL +
                pad + "Sun\tN\t08:00:00 -> 16:00:00" + NL +
                pad + "Mon\tH\t00:00:00 -> 00:00:00" + NL +
                pad + "Tue\t\t00:00:00 -> 00:00:00" + NL,
                Decode(0x63, "01 02 41 " + entries));
            // With 81 instead of 41 as the third byte, Disabled becomes Yes, Days Valid shows only
            // Sat, and no day rows follow.
            Assert.Equal("Set Time Interval  Zone: 1, Interval: 2, Disabled: Yes, Days Valid:  Sat ", Decode(0x63, "01 02 81 " + entries));
        }

        /// <summary>
        /// Every response starts 16 01 01; the fourth byte picks the decoded name, and a response
        /// that ends there gives (NA).
        /// </summary>
        [Theory]
        [InlineData("16 01 01 2F 00 00 00 A1 00 00", "GetExtendedSettings: Rex Led Disable, No Pluse on Rex, Use Rex As Aux, ")]
        [InlineData("16 01 01 3C 01 00 00", "Get Lock Down Status: Locked down")]
        [InlineData("16 01 01 3C FE 00 00", "Get Lock Down Status: Not Locked Down")]
        [InlineData("16 01 01 4B 01 DE AD BE EF 00 00", "Get Lock Isolator Info: On 0xdeadbeef")]
        [InlineData("16 01 01 1B 01 05 00 00", "Get Freescale and Bootloader Versions: 01.05")]
        [InlineData("16 01 01 F0 01 02 03 04 00 00", "Get Microcode Version: 12.34")]
        [InlineData("16 01 01 E3 01 02 00 00", "Get Access Database: Primary 1, Command 2")]
        [InlineData("16 01 01 77 00", "Unknown command: 77")]
        [InlineData("16 01 01 01", "(NA)")]
        public void ResponsesAreDecoded(string hex, string expected)
        {
            Assert.Equal(expected, Response(hex));
        }

        /// <summary>
        /// One event report with only its two status/flag bytes varied. They choose the
        /// result/origin names and which flag columns show, and unset columns stay blank so the
        /// card and time line up.
        /// </summary>
        [Theory]
        [InlineData("21 88", "Accept/Prox\tRA AA          ")]
        [InlineData("A9 07", "None/SmartCard\t      TA XA DA ")]
        [InlineData("64 00", "RejectNoTimezone/External\t               ")]
        public void EventReportsShowAcceptRejectOriginAndFlags(string statusAndFlags, string columns)
        {
            Assert.Equal(
                columns + "(00-00-00-00-00-00-00-00-00-00-00-00-00-00-00-2A) [03/15/24 10:30:45]",
                Response("16 01 0C DA 28 03 0F 0A 1E 2D " + statusAndFlags + " " + SilLog.Card + " 00 00"));
        }
    }
}
