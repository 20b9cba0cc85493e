using System;
using System.Diagnostics;
using System.IO;

namespace StageDebrief.Tests
{
    /// <summary>
    /// Runs the built example, in its own process and its own working folder, on a session text
    /// that follows the shared content below, and returns what it printed.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>The game's content; totalDeaths and the elite and minion kill stats are left out.</summary>
        private const string Content = @"
stats totalKills totalDamageDealt totalGoldCollected totalDamageTaken
item Syringe Tier1 Soldier's Syringe
item Ukulele Tier2 Ukulele
item Marker hidden Stage Marker
equipment Missile Missile Launcher
scene plains Stage Distant Roost | Ground Zero
scene forest Stage Siphoned Forest
scene bazaar Intermission Bazaar
difficulty Monsoon
player Ana Commando
remote Bo Huntress
";

        private readonly string folder = Directory.CreateTempSubdirectory("stagedebrief-").FullName;

        private string ConfigPath => Path.Combine(folder, "BepInEx", "config", "com.stagedebrief.stagedebrief.cfg");

        /// <summary>The plug-in's config file in this host's working folder.</summary>
        public string Config
        {
            get => File.ReadAllText(ConfigPath);
            set
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                File.WriteAllText(ConfigPath, value);
            }
        }

        public string Run(string session)
        {
            File.WriteAllText(Path.Combine(folder, "session.txt"), Content + session);
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            start.ArgumentList.Add("session.txt");
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        /// <summary>What each `screen` verb printed, in order.</summary>
        public static string[] Screens(string output)
        {
            string[] parts = output.Split("[Screen]\n");
            return parts[1..];
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }
}
