using Xunit;

namespace Norlania.Tests
{
    public class StrUtilsTests
    {
        [Fact]
        public void Placeholder() { }
    }
}
