/*
 * Holds the library's version as a constant, compiled into callers.
 */
namespace BetfairAPI.Constants
{
    public static class VersionConstant
    {
        public const string Version = "1.0";
    }
}
