/* Stands in for Windows' kernel32 LoadLibrary/FreeLibrary under Mono on Linux (built as
 * libkernel32.so, which DllImport("kernel32") finds next to the program): dlopen/dlclose. A
 * "dir/name.dll" that does not open as given opens as "dir/libname.so". */
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *file)
{
    void *h = dlopen(file, RTLD_NOW);
    size_t len = strlen(file);
    if (h || len < 4 || strcmp(file + len - 4, ".dll")) return h;
    const char *base = strrchr(file, '/');
    base = base ? base + 1 : file;
    char so[4096];
    snprintf(so, sizeof so, "%.*slib%.*s.so", (int)(base - file), file, (int)(file + len - 4 - base), base);
    return dlopen(so, RTLD_NOW);
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}
