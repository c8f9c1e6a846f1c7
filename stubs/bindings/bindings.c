/*
 * Stand-in for the vendor's native "bindings" library, which is not in the tree.
 *
 * Quabevia.Licensing.Platform P/Invokes "bindings" for the system information of the entitlement
 * context (SystemInformation) and the Linux machine binding (LinuxSystemInformation). This file
 * provides only the exports that are called on Linux, each read from the running system:
 *   GetOperatingSystem         os-release PRETTY_NAME and the kernel (uname)
 *   GetOperatingSystemNumeric  kernel release as major*10000 + minor*100 + patch (uname)
 *   GetProcessorCount          online processors (sysconf)
 *   GetPhysicalMemoryMB        physical memory in MiB (sysconf)
 *   GetDeviceName              host name (gethostname)
 *   GetDeviceModel             DMI vendor and product name, or device-tree model, or machine (uname)
 *   GetProcessorType           "model name" of /proc/cpuinfo, or machine (uname)
 *   GetSystemLanguageISO       two-letter language of the locale (LC_ALL, LC_MESSAGES, LANG)
 *   GetDeviceUniqueIdentifier  /etc/machine-id, /var/lib/dbus/machine-id or the DMI product UUID
 * The Windows and macOS exports of the vendor's library are not here.
 *
 * Strings are returned as malloc'ed copies: .NET frees a returned string with free().
 * It is built by 009_QuabeviaLicensingPlatform.csproj into libbindings.so.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

static char *copy(const char *s)
{
    return strdup(s ? s : "");
}

static void trim(char *s)
{
    size_t n = strlen(s);
    while (n > 0 && isspace((unsigned char)s[n - 1]))
        s[--n] = '\0';
    size_t start = 0;
    while (s[start] && isspace((unsigned char)s[start]))
        start++;
    if (start)
        memmove(s, s + start, n - start + 1);
}

/* First line of a file, trimmed; 0 when the file is absent or that line is empty. */
static int read_first_line(const char *path, char *buf, size_t size)
{
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    int ok = fgets(buf, (int)size, f) != NULL;
    fclose(f);
    if (!ok)
        return 0;
    trim(buf);
    return buf[0] != '\0';
}

/* Value of "key<sep>value" in a file (quotes removed); 0 when not found. */
static int read_key(const char *path, const char *key, char sep, char *buf, size_t size)
{
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    char line[1024];
    size_t klen = strlen(key);
    int found = 0;
    while (fgets(line, sizeof line, f)) {
        if (strncmp(line, key, klen) != 0)
            continue;
        char *p = line + klen;
        while (*p == ' ' || *p == '\t')
            p++;
        if (*p != sep)
            continue;
        p++;
        trim(p);
        size_t n = strlen(p);
        if (n >= 2 && p[0] == '"' && p[n - 1] == '"') {
            p[n - 1] = '\0';
            p++;
        }
        snprintf(buf, size, "%s", p);
        found = buf[0] != '\0';
        break;
    }
    fclose(f);
    return found;
}

EXPORT char *GetOperatingSystem(void)
{
    struct utsname u;
    char name[512];
    char result[1024];
    if (uname(&u) != 0)
        return copy("Linux");
    if (read_key("/etc/os-release", "PRETTY_NAME", '=', name, sizeof name) ||
        read_key("/usr/lib/os-release", "PRETTY_NAME", '=', name, sizeof name))
        snprintf(result, sizeof result, "%s (%s %s)", name, u.sysname, u.release);
    else
        snprintf(result, sizeof result, "%s %s", u.sysname, u.release);
    return copy(result);
}

EXPORT int GetOperatingSystemNumeric(void)
{
    struct utsname u;
    int major = 0, minor = 0, patch = 0;
    if (uname(&u) != 0)
        return 0;
    sscanf(u.release, "%d.%d.%d", &major, &minor, &patch);
    return major * 10000 + minor * 100 + patch;
}

EXPORT int GetProcessorCount(void)
{
    long n = sysconf(_SC_NPROCESSORS_ONLN);
    return n > 0 ? (int)n : 1;
}

EXPORT int GetPhysicalMemoryMB(void)
{
    long pages = sysconf(_SC_PHYS_PAGES);
    long page_size = sysconf(_SC_PAGESIZE);
    if (pages <= 0 || page_size <= 0)
        return 0;
    return (int)((unsigned long long)pages * (unsigned long long)page_size / (1024ULL * 1024ULL));
}

EXPORT char *GetDeviceName(void)
{
    char host[HOST_NAME_MAX + 1];
    if (gethostname(host, sizeof host) != 0)
        return copy("");
    host[HOST_NAME_MAX] = '\0';
    return copy(host);
}

EXPORT char *GetDeviceModel(void)
{
    char vendor[256], product[256], result[600];
    int has_vendor = read_first_line("/sys/class/dmi/id/sys_vendor", vendor, sizeof vendor);
    int has_product = read_first_line("/sys/class/dmi/id/product_name", product, sizeof product);
    if (has_vendor && has_product)
        snprintf(result, sizeof result, "%s %s", vendor, product);
    else if (has_product)
        snprintf(result, sizeof result, "%s", product);
    else if (!read_first_line("/proc/device-tree/model", result, sizeof result)) {
        struct utsname u;
        snprintf(result, sizeof result, "%s", uname(&u) == 0 ? u.machine : "");
    }
    return copy(result);
}

EXPORT char *GetProcessorType(void)
{
    char model[512];
    if (read_key("/proc/cpuinfo", "model name", ':', model, sizeof model) ||
        read_key("/proc/cpuinfo", "Hardware", ':', model, sizeof model))
        return copy(model);
    struct utsname u;
    return copy(uname(&u) == 0 ? u.machine : "");
}

EXPORT char *GetSystemLanguageISO(void)
{
    const char *vars[] = { "LC_ALL", "LC_MESSAGES", "LANG" };
    for (size_t i = 0; i < sizeof vars / sizeof vars[0]; i++) {
        const char *value = getenv(vars[i]);
        if (!value || !value[0])
            continue;
        /* "C" and "POSIX" are the portable locale, which speaks English. */
        if (strcmp(value, "C") == 0 || strcmp(value, "POSIX") == 0 || strncmp(value, "C.", 2) == 0)
            return copy("en");
        char lang[4] = { 0 };
        size_t n = 0;
        while (n < 3 && isalpha((unsigned char)value[n])) {
            lang[n] = (char)tolower((unsigned char)value[n]);
            n++;
        }
        if ((n == 2 || n == 3) && !isalpha((unsigned char)value[n]))
            return copy(lang);
    }
    return copy("en");
}

EXPORT char *GetDeviceUniqueIdentifier(void)
{
    char id[256];
    if (read_first_line("/etc/machine-id", id, sizeof id) ||
        read_first_line("/var/lib/dbus/machine-id", id, sizeof id) ||
        read_first_line("/sys/class/dmi/id/product_uuid", id, sizeof id))
        return copy(id);
    return NULL;
}
