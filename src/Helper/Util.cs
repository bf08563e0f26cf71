/*
 * Small general helpers: GenerateUniqueId gives a fresh identifier.
 */
using System;

namespace Form
{
    public static class Util
    {
        /// <summary>32 hex digits, new on every call.</summary>
        public static string GenerateUniqueId() => Guid.NewGuid().ToString("N");
    }
}
