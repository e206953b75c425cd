/* Stand-in for the maker's prerequisite checker library, PreReqCheck140_x64.dll / PreReqCheck140_x86.dll,
 * which can't be had. PrerequisiteManager.Verify loads it from the folder the program is started in: it
 * loads only where the Microsoft Visual C++ 2015-2019 runtime is installed, because it is built against
 * that runtime (/MD: it imports VCRUNTIME140.dll); otherwise the program installs or downloads the runtime.
 * It does nothing else.
 * Build it with the Visual C++ tools, in an x64 (or x86) tools prompt, into the program's folder:
 *   cl /LD /MD PreReqCheck140.c /Fe:PreReqCheck140_x64.dll     (x86: /Fe:PreReqCheck140_x86.dll)
 */
#include <stddef.h>
#include <string.h>

/* memcpy is one of the runtime's own (VCRUNTIME140.dll) functions. */
__declspec(dllexport) void PreReqCheck140(void *target, const void *source, size_t length)
{
    memcpy(target, source, length);
}
