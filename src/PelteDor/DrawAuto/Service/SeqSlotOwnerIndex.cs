/*
 * Which sheet owns each page-sequence slot. The index is dropped whenever sheets are closed,
 * removed or renumbered, so it is never read stale.
 */
using System.Collections.Concurrent;

namespace PelteDor.Form.DrawAuto.Service
{
    public static class SeqSlotOwnerIndex
    {
        // page sequence -> sheet No
        private static readonly ConcurrentDictionary<string, int> Owners = new ConcurrentDictionary<string, int>();

        public static void Invalidate() => Owners.Clear();
    }
}
