/*
 * Compile-time constants for the build: a ribbon tab caption, version numbers and boolean switches
 * that turn product features on or off.
 */
namespace Solveria
{
	/// <summary>SolveRia Build Config</summary>
	public class CompileConfig
	{
		public const string BT_TAB = "SolveRia Tools";

		public const string BRAND_GUID = "";

		//Verze
		public const int VersionMajor = 2;
		public const int VersionMinor = 2;
		public const int VersionBuild = 2666;

		public const string BuildDate = "21.12.2020";

		/// <summary>
		/// Being const, these flags are compiled into any code that reads them, so changing one
		/// needs a rebuild of that code too.
		/// </summary>
		public const bool HasMaterial = true;
		public const bool HasSandwiches = true;
		public const bool HasObjects = true;
		
		public const bool HasPalette = true;
		public const bool HasDetail = true;
		public const bool HasReport = false;
		public const bool HasDataVerification = false;
		public const bool HasCadastre = true;
		public const bool HasWindload = false;
		
	}
}
