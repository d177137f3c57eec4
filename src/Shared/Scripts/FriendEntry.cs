using System.Collections.Generic;

namespace Shared.Scripts
{    
    /// <summary>
    /// A friend identified either by an int Id (-1 when unset) or a ulong uId (ulong.MaxValue when
    /// unset), depending on the source.
    /// </summary>
    public class FriendEntry
    {
        private int _id = -1;
        private ulong _uid = ulong.MaxValue;
        private string _name;
        public string Avatar;

        public bool Online { get; private set; }

        public FriendEntry(int id, string name, string avatar)
        {
            _id = id;
            _name = name;
            Avatar = avatar;
        }

        public FriendEntry(LeaderboardEntry player)
        {
            _id = player.Id;
            _name = player.Name;
            Avatar = player.Avatar;
        }
        
        public FriendEntry(ulong id, string name, bool online)
        {
            _uid = id;
            _name = name;
            Online = online;
        }
        
        public int Id { get { return _id; } }
        public ulong uId { get { return _uid; } }
        public string Name { get { return _name; } }

        /// <summary>
        /// Entries compare equal only when both share the same kind of identifier with the same
        /// value; names and avatars are ignored.
        /// </summary>
        public static bool operator ==(FriendEntry a, FriendEntry b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, null))
            {
                if (System.Object.ReferenceEquals(b, null))
                {
                    return true;
                }

                return false;
            }
            
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(b, null))
            {
                if (System.Object.ReferenceEquals(a, null))
                {
                    return true;
                }

                return false;
            }

            // both only have values if they are signed into different services
            if (a.Id != -1 && b.Id != -1)
            {
                return a.Id == b.Id;
            }

            // Reached only when at least one side has no int Id.
            if (a.uId != ulong.MaxValue && b.uId != ulong.MaxValue)
            {
                return a.uId == b.uId;
            }
            
            // if we have mismatch somehow return false
            // example online steam user vs offline android guest user
            return false;
        }

        public static bool operator !=(FriendEntry a, FriendEntry b)
        {
            return !(a == b);
        }
        
        public override bool Equals(object obj)
        {
            var entry = obj as FriendEntry;
            return entry != null && this == entry;
        }

        /// <summary>
        /// Mixes in only the identifiers, as == compares nothing else, so equal entries hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -629904259;
            hashCode = hashCode * -1521134295 + _id.GetHashCode();
            hashCode = hashCode * -1521134295 + _uid.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + uId.GetHashCode();
            return hashCode;
        }
    }
}
