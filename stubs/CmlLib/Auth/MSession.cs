// Stand-in for CmlLib's game session (no registry here serves CmlLib): the signed-in player.
namespace CmlLib.Core.Auth;

public class MSession
{
    public string? Username { get; set; }
    public string? UUID { get; set; }
    public string? AccessToken { get; set; }
}
