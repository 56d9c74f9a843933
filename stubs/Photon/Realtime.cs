// Stand-in for Photon Realtime and its cloud: players, rooms, room options and the callback
// interfaces, kept in this process.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out var v) ? v : null; }
            set { base[key] = value; }
        }
    }
}

namespace Photon.Realtime
{
    public enum DisconnectCause
    {
        None, Exception, ServerTimeout, ClientTimeout, DisconnectByServerLogic, DisconnectByServerReasonUnknown, DisconnectByClientLogic
    }

    public enum MatchmakingMode : byte { FillRoom, RandomMatching }

    public class TypedLobby { }

    public class FriendInfo { }

    public class RegionHandler { }

    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public byte MaxPlayers;
        public int PlayerTtl;
        public int EmptyRoomTtl;
    }

    public class Player
    {
        internal Room room;
        public int ActorNumber { get; internal set; }
        public string NickName { get; set; } = "";
        public Hashtable CustomProperties { get; } = new Hashtable();
        public bool HasRejoined { get; internal set; }
        public bool IsMasterClient { get { return room != null && room.MasterClientId == ActorNumber; } }

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            // Photon returns false for a null or empty table; here an empty one still returns
            // true, and a null one throws when the loop reads it.
            foreach (var kv in propertiesToSet) CustomProperties[kv.Key] = kv.Value;
            if (room != null && room == PhotonNetwork.CurrentRoom)
                PhotonNetwork.Send(t => (t as IInRoomCallbacks)?.OnPlayerPropertiesUpdate(this, propertiesToSet));
            return true;
        }

        public override string ToString() { return "#" + ActorNumber + " '" + NickName + "'"; }
    }

    public class Room
    {
        public string Name { get; internal set; }
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public byte MaxPlayers { get; internal set; }
        public int MasterClientId { get; internal set; }
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int PlayerCount { get { return Players.Count; } }
        internal int lastActor;

        internal void Add(Player p)
        {
            p.room = this;
            if (p.ActorNumber == 0 || (Players.TryGetValue(p.ActorNumber, out var seated) && seated != p)) p.ActorNumber = ++lastActor;
            Players[p.ActorNumber] = p;
            if (Players.Count == 1) MasterClientId = p.ActorNumber;
        }

        internal void Remove(Player p)
        {
            Players.Remove(p.ActorNumber);
            p.room = null;
            if (MasterClientId == p.ActorNumber)
                foreach (var next in Players.Keys) { MasterClientId = next; break; }
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }
}
