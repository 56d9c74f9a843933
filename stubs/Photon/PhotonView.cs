// Stand-in for Photon PUN: PhotonView and its RPCs. An RPC runs the [PunRPC] method of that name
// on the components of the view's object; what goes to the other clients is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public enum RpcTarget { Others, AllViaServer }

    public enum ViewSynchronization { Off, UnreliableOnChange }

    public class PhotonView : MonoBehaviour
    {
        internal static readonly List<PhotonView> Views = new List<PhotonView>();

        public int ViewID;
        public int OwnerActorNr;
        public ViewSynchronization Synchronization;

        public Player Owner
        {
            get
            {
                var room = PhotonNetwork.CurrentRoom;
                return room != null && room.Players.TryGetValue(OwnerActorNr, out var p) ? p : null;
            }
        }

        public bool AmOwner { get { return OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber; } }

        void Awake() { Views.Add(this); }

        void OnDestroy() { Views.Remove(this); }

        /// <summary>
        /// Photon only sends a request here, and the view's ownership option decides whether it is
        /// granted; this stub makes the local player owner at once, with no request and no check.
        /// </summary>
        public void RequestOwnership() { OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber; }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            Debug.Log(string.Format("[PUN] RPC {0}({1}) to others of room {2}", methodName,
                string.Join(", ", parameters.Select(p => p is Array a ? "[" + string.Join(",", a.Cast<object>()) + "]" : p)), PhotonNetwork.CurrentRoom?.Name));
            if (target == RpcTarget.AllViaServer)
                PhotonNetwork.Post(() => Run(methodName, parameters));
        }

        internal void Run(string methodName, object[] parameters)
        {
            if (!this) return;
            foreach (var c in GetComponents<MonoBehaviour>())
            {
                // Photon also checks the argument types and calls the method on every component
                // that has it; here only the name, the attribute and the parameter count are
                // compared, and the loop stops after the first component that matches.
                var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == methodName && x.IsDefined(typeof(PunRPC)) && x.GetParameters().Length == parameters.Length);
                if (m == null) continue;
                try { m.Invoke(c, parameters); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
            Debug.Log("[PUN] no RPC method " + methodName + " on view " + ViewID);
        }
    }

    /// <summary>
    /// For the host: the other players of the cloud, simulated in this process. A peer creates or
    /// joins a room, sets its properties, sends RPCs into the room and leaves; the host can also
    /// drop this client's connection and say whether it can reach the cloud again.
    /// </summary>
    public static class PhotonPeers
    {
        static readonly Dictionary<string, Player> peers = new Dictionary<string, Player>();

        public static void Reset()
        {
            peers.Clear();
            PhotonNetwork.Reset();
        }

        static Player Peer(string sid, string name, int avatar)
        {
            var p = new Player { NickName = name };
            p.CustomProperties["SessionID"] = sid;
            p.CustomProperties["AvatarID"] = avatar;
            p.CustomProperties["ToolType"] = new[] { 0, 1 };
            p.CustomProperties["ToolCount"] = new[] { 1, 2 };
            peers[sid] = p;
            return p;
        }

        public static void Create(string roomName, int size, string sid, string name, int avatar = 0)
        {
            PhotonNetwork.NewRoom(roomName, new RoomOptions { MaxPlayers = (byte)size }).Add(Peer(sid, name, avatar));
        }

        public static bool Join(string sid, string name, int avatar = 0)
        {
            var room = PhotonNetwork.CurrentRoom;
            if (room == null || room.PlayerCount >= room.MaxPlayers) return false;
            var p = peers.TryGetValue(sid, out var old) && old.room == null ? old : Peer(sid, name, avatar);
            room.Add(p);
            PhotonNetwork.Send(t => (t as IInRoomCallbacks)?.OnPlayerEnteredRoom(p));
            return true;
        }

        public static bool Set(string sid, string key, object value)
        {
            if (!peers.TryGetValue(sid, out var p)) return false;
            return p.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { key, value } });
        }

        public static bool Rpc(string sid, string methodName, params object[] parameters)
        {
            if (!peers.TryGetValue(sid, out var p) || p.room == null || p.room != PhotonNetwork.CurrentRoom) return false;
            PhotonNetwork.Post(() => PhotonNetwork.RunRpc(methodName, parameters));
            return true;
        }

        public static bool Leave(string sid)
        {
            if (!peers.TryGetValue(sid, out var p) || p.room == null) return false;
            var room = p.room;
            int master = room.MasterClientId;
            room.Remove(p);
            if (room == PhotonNetwork.CurrentRoom)
            {
                PhotonNetwork.Send(t => (t as IInRoomCallbacks)?.OnPlayerLeftRoom(p));
                if (master != room.MasterClientId && room.PlayerCount > 0)
                    PhotonNetwork.Send(t => (t as IInRoomCallbacks)?.OnMasterClientSwitched(room.Players[room.MasterClientId]));
            }
            if (room.PlayerCount == 0) PhotonNetwork.CloudRooms.Remove(room);
            return true;
        }

        /// <summary>Drops this client's connection, as a network failure would.</summary>
        public static void Drop(DisconnectCause cause) { if (PhotonNetwork.IsConnected) PhotonNetwork.Lose(cause); }

        /// <summary>Whether this client can reach the cloud again: a connect or rejoin while not times out.</summary>
        public static bool Reachable { get { return PhotonNetwork.Reachable; } set { PhotonNetwork.Reachable = value; } }
    }
}
