// Stand-in for the AssetBundles utility of Unity's asset-bundle tools.
namespace AssetBundles
{
	public class Utility
	{
		// The stand-in player is an Android phone.
		public static string GetPlatformName ()
		{
			return "Android";
		}
	}
}
