/*
 * Harness shared by all tests. ResetGame clears the game's static state and captures Console
 * output into a fresh log. Boot starts the config server, resets state and starts the example
 * through Host. Do feeds command lines to Host.Execute and returns their output. These statics are
 * shared, so test parallelization is turned off for the assembly.
 */
using System;
using System.IO;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Boots the example's scenes with fresh engine and game state, and runs commands.</summary>
    public static class Play
    {
        static ConfigServer.ConfigServer server;
        /// <summary>
        /// Read once, from the test output folder, when the class first initializes.
        /// </summary>
        public static readonly string ServerEntry = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerEntry.txt"));
        static StringWriter log;

        /// <summary>
        /// Starts or stops the config server only when its state changes, so repeated calls are
        /// harmless.
        /// </summary>
        public static void ServerUp(bool up)
        {
            if (up && server == null) server = new ConfigServer.ConfigServer(ServerEntry);
            if (!up && server != null) { server.Dispose(); server = null; }
        }

        public static void ResetGame(string prefsFile = null)
        {
            // Clears static configuration and the cached local player, then sets the defaults
            // (simple mode, two players, play with AI) that each test starts from.
            ServerConfItem.Conf = null;
            typeof(GameGlobal).GetField("LocalPlayerInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            GameGlobal.IsSimple = true;
            GameGlobal.PlayerCount = 2;
            GameGlobal.PlayWithAI = true;
            // A new writer per reset, so Log holds only the current test's Console output.
            log = new StringWriter();
            Console.SetOut(log);
            EngineHost.Reset(prefsFile);
        }

        /// <summary>Fresh state with one empty scene loaded, for scripts put together by a test.</summary>
        public static void EmptyScene()
        {
            ResetGame();
            // Registers an empty scene builder, so the loaded scene holds only what the test
            // creates.
            EngineHost.SceneBuilders["Empty"] = () => { };
            EngineHost.LoadFirstScene("Empty");
        }

        /// <summary>Starts the game as the example does, and waits for the title.</summary>
        public static void Boot(string prefsFile = null, bool serverUp = true)
        {
            ServerUp(serverUp);
            ResetGame(prefsFile);
            Host.Boot(prefsFile);
            // Runs one second so the title page is up before the test acts.
            Host.Wait(1);
        }

        public static string Log { get { return log.ToString(); } }

        public static string Do(params string[] lines)
        {
            string output = "";
            // Each line runs in order, and their outputs are joined into one string.
            foreach (var line in lines) output += Host.Execute(line);
            return output;
        }

        public static T Field<T>(object target, string name)
        {
            // Walks up the base types, because a DeclaredOnly lookup does not find fields declared
            // on a base class. It throws MissingFieldException when no type declares the name, as
            // with an auto-property backing field named like "<GameData>k__BackingField".
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(name);
        }

        public static GameObject Find(string path) { return GameObject.Find(path); }

        public static string Text(string path) { return Host.Resolve(path).GetComponent<UnityEngine.UI.Text>().text; }

        /// <summary>
        /// GameObject.Find returns only active objects, so false means the object is inactive or
        /// missing.
        /// </summary>
        public static bool Active(string path) { return GameObject.Find(path) != null; }
    }
}
