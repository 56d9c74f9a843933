// The start: does the engine's part (see Host and Scenes) and reads typed commands, one a line.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            string prefs = args.SkipWhile(a => a != "--prefs").Skip(1).FirstOrDefault() ?? "playerprefs.json";
            ConfigServer.ConfigServer server = null;
            if (!args.Contains("--server-down"))
                server = new ConfigServer.ConfigServer(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerEntry.txt")));
            Host.Boot(prefs);
            Host.Wait(1);
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try
                {
                    var output = Host.Execute(line);
                    if (output.Length > 0) Console.WriteLine(output);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
            server?.Dispose();
            return 0;
        }
    }
}
