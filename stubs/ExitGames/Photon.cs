// Stand-in for the ExitGames.Client.Photon library parts that src names: the property Hashtable,
// OperationResponse, and the DebugLevel and PeerStateValue enums.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
    }

    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }

    public enum PeerStateValue : byte { Disconnected = 0, Connecting = 1, InitializingApplication = 10, Connected = 3, Disconnecting = 4 }
}
