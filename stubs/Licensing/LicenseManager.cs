/*
 * Stand-in for the licensing module, which is not part of this code. It never finds a licence:
 * IsLicensed() is always false and the POS limit is 0, so the server's own licence branch stays
 * in force and there is no key, file or setting that changes the answer.
 */
using System;

namespace Brarovo.Card.Licensing
{
    public class LicenseManager
    {
        private readonly Func<int> activeServersCounter;

        /// <param name="activeServersCounter">counts the registered servers that are enabled and not deleted</param>
        public LicenseManager(Func<int> activeServersCounter)
        {
            this.activeServersCounter = activeServersCounter;
        }

        public bool IsLicensed()
        {
            return false;
        }

        public int GetPosLimit()
        {
            return 0;
        }

        public int GetActiveServersNum()
        {
            return activeServersCounter();
        }
    }
}
