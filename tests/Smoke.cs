using Xunit;

namespace Enterprise.Tests
{
    public class Smoke
    {
        [Fact]
        public void Runs() { Assert.True(true); }
    }
}
