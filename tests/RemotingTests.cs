/*
 * Makes sure the remoting server is running, calls userPickAccount through a client proxy, and
 * checks that the server raises accountSelected with the same text and that its port is at least
 * RemotingClass.startingPort.
 */
using ElvaLio;
using Xunit;

public class RemotingTests
{
    [Fact]
    public void AClientCallReachesTheRegisteredServer()
    {
        Remoting.EnsureLorreLix();
        string picked = null;
        lorreLixRemotable.AccountsSelectedDelegate handler = delegate(string account) { picked = account; };
        lorreLixRemotable.accountSelected += handler;
        try
        {
            lorreLixRemotable.Client_userPickAccount().userPickAccount("ann@example.com");
        }
        finally
        {
            // The handler is detached even when the call fails, so no later test sees it.
            lorreLixRemotable.accountSelected -= handler;
        }

        Assert.Equal("ann@example.com", picked);
        Assert.True(int.Parse(Remoting.LorreLixPort) >= RemotingClass.startingPort);
    }
}
