/* Stand-in for kernel32.dll's library loading (LoadLibrary, GetProcAddress, FreeLibrary) over
   dlopen, for NVMEHelper under Mono. DiskPhysical.dll.config maps kernel32.dll to this library. */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

void *LoadLibrary(const char *path)
{
    char *unixPath = strdup(path), *c;
    void *module;
    for (c = unixPath; *c; c++)
        if (*c == '\\')
            *c = '/';
    module = dlopen(unixPath, RTLD_NOW);
    free(unixPath);
    return module;
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
