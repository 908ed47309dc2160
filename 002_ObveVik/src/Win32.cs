using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObveVik
{
    /// <summary>
    /// The Windows declarations ThemeManager and OnlineSupport call: shell32's version record,
    /// uxtheme's RECT, shlwapi's URL escaping and the WinInet calls that post the mail form.
    /// </summary>
    public class Win32
    {
        [StructLayout( LayoutKind.Sequential )]
        public struct DLLVERSIONINFO
        {
            public int cbSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformID;
        }

        [StructLayout( LayoutKind.Sequential )]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport( "shlwapi.dll", EntryPoint = "UrlEscapeA", CharSet = CharSet.Ansi )]
        public static extern int UrlEscape( string pszURL, StringBuilder pszEscaped, ref int pcchEscaped, uint dwFlags );

        [DllImport( "wininet.dll", EntryPoint = "InternetOpenA", CharSet = CharSet.Ansi, SetLastError = true )]
        public static extern IntPtr InternetOpen( string lpszAgent, int dwAccessType, string lpszProxyName, string lpszProxyBypass, int dwFlags );

        [DllImport( "wininet.dll", EntryPoint = "InternetConnectA", CharSet = CharSet.Ansi, SetLastError = true )]
        public static extern IntPtr InternetConnect( IntPtr hInternet, string lpszServerName, ushort nServerPort, string lpszUserName, string lpszPassword, int dwService, uint dwFlags, IntPtr dwContext );

        [DllImport( "wininet.dll", EntryPoint = "HttpOpenRequestA", CharSet = CharSet.Ansi, SetLastError = true )]
        public static extern IntPtr HttpOpenRequest( IntPtr hConnect, string lpszVerb, string lpszObjectName, string lpszVersion, string lpszReferer, ref StringBuilder lplpszAcceptTypes, uint dwFlags, IntPtr dwContext );

        [DllImport( "wininet.dll", EntryPoint = "HttpSendRequestA", CharSet = CharSet.Ansi, SetLastError = true )]
        public static extern bool HttpSendRequest( IntPtr hRequest, string lpszHeaders, int dwHeadersLength, string lpOptional, int dwOptionalLength );

        [DllImport( "wininet.dll", SetLastError = true )]
        public static extern bool InternetCloseHandle( IntPtr hInternet );
    }
}
