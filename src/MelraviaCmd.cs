/*
 * Parses one captured controller packet into an address, a command code, a payload and a checksum
 * verdict, then renders it as readable text. The constructor does all the decoding at once. It
 * reads a four-byte header, removes stuffed bytes from the rest, splits off a trailing big-endian
 * checksum and leaves the payload in Data. CmdName and ToString then read only CmdCode and Data.
 * ToString picks a layout for each command and calls CardFromBytes, DecodeTimeZoneList and
 * DatabaseLocation for the fields that need them. Every payload offset used in ToString counts
 * from the first byte after the header.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelneLin
{
    public class MelraviaCmd
    {
        private int controllerId;

        /// <summary>
        /// Makes one pass over data with a running position, so the header, the stuffing check and
        /// the checksum sum are all handled in the same loop.
        /// </summary>
        public MelraviaCmd(byte[] data, DateTime logTime, int ctrlId)
        {
            // Some variables to help us mess with the buffers as they are loaded
            int checkSum = 0;

            Address = 0;
            CmdCode = 0xFF;
            int offset = 0;
            byte prevByte = 0;
            int numStuffedBytes = 0;

            LogTime = logTime;
            this.controllerId = ctrlId;

            List<byte> cleanList = new List<byte>();
            foreach (byte b in data)
            {
                // The sum takes in every byte: header, stuffed 0x01 bytes and both checksum bytes.
                // The checksum bytes are subtracted again once they are located.
                checkSum += b;
                // Positions 0 and 1 count only toward the sum, and positions 2 and 3 fill Address
                // and CmdCode. The continue skips the stuffing check, so prevByte only ever holds
                // a payload byte, and a 0x10 in the header cannot cause the first payload byte to
                // be dropped.
                switch (offset++)
                {
                    case 0:
                        continue;
                    case 1:
                        continue;
                    case 2:
                        Address = b;
                        continue;
                    case 3:
                        CmdCode = b;
                        continue;
                }

                // A 0x01 directly after a 0x10 is counted and dropped while the 0x10 is kept; for
                // example, payload bytes 10 01 05 leave 10 05 in the clean list with one stuffed
                // byte.
                if (b == 0x01 && prevByte == 0x10)
                {
                    numStuffedBytes++;
                }
                else
                {
                    // Put in clean list
                    cleanList.Add(b);
                }

                // prevByte is also updated for a dropped byte, so in 10 01 01 only the first 0x01
                // is removed.
                prevByte = b;
            }

            // The last two clean bytes are taken as the checksum, so there must be at least two
            // bytes after the header; otherwise the index is negative and List throws
            // ArgumentOutOfRangeException.
            int checksumOffset = cleanList.Count - 2;
            // High byte first, so clean bytes 01 2C give a checksum of 300.
            CheckSum = (ushort)((cleanList[checksumOffset] << 8) + cleanList[checksumOffset + 1]);
            checkSum -= (cleanList[checksumOffset] + cleanList[checksumOffset + 1]);
            // Removing at the same index twice deletes both checksum bytes, because the list
            // shifts down after the first removal.
            cleanList.RemoveAt(checksumOffset);
            cleanList.RemoveAt(checksumOffset);

            Data = cleanList.ToArray();

            // Each stuffed 0x01 is still in the running sum and adds one to it, so a difference of
            // up to numStuffedBytes is accepted. Example: 02 00 05 A0 10 01 00 B8 sums to 368;
            // subtracting 0x00 and 0xB8 leaves 184, which equals CheckSum 0x00B8, so the packet is
            // valid.
            IsValid = (Math.Abs(checkSum - CheckSum) <= numStuffedBytes);
        }

        /// <summary>
        /// Indexed by bit number in Data[2] of Set Time Interval: bit 0 is Sat and bit 6 is Sun.
        /// </summary>
        internal readonly string[] DayOfWeekTimeScheduleHeader = { "Sat", "Fri", "Thu", "Wed", "Tue", "Mon", "Sun" };

        public ushort CheckSum { get; set; }
        public ushort Address { get; set; }
        public byte CmdCode { get; set; }
        public bool IsValid { get; set; }
        public DateTime LogTime { get; set; }

        /// <summary>
        /// Payload only, with the header, stuffed bytes and checksum already removed.
        /// </summary>
        public byte[] Data;
        /// <summary>
        /// Reads eight bytes of Data starting at offset, most significant first, so bytes 00 00 00
        /// 00 00 00 01 02 give 258. Data must reach offset plus 8.
        /// </summary>
        public ulong CardFromBytes(byte[] buffer, int offset = 0)
        {
            ulong result = 0;
            for (int i = 0; i < 8; i++)
            {
                result |= (ulong)Data[offset + i] << ((7 - i) * 8);
            }
            return result;
        }

        /// <summary>
        /// Reads four bytes walking downward from offset, so the byte at offset holds zones 1 to 8,
        /// the one before it zones 9 to 16, and so on. Bit i of a byte stands for num plus i plus
        /// 1. With Data[19] = 0x05 and Data[18] = 0x01 the result is "1,3,9"; if no bits are set it
        /// returns an empty string.
        /// </summary>
        public string DecodeTimeZoneList(byte[] buffer, int offset = 19)
        {
            StringBuilder result = new StringBuilder();
            int index = offset;
            int num = 0;
            // Despite its name, this becomes true once a number has been written, and from then on
            // a comma goes before each further number.
            bool first = false;

            for (index = offset; index > offset - 4; index--)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (index > (Data.Length - 1) || index < 0) Console.WriteLine("Error in subscript");

                    if ((Data[index] & (1 << i)) > 0)
                    {
                        if (first) result.Append(',');
                        result.AppendFormat("{0}", num + (i + 1));
                        first = true;
                    }
                }

                // Moves the zone base up by eight for the next, lower-addressed byte.
                num += 8;
            }

            return result.ToString();
        }

        public string CmdName
        {
            get
            {
                // Codes not listed below fall through to this text with lowercase hex, so 0xFE
                // reads "Unknown fe".
                var result = String.Format("Unknown {0:x}", CmdCode);
                switch (CmdCode)
                {
                    case 0x11: result = "Firmware: Load Control"; break;
                    case 0x13: result = "Firmware: Load S Record"; break;
                    case 0x15: result = "Firmware: Terminate Load"; break;
                    case 0x1d: result = "Get Device Type"; break;
                    case 0x22: result = "Set Date/Time"; break;
                    case 0x2b: result = "Enable Serial Port"; break;
                    case 0x2d: result = "Get Serial COM Port Settings"; break;
                    case 0x2e: result = "Set Extended Settings"; break;
                    case 0x2f: result = "Get Extended Settings"; break;
                    case 0x30: result = "Enable HID"; break;
                    case 0x31: result = "Disable HID"; break;
                    case 0x37: result = "Enable Advanced HID"; break;
                    case 0x38: result = "Get Switch Status"; break;
                    case 0x3a: result = "Enable Lockdown Mode"; break;
                    case 0x3b: result = "Disable Lockdown Mode"; break;
                    case 0x3c: result = "Get Lockdown Status"; break;
                    case 0x40: result = "Set Standalone Parms"; break;
                    case 0x48: result = "Enable Lock Isolator"; break;
                    case 0x49: result = "Disable Lock Isolator"; break;
                    case 0x4a: result = "Set Internal Lock Isolator Code"; break;
                    case 0x4b: result = "Get Lock Isolator Status"; break;
                    case 0x63: result = "Set Time Interval"; break;
                    case 0x67: result = "Enable Badge Unlock TZ"; break;
                    case 0x68: result = "Disable Badge Unlock TZ"; break;
                    case 0x69: result = "Get Badge Unlock TZ"; break;
                    case 0x6a: result = "Enable Automatic Unlock TZ"; break;
                    case 0x6b: result = "Disable Automatic Unlock TZ"; break;
                    case 0x6c: result = "Get Automatic Unlock TZ"; break;
                    case 0x6e: result = "Set Holiday List"; break;
                    case 0x71: result = "Get Outputs"; break;
                    case 0x7a: result = "Set Unlock Interval"; break;
                    case 0x7b: result = "Get Unlock Interval"; break;
                    case 0x98: result = "Turn TTL1 Off"; break;
                    case 0x99: result = "Turn TTL1 On"; break;
                    case 0x9a: result = "Turn TTL2 Off"; break;
                    case 0x9b: result = "Turn TTL2 On"; break;
                    case 0xa0: result = "Poll"; break;
                    case 0xa1: result = "Clear Stored Cards"; break;
                    case 0xaa: result = "Clear Time Zones"; break;
                    case 0xd6: result = "Add Stored Card"; break;
                    case 0xd7: result = "Delete Stored Card"; break;
                    case 0xd8: result = "Store Card Block"; break;
                    case 0xd9: result = "Get Stored Event"; break;
                    case 0xda: result = "Upload Stored Events"; break;
                    case 0xdb: result = "Set FIPS Date Check"; break;
                    case 0xe0: result = "Set HID Card Mask"; break;
                    case 0xe2: result = "Set Access Databases"; break;
                    case 0xe3: result = "Get Access Databases"; break;
                    case 0xe7: result = "Set Wiegand Mode"; break;
                    case 0xea: result = "Get Comm Config With History"; break;
                    case 0xec: result = "Get MACAddress"; break;
                    case 0xef: result = "Reboot"; break;
                    case 0x1b: result = "Get FreeScale and Bootloader Versions"; break;
                    case 0xf0: result = "Get Microcode Version"; break;
                    case 0x52: result = "Get Date/Time"; break;
                    case 0x78: result = "Get Override Mode"; break;
                    case 0xcc: result = "Get Card Block"; break;
                    case 0x73: result = "Get Time Zone Interval"; break;
                }

                return result;
            }
        }

        /// <summary>
        /// Order of the seven six-byte day entries in the Set Time Interval payload, Sunday first.
        /// </summary>
        internal readonly string[] DayOfWeek = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
        /// <summary>
        /// Starts with the command name and then adds decoded parameters for the codes handled
        /// below; any other code produces the name alone.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} ", CmdName);

            switch (CmdCode)
            {
                case 0x22: // Set Date/Time
                    // Packed fields, most significant first: six bits of year counted from 1984,
                    // four of month, five of day, five of hour, six of minute and six of second.
                    // The result prints as month/day/year.
                    sb.AppendFormat(" {0}/{1}/{2} {3:d2}:{4:d2}:{5:d2}",
                        ((Data[0] & 0x3) << 2) | (Data[1] & 0xC0) >> 6,
                        (Data[1] & 0x3E) >> 1,
                        ((Data[0] & 0xFC) >> 2) + 1984,
                        ((Data[1] & 0x1) << 4) | ((Data[2] & 0xF0) >> 4),
                        ((Data[2] & 0xF) << 2) | ((Data[3] & 0xC0) >> 6),
                        (Data[3] & 0x3F));
                    break;

                case 0x2b: // Enable Serial Port
                    sb.AppendFormat("Mode: {0}", Data[0]);
                    break;

                case 0x2e: // Set Extended Settings
                    // Each set bit in Data[3] adds its label followed by a comma and space, so the
                    // text ends with a trailing separator.
                    if ((Data[3] & 0x80) == 0x80) sb.Append("Rex Led Disable, ");
                    if ((Data[3] & 0x40) == 0x40) sb.Append("Aux Status Only, ");
                    if ((Data[3] & 0x20) == 0x20) sb.Append("No Pluse on Rex, ");
                    if ((Data[3] & 0x10) == 0x10) sb.Append("Cut Short on Close, ");
                    if ((Data[3] & 0x8) == 0x8) sb.Append("Cut Short on Open, ");
                    if ((Data[3] & 0x4) == 0x4) sb.Append("Fail Secure, ");
                    if ((Data[3] & 0x2) == 0x2) sb.Append("Keypad Backlight On RC04, ");
                    if ((Data[3] & 0x1) == 0x1) sb.Append("Use Rex As Aux, ");
                    break;

                case 0x4a: // Set Internal Lock Isolator Code
                    {
                        var lockCode = String.Format("0x{0:x2}{1:x2}{2:x2}{3:x2}", Data[0], Data[1], Data[2], Data[3]);
                        sb.Append(lockCode);
                    }
                    break;

                case 0x7a: // Set Unlock Interval
                    {
                        // A 24-bit big-endian count, so 00 01 2C gives 300 seconds.
                        int seconds = (Data[0] << 16) | (Data[1] << 8) | Data[2];
                        sb.AppendFormat(" {0} seconds", seconds);
                    }
                    break;

                case 0x67: // Enable Badge Unlock TZ
                    sb.AppendFormat(" Timezone = {0}", Data[0]);
                    break;

                case 0x6a: // Enable Automatic Unlock TZ
                    sb.AppendFormat(" Timezone = {0}", Data[0]);
                    break;

                case 0xe0: // Set HID Card Mask
                    sb.AppendFormat(" Mask: {0}", BitConverter.ToString(Data));
                    break;

                case 0xd6: // Add Stored Card
                    {
                        // Record layout: card number in bytes 8 to 15, zone bitmap in bytes 16 to
                        // 19 (read downward from 19), and the M, E, P and B flags in the low four
                        // bits of byte 20.
                        var card = CardFromBytes(Data, 8);
                        StringBuilder perms = new StringBuilder("(");
                        perms.Append((Data[20] & 0x8) == 0x8 ? "M" : "");
                        perms.Append((Data[20] & 0x4) == 0x4 ? "E" : "");
                        perms.Append((Data[20] & 0x2) == 0x2 ? "P" : "");
                        perms.Append((Data[20] & 0x1) == 0x1 ? "B" : "");
                        perms.Append(")");
                        sb.AppendFormat(" Card: {0}{1}\t", card, perms.ToString());
                        sb.AppendFormat("TimeZones: {0}", DecodeTimeZoneList(Data, 19));
                    }
                    break;

                case 0xd7: // Delete Stored Card
                    {
                        var card = CardFromBytes(Data, 8);
                        sb.AppendFormat(" Card: {0}\t", card);
                    }
                    break;

                case 0xd8: // Store Card Block
                    {
                        sb.Append(" Cards: ");
                        // Six records of 21 bytes each, laid out like the Add Stored Card payload,
                        // so Data needs at least 126 bytes; only the last record omits the
                        // trailing comma.
                        for (int i = 0; i < 6; i++)
                        {
                            var card = CardFromBytes(Data, 8 + (i * 21));
                            var tz = DecodeTimeZoneList(Data, 19 + (i * 21));
                            StringBuilder perms = new StringBuilder("(");
                            perms.Append((Data[20 + (i * 21)] & 0x8) == 0x8 ? "M" : "");
                            perms.Append((Data[20 + (i * 21)] & 0x4) == 0x4 ? "E" : "");
                            perms.Append((Data[20 + (i * 21)] & 0x2) == 0x2 ? "P" : "");
                            perms.Append((Data[20 + (i * 21)] & 0x1) == 0x1 ? "B" : "");
                            perms.Append(")");
                            sb.AppendFormat("{0}{1}({2}){3}",
                                card,
                                perms.ToString(),
                                tz,
                                (i < 5 ? ", " : ""));
                        }
                    }
                    break;

                case 0x63: // Set Time Interval, Zone Id (TimeScheduleId)
                    // Data[2] has the disabled flag in bit 7 and day flags in bits 0 to 6.
                    sb.AppendFormat(" Zone: {0}, Interval: {1}, Disabled: {2}", Data[0], Data[1], ((Data[2] & 0x80) == 0x80 ? "Yes" : "No"));

                    sb.Append(", Days Valid: ");
                    for (int x = 6; x >= 0; x--)  // this is bits stored the wrong order
                    {
                        if ((Data[2] & (1 << x)) > 0) sb.AppendFormat(" {0} ", DayOfWeekTimeScheduleHeader[x]);
                    }
                    if ((Data[2] & 0x80) == 0x80) // is disabled? don't decode entries
                        break;

                    sb.AppendLine();

                    // Thirty-six spaces indent each continuation line under the header text.
                    var line = new string(' ', 36);
                    sb.AppendFormat(line);
                    int offset = 3;
                    for (int i = 0; i < 7; i++)
                    {
                        sb.AppendFormat("{0}\t", DayOfWeek[i]);
                        // Each entry's first byte has no-holiday in bit 7 and holiday-only in bit
                        // 6. Its low six bits plus the next two bytes give the start in seconds,
                        // and the next three bytes give the end.
                        var noHoliday = (Data[offset] & 0x80) == 0x80 ? "N" : "";
                        var holidayOnly = (Data[offset] & 0x40) == 0x40 ? "H" : "";
                        sb.AppendFormat("{0}{1}\t", noHoliday, holidayOnly);

                        int start = ((Data[offset] & 0x3f) << 16) | (Data[offset + 1] << 8) | Data[offset + 2];
                        // 00 70 80 is 28800 seconds, which prints as 08:00:00. The hh format drops
                        // whole days, so 86400 or more wraps back to the start of the day.
                        sb.AppendFormat("{0} -> ", TimeSpan.FromSeconds(start).ToString(@"hh\:mm\:ss"));
                        int end = (Data[offset + 3] << 16) | (Data[offset + 4] << 8) | Data[offset + 5];
                        sb.AppendFormat("{0}", TimeSpan.FromSeconds(end).ToString(@"hh\:mm\:ss"));
                        sb.AppendLine();

                        sb.AppendFormat(line);
                        offset += 6;
                    }

                    break;

                case 0x6e: // Set Holiday List
                    {
                        sb.AppendLine();
                        int year = 0, month = 0, day = 0;
                        // Sixteen two-byte dates using the same year, month and day packing as Set
                        // Date/Time; an entry whose first byte is zero is skipped.
                        for (int i = 0; i < 16; i++)
                        {
                            int offsetToList = (i * 2);
                            if (Data[offsetToList] > 0)
                            {
                                year = ((Data[offsetToList] >> 2) & 0x3f) + 1984;
                                month = ((Data[offsetToList] & 0x3) << 2) + ((Data[offsetToList + 1] >> 6) & 0x3);
                                day = (Data[offsetToList + 1] >> 1) & 0x1f;
                                sb.AppendFormat("{0}/{1}/{2}", month, day, year);
                                sb.AppendLine();
                            }
                        }
                    }
                    break;

                case 0xe2: // Set Access Databases
                    sb.AppendFormat("Primary: {0}, Command: {1}", DatabaseLocation(Data[0]), DatabaseLocation(Data[1]));
                    break;

                case 0x73: // Get Time Zone Interval
                    sb.Append(String.Format("Zone: {0}, Interval: {1}", Data[0], Data[1]));
                    break;

                case 0xcc: // Get Card Block
                    // A big-endian 16-bit block number.
                    int blockNum = (Data[0] << 8) | Data[1];
                    sb.Append(String.Format("Block={0}", blockNum));
                    break;

                case 0xe7: // Set Wiegand Mode
                    string modeString = "";
                    switch (Data[0])
                    {
                        case 0x00: modeString = "Off"; break;
                        case 0x01: modeString = "Wiegand (Raw)"; break;
                        case 0x02: modeString = "Wiegand (HID)"; break;
                        default: modeString = String.Format("Unknown Mode: {0}", Data[0]); break;
                    }
                    sb.Append(modeString);
                    break;

                case 0xea: // Get Comm Config With History
                    break;

                case 0xef: // Reboot
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Values 1 and 2 print as themselves; 0 and any other value print "No Change".
        /// </summary>
        internal string DatabaseLocation(byte loc)
        {
            switch (loc)
            {
                case 0x00: return "No Change";
                case 0x01: return "1";
                case 0x02: return "2";
            }

            return "No Change";
        }
    }
}
