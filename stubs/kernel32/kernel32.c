/* Stand-in for Windows' kernel32.dll under Mono: the performance counter that
   SkinHelper2.GetAnimationTime reads, on the monotonic clock in nanoseconds. */
#include <time.h>

int QueryPerformanceCounter(long long *count)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *count = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(long long *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}
