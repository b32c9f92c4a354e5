// Stand-in for CmlLib's game launcher; the game's download servers are not rebuilt. Installing copies a
// missing version from the stand-in game (stubs/minecraft) beside this assembly; building reads the
// version's JSON and makes the java command line that the real launcher would start.
using System.Diagnostics;
using System.Text.Json.Nodes;
using CmlLib.Core.Auth;

namespace CmlLib.Core;

public class MinecraftPath
{
    public MinecraftPath(string basePath) => BasePath = basePath;

    public string BasePath { get; }
}

public class MLaunchOption
{
    public required MSession Session { get; init; }
    public int MaximumRamMb { get; init; }
}

public class MinecraftLauncher
{
    private static readonly string StandInVersions = Path.Combine(AppContext.BaseDirectory, "versions");
    private readonly MinecraftPath _path;

    public MinecraftLauncher(MinecraftPath path) => _path = path;

    public async Task<Process> InstallAndBuildProcessAsync(string version, MLaunchOption option)
    {
        var json = await InstallAsync(version);
        var parent = json["inheritsFrom"]?.GetValue<string>();
        if (parent is not null)
            await InstallAsync(parent);

        // A version that inherits runs on its parent's jar.
        var jarVersion = parent ?? version;
        var values = new Dictionary<string, string?>
        {
            ["${auth_player_name}"] = option.Session.Username,
            ["${auth_uuid}"] = option.Session.UUID,
            ["${auth_access_token}"] = option.Session.AccessToken,
            ["${version_name}"] = version,
            ["${game_directory}"] = _path.BasePath,
        };

        var start = new ProcessStartInfo("java") { WorkingDirectory = _path.BasePath, UseShellExecute = false };
        start.ArgumentList.Add($"-Xmx{option.MaximumRamMb}m");
        start.ArgumentList.Add("-cp");
        start.ArgumentList.Add(Path.Combine(_path.BasePath, "versions", jarVersion, jarVersion + ".jar"));
        start.ArgumentList.Add(json["mainClass"]!.GetValue<string>());
        // Split before filling in, so a value with spaces stays one argument.
        foreach (var arg in json["minecraftArguments"]!.GetValue<string>().Split(' ', StringSplitOptions.RemoveEmptyEntries))
            start.ArgumentList.Add(values.TryGetValue(arg, out var value) ? value ?? "" : arg);

        return new Process { StartInfo = start };
    }

    private async Task<JsonNode> InstallAsync(string version)
    {
        var folder = Path.Combine(_path.BasePath, "versions", version);
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(StandInVersions, version)))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        return JsonNode.Parse(await File.ReadAllTextAsync(Path.Combine(folder, version + ".json")))!;
    }
}
