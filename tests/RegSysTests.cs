/*
 * Checks that a RegSys built with 30 and 30 reports unregistered and null shop and upgrade URLs,
 * then disposes it.
 */
using Ralbevel.Common;
using Xunit;

namespace MakeMe3D.Tests
{
    public class RegSysTests
    {
        [Fact]
        public void RegistrationIsRefusedAndGivesNoPages()
        {
            using (RegSys regSys = new RegSys(30, 30))
            {
                Assert.False(regSys.IsRegistered);
                Assert.Null(regSys.ShopUrl);
                Assert.Null(regSys.UpgradeNotifierUrl);
            }
        }
    }
}
