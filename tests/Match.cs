/*
 * Builds a game for tests and drives it frame by frame. The player-count constructor resets the
 * scene, creates a local adapter room holding the local player as team owner plus AI_0, AI_1 and
 * so on, seeds Random, starts the game and steps 10.5 seconds of frames; the other constructor
 * only attaches to an adapter already running. Both record each adapter event as a text line in
 * Events. The properties read the adapter's private state by field name through Play.Field, and
 * Place and TurnOf use them to arrange the board and the turn before a test acts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// A game run by RemoteAdapterLocal alone, as LocalGameScript joins it: the room from
    /// CreateRoom, the local player and AI_0.. added, StartGame as master, frames stepped.
    /// </summary>
    public class Match
    {
        public readonly RemoteAdapter Remote;
        public readonly List<string> Events = new List<string>();
        public readonly PlayerData Local;
        /// <summary>
        /// Cells already set by Place, skipped as swap sources so a later Place cannot move a piece
        /// placed earlier.
        /// </summary>
        readonly HashSet<int> placed = new HashSet<int>();

        public Match(int players)
        {
            Play.EmptyScene();
            var remote = new GameObject("RemoteAdapter").AddComponent<RemoteAdapterLocal>();
            Remote = remote;
            remote.CreateRoom(players);
            var room = Remote.GetCurrentRoom();
            Local = GameGlobal.LocalPlayer;
            // Tool types and counts are set before StartGame so the game starts with them.
            Local.ToolType = new[] { 0, 1 };
            Local.ToolCount = new[] { 1, 2 };
            room.Players.Add(Local.SessionID, Local);
            room.TeamOwner = Local.SessionID;
            for (int i = 0; i < players - 1; i++)
                room.Players.Add("AI_" + i, new PlayerData { SessionID = "AI_" + i, PlayerName = "AI_" + i });
            Listen();
            // A fixed seed makes any draw from UnityEngine.Random after this point repeat from run
            // to run.
            Random.InitState(7);
            Remote.StartGame("1234", true);
            // 10.5 seconds at 30 steps a second gives 315 frames.
            Run(10.5f);
        }

        /// <summary>Watches the adapter of a game that the scenes run.</summary>
        public Match(RemoteAdapter remote)
        {
            Remote = remote;
            Local = GameGlobal.LocalPlayer;
            Listen();
        }

        void Listen()
        {
            // Each line holds the event name and its arguments in order; history joins its data
            // array with commas.
            Remote.OnRevealCharacter += (r, c, t, b) => Events.Add($"reveal {r} {c} {t} {b}");
            Remote.OnMoveCharacter += (sr, sc, tr, tc) => Events.Add($"move {sr} {sc} {tr} {tc}");
            Remote.OnUseProtectMask += (r, c, last, t, b) => Events.Add($"shield {r} {c} {last} {t} {b}");
            Remote.OnUseRevealScope += (r, c, tool, s, b) => Events.Add($"scope {r} {c} {tool} {s} {b}");
            Remote.OnActivePlayer += sid => Events.Add("active " + sid);
            Remote.OnNewRound += () => Events.Add("round");
            Remote.OnGameFinished += (sid, win) => Events.Add($"finished {sid} {win}");
            Remote.OnRetrieveHistory += (i, t, d) => Events.Add($"history {i} {t} {string.Join(",", d)}");
        }

        /// <summary>
        /// Gives -1 if the local session ID is not in the act order.
        /// </summary>
        public int LocalSlot { get { return System.Array.IndexOf(Order, Local.SessionID); } }

        public int[] Soldiers { get { return Play.Field<int[]>(Remote, "AllSoldiers"); } }
        public int[] Belong { get { return Play.Field<int[]>(Remote, "AllSoldierBelong"); } }
        public bool[] Revealed { get { return Play.Field<bool[]>(Remote, "RevealMask"); } }
        public int[] Count { get { return Play.Field<int[]>(Remote, "PlayerSoldierCount"); } }
        public string[] Order { get { return Play.Field<string[]>(Remote, "PlayerActOrder"); } }
        public Dictionary<int, int> Shields { get { return Play.Field<Dictionary<int, int>>(Remote, "ProtectMask"); } }
        /// <summary>The order slot of the player whose turn it is; pieces belong to slots.</summary>
        public int Act { get { return Play.Field<int>(Remote, "ActIndex"); } }

        public void Run(float seconds)
        {
            // The frame count is truncated: 1.1 seconds gives 33 steps and 10.5 seconds gives 315.
            for (int i = 0; i < (int)(seconds * 30); i++) EngineHost.Step();
        }

        /// <summary>Puts a piece on a cell, by swapping it with a hidden cell of that rank and owner.</summary>
        public void Place(int row, int col, int type, int owner, bool revealed = true)
        {
            // Row-major index: row 1, col 0 is cell ColCount.
            int cell = row * GameGlobal.ColCount + col;
            placed.Add(cell);
            var s = Soldiers;
            var b = Belong;
            // Takes the first hidden, unplaced cell with the wanted type and owner and swaps both
            // arrays, so each owner keeps the same pieces. If no cell matches, the cell keeps its
            // piece but is still marked placed.
            for (int i = 0; i < s.Length; i++)
                if (!placed.Contains(i) && s[i] == type && b[i] == owner && !Revealed[i])
                {
                    (s[i], s[cell]) = (s[cell], s[i]);
                    (b[i], b[cell]) = (b[cell], b[i]);
                    break;
                }
            // Set whether or not a swap took place.
            Revealed[cell] = revealed;
        }

        /// <summary>Passes the turn on until it is the given slot's.</summary>
        public void TurnOf(int slot)
        {
            // Skips while another slot is acting, or while the current actor is already marked
            // done. Each skip is followed by 33 frames so the adapter can move the turn on.
            while (Act != slot || Play.Field<bool>(Remote, "PlayerActDone"))
            {
                Remote.SkipCurrentPlayer();
                Run(1.1f);
            }
            // Cleared so that a test sees only the events raised after its turn begins.
            Events.Clear();
        }
    }
}
