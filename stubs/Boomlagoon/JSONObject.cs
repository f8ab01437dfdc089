// Stand-in for Boomlagoon.JSON (JSON reader/writer): src only imports the namespace and parses nothing, so it holds just the namespace's main class.
namespace Boomlagoon.JSON
{
	public class JSONObject
	{
	}
}
