/*
 * Holds static build identification and default host strings.
 */
namespace Explorer
{
	public static class Version
	{
        public static string version = "2015.10.21 (18:48:56 production 1457e54)";
        public static string defaultHost = "viewer.example";
        public static string suffixp = "";
	}
}
