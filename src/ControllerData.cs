/*
 * Holds a controller's number, IP address and MAC address, and turns the number and MAC into text.
 */
namespace BelneLin
{
    public class ControllerData
    {
        public int CtrlNo { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }

        public override string ToString()
        {
            // A null or empty MAC gives only the number, such as "5"; otherwise the number, " - "
            // and the MAC.
            if (string.IsNullOrEmpty(MACAddress))
                return string.Format("{0}", CtrlNo);
            else
                return string.Format("{0} - {1}", CtrlNo, MACAddress);
        }
    }
}
