/*
 * Each RegSys property calls into the wrapped CEMRegSys every time it is read, and nothing is
 * cached. Window1 creates one with the demo and trial day limits, reads a single value and
 * disposes it in a using block. Dispose passes straight through to the wrapped object.
 */
namespace Ralbevel.Common
{
    using EMRegSysLib;
    using System;

    /// <summary>
    /// The program's wrapper over the registration library: every answer is asked of it.
    /// </summary>
    internal class RegSys : IDisposable
    {
        /// <summary>
        /// Members are cast to int for GetNotifierUrl. Their order gives SERVICE 0, UPGRADE 1 and
        /// PLUGIN 2, so reordering them changes which URL is asked for.
        /// </summary>
        public enum NotifierType
        {
            SERVICE,
            UPGRADE,
            PLUGIN
        }

        private CEMRegSys regSys;

        public RegSys(int maxDemoDays, int maxTrialDays)
        {
            this.regSys = new CEMRegSys(maxDemoDays, maxTrialDays);
        }

        public bool IsRegistered
        {
            get { return this.regSys.IsRegistered(); }
        }

        public string ServiceNotifierUrl
        {
            get { return this.regSys.GetNotifierUrl((int) NotifierType.SERVICE); }
        }

        public string UpgradeNotifierUrl
        {
            get { return this.regSys.GetNotifierUrl((int) NotifierType.UPGRADE); }
        }

        public string PluginNotifierUrl
        {
            get { return this.regSys.GetNotifierUrl((int) NotifierType.PLUGIN); }
        }

        public string ShopUrl
        {
            get { return this.regSys.GetShopUrl(); }
        }

        public void Dispose()
        {
            this.regSys.Dispose();
        }
    }
}
