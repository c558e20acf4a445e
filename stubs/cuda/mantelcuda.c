/* Stands in for the graphics-device Mantel library (there are no graphics devices here): one
 * device, the CPU, whose form of mantel runs the Mantel library's own mantel (linked against
 * libmantel.so, not copied). */
#include <stdio.h>

#define EXPORT __attribute__((visibility("default")))

void srand_SSE(void);
void mantel(const double *x, const double *y, const double *z1, const double *z2, const double *z3,
            const double *z4, const double *z5, const double *z6, const double *z7, const double *z8,
            const double *z9, const double *z10, double *r, double *p, double *r2,
            int minperm, int maxperm, int permstep, int n, const double *a, const int *groups);

/* The stand-in device draws its permutations from the Mantel library's generator. */
EXPORT void srand_CUDA(void)
{
    srand_SSE();
}

/* Writes the device names, one per line, into names and returns the device count. */
EXPORT int devices_CUDA(char *names, int size)
{
    snprintf(names, size, "CPU stand-in device\n");
    return 1;
}

/* mantel on device number device; blocks, threads (per block) and type are launch settings a
 * CPU has no use for. Returns 0, or -1 for a device that does not exist. */
EXPORT int mantel_CUDA(int device, int blocks, int threads, int type,
                       const double *x, const double *y, const double *z1, const double *z2, const double *z3,
                       const double *z4, const double *z5, const double *z6, const double *z7, const double *z8,
                       const double *z9, const double *z10, double *r, double *p, double *r2,
                       int minperm, int maxperm, int permstep, int n, const double *a, const int *groups)
{
    if (device != 0) return -1;
    mantel(x, y, z1, z2, z3, z4, z5, z6, z7, z8, z9, z10, r, p, r2, minperm, maxperm, permstep, n, a, groups);
    return 0;
}
