/* Stand-in for Windows' kernel32.dll: the two performance-counter calls that CInterpret imports,
   answered from the monotonic clock. Built by stubs/Stubs.csproj; the dllmap beside it points
   kernel32.dll at it under Mono. */
#include <time.h>

int QueryPerformanceFrequency(long long *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(long long *count)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
        return 0;
    *count = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}
