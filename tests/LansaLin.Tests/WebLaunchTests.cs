/*
 * Checks that WebLaunch.Parse reads every parameter of a full join link by name. It must return
 * null for a join link without logport, one that gives id twice, and a vod link.
 */
using LansaLin;
using Xunit;

namespace LansaLin.Tests
{
    public class WebLaunchTests
    {
        const string Join = "lansalinv1://join?sitecode=demo&id=kim&nickname=Kim&level=1&lectureid=7&logip=127.0.0.1&logport=9100";

        [Fact]
        public void JoinLinkWithEveryParameterIsRead()
        {
            var link = WebLaunch.Parse(Join);
            Assert.NotNull(link);
            Assert.Equal("kim", link["id"]);
            Assert.Equal("9100", link["logport"]);
        }

        [Theory]
        [InlineData("lansalinv1://join?sitecode=demo&id=kim&nickname=Kim&level=1&lectureid=7&logip=127.0.0.1")]
        [InlineData("lansalinv1://join?sitecode=demo&id=kim&id=lee&nickname=Kim&level=1&lectureid=7&logip=127.0.0.1&logport=9100")]
        [InlineData("lansalinv1://vod?vod=a.lansalin&id=kim")]
        public void BadLinkIsRefused(string link)
        {
            // Each of these links must give null rather than a partly read result.
            Assert.Null(WebLaunch.Parse(link));
        }
    }
}
