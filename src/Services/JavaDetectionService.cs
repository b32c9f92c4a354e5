using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace EliteClient.Launcher.Services;

public record JavaInfo(bool Found, string? Version);

public class JavaDetectionService
{
    /// <summary>
    /// JAVA_HOME's java is tried before the one on PATH. The version is the quoted text of the first
    /// line of "java -version", e.g. 17.0.15.
    /// </summary>
    public async Task<JavaInfo> DetectAsync()
    {
        var candidates = new List<string>();
        var javaHome = Environment.GetEnvironmentVariable("JAVA_HOME");
        if (!string.IsNullOrWhiteSpace(javaHome))
            candidates.Add(Path.Combine(javaHome, "bin", "java"));
        candidates.Add("java");

        foreach (var java in candidates)
        {
            try
            {
                // java prints its version to stderr.
                using var process = Process.Start(new ProcessStartInfo(java, "-version")
                {
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                })!;
                var firstLine = (await process.StandardError.ReadLineAsync()) ?? "";
                await process.WaitForExitAsync();
                var parts = firstLine.Split('"');
                return new JavaInfo(true, parts.Length >= 3 ? parts[1] : firstLine.Trim());
            }
            catch (Exception ex)
            {
                // A java that does not start is skipped.
                LogService.Log($"[JAVA] {java} not usable: {ex.Message}");
            }
        }

        return new JavaInfo(false, null);
    }
}
