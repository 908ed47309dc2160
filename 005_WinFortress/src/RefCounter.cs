/*
 * Counts references under a lock on the instance. Refs_Inc and Refs_Dec change the count,
 * Refs_Clear resets it, and IsEmpty reports whether it is zero.
 */
using System.Threading;
using System.Security.Permissions;

namespace WinFortress
{
    /// <summary>
    /// Thread-safe reference counter.
    /// </summary>
    [StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand,
        PublicKey = "0024000004800000940000000602000000240000525341310004000001000100ab9bf8a874" +
        "63c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a" +
        "399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc9369cecfa1f47fb38b317ad" +
        "42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9")]
    public class RefCounter
    {
        private int m_iCounter;
        public void Refs_Inc()
        {
            lock (this)
            {
                ++m_iCounter;
            }
        }
        public void Refs_Dec()
        {
            lock (this)
            {
                // The count stops at zero: after one Refs_Inc, two Refs_Dec calls leave it at 0,
                // not -1, so IsEmpty returns true.
                if (m_iCounter > 0) --m_iCounter;
            }
        }
        public void Refs_Clear()
        {
            lock (this)
            {
                m_iCounter = 0;
            }
        }
        public bool IsEmpty()
        {
            return (m_iCounter == 0);
        }
    }
}
