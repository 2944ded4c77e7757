/* sldm.c - a small stand-in for the native solver library sldm, written for this project.
   It checks a triangle mesh, solves the Poisson equation  Laplace(u) = rho  on it with P1
   finite elements (3D cotangent stiffness K, lumped vertex-area mass M) and Jacobi-
   preconditioned conjugate gradients, welds close vertices and writes OBJ files.
   Vertex status 1..3 is Dirichlet (u = bvf there), any other status is free. */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define API __declspec(dllexport)
#else
#define API __attribute__((visibility("default")))
#endif

typedef struct
{
    int nv, nt;
    double *x, *u; /* 3*nv coordinates, nv values of the last solution */
    int *t, *st;   /* 3*nt corners, nv status codes */
} S;

#define DIR(s, i) ((s)->st[i] >= 1 && (s)->st[i] <= 3)

static void *dup(const void *p, size_t n)
{
    void *q = malloc(n ? n : 1);
    if (p && n)
        memcpy(q, p, n);
    return q;
}

static void clear(S *s)
{
    free(s->x); free(s->u); free(s->t); free(s->st);
    memset(s, 0, sizeof *s);
}

API S *sldm_new(void) { return calloc(1, sizeof(S)); }

API void sldm_free(S *s)
{
    if (s)
    {
        clear(s);
        free(s);
    }
}

/* A new instance with a copy of o's mesh and last solution. */
API S *sldm_copy(const S *o)
{
    S *s = sldm_new();
    s->nv = o->nv;
    s->nt = o->nt;
    s->x = dup(o->x, 3 * (size_t)o->nv * sizeof(double));
    s->u = dup(o->u, (size_t)o->nv * sizeof(double));
    s->t = dup(o->t, 3 * (size_t)o->nt * sizeof(int));
    s->st = dup(o->st, (size_t)o->nv * sizeof(int));
    return s;
}

static int cmp3(const void *a, const void *b)
{
    const double *p = a, *q = b;
    for (int k = 0; k < 3; k++)
        if (p[k] != q[k])
            return p[k] < q[k] ? -1 : 1;
    return 0;
}

