using DRAVATIA;
using Xunit;

namespace InstallerTests
{
    public class ENVStringUtilTests
    {
        [Theory]
        [InlineData(@"C:\A;C:\B", @"c:\a", 0)]
        [InlineData(@"C:\A;C:\B;", @"C:\B;", 5)]
        [InlineData(@"C:\AB;X\C:\A", @"C:\A", -1)]
        [InlineData("", @"C:\A", -1)]
        public void FindsWholeEntriesOnly(string strPath, string strPart, int nOffset)
        {
            Assert.Equal(nOffset, ENVStringUtil.GetContainPathOffset(strPath, strPart));
            Assert.Equal(nOffset >= 0, ENVStringUtil.IsContainPath(strPath, strPart));
        }

        [Fact]
        public void AddPathAppendsOnlyAMissingEntry()
        {
            string strOut;
            Assert.True(ENVStringUtil.AddPath(out strOut, @"C:\A", @"C:\B"));
            Assert.Equal(@"C:\A;C:\B;", strOut);
            Assert.True(ENVStringUtil.AddPath(out strOut, "", @"C:\B"));
            Assert.Equal(@"C:\B;", strOut);
            Assert.False(ENVStringUtil.AddPath(out strOut, @"C:\A;C:\B;", @"c:\b"));
            Assert.Equal(@"C:\A;C:\B;", strOut);
        }

        [Fact]
        public void RemovePathTakesOutOneWholeEntry()
        {
            string strOut;
            Assert.True(ENVStringUtil.RemovePath(out strOut, @"C:\A;C:\B;C:\C", @"c:\b;"));
            Assert.Equal(@"C:\A;C:\C;", strOut);
            Assert.False(ENVStringUtil.RemovePath(out strOut, @"C:\A;C:\BB", @"C:\B"));
            Assert.Equal(@"C:\A;C:\BB", strOut);
        }
    }
}
