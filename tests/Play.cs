// Drives the start program as a player does: typed commands in, the printed screen out.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

public static class Play
{
    /// <summary>Starts the game with its own saved options file, types the commands and returns all it printed.</summary>
    public static string Run(string prefsFile, params string[] commands) => Run(prefsFile, (null, null), commands);

    /// <summary>The same, with one more environment setting for the game.</summary>
    public static string Run(string prefsFile, (string name, string value) setting, params string[] commands)
    {
        string host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{host}\"")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        start.Environment["KINECTRIS_PLAYERPREFS"] = prefsFile ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");
        start.Environment["KINECTRIS_SEED"] = "7";
        if (setting.name != null) start.Environment[setting.name] = setting.value;
        using Process process = Process.Start(start);
        var errors = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        foreach (string command in commands.Append("quit")) process.StandardInput.WriteLine(command);
        process.StandardInput.Close();
        if (!process.WaitForExit(180_000)) { process.Kill(true); throw new TimeoutException("The game did not close: " + output.Result); }
        return output.Result + "\n[stderr]\n" + errors.Result;
    }

    /// <summary>The screen printed after the last command.</summary>
    public static string LastScreen(string output)
    {
        string stdout = output.Substring(0, output.IndexOf("\n[stderr]", StringComparison.Ordinal));
        if (stdout.Contains("\n> quit\n")) stdout = stdout.Substring(0, stdout.LastIndexOf("\n> quit\n", StringComparison.Ordinal));
        int last = stdout.LastIndexOf("\n> ", StringComparison.Ordinal);
        return last < 0 ? stdout : stdout.Substring(last);
    }

    /// <summary>The screen printed right after the n-th (from 1) occurrence of the command.</summary>
    public static string After(string output, string command, int n = 1)
    {
        int start = -1;
        for (int i = 0; i < n; i++) start = output.IndexOf("\n> " + command + "\n", start + 1, StringComparison.Ordinal);
        int end = output.IndexOf("\n> ", start + 3, StringComparison.Ordinal);
        return output.Substring(start, (end < 0 ? output.Length : end) - start);
    }

    /// <summary>The board's rows, top first.</summary>
    public static string[] Rows(string screen) =>
        screen.Substring(screen.IndexOf("[board]", StringComparison.Ordinal)).Split('\n').Skip(1).Select(r => r.Trim()).Where(r => r != "").ToArray();
}
