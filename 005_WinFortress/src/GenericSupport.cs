/*
 * Static helpers with no shared state: one stops a thread and clears the caller's reference to it,
 * and the other reports the running assembly's file version.
 */
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Reflection;
using Microsoft.Win32;
using System.Security.Permissions;


namespace WinFortress
{
     /// <summary>
     /// This link demand requires code calling into this class to be signed with the strong name
     /// matching this public key.
     /// </summary>
     [global::System.Security.Permissions.StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey = "0024000004800000940000000602000000240000525341310004000001000100ab9bf8a87463c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc9369cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9")]

    public class GenericSupport
    {


        public GenericSupport()
        {
        }

        /// <summary>
        /// The thread is passed by ref so the caller's variable ends up null on both paths, and
        /// true is returned only when a live thread was aborted.
        /// </summary>
        public static bool KillThread(ref Thread pthread)
        {
            if (pthread != null && pthread.IsAlive)
            {
                pthread.Abort();
                pthread = null;
                return true;
            }
            pthread = null;
            return false;

        }


        public static string GetFileVersion()
        {
            Assembly pAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            FileVersionInfo pFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(pAssembly.Location);
            return string.Format("{0}.{1}", pFileVersionInfo.FileMajorPart, pFileVersionInfo.FileMinorPart);
        }

    }
}
