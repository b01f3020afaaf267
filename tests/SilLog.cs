using System;
using System.IO;
using System.Linq;
using System.Text;

namespace BelneLin.Tests
{
    /// <summary>
    /// Writes small plain SmartInspect logs (.sil) of log entries, and sent frames with their
    /// checksum, for the tests.
    /// </summary>
    internal static class SilLog
    {
        public static readonly DateTime T0 = new DateTime(2026, 3, 15, 10, 30, 0);

        /// <summary>The 16 card data bytes of the event reports in the tests.</summary>
        public static readonly string Card = string.Join(" ", Enumerable.Repeat("00", 15)) + " 2A";

        public static string Write(string folder, params (double ms, string title)[] entries)
        {
            var path = Path.Combine(folder, Guid.NewGuid() + ".sil");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("SILF"));
                foreach (var (ms, title) in entries)
                {
                    var t = Encoding.UTF8.GetBytes(title);
                    w.Write((short)4);
                    w.Write(48 + t.Length);
                    // entry type, viewer id, lengths of application, session, title, host and
                    // data, process id, thread id
                    foreach (var n in new[] { 0, 0, 0, 0, t.Length, 0, 0, 0, 0 })
                    {
                        w.Write(n);
                    }

                    w.Write(T0.AddMilliseconds(ms).ToOADate());
                    w.Write(0);
                    w.Write(t);
                }
            }

            return path;
        }

        /// <summary>10 02, address, command, payload, then the byte sum high byte first.</summary>
        public static byte[] Frame(byte address, byte cmd, params byte[] payload)
        {
            var bytes = new byte[] { 0x10, 0x02, address, cmd }.Concat(payload).ToList();
            var sum = bytes.Sum(b => b);
            bytes.Add((byte)(sum >> 8));
            bytes.Add((byte)sum);
            return bytes.ToArray();
        }

        public static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }

        public static byte[] Bytes(string hex)
        {
            return hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
        }
    }
}
