/*
 * Checks ErrorResponse.FromJson on a server body that is a JSON array of text and ID, and on a
 * body that is not JSON.
 */
using Multiwell.License;
using Xunit;

namespace Multiwell.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void ErrorResponseReadsTextAndIdOfServerBody()
        {
            var error = ErrorResponse.FromJson("Forbidden", "[\"Unknown key\",\"E17\"]");
            Assert.Equal("Unknown key", error.ErrorMessage);
            Assert.Equal("E17", error.ErrorID);
            Assert.Contains("Forbidden", error.Message);
        }

        [Fact]
        public void ErrorResponseOfMalformedBodyHasNoText()
        {
            // An HTML body leaves both fields null and does not throw.
            var error = ErrorResponse.FromJson("Bad Gateway", "<html>");
            Assert.Null(error.ErrorMessage);
            Assert.Null(error.ErrorID);
        }
    }
}
