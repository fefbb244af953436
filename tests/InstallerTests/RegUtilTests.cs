using System;
using DRAVATIA;
using Xunit;

namespace InstallerTests
{
    public class RegUtilTests
    {
        private const string strKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVATIA";

        public RegUtilTests()
        {
            Machine.Reset();
        }

        [Fact]
        public void KeysAndValuesByFullKeyName()
        {
            Assert.False(RegUtil.IsExistKey(strKey));
            RegUtil.CreateKey(strKey + @"\Sub");
            Assert.True(RegUtil.IsExistKey(strKey));

            Assert.True(RegUtil.SetSZValue(strKey, "Name", "value"));
            Assert.Equal("value", RegUtil.GetSZValue(strKey, "Name"));
            Assert.True(RegUtil.SetIntValue(strKey, "Count", 3));
            Assert.Equal(3, RegUtil.GetIntValue(strKey, "Count", -1));
            Assert.Equal(-1, RegUtil.GetIntValue(strKey, "Missing", -1));
            Assert.True(RegUtil.DeleteValue(strKey, "Name"));
            Assert.Null(RegUtil.GetSZValue(strKey, "Name"));

            // only a key without subkeys can be deleted
            Assert.Throws<InvalidOperationException>(() => RegUtil.DeleteKey(strKey));
            Assert.True(RegUtil.DeleteKey(strKey + @"\Sub"));
            Assert.True(RegUtil.DeleteKey(strKey));
            Assert.False(RegUtil.IsExistKey(strKey));
        }

        [Fact]
        public void AnUnknownRootOrAMissingKeyChangesNothing()
        {
            Assert.False(RegUtil.SetSZValue(@"HKEY_NOWHERE\Key", "Name", "value"));
            Assert.Null(RegUtil.GetSZValue(@"HKEY_NOWHERE\Key", "Name"));
            Assert.False(RegUtil.IsExistKey(@"HKEY_NOWHERE\Key"));
            Assert.Equal(7, RegUtil.GetIntValue(strKey, "Count", 7));
            Assert.False(RegUtil.SetIntValue(strKey, "Count", 3));
            Assert.False(RegUtil.DeleteKey(strKey));
            Assert.False(RegUtil.IsExistKey(strKey));
        }
    }
}
