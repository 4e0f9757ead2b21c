using Xunit;

public class ExpressionTests : EngineTest
{
    [Fact]
    public void EchoIsReplacedInPlace()
    {
        string result;
        Assert.True(ExpressionEvaluator.instance.Evaluate("Hi {{ECHO[x]}}!", out result));
        Assert.Equal("Hi x!", result);
    }
}
