// Stand-in for Photon PUN and the Photon cloud, in process: the connection, the rooms of the
// cloud and the message queue whose callbacks and RPCs arrive on later frames, in the order sent.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class AppSettings
    {
        public bool UseNameServer;
        public string AppIdRealtime;
        public string Server;
    }

    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public static class PhotonNetwork
    {
        internal static readonly List<Room> CloudRooms = new List<Room>();
        static readonly Queue<Action> messages = new Queue<Action>();
        static readonly List<object> targets = new List<object>();
        static GameObject handler;
        internal static bool Reachable = true;
        static bool attempting;
        static Room lastRoom;

        public static ServerSettings PhotonServerSettings { get; private set; } = new ServerSettings();
        public static string GameVersion { get; set; }
        public static Player LocalPlayer { get; private set; } = new Player();
        public static Room CurrentRoom { get; private set; }
        public static bool IsConnected { get; private set; }
        public static bool IsConnectedAndReady { get { return IsConnected; } }
        public static bool IsMessageQueueRunning { get; set; } = true;

        internal static void Reset()
        {
            CloudRooms.Clear(); messages.Clear(); targets.Clear();
            PhotonServerSettings = new ServerSettings();
            LocalPlayer = new Player();
            CurrentRoom = lastRoom = null;
            IsConnected = attempting = false;
            IsMessageQueueRunning = Reachable = true;
        }

        /// <summary>Queues a callback for every callback target and PhotonView, run on a later frame.</summary>
        internal static void Send(Action<object> callback)
        {
            Post(() =>
            {
                foreach (var t in targets.ToList()) callback(t);
            });
        }

        internal static void Post(Action message)
        {
            if (!handler)
            {
                handler = new GameObject("PhotonMono", typeof(PhotonHandler));
                UnityEngine.Object.DontDestroyOnLoad(handler);
            }
            messages.Enqueue(message);
        }

        internal static void Dispatch()
        {
            int count = messages.Count;
            while (IsMessageQueueRunning && count-- > 0)
            {
                try { messages.Dequeue()(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static void AddCallbackTarget(object target) { if (!targets.Contains(target)) targets.Add(target); }
        public static void RemoveCallbackTarget(object target) { targets.Remove(target); }

        public static bool ConnectUsingSettings()
        {
            if (IsConnected || attempting) return false;
            Debug.Log("PUN connecting to " + PhotonServerSettings.AppSettings.Server + ", version " + GameVersion);
            if (!Reachable) return TimeOut();
            Post(() =>
            {
                IsConnected = true;
                foreach (var t in targets.OfType<IConnectionCallbacks>().ToList()) t.OnConnected();
                foreach (var t in targets.OfType<IConnectionCallbacks>().ToList()) t.OnConnectedToMaster();
            });
            return true;
        }

        public static void Disconnect()
        {
            if (!IsConnected) return;
            if (CurrentRoom != null) LeaveCloudRoom();
            lastRoom = null;
            Lose(DisconnectCause.DisconnectByClientLogic);
        }

        /// <summary>An attempt to connect while the cloud cannot be reached: it times out a few seconds on.</summary>
        static bool TimeOut()
        {
            attempting = true;
            float end = Time.time + 4f;
            Action wait = null;
            wait = () =>
            {
                if (Time.time < end) { messages.Enqueue(wait); return; }
                attempting = false;
                foreach (var t in targets.OfType<IConnectionCallbacks>().ToList()) t.OnDisconnected(DisconnectCause.ClientTimeout);
            };
            Post(wait);
            return true;
        }

        /// <summary>The connection is gone: this client is in no room and has rejoined none.</summary>
        internal static void Lose(DisconnectCause cause)
        {
            IsConnected = LocalPlayer.HasRejoined = false;
            if (CurrentRoom != null)
            {
                lastRoom = CurrentRoom;
                LeaveCloudRoom();
            }
            Send(t => (t as IConnectionCallbacks)?.OnDisconnected(cause));
        }

        public static bool Reconnect() { return !IsConnected && ConnectUsingSettings(); }

        /// <summary>Back to the game server and into the room left; while the cloud cannot be reached, the attempt times out.</summary>
        public static bool ReconnectAndRejoin()
        {
            if (IsConnected || attempting || lastRoom == null) return false;
            if (!Reachable) return TimeOut();
            IsConnected = true;
            Post(() => { foreach (var t in targets.OfType<IConnectionCallbacks>().ToList()) t.OnConnected(); });
            Rejoin();
            return true;
        }

        public static bool RejoinRoom(string roomName)
        {
            if (!IsConnected || CurrentRoom != null || lastRoom == null || lastRoom.Name != roomName) return false;
            Rejoin();
            return true;
        }

        /// <summary>The room takes the player back while it exists; a room gone refuses the rejoin.</summary>
        static void Rejoin()
        {
            var room = lastRoom;
            Post(() =>
            {
                if (!CloudRooms.Contains(room))
                {
                    foreach (var t in targets.OfType<IMatchmakingCallbacks>().ToList()) t.OnJoinRoomFailed(32758, "Game does not exist");
                    return;
                }
                LocalPlayer.HasRejoined = true;
                room.Add(LocalPlayer);
                CurrentRoom = room;
                foreach (var t in targets.OfType<IMatchmakingCallbacks>().ToList()) t.OnJoinedRoom();
            });
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions)
        {
            if (!IsConnected || CurrentRoom != null) return false;
            if (CloudRooms.Any(r => r.Name == roomName))
            {
                Send(t => (t as IMatchmakingCallbacks)?.OnCreateRoomFailed(32766, "A game with the specified id already exist."));
                return true;
            }
            Enter(NewRoom(roomName, roomOptions), true);
            return true;
        }

        internal static Room NewRoom(string roomName, RoomOptions options)
        {
            var room = new Room { Name = roomName, MaxPlayers = options.MaxPlayers, IsVisible = options.IsVisible, IsOpen = options.IsOpen };
            CloudRooms.Add(room);
            return room;
        }

        static void Enter(Room room, bool created)
        {
            LocalPlayer.HasRejoined = false;
            room.Add(LocalPlayer);
            CurrentRoom = room;
            Send(t =>
            {
                if (created) (t as IMatchmakingCallbacks)?.OnCreatedRoom();
                (t as IMatchmakingCallbacks)?.OnJoinedRoom();
            });
        }

        public static bool JoinRoom(string roomName)
        {
            if (!IsConnected || CurrentRoom != null) return false;
            var room = CloudRooms.FirstOrDefault(r => r.Name == roomName);
            string error = room == null ? "Game does not exist" : !room.IsOpen ? "Game closed" : room.PlayerCount >= room.MaxPlayers ? "Game full" : null;
            if (error != null)
                Send(t => (t as IMatchmakingCallbacks)?.OnJoinRoomFailed(room == null ? (short)32758 : (short)32764, error));
            else
                Enter(room, false);
            return true;
        }

        public static bool JoinRandomOrCreateRoom(ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers,
            MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string roomName, RoomOptions roomOptions)
        {
            if (!IsConnected || CurrentRoom != null) return false;
            var room = CloudRooms.FirstOrDefault(r => r.IsOpen && r.IsVisible && r.MaxPlayers == roomOptions.MaxPlayers && r.PlayerCount < r.MaxPlayers);
            if (room != null) Enter(room, false);
            else Enter(NewRoom(roomName ?? Guid.NewGuid().ToString("N"), roomOptions), true);
            return true;
        }

        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (CurrentRoom == null) return false;
            LeaveCloudRoom();
            lastRoom = null;
            Send(t => (t as IMatchmakingCallbacks)?.OnLeftRoom());
            return true;
        }

        static void LeaveCloudRoom()
        {
            CurrentRoom.Remove(LocalPlayer);
            if (CurrentRoom.PlayerCount == 0) CloudRooms.Remove(CurrentRoom);
            CurrentRoom = null;
        }

        internal static void RunRpc(string methodName, object[] parameters)
        {
            foreach (var view in PhotonView.Views.ToList()) view.Run(methodName, parameters);
        }
    }

    /// <summary>Runs PUN's message queue once a frame, as PUN's own handler object does.</summary>
    public class PhotonHandler : MonoBehaviour
    {
        void Update() { PhotonNetwork.Dispatch(); }
    }
}
