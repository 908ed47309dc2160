/*
 * Checks and loads a library and reads a data file, both taken from the folder the program started
 * in. IsDLLValid hashes sys012k.dll with MD5 and compares the 16-byte digest with a built-in
 * table. LoadDLL loads the same file into the process through kernel32's LoadLibrary. IsTrial
 * reads the first line of appdata.data. The class holds no state, and all its methods are static.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Windows.Forms;

namespace WinFortress {
    [StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand, PublicKey =
        "0024000004800000940000000602000000240000525341310004000001000100ab9bf8a87463"
        + "c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20"
        + "201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc93"
        + "69cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23"
        + "ed5e7d19c70d3b9"
    )]
    public sealed class sys012k {
        /// <summary>
        /// Both names start with a backslash because they are appended to Application.StartupPath,
        /// which has no trailing separator.
        /// </summary>
        private const string m_stDLLName = @"\sys012k.dll";
        private const string m_stAppdataName = @"\appdata.data";

        // ************************************************************************
        // LoadLibrary()
        // ************************************************************************
        [DllImport("Kernel32.dll")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        // ************************************************************************
        // Constructor
        // ************************************************************************
        public sys012k() {
        }

        // ************************************************************************
        // IsDLLValid()
        // ************************************************************************
        public static bool IsDLLValid() {
            // The expected digest, compared byte by byte with the file's hash.
            byte[] baValid = { 179, 132, 100, 56, 162, 94, 100, 110, 15, 240, 88, 213, 72, 158, 156, 233 };
            byte[] baREAL;

            // A missing file, or one that cannot be opened, counts as invalid.
            if (GetMD5(Application.StartupPath + m_stDLLName, out baREAL) == false) {
                return false;
            }

            // An MD5 digest is 16 bytes, the same as the table, so this check passes whenever
            // hashing succeeded.
            if (baREAL.Length != baValid.Length) {
                return false;
            }

            bool bResult = true;

            // Stops at the first differing byte; any difference makes the file invalid.
            for (int c = 0; c < baREAL.Length; c++) {
                if (baREAL[c] != baValid[c]) {
                    bResult = false;
                    break;
                }
            }

            if (bResult == false) {
                return false;
            }

            return true;
        }

        // ************************************************************************
        // GetMD5()
        // ************************************************************************
        private static bool GetMD5(string stFilename, out byte[] bytesMD5) {
            bytesMD5 = null;

            if (File.Exists(stFilename) == false) {
                return false;
            }

            FileStream fs = null;

            try {
                // FileShare.ReadWrite allows the file to be hashed even while another handle has
                // it open for writing.
                fs = new FileStream(stFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch { }

            if (fs == null) {
                return false;
            }

            MD5 m = MD5.Create();

            // ComputeHash reads the stream to its end and returns the 16-byte digest.
            bytesMD5 = m.ComputeHash(fs);

            return true;
        }

        // ************************************************************************
        // LoadDLL()
        // ************************************************************************
        public static IntPtr LoadDLL() {
            // Returns the module handle, or IntPtr.Zero if Windows cannot load the file. No hash
            // check is made here, so callers that need one must call IsDLLValid first.
            return LoadLibrary(Application.StartupPath + m_stDLLName);
        }

        // ************************************************************************
        // IsTrial()
        // ************************************************************************
        public static bool IsTrial() {
            // Only the first line is read; a missing file makes File.OpenText throw.
            StreamReader sr = File.OpenText(Application.StartupPath + m_stAppdataName);
            string stValue = sr.ReadLine();
            sr.Close();

            // Only the length of the line decides the result: 101 or more characters return true,
            // and 100 or fewer return false.
            if (stValue.Length > 100) {
                return true;
            }

            return false;
        }

    }
}
