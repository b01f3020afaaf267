// Stands in for the SmartInspect SDK's log-file reader: reads the packets of a plain (SILF) .sil
// file. An encrypted (SILE) log cannot be read without its key and is refused.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Gurock.SmartInspect.SDK
{
    public interface ILog : IEnumerable<Packet>, IDisposable
    {
    }

    public class LogFile : ILog
    {
        private readonly BinaryReader reader;

        public LogFile(string fileName)
        {
            this.reader = new BinaryReader(File.OpenRead(fileName));
            var header = Encoding.ASCII.GetString(this.reader.ReadBytes(4));
            if (header != "SILF")
            {
                this.reader.Dispose();
                throw new InvalidDataException(header == "SILE"
                    ? fileName + " is an encrypted SmartInspect log and cannot be read without its key."
                    : fileName + " is not a SmartInspect log file.");
            }
        }

        public IEnumerator<Packet> GetEnumerator()
        {
            var stream = this.reader.BaseStream;
            // A packet cut short at the end (a log still being written) ends the reading.
            while (stream.Length - stream.Position >= 6)
            {
                var type = (PacketType)this.reader.ReadInt16();
                var size = this.reader.ReadInt32();
                if (size < 0 || stream.Length - stream.Position < size)
                {
                    yield break;
                }

                var body = this.reader.ReadBytes(size);
                yield return type == PacketType.LogEntry ? ReadLogEntry(body) : new Packet { PacketType = type };
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {
            this.reader.Dispose();
        }

        private static LogEntry ReadLogEntry(byte[] body)
        {
            using (var r = new BinaryReader(new MemoryStream(body)))
            {
                r.ReadInt32(); // log entry type
                r.ReadInt32(); // viewer id
                var appNameLength = r.ReadInt32();
                var sessionNameLength = r.ReadInt32();
                var titleLength = r.ReadInt32();
                var hostNameLength = r.ReadInt32();
                r.ReadInt32(); // data length
                r.ReadInt32(); // process id
                r.ReadInt32(); // thread id
                var timestamp = DateTime.FromOADate(r.ReadDouble());
                r.ReadInt32(); // colour
                r.ReadBytes(appNameLength + sessionNameLength);
                var title = Encoding.UTF8.GetString(r.ReadBytes(titleLength));
                return new LogEntry { PacketType = PacketType.LogEntry, Timestamp = timestamp, Title = title };
            }
        }
    }
}