static double cross2(const double *a, const double *b, const double *c, double *dot, double *e)
{
    double u[3], v[3], w[3];
    for (int k = 0; k < 3; k++)
    {
        u[k] = b[k] - a[k];
        v[k] = c[k] - a[k];
    }
    w[0] = u[1] * v[2] - u[2] * v[1];
    w[1] = u[2] * v[0] - u[0] * v[2];
    w[2] = u[0] * v[1] - u[1] * v[0];
    *dot = u[0] * v[0] + u[1] * v[1] + u[2] * v[2];
    *e = (u[0] * u[0] + u[1] * u[1] + u[2] * u[2]) * (v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
    return w[0] * w[0] + w[1] * w[1] + w[2] * w[2];
}

/* Stores the mesh. Returns 22 for duplicate vertex positions, 23 for a triangle with a repeated
   (or out-of-range) corner or zero area, 24 for a vertex in no triangle, else 0. */
API int sldm_alloc(S *s, const float *xyz, int nv, const int *tri, int nt, const int *st, int *nbound)
{
    int i, k, code = 0;
    clear(s);
    s->nv = nv;
    s->nt = nt;
    s->x = malloc((3 * (size_t)nv + 1) * sizeof(double));
    for (i = 0; i < 3 * nv; i++)
        s->x[i] = xyz[i];
    s->t = dup(tri, 3 * (size_t)nt * sizeof(int));
    s->st = dup(st, (size_t)nv * sizeof(int));
    s->u = calloc(nv + 1, sizeof(double));
    *nbound = 0;
    for (i = 0; i < nv; i++)
        *nbound += DIR(s, i);

    double *p = dup(s->x, 3 * (size_t)nv * sizeof(double));
    qsort(p, nv, 3 * sizeof(double), cmp3);
    for (i = 1; i < nv && !code; i++)
        if (!cmp3(p + 3 * (i - 1), p + 3 * i))
            code = 22;
    free(p);

    for (i = 0; i < nt && !code; i++)
    {
        const int *c = tri + 3 * i;
        double dot, e;
        for (k = 0; k < 3; k++)
            if (c[k] < 0 || c[k] >= nv)
                code = 23;
        if (!code && (c[0] == c[1] || c[1] == c[2] || c[0] == c[2]
                      || cross2(s->x + 3 * c[0], s->x + 3 * c[1], s->x + 3 * c[2], &dot, &e) <= 1e-20 * e))
            code = 23;
    }

    if (!code)
    {
        char *used = calloc(nv + 1, 1);
        for (i = 0; i < 3 * nt; i++)
            used[tri[i]] = 1;
        for (i = 0; i < nv && !code; i++)
            if (!used[i])
                code = 24;
        free(used);
    }
    return code;
}

static double dotv(const double *a, const double *b, int n)
{
    double r = 0;
    for (int i = 0; i < n; i++)
        r += a[i] * b[i];
    return r;
}

/* Solves K_ff u_f = -M_f rho_f - K_fd bvf_d with u_d = bvf_d; writes u to out and keeps it.
   Returns 0 when CG reached a relative residual of 1e-10, else 1. */
API int sldm_solve(S *s, const double *bvf, const double *rho, double *out)
{
    int n = s->nv, m = s->nt, i, j, k, it;
    int *rp = calloc(n + 1, sizeof(int)), *pos = malloc((n + 1) * sizeof(int));
    int *ci = malloc((6 * (size_t)m + 1) * sizeof(int));
    double *kv = malloc((6 * (size_t)m + 1) * sizeof(double));
    double *d = calloc(n + 1, sizeof(double)), *ms = calloc(n + 1, sizeof(double));
    double *b = calloc(n + 1, sizeof(double)), *x = calloc(n + 1, sizeof(double));
    double *r = calloc(n + 1, sizeof(double)), *z = calloc(n + 1, sizeof(double));
    double *p = calloc(n + 1, sizeof(double)), *q = calloc(n + 1, sizeof(double));

    /* K as a diagonal d plus rows of off-diagonal entries (repeated columns are summed). */
    for (i = 0; i < 3 * m; i++)
        rp[s->t[i] + 1] += 2;
    for (i = 0; i < n; i++)
        rp[i + 1] += rp[i];
    memcpy(pos, rp, (n + 1) * sizeof(int));
    for (i = 0; i < m; i++)
    {
        const int *c = s->t + 3 * i;
        for (k = 0; k < 3; k++)
        {
            int a = c[k], e = c[(k + 1) % 3], f = c[(k + 2) % 3];
            double dot, ee, cr = sqrt(cross2(s->x + 3 * a, s->x + 3 * e, s->x + 3 * f, &dot, &ee));
            double w = 0.5 * dot / cr; /* half the cotangent of the angle at a */
            d[e] += w;
            d[f] += w;
            ci[pos[e]] = f; kv[pos[e]++] = -w;
            ci[pos[f]] = e; kv[pos[f]++] = -w;
            ms[a] += cr / 6; /* one third of the area */
        }
    }

    for (i = 0; i < n; i++)
    {
        if (DIR(s, i))
            continue;
        b[i] = -ms[i] * rho[i];
        for (j = rp[i]; j < rp[i + 1]; j++)
            if (DIR(s, ci[j]))
                b[i] -= kv[j] * bvf[ci[j]];
    }

    /* Jacobi-preconditioned CG on the free rows; x, r, z, p stay 0 on Dirichlet rows. */
    double bn = sqrt(dotv(b, b, n)), tol = 1e-10 * bn, rn = bn, rz;
    memcpy(r, b, n * sizeof(double));
    for (i = 0; i < n; i++)
        z[i] = d[i] > 0 ? r[i] / d[i] : r[i];
    memcpy(p, z, n * sizeof(double));
    rz = dotv(r, z, n);
    for (it = 0; it < 2 * n + 100 && rn > tol; it++)
    {
        for (i = 0; i < n; i++)
        {
            double t = 0;
            if (!DIR(s, i))
            {
                t = d[i] * p[i];
                for (j = rp[i]; j < rp[i + 1]; j++)
                    t += kv[j] * p[ci[j]];
            }
            q[i] = t;
        }
        double alpha = rz / dotv(p, q, n), rz1;
        for (i = 0; i < n; i++)
        {
            x[i] += alpha * p[i];
            r[i] -= alpha * q[i];
            z[i] = d[i] > 0 ? r[i] / d[i] : r[i];
        }
        rn = sqrt(dotv(r, r, n));
        rz1 = dotv(r, z, n);
        for (i = 0; i < n; i++)
            p[i] = z[i] + rz1 / rz * p[i];
        rz = rz1;
    }
    int info = rn <= tol ? 0 : 1;

    for (i = 0; i < n; i++)
        s->u[i] = out[i] = DIR(s, i) ? bvf[i] : x[i];
    free(rp); free(pos); free(ci); free(kv); free(d); free(ms);
    free(b); free(x); free(r); free(z); free(p); free(q);
    return info;
}

/* Writes v lines, the last solution as vt u 0.5 lines and 1-based f lines. 0 on success. */
API int sldm_save(const S *s, const char *path)
{
    FILE *f = fopen(path, "w");
    int i;
    if (!f)
        return 1;
    for (i = 0; i < s->nv; i++)
        fprintf(f, "v %.17g %.17g %.17g\n", s->x[3 * i], s->x[3 * i + 1], s->x[3 * i + 2]);
    for (i = 0; i < s->nv; i++)
        fprintf(f, "vt %.17g 0.5\n", s->u[i]);
    for (i = 0; i < s->nt; i++)
        fprintf(f, "f %d %d %d\n", s->t[3 * i] + 1, s->t[3 * i + 1] + 1, s->t[3 * i + 2] + 1);
    return fclose(f) != 0;
}

static unsigned hash3(long long a, long long b, long long c)
{
    return (unsigned)((unsigned long long)a * 73856093u ^ (unsigned long long)b * 19349663u
                      ^ (unsigned long long)c * 83492791u);
}

/* Merges vertices within distance r of an earlier kept vertex (grid hash with cell size r),
   drops triangles whose corners merge. Writes ox (3*onv), ot, map (old -> new); returns the
   new triangle count. Unused vertices are kept. */
API int sldm_weld(const double *x, int n, const int *t, int m, double r, double *ox, int *ot, int *map, int *onv)
{
    double cs = r > 0 ? r : 1, r2 = r * r;
    unsigned hs = 1;
    int i, j, k, nn = 0, mt = 0;
    while (hs < 2u * (unsigned)n)
        hs <<= 1;
    int *head = malloc(hs * sizeof(int)), *next = malloc((n + 1) * sizeof(int));
    memset(head, -1, hs * sizeof(int));
    for (i = 0; i < n; i++)
    {
        const double *v = x + 3 * i;
        long long c[3];
        int found = -1;
        for (k = 0; k < 3; k++)
            c[k] = (long long)floor(v[k] / cs);
        for (k = 0; k < 27 && found < 0; k++)
            for (j = head[hash3(c[0] + k % 3 - 1, c[1] + k / 3 % 3 - 1, c[2] + k / 9 - 1) & (hs - 1)]; j >= 0; j = next[j])
            {
                const double *w = ox + 3 * j;
                double dx = w[0] - v[0], dy = w[1] - v[1], dz = w[2] - v[2];
                if (dx * dx + dy * dy + dz * dz <= r2)
                {
                    found = j;
                    break;
                }
            }
        if (found < 0)
        {
            unsigned h = hash3(c[0], c[1], c[2]) & (hs - 1);
            memcpy(ox + 3 * nn, v, 3 * sizeof(double));
            next[nn] = head[h];
            head[h] = nn;
            found = nn++;
        }
        map[i] = found;
    }
    for (i = 0; i < m; i++)
    {
        int a = map[t[3 * i]], b = map[t[3 * i + 1]], c = map[t[3 * i + 2]];
        if (a != b && b != c && a != c)
        {
            ot[3 * mt] = a;
            ot[3 * mt + 1] = b;
            ot[3 * mt + 2] = c;
            mt++;
        }
    }
    free(head);
    free(next);
    *onv = nn;
    return mt;
}
