using System;
using System.Collections.Generic;

namespace FileManager.FileManagerRemote.Utils
{
    internal static class Utils
    {
        private static readonly Random random = new Random();
        private static readonly HashSet<ushort> given = new HashSet<ushort>();

        /// <summary>
        /// Random client or entry id. 0 never comes out (it means "none"), and no id comes out
        /// twice until all 65535 have been given.
        /// </summary>
        internal static ushort GenerateRand()
        {
            lock (given)
            {
                if (given.Count == ushort.MaxValue)
                    given.Clear();

                ushort id;
                do
                {
                    id = (ushort)random.Next(1, ushort.MaxValue + 1);
                } while (!given.Add(id));

                return id;
            }
        }
    }
}
