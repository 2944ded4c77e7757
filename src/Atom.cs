/*
 * Holds atoms carrying a vertex count, intention text and creation time, with a static thread-safe
 * bag for collecting them.
 */
using System;
using System.Collections.Concurrent;

namespace Tweener
{
    public static class Atoms
    {
        public static ConcurrentBag<Atom> atoms = new ConcurrentBag<Atom>();
    }

    public class Atom
    {
        public int nverts;
        public string intention; 
        public long time;
        public Atom(int nverts, string intention) { 
            this.nverts = nverts;
            this.intention = intention;
            DateTime utc = DateTime.UtcNow;
            // Whole seconds since the Unix epoch, so atoms made within the same second share one
            // value.
            time = new DateTimeOffset(utc).ToUnixTimeSeconds();
}
    }
}
