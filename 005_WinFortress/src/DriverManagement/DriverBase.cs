using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace DriverManagement
{
    /// <summary>
    /// Base class for Load- and Unloadable vxd/sys device driver in C#.
    /// </summary>

    // Force callers of this .NET Assembly to have the following strongname.
    // 
    // Re-generate this the public key with SN.EXE command:
    //       SN -k DriverManagement.snk
    // Extract the public key from DriverManagement.snk file: 
    //       SN -p DriverManagement.snk DriverManagement.PublicKey
    // Display the public key from DriverManagement.PublicKey
    //       SN -tp DriverManagement.PublicKey
    [StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand,
        PublicKey = "0024000004800000940000000602000000240000525341310004000001000100ab9bf8a874" +
        "63c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e8b20201cb098a" +
        "399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546cc9369cecfa1f47fb38b317ad" +
        "42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0baaac23ed5e7d19c70d3b9")]
    public class DriverBase
    {
        // DriverBase data members
        private IntPtr m_hHandle = IntPtr.Zero;
        private IntPtr m_hDevice = IntPtr.Zero;
        private string m_stDrvName;
        private string m_stDrvPath;

        #region Construction / Destruction
        /// <summary>
        /// Build the base class for a device driver:
        /// </summary>
        public DriverBase(string stDrvName, string stDrvPath)
        {
            m_stDrvName = stDrvName;
            m_stDrvPath = stDrvPath;
        }

        /// <summary>
        /// Destroy the base class for a device driver:
        /// </summary>
        ~DriverBase()
        {
            // A finalizer that still holds an open device, or the service of a device that did not
            // open, removes the whole driver service, not only the handle.
            if (Device != IntPtr.Zero || m_hHandle != IntPtr.Zero)
                UnloadDeviceDriver();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the handle to the opened device:
        /// </summary>
        public IntPtr Device
        {
            get { return m_hDevice; }
            set { m_hDevice = value; }
        }
        #endregion

        #region Advapi32.dll API Interop
        /// <summary>
        /// These are the standard Win32 service-manager access, type, start and error constants
        /// passed to CreateService and OpenSCManager.
        /// </summary>
        private const int SERVICE_ALL_ACCESS = 0xF01FF;
        private const int SERVICE_KERNEL_DRIVER = 0x00000001;
        private const int SERVICE_DEMAND_START = 0x00000003;
        private const int SERVICE_ERROR_NORMAL = 0x00000001;

        //Service control codes: 
        private const int SERVICE_CONTROL_STOP = 0x00000001;

        private const int SC_MANAGER_ALL_ACCESS = 0xF003F;

        [DllImport("Advapi32.dll")]
        private static extern IntPtr CreateServiceA(
            IntPtr hSCManager,          //handle of service control manager database 
            string lpServiceName,       //address of name of service to start 
            string lpDisplayName,       //address of display name 
            uint dwDesiredAccess,       //type of access to service 
            uint dwServiceType,         //type of service 
            uint dwStartType,           //when to start service 
            uint dwErrorControl,        //severity if service fails to start 
            string lpBinaryPathName,    //address of name of binary file 
            string lpLoadOrderGroup,    //address of name of load ordering group 
            string lpdwTagId,           //address of variable to get tag identifier 
            string lpDependencies,      //address of array of dependency names 
            string lpServiceStartName,  //address of account name of service 
            string lpPassword           //address of password for service account 
            );

        [DllImport("Advapi32.dll")]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);

        [DllImport("Advapi32.dll")]
        private static extern IntPtr OpenServiceA(
            IntPtr hSCManager,      //handle of service control manager database 
            string lpServiceName,   //address of name of service to open
            uint dwDesiredAccess    //access to service
            );

        [DllImport("Advapi32.dll")]
        private static extern bool StartServiceA(
            IntPtr hService,            //handle of service 
            uint dwNumServiceArgs,      //number of arguments 
            IntPtr lpServiceArgVectors  //address of array of argument strings 
            );

        [DllImport("Advapi32.dll")]
        private static extern uint ControlService(
            IntPtr hService,                    //handle of service 
            uint dwControl,                     //control code 
            ref SERVICE_STATUS lpServiceStatus  //address of service status structure 
            );

        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_STATUS
        {
            public uint dwServiceType;
            public uint dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
        }

        [DllImport("Advapi32.dll")]
        private static extern uint QueryServiceStatus(
            IntPtr hService,                //handle to service
            ref SERVICE_STATUS lpServiceStatus //address of service status structure 
            );

        //SERVICE_STATUS.dwCurrentState values:
        private const int SERVICE_STOP_PENDING = 0x00000003;
        private const int SERVICE_STOPPED = 0x00000001;

        [DllImport("Advapi32.dll")]
        private static extern bool DeleteService(
            IntPtr hService     //handle of service 
            );

        [DllImport("Advapi32.dll")]
        private static extern IntPtr OpenSCManagerA(
            string lpMachineName,   //address of machine name
            string lpDatabaseName,  //address of database name
            uint dwDesiredAccess    //type of access
            );
        #endregion

        #region Kernel32.dll API Interop
        private const int ERROR_SERVICE_ALREADY_RUNNING = 0x420;
        private const int ERROR_SERVICE_DISABLED = 0x422;

        [DllImport("kernel32.dll")]
        private static extern uint GetLastError();

        [DllImport("kernel32.dll")]
        private static extern IntPtr CreateFileA(
            string lpFileName,      //pointer to name of the file
            uint dwDesiredAccess,   //access (read-write) mode
            uint dwShareMode,       //share mode
            IntPtr lpSecurityAttributes,    //pointer to security attributes
            uint dwCreationDisposition,     //how to create
            uint dwFlagsAndAttributes,      //file attributes
            IntPtr hTemplateFile            //handle to file with attributes to copy
            );

        private const uint OPEN_EXISTING = 3;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;  

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(
            IntPtr hObject  //handle to object to close
            );
        #endregion

        #region Structs
        [StructLayout(LayoutKind.Sequential)]
        private struct SECURITY_ATTRIBUTES
        {
            public uint nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }
        #endregion

        #region Local CONST values
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;

        #endregion

        /// <summary>
        /// Install the driver using native code.
        /// </summary>
        /// <param name="SchSCManager">Pointer to the manager to load the driver into.</param>
        /// <returns>True:  Conducted the load properly. 
        /// False: Was unable to Load the driver into memory.</returns>
        public bool InstallDriver(IntPtr SchSCManager)
        {
            // Registers the driver as a demand-start kernel service whose name and display name
            // are both the driver name. This fails, returning false, when a service of that name
            // already exists.
            IntPtr schService =
               CreateServiceA(
               SchSCManager,        //handle of service control manager database 
               m_stDrvName,         //address of name of service to start 
               m_stDrvName,         //address of display name 
               SERVICE_ALL_ACCESS,  //type of access to service 
               SERVICE_KERNEL_DRIVER,   //type of service 
               SERVICE_DEMAND_START,    //when to start service 
               SERVICE_ERROR_NORMAL,    //severity if service fails to start 
               m_stDrvPath,             //address of name of binary file 
               null,                    //address of name of load ordering group 
               null,                    //address of variable to get tag identifier 
               null,                    //address of array of dependency names 
               null,                    //address of account name of service 
               null                     //address of password for service account 
               );

            if (schService == IntPtr.Zero)
                return false;

            CloseServiceHandle(schService);

            return true;
        }

        /// <summary>
        /// Start the driver service.
        /// </summary>
        /// <returns>True:  The service was started or is already running or disabled. </returns>
        private bool StartDriver()
        {

            // StartDriver needs the service handle that OpenHandle sets.
            if (m_hHandle == IntPtr.Zero)
                return false;

            bool bRc = StartServiceA(
                m_hHandle,      //handle of service 
                0,              //number of arguments 
                IntPtr.Zero
                //address of array of argument strings 
                );

            // An already-running or disabled service also counts as success. GetLastError is read
            // even when StartServiceA succeeded, so a stale error code can also set the result.
            bRc |= (GetLastError() == ERROR_SERVICE_ALREADY_RUNNING);

            bRc |= (GetLastError() == ERROR_SERVICE_DISABLED);

            return bRc;

        }

        /// <summary>
        /// Open a handle to the Device Driver to enable and controll the load process.
        /// </summary>
        /// <param name="SchSCManager">Handle to the service control manager</param>
        /// <returns>True:  successfully opened a handle to the driver service. 
        /// False: Was unable to open the handle to the given DD Service.</returns>
        private bool OpenHandle(IntPtr SchSCManager)
        {
            // Any earlier service handle is closed first, so only one is ever held.
            if (m_hHandle != IntPtr.Zero)
                CloseServiceHandle(m_hHandle);

            m_hHandle = IntPtr.Zero;

            IntPtr SchService =
                OpenServiceA(SchSCManager, m_stDrvName, SERVICE_ALL_ACCESS);

            if (SchService == IntPtr.Zero)
                return false;

            m_hHandle = SchService;

            return true;
        }

        /// <summary>
        /// Obtained by calling the CreateFileA API to create a handle to the device driver.
        /// </summary>
        /// <returns>True:  Opened the device driver. 
        /// False: Was unable to obtain a handle to the Device Driver.</returns>
        private bool OpenDevice()
        {
            if (Device != IntPtr.Zero)
            {
                CloseHandle(Device);
                Device = IntPtr.Zero;
            }

            IntPtr hDevice = IntPtr.Zero;

            // Opens the device through the Win32 device namespace, as \\.\name.
            string stService = string.Format(@"\\.\{0}", m_stDrvName);

            hDevice = CreateFileA(
                stService,      //pointer to name of the file
                GENERIC_READ | GENERIC_WRITE,   //access (read-write) mode
                0,              //share mode
                IntPtr.Zero,    //pointer to security attributes
                OPEN_EXISTING,  //how to create
                FILE_ATTRIBUTE_NORMAL,  //file attributes
                IntPtr.Zero     //handle to file with attributes to copy
                );

            // CreateFile reports failure with INVALID_HANDLE_VALUE (-1), not zero.
            if (hDevice == ((IntPtr)(-1)))
                return false;

            Device = hDevice;
            return true;
        }

        /// <summary>
        /// Obtain a handle to the driver and stop the running services. 
        /// </summary>
        /// <returns>True:  Able to get handle to the driver and stop the process;  
        /// False: Was unable to obtain the handle to the process. </returns>
        private bool StopDriver()
        {
            if (m_hHandle == IntPtr.Zero)
                return false;

            SERVICE_STATUS ServiceStatus = new SERVICE_STATUS();

            // The result of ControlService is ignored, so StopDriver returns true whenever a
            // handle exists.
            ControlService(
                m_hHandle,              //handle to service 
                SERVICE_CONTROL_STOP,   //control code 
                ref ServiceStatus       //address of service status structure 
                );

            return true;
        }

        /// <summary>
        /// Unloads the Device Driver from memory, freeing all used resources. 
        /// Closes the DD Access Device.  Closes handles and removes services. 
        /// </summary>
        /// <returns>True:  Unloaded the driver from memory, 
        /// False: Was unable to unload the driver. </returns>
        public bool UnloadDeviceDriver()
        {
            // Order matters here: the device handle is closed before the service is stopped, and
            // the service is deleted before its handle is closed. The method always returns true.
            IntPtr schSCManager = OpenSCManagerA(null, null, SC_MANAGER_ALL_ACCESS);

            if (m_hHandle == IntPtr.Zero)
                OpenHandle(schSCManager);

            if (Device != IntPtr.Zero)
            {
                CloseHandle(Device);
                Device = IntPtr.Zero;
            }

            StopDriver();
            DeleteService(m_hHandle);
            CloseServiceHandle(m_hHandle);
            m_hHandle = IntPtr.Zero;

            if (schSCManager != IntPtr.Zero)
                CloseServiceHandle(schSCManager);

            return true;
        }

        /// <summary>
        /// Loads the given Device Driver to device memory and opens handles and services to be 
        /// operable by the application. 
        /// </summary>
        /// <returns>True:  Loaded the given Device Driver to memory, 
        /// False: Was unable to load the driver to the device. </returns>
        public bool LoadDeviceDriver()
        {
            // Unload if driver was half-previously loaded:
            UnloadDeviceDriver();

            IntPtr hSchSCManager = OpenSCManagerA(null, null, SC_MANAGER_ALL_ACCESS);
            if (hSchSCManager == IntPtr.Zero) return false;

            // Results from install, open and start are not checked; success is judged only by
            // whether a device handle was obtained.
            InstallDriver(hSchSCManager);
            OpenHandle(hSchSCManager);

            StartDriver();
            OpenDevice();

            CloseServiceHandle(hSchSCManager);

            return m_hDevice != IntPtr.Zero;
        }
    }
}
