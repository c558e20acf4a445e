/* The Mantel library: mantel and srand_SSE, called by the desktop program through
 * DllImport("mantel") and loaded by name through LoadLibrary. Matrices are n x n row-major
 * doubles; only the pairs i < j (the upper triangle) enter the test. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

/* Permutations are added while fewer than EXCEED permuted r have reached r: p is then below
 * EXCEED / (perms + 1) and its estimate still rests on few counts. */
#define EXCEED 10

static uint64_t seed = 0x2545F4914F6CDD1DULL;

/* Seeds the generator from the clock; each mantel call then draws its own stream from it, so
 * calls on several threads at once do not share state. */
EXPORT void srand_SSE(void)
{
    seed = (uint64_t)time(NULL) * 0x9E3779B97F4A7C15ULL ^ (uint64_t)clock();
}

/* splitmix64 */
static uint64_t rnd(uint64_t *s)
{
    uint64_t z = (*s += 0x9E3779B97F4A7C15ULL);
    z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9ULL;
    z = (z ^ (z >> 27)) * 0x94D049BB133111EBULL;
    return z ^ (z >> 31);
}

static double dot(const double *a, const double *b, int m)
{
    double s = 0;
    for (int t = 0; t < m; t++) s += a[t] * b[t];
    return s;
}

/* Removes from v its least-squares fit on the k orthonormal vectors q. */
static void resid(double *v, double *q, int k, int m)
{
    for (int b = 0; b < k; b++) {
        double d = dot(v, q + (size_t)b * m, m);
        for (int t = 0; t < m; t++) v[t] -= d * q[(size_t)b * m + t];
    }
}

/* Appends v to the orthonormal basis q of k vectors and returns the new count; a v that the
 * basis already spans (up to rounding) adds nothing. */
static int addbasis(const double *v, double *q, int k, int m)
{
    double *w = q + (size_t)k * m;
    memcpy(w, v, sizeof(double) * m);
    double before = sqrt(dot(w, w, m));
    resid(w, q, k, m);
    double after = sqrt(dot(w, w, m));
    if (after <= 1e-10 * before) return k;
    for (int t = 0; t < m; t++) w[t] /= after;
    return k + 1;
}

/* Correlation of two residual vectors, which have mean 0 as the basis holds the constant. */
static double corr(const double *a, const double *b, int m)
{
    return dot(a, b, m) / sqrt(dot(a, a, m) * dot(b, b, m));
}

/* r: partial Mantel correlation of x and y given the covariates z that are not null (the
 * residuals of both after least squares on the constant and those covariates).
 * p: ((count of permuted r >= r) + 1) / (perms + 1), permuting the sites of y; minperm
 * permutations first, then permstep more at a time up to maxperm while p needs it (EXCEED).
 * r2: R^2 of y on x and the covariates.
 * a (may be null): pairs with a[i][j] == 0 are left out.
 * groups (may be null): sizes of consecutive blocks of sites adding up to n; sites are only
 * permuted within their block. */
EXPORT void mantel(const double *x, const double *y, const double *z1, const double *z2, const double *z3,
                   const double *z4, const double *z5, const double *z6, const double *z7, const double *z8,
                   const double *z9, const double *z10, double *r, double *p, double *r2,
                   int minperm, int maxperm, int permstep, int n, const double *a, const int *groups)
{
    const double *z[10] = { z1, z2, z3, z4, z5, z6, z7, z8, z9, z10 };
    int m = 0;
    int *pi = malloc(sizeof(int) * n * n), *pj = malloc(sizeof(int) * n * n), *perm = malloc(sizeof(int) * n);
    for (int i = 0; i < n; i++)
        for (int j = i + 1; j < n; j++)
            if (!a || a[i * n + j] != 0) { pi[m] = i; pj[m] = j; m++; }
    double *q = malloc(sizeof(double) * (size_t)m * 12), *v = malloc(sizeof(double) * (size_t)m * 3);
    double *rx = v, *ry = v + m, *yp = v + 2 * (size_t)m;
    for (int t = 0; t < m; t++) yp[t] = 1;
    int k = addbasis(yp, q, 0, m);
    for (int c = 0; c < 10; c++) {
        if (!z[c]) continue;
        for (int t = 0; t < m; t++) yp[t] = z[c][pi[t] * n + pj[t]];
        k = addbasis(yp, q, k, m);
    }
    for (int t = 0; t < m; t++) { rx[t] = x[pi[t] * n + pj[t]]; ry[t] = yp[t] = y[pi[t] * n + pj[t]]; }
    /* R^2 from the fit of y on the constant, the covariates and x: rx still holds x here. */
    int kx = addbasis(rx, q, k, m);
    double sstot = 0, mean = 0;
    for (int t = 0; t < m; t++) mean += yp[t] / m;
    for (int t = 0; t < m; t++) sstot += (yp[t] - mean) * (yp[t] - mean);
    resid(yp, q, kx, m);
    *r2 = 1 - dot(yp, yp, m) / sstot;
    resid(rx, q, k, m);
    resid(ry, q, k, m);
    *r = corr(rx, ry, m);

    uint64_t s = __atomic_add_fetch(&seed, 0xD1B54A32D192ED03ULL, __ATOMIC_RELAXED);
    int perms = 0, count = 0, more = minperm;
    while (more > 0) {
        for (int c = 0; c < more; c++, perms++) {
            for (int i = 0; i < n; i++) perm[i] = i;
            for (int b = 0, g = 0; b < n; g++) {
                int len = groups ? groups[g] : n;
                for (int i = len - 1; i > 0; i--) {
                    int j = (int)(rnd(&s) % (uint64_t)(i + 1)), w = perm[b + i];
                    perm[b + i] = perm[b + j];
                    perm[b + j] = w;
                }
                b += len;
            }
            for (int t = 0; t < m; t++) yp[t] = y[perm[pi[t]] * n + perm[pj[t]]];
            resid(yp, q, k, m);
            if (corr(rx, yp, m) >= *r) count++;
        }
        more = count < EXCEED && perms < maxperm ? (permstep < maxperm - perms ? permstep : maxperm - perms) : 0;
    }
    *p = (count + 1.0) / (perms + 1.0);
    free(pi); free(pj); free(perm); free(q); free(v);
}
