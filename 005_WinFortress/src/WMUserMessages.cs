/*
 * Defines custom window message numbers that the program's forms share. A link demand means only
 * callers signed with the given strong-name public key can link to this class directly.
 */
using System.Security.Permissions;

namespace WinFortress
{
	/// <summary>
	/// define user windows message constants.
	/// </summary>
	[StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey="0024000004800000940000000602000000240000525341310004000001000100ab9bf8a8" + 
        "7463c713705a83eec8a6f6f5eeac2578ced901c02a5458ecfc79b2fe18043caebb55ac9a722e" +
        "8b20201cb098a399cd09037e939620dd058e0ccfee106dce1f616a9f3d7cbfb8f171495ac546" +
        "cc9369cecfa1f47fb38b317ad42ad821aa7a086e1b9199cf4d26950c5612a7f1bcd36102c0ba" +
        "aac23ed5e7d19c70d3b9")]

	public class WMUserMessages
	{
		/// <summary>
		/// WM_USER is the start of the Windows range for private messages, so WM_SKINS_UPDATED is
		/// 0x0401.
		/// </summary>
		private const int WM_USER					= 0x0400;
		public const int WM_SKINS_UPDATED			= WM_USER + 1;


		public WMUserMessages() {}
	}
} 
