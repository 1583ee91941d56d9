/* Stand-in for the three kernel32.dll calls SP4xFTDIBoardInterface_Manager makes
 * (LoadLibrary, GetProcAddress, FreeLibrary), mapped onto dlopen/dlsym/dlclose. The name is
 * taken as given and searched on LD_LIBRARY_PATH, so "FTDIBoardInterface.dll" finds the symlink
 * to this library. */
#include "boardsim.h"
#include <dlfcn.h>

EXPORT void *LoadLibrary(const char *name) { return dlopen(name, RTLD_NOW); }
EXPORT void *GetProcAddress(void *module, const char *name) { return dlsym(module, name); }
EXPORT int FreeLibrary(void *module) { return module && dlclose(module) == 0; }
