// Does the engine's part at run time: loads the first scene, runs frames of 1/targetFrameRate s of
// game time and turns typed commands into what a player does (buttons, touches, keys) and into
// the other players of an online room.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Host
    {
        public static void Boot(string playerPrefsFile)
        {
            EngineHost.Reset(playerPrefsFile);
            PhotonPeers.Reset();
            Scenes.Register();
            EngineHost.LoadFirstScene(Scenes.FirstScene);
        }

        static int FrameRate { get { return Application.targetFrameRate > 0 ? Application.targetFrameRate : 30; } }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !EngineHost.QuitRequested; i++) EngineHost.Step();
        }

        public static void Wait(float seconds) { Frames((int)Math.Round(seconds * FrameRate)); }

        /// <summary>Runs one command line; returns what it prints besides the engine's log.</summary>
        public static string Execute(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            string result = "";
            switch (words[0])
            {
                case "call": result = Call(words[1], words.Skip(2).ToArray()); break;
                case "press": Press(words[1]); break;
                case "tap": Touch(Cell(words, 1)); return "";
                case "drag": Touch(Cell(words, 1), Cell(words, 3)); return "";
                case "key": EngineHost.SetInput(Input.mousePosition, false, false, (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
                case "wait": Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); return "";
                case "quit": Application.Quit(); return "";
                case "show": return Show();
                case "peer": result = Peer(words); break;
                case "net": result = Net(words); break;
                default: return "unknown command: " + words[0];
            }
            Frames(1);
            return result;
        }

        static string Call(string target, string[] args)
        {
            var parts = target.Split('.');
            var typeName = parts[0].Split('#');
            int index = typeName.Length > 1 ? int.Parse(typeName[1]) - 1 : 0;
            var type = typeof(GameLogic).Assembly.GetType(typeName[0]) ?? throw new ArgumentException("no type " + typeName[0]);
            var component = ActiveComponents(type).ElementAtOrDefault(index) ?? throw new ArgumentException("no active " + parts[0]);
            var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public).First(m => m.Name == parts[1] && m.GetParameters().Length == args.Length);
            var result = method.Invoke(component, Convert(method.GetParameters(), args));
            return result == null ? "" : result.ToString();
        }

        static IEnumerable<Component> ActiveComponents(Type type)
        {
            return EngineHost.LiveObjects().SelectMany(go => go.GetComponents<Component>())
                .Where(c => type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled));
        }

        static object[] Convert(ParameterInfo[] parameters, string[] args)
        {
            return parameters.Select((p, i) => Value(p.ParameterType, args[i])).ToArray();
        }

        static object Value(Type type, string text)
        {
            if (type == typeof(string)) return text;
            if (type.IsArray) return text.Split(',').Select(s => Value(type.GetElementType(), s)).ToArray().ToTypedArray(type.GetElementType());
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static Array ToTypedArray(this object[] values, Type element)
        {
            var array = Array.CreateInstance(element, values.Length);
            values.CopyTo(array, 0);
            return array;
        }

        /// <summary>Finds an object by path from a root; a number in the path is a child index.</summary>
        public static Transform Resolve(string path)
        {
            var parts = path.Trim('/').Split('/');
            var t = GameObject.Find("/" + parts[0])?.transform;
            foreach (var part in parts.Skip(1))
            {
                if (t == null) break;
                t = int.TryParse(part, out int n) ? (n < t.childCount ? t.GetChild(n) : null) : t.Find(part);
            }
            if (t == null || !t.gameObject.activeInHierarchy) throw new ArgumentException("no active object at " + path);
            return t;
        }

        static void Press(string path)
        {
            var button = Resolve(path).GetComponent<Button>() ?? throw new ArgumentException("no button at " + path);
            if (button.interactable) button.onClick.Invoke();
        }

        static Vector3 Cell(string[] words, int at)
        {
            int row = int.Parse(words[at]), col = int.Parse(words[at + 1]);
            var grid = GameObject.Find("GridContainer").transform;
            if (row >= grid.childCount || col >= grid.GetChild(row).childCount) throw new ArgumentException("no cell " + row + " " + col);
            return grid.GetChild(row).GetChild(col).position;
        }

        /// <summary>A finger on the screen: press, a small move inside the first cell, the move to the second, release.</summary>
        static void Touch(Vector3 from, Vector3? to = null)
        {
            EngineHost.SetInput(from, true, false);
            Frames(1);
            if (to.HasValue)
            {
                EngineHost.SetInput(from + new Vector3(0.1f, 0), false, false);
                Frames(1);
                EngineHost.SetInput(to.Value, false, false);
                Frames(1);
                from = to.Value;
            }
            EngineHost.SetInput(from, false, true);
            Frames(2);
        }

        public static string Show()
        {
            var sb = new StringBuilder();
            var roots = new[] { "StartupPage", "Canvas" }.Select(n => GameObject.Find("/" + n)).Where(g => g != null);
            foreach (var root in roots)
            {
                sb.Append(root.name).Append(":");
                for (int i = 0; i < root.transform.childCount; i++)
                    if (root.transform.GetChild(i).gameObject.activeSelf) sb.Append(' ').Append(root.transform.GetChild(i).name);
                sb.AppendLine();
            }
            foreach (var root in roots) Texts(root.transform, "", sb);
            var logic = UnityEngine.Object.FindObjectOfType<GameLogic>();
            var grids = logic == null ? null : logic.GameData.GetAllGrids();
            if (grids != null)
            {
                sb.AppendLine("board (rank/owner, ?? hidden, .. empty, * shielded):");
                var rows = GameObject.Find("GridContainer").transform;
                for (int r = 0; r < grids.Length / GameGlobal.ColCount; r++)
                {
                    sb.Append(r).Append(' ');
                    for (int c = 0; c < GameGlobal.ColCount; c++)
                    {
                        var s = grids[r * GameGlobal.ColCount + c].soldier;
                        var shield = rows.GetChild(r).GetChild(c).Find("ProtectMask").gameObject.activeSelf ? "*" : " ";
                        sb.Append(s == null ? " .." : !s.Exposed ? " ??" : " " + s.SoldierType + "/" + s.Belong).Append(shield);
                    }
                    sb.AppendLine();
                }
                var scopes = GameObject.Find("RevealScopeSoldiers").transform;
                for (int i = 0; i < scopes.childCount; i++)
                    sb.Append("detector ").Append(scopes.GetChild(i).name).Append(": rank ")
                        .AppendLine(scopes.GetChild(i).GetChild(0).GetComponent<SpriteRenderer>().sprite.name.Replace("Avatar", ""));
            }
            return sb.ToString().TrimEnd();
        }

        static void Texts(Transform t, string path, StringBuilder sb)
        {
            if (!t.gameObject.activeSelf) return;
            path += "/" + t.name;
            var text = t.GetComponent<Text>();
            if (text != null && text.text.Length > 0) sb.Append(path).Append(": ").AppendLine(text.text);
            for (int i = 0; i < t.childCount; i++) Texts(t.GetChild(i), path, sb);
        }

        static string Peer(string[] w)
        {
            bool ok;
            switch (w[1])
            {
                case "create": PhotonPeers.Create(w[2], int.Parse(w[3]), w[4], w[5]); ok = true; break;
                case "join": ok = PhotonPeers.Join(w[2], w[3], w.Length > 4 ? int.Parse(w[4]) : 0); break;
                case "set": ok = PhotonPeers.Set(w[2], w[3], int.TryParse(w[4], out int n) ? n : bool.TryParse(w[4], out bool b) ? (object)b : w[4]); break;
                case "rpc":
                    var method = typeof(RemoteAdapterPUN).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                        .First(m => m.Name == w[3] && m.IsDefined(typeof(PunRPC)) && m.GetParameters().Length == w.Length - 4);
                    var args = w.Skip(4).Select(a => string.Join(",", a.Split(',').Select(x => x == "me" ? GameGlobal.LocalPlayer.SessionID : x))).ToArray();
                    ok = PhotonPeers.Rpc(w[2], w[3], Convert(method.GetParameters(), args));
                    break;
                case "leave": ok = PhotonPeers.Leave(w[2]); break;
                default: return "unknown peer command: " + w[1];
            }
            return ok ? "" : "peer " + w[1] + " refused";
        }

        static string Net(string[] w)
        {
            if (w[1] == "drop") PhotonPeers.Drop((DisconnectCause)Enum.Parse(typeof(DisconnectCause), w[2], true));
            else if (w[1] == "rejoin") PhotonPeers.Reachable = w[2] == "on";
            else return "unknown net command: " + w[1];
            return "";
        }
    }
}
