/*
 * Holds the game's version string as a compile-time constant.
 */
namespace Pankapu
{
    public class VersionNumber
    {
        public const string Version = "2.0.7";
    }
}
