using Xunit;

public class SessionTests
{
    [Fact]
    public void SessionStringIsParsed()
    {
        var info = new SessionInfoDisplay("GuidelineId=3939|_|ClientBaseUrl=http://127.0.0.1:5080/|_|instanceName=local|_|apiVersion=v5|_|apiUrl=http://127.0.0.1:5080/api|_|token=abc");
        Assert.Equal("3939", info.ElementId);
        Assert.True(info.GuidelineContext);
        Assert.Equal("local", info.InstanceName);
        Assert.True(info.IsV5);
        Assert.Equal("abc", info.StartupAuthKeyContent);
    }
}
