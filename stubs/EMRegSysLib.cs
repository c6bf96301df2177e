// Stand-in for the EMRegSysLib registration and licence library and its server. It always
// refuses: the program is never registered, and there is no notifier or shop address.
using System;

namespace EMRegSysLib
{
    public class CEMRegSys : IDisposable
    {
        public CEMRegSys(int iMaxDemoDays, int iMaxTrialDays)
        {
        }

        public bool IsRegistered()
        {
            return false;
        }

        public string GetNotifierUrl(int iType)
        {
            return null;
        }

        public string GetShopUrl()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
