// Stands in for the SmartInspect SDK's log-file reader: the packets that LogFile hands out.
using System;

namespace Gurock.SmartInspect
{
    /// <summary>
    /// The packet type word of a .sil file. Other types (1 control command, 5 watch, 6 process
    /// flow, 7 log header) are read as their number.
    /// </summary>
    public enum PacketType
    {
        LogEntry = 4
    }

    public class Packet
    {
        public PacketType PacketType { get; internal set; }
    }

    public class LogEntry : Packet
    {
        public DateTime Timestamp { get; internal set; }

        public string Title { get; internal set; }
    }
}
