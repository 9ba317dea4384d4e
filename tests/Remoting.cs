using ElvaLio;
using Ralvavan.Config;

/// <summary>
/// Test helper: registers the remoting endpoints once for the whole test run, as lorreLix does at its
/// start.
/// </summary>
public static class Remoting
{
    public static string LorreLixPort;

    public static void EnsureLorreLix()
    {
        if (LorreLixPort == null)
        {
            lorreLixRemotable.Server_Register();
            LorreLixPort = Registry2.GetValue(@"Software\Ralvavan\PCSecretary\RemotingPorts", "lorreLixRemotingPort");
        }
    }
}
