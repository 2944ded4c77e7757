using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace Tweener
{
    /// <summary>
    /// Static field initialisers run in textual order, so sh must stay above mq; mq reads Pro
    /// through sh while the type is initialised.
    /// </summary>
    public static class TweenerG
    {
        private static readonly SolverHandle sh = new SolverHandle(new System.Collections.Generic.List<string>(), null);

        /// <summary>
        /// Null only when sh is null; otherwise the value comes straight from the handle on every
        /// read.
        /// </summary>
        public static bool? Expired
        {
            get => sh?.Expired;
        }

        private static ulong CalculateHash(string read)
        {
            ulong hashedValue = 3074457345618258791ul;
            for (int i = 0; i < read.Length; i++)
            {
                hashedValue += (ulong)read[i];
                hashedValue *= 3074457345618258799ul;
            }
            return hashedValue;
        }

        public static bool mi()
        {
            return false;
        }

        public static bool? Pro
        {
            get => sh?.Pro;
        }

        /// <summary>
        /// Curve limit by licence tier and host: gh true gives 50 (Pro) or 5, false gives 80 (Pro)
        /// or 10. Pro.Value throws if Pro is null.
        /// </summary>
        public static int Maxncurves(bool gh)
        {
            if (gh)
            {
                if (Pro.Value)
                {
                    return 50;
                }
                else return 5;
            }

            else 
            {
                if (Pro.Value)
                {
                    return 80;
                }
                else return 10;
            }
        }

        /// <summary>
        /// Read once at type initialisation, so quadCount keeps using the tier seen at first use
        /// even if Pro changes later in the process.
        /// </summary>
        private static readonly int mq = Maxqual;

        public static int Maxqual { get {
                if(Pro.Value)
                {
                    return 14;
                }
                else return 9;
        }
        }

        /// <summary>
        /// Each read calls sh.li() again; cache the tuple locally if it is needed more than once.
        /// </summary>
        public static Tuple<int, string, DateTime, DateTime> Li { get => sh?.li(); }

        public static void doli()
        {

            // The returned tuple is discarded; only the call itself matters here.
            sh?.li();
        }

        /// <summary>
        /// Maps a quality level to a quad budget. Levels above mq are capped, and levels outside
        /// 0..14 (such as negatives) take the default. For example, qual 9 gives 100000 * 2 =
        /// 200000, and with gh that becomes 200000 / 15 = 13333 after integer division.
        /// </summary>
        public static int quadCount(int qual, bool gh)
        {
            if (qual > mq)
            {
                qual = mq;
            }
            // Overwritten by every switch branch, so this starting value is never returned.
            int q = 3000;
            switch (qual)
            {
                case 0: q = 500; break;
                case 1: q = 1000; break;
                case 2: q = 5000; break;
                case 3: q = 7000; break;
                case 4: q = 10000; break;
                case 5: q = 20000; break;
                case 6: q = 30000; break;
                case 7: q = 40000; break;
                case 8: q = 50000; break;
                case 9: q = 100000; break;
                case 10: q = 200000; break;
                case 11: q = 350000; break;
                case 12: q = 500000; break;
                case 13: q = 650000; break;
                case 14: q = 1599999; break;
                default: q = 7000; break;
            }



            q = q * 2;
            if (gh)
            {
                q = q / 15;
            }
            return q;

        }

        /// <summary>
        /// The empty entry also matches a resource whose name carries no extension.
        /// </summary>
        static readonly string[] SupportedExtensions = { ".png", ".PNG", ".jpg", ".jpeg", ".bmp", ".BMP", "" };
        private static readonly string resourcePrefix = "Tweener.";
        private static string FindTextureResourceName(string baseResourceName) 
        {
            var asm = typeof(TweenerG).Assembly;
            // Search for the baseResourceName followed by any supported extension
            foreach (string resourceName in asm.GetManifestResourceNames()) 
            { 

                foreach (string ext in SupportedExtensions) 
                {
                     // Returns the first match in manifest order, so if two resources differ only
                     // by extension, either one may win.
                     if (resourceName.Equals($"{resourcePrefix}{baseResourceName}{ext}", StringComparison.OrdinalIgnoreCase)) 
                     {
                         return resourceName;
                     } 
                } 
            }
            return null;
        }

        // ====================================================================
        // Scalar solver palette
        // ====================================================================

        /// <summary>
        /// Process-lifetime cache for palette lookups, keyed by theme index.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, Color[]> _rampCache =
            new System.Collections.Generic.Dictionary<int, Color[]>();
        private static readonly object _rampCacheLock = new object();

        /// <summary>
        /// Build (and cache) the theme-indexed palette as a Color array.
        /// Returns null when the theme index is out of range.
        /// </summary>
        public static Color[] GetColorRamp(int colorTheme)
        {
            // The lock is released before the ramp is built, so two threads may both build the
            // same theme. They produce equal arrays, and the last write wins.
            lock (_rampCacheLock)
            {
                if (_rampCache.TryGetValue(colorTheme, out var cached))
                    return cached;
            }

            Color[] result = null;
            var themes = TweenColorThemes.Themes;
            // Out-of-range indices and null slots leave result null, and that null is cached too,
            // so later calls return null without rechecking.
            if (colorTheme >= 0 && colorTheme < themes.Length)
            {
                var theme = themes[colorTheme];
                if (theme is not null)
                {
                    result = new Color[theme.Length];
                    for (int i = 0; i < theme.Length; i++)
                    {
                        // Entries are packed as 0xRRGGBB; the top byte is ignored and alpha is
                        // always forced to 255.
                        uint packed = theme[i];
                        byte r = (byte)((packed >> 16) & 0xFF);
                        byte g = (byte)((packed >> 8) & 0xFF);
                        byte b = (byte)(packed & 0xFF);
                        result[i] = Color.FromArgb(255, r, g, b);
                    }
                }
            }

            lock (_rampCacheLock) { _rampCache[colorTheme] = result; }
            return result;
        }

        /// <summary>
        /// Solver-local overload: maps each rendered chart factor through the
        /// selected palette and applies the discrete/zebra flags.
        /// Palette resolution failures or out-of-range theme indices fall back
        /// to the inline fallback gradient so the solve always renders.
        /// </summary>
        public static void StampVertexColors(
            Rhino.Geometry.Mesh mesh,
            double[] solutions,
            TweenGradient gradient,
            byte alpha = 255)
        {
            if (mesh is null || solutions is null) return;

            int vertexCount = mesh.Vertices.Count;
            // On a count mismatch, the mesh's existing vertex colours are left untouched.
            if (solutions.Length != vertexCount) return;

            // A null gradient selects theme 1.
            int colorTheme = gradient?.ColorTheme ?? 1;
            var ramp = GetColorRamp(colorTheme);
            int last = (ramp?.Length ?? 0) - 1;

            Func<double, Color> baseLookup;
            // At least two stops are needed; an empty, single-stop or unresolved ramp uses
            // FallbackGradient instead.
            if (last > 0)
            {
                baseLookup = t =>
                {
                    double clamped = t < 0d ? 0d : (t > 1d ? 1d : t);
                    // Nearest stop, with Math.Round rounding halves to even. For example, with 5
                    // stops (last = 4), t = 0.6 gives 2.4, which rounds to stop 2, and t = 0.625
                    // gives 2.5, which also rounds to stop 2.
                    int idx = (int)Math.Round(clamped * last);
                    return ramp[idx];
                };
            }
            else
            {
                baseLookup = FallbackGradient;
            }

            StampVertexColors(mesh, solutions, baseLookup,
                gradient?.Factors,
                gradient?.Discrete ?? false, gradient?.Zebra ?? false,
                alpha);
        }

        /// <summary>
        /// Inner overload: takes an explicit Color lookup, band edges, and
        /// discrete/zebra flags.
        /// </summary>
        public static void StampVertexColors(
            Rhino.Geometry.Mesh mesh,
            double[] solutions,
            Func<double, Color> lookup,
            double[] factors,
            bool discrete,
            bool zebra,
            byte alpha = 255)
        {
            if (mesh is null || solutions is null || lookup is null) return;

            int vertexCount = mesh.Vertices.Count;
            if (solutions.Length != vertexCount) return;

            // Band edges are always framed by the hard boundaries at 0 and 1.
            double[] edges = null;
            // Factors are expected in ascending order strictly inside 0..1. For example, {0.3,
            // 0.6} gives edges {0, 0.3, 0.6, 1} and lastBand 2.
            if ((discrete || zebra) && factors is not null && factors.Length > 0)
            {
                edges = new double[factors.Length + 2];
                edges[0] = 0d;
                Array.Copy(factors, 0, edges, 1, factors.Length);
                edges[edges.Length - 1] = 1d;
            }

            int lastBand = edges is not null ? edges.Length - 2 : -1;

            // Colours are rebuilt from scratch so that there is exactly one entry per vertex.
            mesh.VertexColors.Clear();
            for (int i = 0; i < vertexCount; i++)
            {
                double t = solutions[i];
                // Values are clamped so that t = 1 falls into the last band and lookups always
                // receive 0..1.
                if (t < 0d) t = 0d; else if (t > 1d) t = 1d;

                Color color;
                if (edges is not null)
                {
                    int band = FindBand(edges, t);
                    bool even = (band % 2) == 0;

                    // Discrete takes precedence over zebra when both are set. With edges {0, 0.3,
                    // 0.6, 1}, t = 0.45 is band 1 and is drawn as lookup(0.3), while band 2 is
                    // drawn as lookup(1).
                    if (discrete)
                    {
                        // Lower edge of the band, clamped to 1.0 on the last
                        // band so the final stripe draws a full palette stop.
                        double flat = (band == lastBand) ? 1d : edges[band];
                        color = lookup(flat);
                    }
                    else if (zebra && even)
                    {
                        color = Color.Black;
                    }
                    else
                    {
                        color = lookup(t);
                    }
                }
                else
                {
                    color = lookup(t);
                }

                // The caller's alpha replaces whatever alpha the lookup returned.
                mesh.VertexColors.Add(Color.FromArgb(alpha, color.R, color.G, color.B));
            }
        }

        /// <summary>
        /// Return the band index for a factor that lies strictly inside the
        /// edges array — i.e. the index `i` such that `edges[i] &lt;= t &lt; edges[i+1]`.
        /// </summary>
        private static int FindBand(double[] edges, double t)
        {
            // This is a linear scan and depends on the edges being ascending.
            for (int i = 0; i < edges.Length - 1; i++)
            {
                if (t < edges[i + 1]) return i;
            }
            // Reached only when t >= the final edge (t = 1 after clamping), which is then assigned
            // to the last band.
            return edges.Length - 2;
        }

        /// <summary>
        /// Inline gradient kept as a fallback when the active theme
        /// cannot be resolved (index out of range, null slot, or fewer than two
        /// stops). Blue → cyan → green → yellow → red sweep.
        /// </summary>
        private static Color FallbackGradient(double t)
        {
            int r, g, b;
            if (t < 0.25)
            {
                double f = t / 0.25;
                r = 0; g = (int)(255 * f); b = 255;
            }
            else if (t < 0.50)
            {
                double f = (t - 0.25) / 0.25;
                r = 0; g = 255; b = (int)(255 * (1 - f));
            }
            else if (t < 0.75)
            {
                double f = (t - 0.50) / 0.25;
                r = (int)(255 * f); g = 255; b = 0;
            }
            else
            {
                double f = (t - 0.75) / 0.25;
                r = 255; g = (int)(255 * (1 - f)); b = 0;
            }
            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Clamped linear blend from (30, 80, 180) at t = 0 to (60, 200, 205) at t = 1.
        /// </summary>
        public static readonly Func<double, System.Drawing.Color> DefaultBlueRamp = t =>
        {
            if (t < 0) t = 0; else if (t > 1) t = 1;
            int r = (int)(30 + t * 30), gg = (int)(80 + t * 120), b = (int)(180 + t * 25);
            return System.Drawing.Color.FromArgb(r, gg, b);
        };

        // ====================================================================
        // Texture file resolution — materialises embedded PNG resources to temp
        // ====================================================================

        private static readonly System.Collections.Generic.Dictionary<string, string> _extractedTexturePaths
            = new System.Collections.Generic.Dictionary<string, string>();
        private static readonly object _extractedTextureLock = new object();

        /// <summary>
        /// Return a file path for an embedded texture resource, extracting it to
        /// the system temp directory on first access. Cached for the process
        /// lifetime, so repeated solves reuse the same file. Returns null if the
        /// resource isn't found.
        /// </summary>
        public static string GetTextureFilePath(string baseResourceName)
        {
            lock (_extractedTextureLock)
            {
                // The file-existence check means the resource is extracted again if the temporary
                // file has been deleted since it was cached.
                if (_extractedTexturePaths.TryGetValue(baseResourceName, out var existing) &&
                    System.IO.File.Exists(existing))
                    return existing;
            }

            var asm = typeof(TweenerG).Assembly;
            string resourceFullName = FindTextureResourceName(baseResourceName);
            if (resourceFullName is null) return null;

            using var stream = asm.GetManifestResourceStream(resourceFullName);
            if (stream is null) return null;

            string ext = System.IO.Path.GetExtension(resourceFullName);
            if (string.IsNullOrEmpty(ext)) ext = ".png";
            // Each extraction writes a file of its own, so no two calls or processes share a path.
            string tempPath = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                $"Tweener_{baseResourceName}_{Guid.NewGuid():N}{ext}");

            // Extraction runs outside the lock, so concurrent first calls each write a file and the
            // last one is cached.
            using (var fs = System.IO.File.Create(tempPath))
            {
                stream.CopyTo(fs);
            }

            lock (_extractedTextureLock)
            {
                _extractedTexturePaths[baseResourceName] = tempPath;
            }
            return tempPath;
        }

        public static Bitmap GetIcon(string baseResourceName, bool icon = true)
        {
            try
            {
                var asm = typeof(TweenerG).Assembly;
                string resourceName = FindTextureResourceName(baseResourceName);
                if (resourceName == null) return null;

                using (var stream = asm.GetManifestResourceStream(resourceName))
                {
                    if (stream == null) return null;
                    // Both results are copies, so the returned Bitmap does not need the stream that
                    // closes here.
                    using (var full = new Bitmap(stream))
                    {
                        if (icon)
                        {
                            // Scales the image to 24x24 regardless of its source aspect ratio.
                            return new Bitmap(full, 24, 24);
                        }
                        else return new Bitmap(full);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        public static string macaddress => sh?.macaddress();

        public static void ShowSplashScreen()
        {
            // Runs on a thread-pool thread and returns immediately; the splash screen closes after
            // about 4 seconds, and that thread is blocked for the whole wait.
            System.Threading.Tasks.Task.Run(() =>
            {
                BRADERO.SplashScreen w = null;
                // The window is created, shown and closed on the UI thread.
                Rhino.RhinoApp.InvokeOnUiThread(() => { w = new BRADERO.SplashScreen(); w.Show(); });
                System.Threading.Tasks.Task.Delay(4000).Wait();
                Rhino.RhinoApp.InvokeOnUiThread(() => w.Close());
            });
        }


    }
}
