/* Stand-in for the two kernel32 calls Setup.SystemInfo makes (GlobalMemoryStatus, GetSystemInfo)
 * on Linux: fills Windows' MEMORYSTATUS and SYSTEM_INFO from sysinfo(), sysconf() and /proc.
 * Built as libkernel32.so by Setup.csproj and copied beside Setup.dll. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/resource.h>
#include <sys/sysinfo.h>
#include <unistd.h>

typedef struct {
    uint32_t dwLength, dwMemoryLoad;
    size_t dwTotalPhys, dwAvailPhys, dwTotalPageFile, dwAvailPageFile, dwTotalVirtual, dwAvailVirtual;
} MEMORYSTATUS;

typedef struct {
    uint16_t wProcessorArchitecture, wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress;
    size_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
    uint16_t wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

/* The user address space: RLIMIT_AS, else what the architecture gives a process. */
static size_t total_virtual(void)
{
    struct rlimit limit;
    if (getrlimit(RLIMIT_AS, &limit) == 0 && limit.rlim_cur != RLIM_INFINITY)
        return limit.rlim_cur;
    return sizeof(void *) == 8 ? (size_t)1 << 47 : (size_t)3 << 30;
}

void GlobalMemoryStatus(MEMORYSTATUS *m)
{
    struct sysinfo s;
    unsigned long pages = 0;
    FILE *statm = fopen("/proc/self/statm", "r");
    if (statm) {
        if (fscanf(statm, "%lu", &pages) != 1)
            pages = 0;
        fclose(statm);
    }
    sysinfo(&s);
    m->dwLength = sizeof(MEMORYSTATUS);
    m->dwTotalPhys = (size_t)s.totalram * s.mem_unit;
    m->dwAvailPhys = ((size_t)s.freeram + s.bufferram) * s.mem_unit;
    m->dwMemoryLoad = m->dwTotalPhys ? (uint32_t)(100 - m->dwAvailPhys * 100 / m->dwTotalPhys) : 0;
    m->dwTotalPageFile = m->dwTotalPhys + (size_t)s.totalswap * s.mem_unit;
    m->dwAvailPageFile = m->dwAvailPhys + (size_t)s.freeswap * s.mem_unit;
    m->dwTotalVirtual = total_virtual();
    m->dwAvailVirtual = m->dwTotalVirtual - pages * (size_t)sysconf(_SC_PAGESIZE);
}

void GetSystemInfo(SYSTEM_INFO *info)
{
    char line[256];
    int family = 0, model = 0, stepping = 0;
    long cpus = sysconf(_SC_NPROCESSORS_ONLN);
    FILE *cpuinfo = fopen("/proc/cpuinfo", "r");
    while (cpuinfo && fgets(line, sizeof line, cpuinfo) && line[0] != '\n') {
        sscanf(line, "cpu family : %d", &family);
        sscanf(line, "model : %d", &model);
        sscanf(line, "stepping : %d", &stepping);
    }
    if (cpuinfo)
        fclose(cpuinfo);
    memset(info, 0, sizeof *info);
#if defined(__x86_64__)
    info->wProcessorArchitecture = 9;   /* PROCESSOR_ARCHITECTURE_AMD64 */
    info->dwProcessorType = 8664;       /* PROCESSOR_AMD_X8664 */
#elif defined(__aarch64__)
    info->wProcessorArchitecture = 12;  /* PROCESSOR_ARCHITECTURE_ARM64 */
#else
    info->wProcessorArchitecture = 0;   /* PROCESSOR_ARCHITECTURE_INTEL */
    info->dwProcessorType = 586;        /* PROCESSOR_INTEL_PENTIUM */
#endif
    info->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    info->dwAllocationGranularity = info->dwPageSize;
    info->lpMinimumApplicationAddress = (void *)(size_t)info->dwPageSize;
    info->lpMaximumApplicationAddress = (void *)(total_virtual() - 1);
    info->dwNumberOfProcessors = (uint32_t)cpus;
    info->dwActiveProcessorMask = cpus >= (long)(8 * sizeof(size_t)) ? ~(size_t)0 : ((size_t)1 << cpus) - 1;
    info->wProcessorLevel = (uint16_t)family;
    info->wProcessorRevision = (uint16_t)(model << 8 | stepping);
}
