/*
 * Shared string constants.
 */
namespace dorsaRio.Util
{
    public static class StringResources
    {
        /// <summary>The path of a project that has not been saved yet.</summary>
        public static readonly string ZeroPath = string.Empty;
    }
}
