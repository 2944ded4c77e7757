using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Tweener
{
    /// <summary>
    /// One instance of the native solver library sldm: a mesh with vertex status codes and the
    /// last Poisson solution. Counts and codes are cached here, readable after disposal. No
    /// licence exists: every check answers "trial expired" (19), basic tier.
    /// </summary>
    public class SolverHandle : SafeHandle
    {
        private const string Lib = "sldm";
        /// <summary>The licence answer: trial expired, go on in the basic tier.</summary>
        private const int TrialExpired = 19;

        public bool dllfound { get; private set; }
        public int err { get; private set; }
        public int info { get; private set; }
        public int nv { get; private set; }
        public int nt { get; private set; }
        public int nbound { get; private set; }
        public int usecount { get; private set; }
        public double[] solutions { get; private set; }

        public bool Pro => false;
        public bool Expired => true;
        public IntPtr NativeHandle => handle;
        public override bool IsInvalid => handle == IntPtr.Zero || IsClosed;

        [DllImport(Lib)] private static extern IntPtr sldm_new();
        [DllImport(Lib)] private static extern IntPtr sldm_copy(SolverHandle other);
        [DllImport(Lib)] private static extern void sldm_free(IntPtr h);
        [DllImport(Lib)] private static extern int sldm_alloc(SolverHandle h, float[] xyz, int nv, int[] tri, int nt, int[] status, out int nbound);
        [DllImport(Lib)] private static extern int sldm_solve(SolverHandle h, double[] bvf, double[] rho, double[] u);
        [DllImport(Lib)] private static extern int sldm_save(SolverHandle h, string path);
        [DllImport(Lib)] private static extern int sldm_weld(double[] xyz, int nv, int[] tri, int nt, double radius, double[] oxyz, int[] otri, int[] map, out int onv);

        /// <summary>
        /// Empty native instance; if sldm cannot be loaded, dllfound stays false. Every caller
        /// passes no folder: the library is found beside the assembly.
        /// </summary>
        public SolverHandle(List<string> messages, string folder) : base(IntPtr.Zero, true)
        {
            try
            {
                SetHandle(sldm_new());
                dllfound = true;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException)
            {
                messages.Add("Tweener: the solver library sldm could not be loaded: " + e.Message);
            }
        }

        /// <summary>A new native instance holding a copy of other's mesh, with its own solutions.</summary>
        public SolverHandle(SolverHandle other, string folder) : base(IntPtr.Zero, true)
        {
            SetHandle(sldm_copy(other));
            dllfound = true;
            err = other.err;
            info = other.info;
            nv = other.nv;
            nt = other.nt;
            nbound = other.nbound;
            solutions = (double[])other.solutions?.Clone();
        }

        protected override bool ReleaseHandle()
        {
            sldm_free(handle);
            return true;
        }

        /// <summary>
        /// Registers the mesh (xyz: 3 floats per vertex, triangles: 3 corners each, status: 1
        /// "from", 3 "to", 5 interior). Returns (licence code, mesh code); the licence code is
        /// always 19, the mesh code is 0 or 22, 23, 24 and is kept in err.
        /// </summary>
        public Tuple<int, int> allocMeshTagged(float[] xyz, int[] triangles, int[] status)
        {
            nv = xyz.Length / 3;
            nt = triangles.Length / 3;
            err = sldm_alloc(this, xyz, nv, triangles, nt, status, out int nb);
            nbound = nb;
            solutions = new double[nv];
            return Tuple.Create(TrialExpired, err);
        }

        /// <summary>Solves Laplace(u) = rho with u = bvf on the Dirichlet vertices into solutions.</summary>
        public void solvepTagged(double[] bvf, double[] rho)
        {
            var u = new double[nv];
            info = sldm_solve(this, bvf, rho, u);
            solutions = u;
            usecount++;
        }

        /// <summary>Writes the mesh and the last solution as an OBJ file; 0 on success.</summary>
        public int saveObj(string path)
        {
            return sldm_save(this, path);
        }

        /// <summary>Merges vertices within radius, drops collapsed triangles; map is old -> new.</summary>
        public static (double[] xyz, int[] triangles, int[] map) Weld(double[] xyz, int[] triangles, double radius)
        {
            int n = xyz.Length / 3;
            var x = new double[3 * n];
            var t = new int[triangles.Length / 3 * 3];
            var map = new int[n];
            int mt = sldm_weld(xyz, n, triangles, triangles.Length / 3, radius, x, t, map, out int nn);
            Array.Resize(ref x, 3 * nn);
            Array.Resize(ref t, 3 * mt);
            return (x, t, map);
        }

        /// <summary>Licence info: (code 19, MAC address, no start, no end).</summary>
        public Tuple<int, string, DateTime, DateTime> li()
        {
            return Tuple.Create(TrialExpired, macaddress(), DateTime.MinValue, DateTime.MinValue);
        }

        /// <summary>No lease exists: (MinValue, MinValue).</summary>
        public Tuple<DateTime, DateTime> leasePeriod()
        {
            return Tuple.Create(DateTime.MinValue, DateTime.MinValue);
        }

        /// <summary>First non-loopback, non-zero MAC address in /sys/class/net, or "".</summary>
        public string macaddress()
        {
            try
            {
                foreach (var d in Directory.GetDirectories("/sys/class/net").OrderBy(s => s, StringComparer.Ordinal))
                {
                    var f = Path.Combine(d, "address");
                    var a = File.Exists(f) ? File.ReadAllText(f).Trim() : "";
                    if (Path.GetFileName(d) != "lo" && a.Length > 0 && a != "00:00:00:00:00:00")
                        return a;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
            return "";
        }
    }
}
