/*
 * Keeps a cancellation token per thread so code on that thread can poll it without passing it
 * along.
 */
using System;
using System.Threading;

namespace Tweener
{
    public static class Cancel
    {
        /// <summary>
        /// Each thread's copy starts as default, which never reports cancellation.
        /// </summary>
        [ThreadStatic] static CancellationToken _t;
        public static void SetToken(CancellationToken token) => _t = token;
        public static void ClearToken() => _t = default;

        public static CancellationToken Token => _t;
        public static bool IsCancelled => _t.IsCancellationRequested;
    }
}
