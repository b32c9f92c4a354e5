// Stand-in for CmlLib's stored Microsoft account: here it only carries the session it signed in with.
using CmlLib.Core.Auth;

namespace CmlLib.Core.Auth.Microsoft.Sessions;

public class JEGameAccount
{
    public JEGameAccount(MSession session) => Session = session;

    public MSession Session { get; }
}
