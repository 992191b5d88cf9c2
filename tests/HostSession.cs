using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartChest.Tests
{
    /// <summary>
    /// Runs the host (the README's start) in a fresh game folder with the given commands, as a
    /// player would type them, and returns what it printed. Each session loads the plugin anew.
    /// </summary>
    internal sealed class HostSession
    {
        public string Dir { get; } = Directory.CreateTempSubdirectory("smartchest").FullName;
        public string CatalogPath => Path.Combine(Dir, "BepInEx", "config", "SmartChest", "catalog.json");

        public string Run(string commands, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = Dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            foreach (string a in args) psi.ArgumentList.Add(a);
            using Process p = Process.Start(psi);
            p.StandardInput.Write(commands.Replace("; ", "\n") + "\n");
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.DoesNotContain("Error:", output);
            return output;
        }

        /// <summary>What the last `show` printed about one chest, or the player ("Player").</summary>
        public static string Line(string output, string start)
        {
            string[] lines = output.Split('\n');
            for (int i = lines.Length - 1; i >= 0; i--)
                if (lines[i].StartsWith(start)) return lines[i].TrimEnd();
            return "";
        }
    }
}
