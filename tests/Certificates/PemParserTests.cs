using System.Linq;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates.PemParser;
using Xunit;

namespace Ncm.Utilities.Tests.Certificates
{
    public class PemParserTests
    {
        [Fact]
        public void SplitsTwoBlocksIntoTypedBlocks()
        {
            string text = "-----BEGIN CERTIFICATE-----\nAAEC\n-----END CERTIFICATE-----\n"
                + "-----BEGIN PRIVATE KEY-----\nAwQF\n-----END PRIVATE KEY-----\n";

            var blocks = new PemParser().ParsePem(System.Text.Encoding.UTF8.GetBytes(text));

            Assert.Equal(new[] { "CERTIFICATE", "PRIVATE KEY" }, blocks.Select(b => b.Type));
            Assert.Equal("-----BEGIN PRIVATE KEY-----\nAwQF\n-----END PRIVATE KEY-----", blocks[1].Content.Trim());
        }
    }
}
