using System;
using System.IO;
using Xunit;

namespace Valdero.Tests
{
    public class UtilTests
    {
        [Fact]
        public void SerializeRoundTrip()
        {
            byte[] data = IOUtil.Serialize(new System.Collections.Generic.List<string> { "a", "b" });
            var back = (System.Collections.Generic.List<string>)IOUtil.Deserialize(data);
            Assert.Equal(new[] { "a", "b" }, back);
        }
    }
}
