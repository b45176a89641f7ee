using Xunit;

public class ModuleTests
{
    [Fact]
    public void StartRanOnLoad()
    {
        Assert.Equal(1, Module1.initialized);
    }
}
