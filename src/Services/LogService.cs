/*
 * Appends timestamped lines to a launcher log file in the user's application-data folder, and
 * writes a session header the first time Log is called. It also builds a crash-report text that
 * holds system info and the last lines of this log and of an agent log. Writes are serialized by
 * one lock, and all I/O errors are swallowed.
 */
using System;
using System.IO;
using System.Text;

namespace EliteClient.Launcher.Services;

public static class LogService
{
    private static readonly string LogDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "EliteClient");

    private static readonly string LogPath = Path.Combine(LogDir, "launcher-log.txt");
    private static bool _initialized;
    private static readonly object _lock = new();

    private static void Init()
    {
        if (_initialized) return;
        // The flag is set before the attempt, so if creating the folder or writing the header
        // fails, it is not retried; later writes simply fail silently too.
        _initialized = true;
        try
        {
            Directory.CreateDirectory(LogDir);
            File.AppendAllText(LogPath, $"{Environment.NewLine}=== Launcher started {DateTime.Now:yyyy-MM-dd HH:mm:ss} ==={Environment.NewLine}");
        }
        catch { }
    }

    public static void Log(string message)
    {
        lock (_lock)
        {
            // Init runs inside the lock, so with concurrent first calls the session header is
            // written once and always before the first line.
            Init();
            try
            {
                File.AppendAllText(LogPath, $"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}");
            }
            catch { /* best-effort */ }
        }
    }

    public static string GetLogPath() => LogPath;

    /// <summary>Builds a crash report of roughly the last N lines.</summary>
    public static string GetRecentLog(int lines = 200)
    {
        var sb = new StringBuilder();
        sb.Append("=== Elite Client Crash Report ").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).AppendLine(" ===");
        sb.Append("OS: ").AppendLine(Environment.OSVersion.ToString());
        sb.Append("CLR: ").AppendLine(Environment.Version.ToString());
        sb.AppendLine();

        AppendTail(sb, LogPath, "Launcher", lines);

        // Agent log
        var agentLog = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            ".minecraft", "EliteClient", "agent-log.txt");
        AppendTail(sb, agentLog, "Agent", lines);

        return sb.ToString();
    }

    private static void AppendTail(StringBuilder sb, string path, string label, int lines)
    {
        sb.Append("--- ").Append(label).Append(" (").Append(path).AppendLine(") ---");
        try
        {
            if (!File.Exists(path)) { sb.AppendLine("(not found)"); sb.AppendLine(); return; }
            var all = File.ReadAllLines(path);
            // Keeps only the last lines entries. For example, a 500-line file with lines = 200
            // gives start = 300, while a 50-line file gives start = 0.
            int start = Math.Max(0, all.Length - lines);
            for (int i = start; i < all.Length; i++) sb.AppendLine(all[i]);
        }
        catch (Exception ex) { sb.Append("(read failed: ").Append(ex.Message).AppendLine(")"); }
        sb.AppendLine();
    }
}
