/*
 * Stand-in for the Windows API the suite imports (DESIGN.md items 1, 2, 5 and 6): user32,
 * shell32, kernel32, advapi32, ntdll, uxtheme, shlwapi, wininet and the maker's ShortCuts.dll,
 * built into out/libwinapi.so and reached through the assemblies' dllmap entries.
 *
 * Figures come from Linux (sysinfo, /proc, the mounts); window decoration succeeds with no
 * effect; the service control manager keeps its services as files in
 * $WINAPI_STANDIN_DIR/services; the RegHook/FileHook devices take their requests from
 * hookclient through $WINAPI_STANDIN_DIR/devices/NAME; WinInet sends its requests through the
 * system proxy setting (http_proxy).
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <netdb.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/statfs.h>
#include <sys/sysinfo.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#define WINAPI_EXPORT __attribute__((visibility("default")))

typedef int BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;
#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_SERVICE_ALREADY_RUNNING 1056
#define ERROR_SERVICE_DISABLED 1058
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_NOT_ACTIVE 1062
#define ERROR_SERVICE_EXISTS 1073
#define ERROR_INTERNET_CANNOT_CONNECT 12029

static __thread DWORD g_last_error;

static void set_error(DWORD err) { g_last_error = err; }

WINAPI_EXPORT DWORD GetLastError(void) { return g_last_error; }

/* ---------------------------------------------------------------- helpers */

static const char *standin_dir(void)
{
	static char dir[PATH_MAX];
	const char *env = getenv("WINAPI_STANDIN_DIR");
	if (env && *env)
		return env;
	snprintf(dir, sizeof dir, "%s/.winapi-standin", getenv("HOME") ? getenv("HOME") : "/tmp");
	return dir;
}

static void mkdirs(const char *path)
{
	char tmp[PATH_MAX];
	snprintf(tmp, sizeof tmp, "%s", path);
	for (char *p = tmp + 1; *p; p++)
		if (*p == '/') {
			*p = 0;
			mkdir(tmp, 0755);
			*p = '/';
		}
	mkdir(tmp, 0755);
}

/* A Windows-form path (backslashes) as this host opens it. */
static void host_path(const char *in, char *out, size_t size)
{
	snprintf(out, size, "%s", in ? in : "");
	for (char *p = out; *p; p++)
		if (*p == '\\')
			*p = '/';
}

static int read_file(const char *path, char *buf, size_t size)
{
	FILE *f = fopen(path, "r");
	if (!f)
		return -1;
	size_t n = fread(buf, 1, size - 1, f);
	buf[n] = 0;
	fclose(f);
	return (int)n;
}

static unsigned long long meminfo(const char *key)
{
	char line[256];
	unsigned long long value = 0;
	size_t len = strlen(key);
	FILE *f = fopen("/proc/meminfo", "r");
	if (!f)
		return 0;
	while (fgets(line, sizeof line, f))
		if (strncmp(line, key, len) == 0 && line[len] == ':') {
			value = strtoull(line + len + 1, NULL, 10) * 1024ULL;
			break;
		}
	fclose(f);
	return value;
}

/* ---------------------------------------------------------------- user32 */

WINAPI_EXPORT intptr_t SendMessage(HANDLE hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam) { return 0; }
WINAPI_EXPORT BOOL SetForegroundWindow(HANDLE hwnd) { return 1; }
WINAPI_EXPORT BOOL DestroyIcon(HANDLE icon) { return 1; }

/* ---------------------------------------------------------------- shell32 */

typedef struct {
	HANDLE hIcon;
	int iIcon;
	DWORD dwAttributes;
	char szDisplayName[260];
	char szTypeName[80];
} SHFILEINFOA;

/* No shell keeps icons here: no image list, no icon. */
WINAPI_EXPORT intptr_t SHGetFileInfoA(const char *path, DWORD attributes, SHFILEINFOA *info, uint32_t size, uint32_t flags)
{
	if (info && size >= sizeof(SHFILEINFOA))
		memset(info, 0, sizeof(SHFILEINFOA));
	return 0;
}

typedef struct {
	DWORD cbSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformID;
} DLLVERSIONINFO;

/* The shell here is taken as a version 6 shell, one that could show visual styles. */
WINAPI_EXPORT int32_t DllGetVersion(DLLVERSIONINFO *info)
{
	if (!info || info->cbSize < sizeof(DLLVERSIONINFO))
		return (int32_t)0x80070057; /* E_INVALIDARG */
	info->dwMajorVersion = 6;
	info->dwMinorVersion = 0;
	info->dwBuildNumber = 0;
	info->dwPlatformID = 2; /* DLLVER_PLATFORM_NT */
	return 0;
}

/* ---------------------------------------------------------------- uxtheme: no visual style is active */

#define E_HANDLE ((int32_t)0x80070006)
typedef struct { int32_t left, top, right, bottom; } RECT;

WINAPI_EXPORT BOOL IsThemeActive(void) { return 0; }
WINAPI_EXPORT HANDLE OpenThemeData(HANDLE hwnd, const uint16_t *classes) { return NULL; }
WINAPI_EXPORT int32_t CloseThemeData(HANDLE theme) { return 0; }
WINAPI_EXPORT HANDLE GetWindowTheme(HANDLE hwnd) { return NULL; }
WINAPI_EXPORT int32_t GetThemeColor(HANDLE theme, int part, int state, int prop, int32_t *color) { return E_HANDLE; }
WINAPI_EXPORT int32_t GetThemeBackgroundContentRect(HANDLE theme, HANDLE hdc, int part, int state, const RECT *bounds, RECT *content)
{
	if (bounds && content)
		*content = *bounds;
	return theme ? 0 : E_HANDLE;
}
WINAPI_EXPORT int32_t DrawThemeBackground(HANDLE theme, HANDLE hdc, int part, int state, const RECT *rect, const RECT *clip) { return theme ? 0 : E_HANDLE; }
WINAPI_EXPORT int32_t DrawThemeParentBackground(HANDLE hwnd, HANDLE hdc, const RECT *rect) { return 0; }
WINAPI_EXPORT BOOL IsThemeBackgroundPartiallyTransparent(HANDLE theme, int part, int state) { return 0; }

/* ---------------------------------------------------------------- kernel32: memory, drives, libraries */

typedef struct {
	DWORD dwLength;
	DWORD dwMemoryLoad;
	uint64_t dwTotalPhys, dwAvailPhys, dwTotalPageFile, dwAvailPageFile, dwTotalVirtual, dwAvailVirtual;
} MEMORYSTATUS;

WINAPI_EXPORT void GlobalMemoryStatus(MEMORYSTATUS *ms)
{
	struct sysinfo si;
	if (!ms || sysinfo(&si) != 0)
		return;
	uint64_t unit = si.mem_unit ? si.mem_unit : 1;
	uint64_t avail = meminfo("MemAvailable");
	ms->dwLength = sizeof(MEMORYSTATUS);
	ms->dwTotalPhys = (uint64_t)si.totalram * unit;
	ms->dwAvailPhys = avail ? avail : (uint64_t)si.freeram * unit;
	ms->dwTotalPageFile = ms->dwTotalPhys + (uint64_t)si.totalswap * unit;
	ms->dwAvailPageFile = ms->dwAvailPhys + (uint64_t)si.freeswap * unit;
	ms->dwMemoryLoad = ms->dwTotalPhys ? (DWORD)(100 - ms->dwAvailPhys * 100 / ms->dwTotalPhys) : 0;
	/* The user part of a 64-bit address space, less what this process has mapped. */
	ms->dwTotalVirtual = 0x7FFFFFFE0000ULL;
	ms->dwAvailVirtual = ms->dwTotalVirtual;
	char status[4096];
	if (read_file("/proc/self/status", status, sizeof status) > 0) {
		char *vm = strstr(status, "VmSize:");
		if (vm)
			ms->dwAvailVirtual -= strtoull(vm + 7, NULL, 10) * 1024ULL;
	}
}

/* The mount whose mount point is root: its device and file system. */
static int find_mount(const char *root, char *device, size_t dsize, char *fstype, size_t fsize)
{
	char want[PATH_MAX], line[1024], dev[512], dir[512], type[128];
	host_path(root, want, sizeof want);
	size_t len = strlen(want);
	while (len > 1 && want[len - 1] == '/')
		want[--len] = 0;
	FILE *f = fopen("/proc/mounts", "r");
	if (!f)
		return 0;
	int found = 0;
	while (fgets(line, sizeof line, f))
		if (sscanf(line, "%511s %511s %127s", dev, dir, type) == 3 && strcmp(dir, want) == 0) {
			snprintf(device, dsize, "%s", dev);
			snprintf(fstype, fsize, "%s", type);
			found = 1; /* the last mount on a point is the one seen */
		}
	fclose(f);
	return found;
}

static int is_removable(const char *device)
{
	char real[PATH_MAX], path[PATH_MAX], buf[8];
	if (strncmp(device, "/dev/", 5) != 0 || !realpath(device, real))
		return 0;
	const char *name = strrchr(real, '/') + 1;
	char disk[64];
	snprintf(disk, sizeof disk, "%s", name);
	/* sda1 -> sda, nvme0n1p1 -> nvme0n1 */
	snprintf(path, sizeof path, "/sys/class/block/%s/partition", name);
	if (access(path, F_OK) == 0) {
		size_t n = strlen(disk);
		while (n && isdigit((unsigned char)disk[n - 1]))
			disk[--n] = 0;
		if (n && disk[n - 1] == 'p' && strstr(disk, "nvme"))
			disk[--n] = 0;
	}
	snprintf(path, sizeof path, "/sys/block/%s/removable", disk);
	return read_file(path, buf, sizeof buf) > 0 && buf[0] == '1';
}

WINAPI_EXPORT uint32_t GetDriveTypeA(const char *root)
{
	char device[512], type[128];
	static const char *remote[] = { "nfs", "nfs4", "cifs", "smb3", "smbfs", "fuse.sshfs", "9p", NULL };
	static const char *pseudo[] = { "proc", "sysfs", "devpts", "cgroup", "cgroup2", "securityfs", "debugfs", "tracefs",
		"mqueue", "pstore", "bpf", "configfs", "fusectl", "hugetlbfs", "autofs", "binfmt_misc", "nsfs", "efivarfs", NULL };
	if (!root || !find_mount(root, device, sizeof device, type, sizeof type))
		return 1; /* DRIVE_NO_ROOT_DIR */
	for (int i = 0; remote[i]; i++)
		if (strcmp(type, remote[i]) == 0)
			return 4; /* DRIVE_REMOTE */
	for (int i = 0; pseudo[i]; i++)
		if (strcmp(type, pseudo[i]) == 0)
			return 0; /* DRIVE_UNKNOWN */
	if (strcmp(type, "tmpfs") == 0 || strcmp(type, "ramfs") == 0 || strcmp(type, "devtmpfs") == 0)
		return 6; /* DRIVE_RAMDISK */
	if (strcmp(type, "iso9660") == 0 || strcmp(type, "udf") == 0)
		return 5; /* DRIVE_CDROM */
	if (is_removable(device))
		return 2; /* DRIVE_REMOVABLE */
	return 3; /* DRIVE_FIXED */
}

WINAPI_EXPORT BOOL GetVolumeInformationA(const char *root, char *volume, DWORD volume_size, DWORD *serial,
	DWORD *max_component, DWORD *flags, char *fs_name, DWORD fs_size)
{
	char device[512], type[128], path[PATH_MAX], real_dev[PATH_MAX], label[256] = "";
	struct statfs st;
	if (!root || !find_mount(root, device, sizeof device, type, sizeof type)) {
		set_error(ERROR_PATH_NOT_FOUND);
		return 0;
	}
	host_path(root, path, sizeof path);
	if (statfs(path, &st) != 0) {
		set_error(ERROR_PATH_NOT_FOUND);
		return 0;
	}
	/* The label is the name under /dev/disk/by-label that leads to the mount's device. */
	DIR *d = realpath(device, real_dev) ? opendir("/dev/disk/by-label") : NULL;
	if (d) {
		struct dirent *e;
		while ((e = readdir(d)))
			if (e->d_name[0] != '.') {
				char link[PATH_MAX], target[PATH_MAX];
				snprintf(link, sizeof link, "/dev/disk/by-label/%s", e->d_name);
				if (realpath(link, target) && strcmp(target, real_dev) == 0)
					snprintf(label, sizeof label, "%s", e->d_name);
			}
		closedir(d);
	}
	if (volume && volume_size)
		snprintf(volume, volume_size, "%s", label);
	if (serial) {
		int fsid[2];
		memcpy(fsid, &st.f_fsid, sizeof fsid);
		*serial = (DWORD)(fsid[0] ^ fsid[1]);
	}
	if (max_component)
		*max_component = (DWORD)st.f_namelen;
	if (flags)
		*flags = 0x3; /* FILE_CASE_SENSITIVE_SEARCH | FILE_CASE_PRESERVED_NAMES */
	if (fs_name && fs_size)
		snprintf(fs_name, fs_size, "%s", type);
	return 1;
}

WINAPI_EXPORT HANDLE LoadLibraryA(const char *name)
{
	char path[PATH_MAX];
	host_path(name, path, sizeof path);
	HANDLE h = dlopen(path, RTLD_NOW);
	if (!h)
		set_error(ERROR_FILE_NOT_FOUND);
	return h;
}

WINAPI_EXPORT HANDLE LoadLibrary(const char *name) { return LoadLibraryA(name); }

/* ---------------------------------------------------------------- ntdll */

typedef struct {
	int64_t IdleTime, KernelTime, UserTime, DpcTime, InterruptTime;
	uint32_t InterruptCount;
} SYSTEM_PROCESSOR_TIMES;

/* SystemProcessorTimes (8) from the machine's line of /proc/stat, in 100 ns units; as NT does,
 * kernel time includes idle time. */
WINAPI_EXPORT int32_t NtQuerySystemInformation(uint32_t info_class, void *info, int32_t length, int32_t *ret_length)
{
	unsigned long long user, nice, system, idle, iowait, irq, softirq;
	char stat[1024];
	if (info_class != 8)
		return (int32_t)0xC0000003; /* STATUS_INVALID_INFO_CLASS */
	if (!info || length < (int32_t)sizeof(SYSTEM_PROCESSOR_TIMES))
		return (int32_t)0xC0000004; /* STATUS_INFO_LENGTH_MISMATCH */
	if (read_file("/proc/stat", stat, sizeof stat) <= 0
		|| sscanf(stat, "cpu %llu %llu %llu %llu %llu %llu %llu", &user, &nice, &system, &idle, &iowait, &irq, &softirq) != 7)
		return (int32_t)0xC0000001; /* STATUS_UNSUCCESSFUL */
	int64_t tick = 10000000LL / sysconf(_SC_CLK_TCK);
	SYSTEM_PROCESSOR_TIMES *t = info;
	t->IdleTime = (int64_t)(idle + iowait) * tick;
	t->KernelTime = (int64_t)system * tick + t->IdleTime;
	t->UserTime = (int64_t)(user + nice) * tick;
	t->DpcTime = (int64_t)softirq * tick;
	t->InterruptTime = (int64_t)irq * tick;
	t->InterruptCount = 0;
	return 0;
}

/* ---------------------------------------------------------------- ShortCuts.dll: shortcuts are symbolic links */

WINAPI_EXPORT BOOL CreateShortcut(const char *file, const char *shortcut)
{
	char target[PATH_MAX], link[PATH_MAX];
	host_path(file, target, sizeof target);
	host_path(shortcut, link, sizeof link);
	unlink(link);
	return symlink(target, link) == 0;
}

WINAPI_EXPORT BOOL ResolveShortcut(const char *shortcut, char *file, uint32_t max)
{
	char link[PATH_MAX], target[PATH_MAX];
	host_path(shortcut, link, sizeof link);
	ssize_t n = readlink(link, target, sizeof target - 1);
	if (n < 0 || !file || max == 0)
		return 0;
	target[n] = 0;
	snprintf(file, max, "%s", target);
	return 1;
}

/* ---------------------------------------------------------------- the service control manager */

typedef struct {
	int magic;
	char name[256];
} SC_HANDLE_DATA;

#define SC_MANAGER_MAGIC 0x53434d47
#define SC_SERVICE_MAGIC 0x53525643

static void service_file(const char *name, char *path, size_t size)
{
	snprintf(path, size, "%s/services/%s", standin_dir(), name);
}

/* The value of Key in a service file, "" where absent; -1 where there is no such service. */
static int service_get(const char *name, const char *key, char *value, size_t size)
{
	char path[PATH_MAX], line[1024];
	size_t len = strlen(key);
	service_file(name, path, sizeof path);
	FILE *f = fopen(path, "r");
	if (!f)
		return -1;
	value[0] = 0;
	while (fgets(line, sizeof line, f))
		if (strncasecmp(line, key, len) == 0 && line[len] == '=') {
			line[strcspn(line, "\r\n")] = 0;
			snprintf(value, size, "%s", line + len + 1);
		}
	fclose(f);
	return 0;
}

static int service_set(const char *name, const char *key, const char *value)
{
	char path[PATH_MAX], tmp[PATH_MAX + 8], line[1024];
	size_t len = strlen(key);
	int done = 0;
	service_file(name, path, sizeof path);
	snprintf(tmp, sizeof tmp, "%s.%d", path, (int)getpid());
	FILE *in = fopen(path, "r");
	if (!in)
		return -1;
	FILE *out = fopen(tmp, "w");
	if (!out) {
		fclose(in);
		return -1;
	}
	while (fgets(line, sizeof line, in)) {
		if (strncasecmp(line, key, len) == 0 && line[len] == '=') {
			fprintf(out, "%s=%s\n", key, value);
			done = 1;
		}
		else
			fputs(line, out);
	}
	if (!done)
		fprintf(out, "%s=%s\n", key, value);
	fclose(in);
	fclose(out);
	return rename(tmp, path);
}

static SC_HANDLE_DATA *sc_handle(int magic, const char *name)
{
	SC_HANDLE_DATA *h = calloc(1, sizeof *h);
	h->magic = magic;
	snprintf(h->name, sizeof h->name, "%s", name ? name : "");
	return h;
}

static SC_HANDLE_DATA *sc_service(HANDLE h)
{
	SC_HANDLE_DATA *s = h;
	if (!s || s->magic != SC_SERVICE_MAGIC) {
		set_error(ERROR_INVALID_HANDLE);
		return NULL;
	}
	return s;
}

WINAPI_EXPORT HANDLE OpenSCManagerA(const char *machine, const char *database, DWORD access)
{
	char dir[PATH_MAX];
	snprintf(dir, sizeof dir, "%s/services", standin_dir());
	mkdirs(dir);
	return sc_handle(SC_MANAGER_MAGIC, NULL);
}

WINAPI_EXPORT HANDLE CreateServiceA(HANDLE manager, const char *name, const char *display, DWORD access, DWORD type,
	DWORD start, DWORD error_control, const char *binary, const char *group, const char *tag, const char *dependencies,
	const char *account, const char *password)
{
	char path[PATH_MAX], value[16];
	static const char *modes[] = { "Boot", "System", "Auto", "Manual", "Disabled" };
	if (!manager || ((SC_HANDLE_DATA *)manager)->magic != SC_MANAGER_MAGIC || !name || !*name) {
		set_error(ERROR_INVALID_HANDLE);
		return NULL;
	}
	if (service_get(name, "State", value, sizeof value) == 0) {
		set_error(ERROR_SERVICE_EXISTS);
		return NULL;
	}
	service_file(name, path, sizeof path);
	FILE *f = fopen(path, "w");
	if (!f) {
		set_error(ERROR_PATH_NOT_FOUND);
		return NULL;
	}
	fprintf(f, "DisplayName=%s\nDescription=\nPathName=%s\nStartMode=%s\nState=Stopped\nServiceType=%s\nProcessId=0\n",
		display ? display : name, binary ? binary : "", start <= 4 ? modes[start] : "Manual",
		type == 1 ? "Kernel Driver" : type == 2 ? "File System Driver" : type == 0x20 ? "Share Process" : "Own Process");
	fclose(f);
	set_error(0);
	return sc_handle(SC_SERVICE_MAGIC, name);
}

WINAPI_EXPORT HANDLE OpenServiceA(HANDLE manager, const char *name, DWORD access)
{
	char value[64];
	if (!name || service_get(name, "State", value, sizeof value) != 0) {
		set_error(ERROR_SERVICE_DOES_NOT_EXIST);
		return NULL;
	}
	return sc_handle(SC_SERVICE_MAGIC, name);
}

WINAPI_EXPORT BOOL StartServiceA(HANDLE service, DWORD argc, const char **argv)
{
	char state[64], mode[64];
	SC_HANDLE_DATA *s = sc_service(service);
	if (!s)
		return 0;
	if (service_get(s->name, "State", state, sizeof state) != 0) {
		set_error(ERROR_SERVICE_DOES_NOT_EXIST);
		return 0;
	}
	service_get(s->name, "StartMode", mode, sizeof mode);
	if (strcasecmp(mode, "Disabled") == 0) {
		set_error(ERROR_SERVICE_DISABLED);
		return 0;
	}
	if (strcasecmp(state, "Stopped") != 0 && state[0]) {
		set_error(ERROR_SERVICE_ALREADY_RUNNING);
		return 0;
	}
	service_set(s->name, "State", "Running");
	set_error(0);
	return 1;
}

typedef struct {
	DWORD dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode, dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
} SERVICE_STATUS;

static BOOL fill_status(const char *name, SERVICE_STATUS *status)
{
	char state[64], type[64];
	if (service_get(name, "State", state, sizeof state) != 0) {
		set_error(ERROR_SERVICE_DOES_NOT_EXIST);
		return 0;
	}
	service_get(name, "ServiceType", type, sizeof type);
	if (status) {
		memset(status, 0, sizeof *status);
		status->dwServiceType = strstr(type, "Kernel") ? 1 : strstr(type, "File System") ? 2 : strstr(type, "Share") ? 0x20 : 0x10;
		status->dwCurrentState = strcasecmp(state, "Running") == 0 ? 4 : strcasecmp(state, "Paused") == 0 ? 7 : 1;
		status->dwControlsAccepted = status->dwCurrentState == 1 ? 0 : 1; /* SERVICE_ACCEPT_STOP */
	}
	return 1;
}

WINAPI_EXPORT BOOL ControlService(HANDLE service, DWORD control, SERVICE_STATUS *status)
{
	char state[64];
	SC_HANDLE_DATA *s = sc_service(service);
	if (!s || service_get(s->name, "State", state, sizeof state) != 0)
		return 0;
	if (control == 1) { /* SERVICE_CONTROL_STOP */
		if (strcasecmp(state, "Stopped") == 0 || !state[0]) {
			fill_status(s->name, status);
			set_error(ERROR_SERVICE_NOT_ACTIVE);
			return 0;
		}
		service_set(s->name, "State", "Stopped");
	}
	else if (control == 2 && strcasecmp(state, "Running") == 0) /* SERVICE_CONTROL_PAUSE */
		service_set(s->name, "State", "Paused");
	else if (control == 3 && strcasecmp(state, "Paused") == 0) /* SERVICE_CONTROL_CONTINUE */
		service_set(s->name, "State", "Running");
	return fill_status(s->name, status);
}

WINAPI_EXPORT BOOL QueryServiceStatus(HANDLE service, SERVICE_STATUS *status)
{
	SC_HANDLE_DATA *s = sc_service(service);
	return s ? fill_status(s->name, status) : 0;
}

WINAPI_EXPORT BOOL DeleteService(HANDLE service)
{
	char path[PATH_MAX];
	SC_HANDLE_DATA *s = sc_service(service);
	if (!s)
		return 0;
	service_file(s->name, path, sizeof path);
	if (unlink(path) != 0) {
		set_error(ERROR_SERVICE_DOES_NOT_EXIST);
		return 0;
	}
	return 1;
}

WINAPI_EXPORT BOOL CloseServiceHandle(HANDLE handle)
{
	SC_HANDLE_DATA *h = handle;
	if (!h || (h->magic != SC_MANAGER_MAGIC && h->magic != SC_SERVICE_MAGIC)) {
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	h->magic = 0;
	free(h);
	return 1;
}

/* ---------------------------------------------------------------- the RegHook and FileHook devices
 *
 * hookclient drops each request as a file NAME.req into $WINAPI_STANDIN_DIR/devices/DEVICE/
 * (lines: function, pid, path, value) and waits for NAME.verdict ("allowed" or "denied"). The
 * device takes the requests whenever the manager calls it: one outside the filter (and not from
 * a prisoner) is allowed and logged at once; one inside waits in the slot of its function until
 * CLEAR_LOCK gives the verdict. While the device is hooked, the file "hooked" in its folder tells
 * hookclient that someone decides. */

#define DEV_MAGIC 0x44455643
#define DEV_CLOSED 0x434c4f53
#define MAX_SLOTS 3 /* FileHook: read, write, delete; RegHook: the first two, create key and set value */
#define SLOTS(d) ((d)->is_file ? 3 : 2)
#define MAX_LOG 256
#define KEY_LEN 520
#define VALUE_LEN 260

enum { ACCESS_ALLOW = 0, ACCESS_DENY = 1, ACCESS_UNDEFINED = 2 };

typedef struct {
	int busy;
	char request[PATH_MAX];
	int32_t pid;
	int32_t prison;
	char path[KEY_LEN];
	char value[VALUE_LEN];
} SLOT;

typedef struct {
	int32_t pid;
	int32_t access;
	char path[KEY_LEN];
} LOG_RECORD;

typedef struct {
	int magic;
	int is_file;
	char dir[PATH_MAX];
	pthread_mutex_t lock;
	int hooked, logging;
	char *filter;     /* multi-string: keys, or folders */
	char *extensions; /* multi-string: file extensions */
	char *prisoners;  /* multi-string: program names */
	SLOT slots[MAX_SLOTS];
	LOG_RECORD log[MAX_LOG];
	int log_count;
} DEVICE;

WINAPI_EXPORT HANDLE CreateFileA(const char *name, DWORD access, DWORD share, void *security, DWORD disposition, DWORD flags, HANDLE tmpl)
{
	char state[64];
	if (!name || strncmp(name, "\\\\.\\", 4) != 0) {
		set_error(ERROR_FILE_NOT_FOUND);
		return INVALID_HANDLE_VALUE;
	}
	const char *device = name + 4;
	int is_file = strcasecmp(device, "FileHook") == 0;
	if ((!is_file && strcasecmp(device, "RegHook") != 0)
		|| service_get(device, "State", state, sizeof state) != 0 || strcasecmp(state, "Running") != 0) {
		set_error(ERROR_FILE_NOT_FOUND);
		return INVALID_HANDLE_VALUE;
	}
	DEVICE *d = calloc(1, sizeof *d);
	d->magic = DEV_MAGIC;
	d->is_file = is_file;
	snprintf(d->dir, sizeof d->dir, "%s/devices/%s", standin_dir(), device);
	mkdirs(d->dir);
	pthread_mutex_init(&d->lock, NULL);
	set_error(0);
	return d;
}

static void device_mark_hooked(DEVICE *d, int hooked)
{
	char path[PATH_MAX];
	snprintf(path, sizeof path, "%s/hooked", d->dir);
	if (hooked) {
		FILE *f = fopen(path, "w");
		if (f)
			fclose(f);
	}
	else
		unlink(path);
	d->hooked = hooked;
}

static int multi_contains_prefix(const char *multi, const char *s)
{
	for (const char *p = multi; p && *p; p += strlen(p) + 1)
		if (strncasecmp(s, p, strlen(p)) == 0)
			return 1;
	return 0;
}

static int multi_contains(const char *multi, const char *s)
{
	for (const char *p = multi; p && *p; p += strlen(p) + 1)
		if (strcasecmp(s, p) == 0)
			return 1;
	return 0;
}

/* A copy of the multi-string at in (at most size bytes). */
static char *multi_copy(const char *in, size_t size, size_t *used)
{
	size_t n = 0;
	while (n + 1 < size && (in[n] || in[n + 1]))
		n++;
	n = n + 2 <= size ? n + 2 : size;
	char *out = calloc(n + 2, 1);
	memcpy(out, in, n);
	if (used)
		*used = n;
	return out;
}

/* The program name of a process (its file name less the extension), as FramePrison lists it. */
static void process_name(int32_t pid, char *name, size_t size)
{
	char link[64], target[PATH_MAX];
	snprintf(link, sizeof link, "/proc/%d/exe", (int)pid);
	ssize_t n = readlink(link, target, sizeof target - 1);
	name[0] = 0;
	if (n <= 0)
		return;
	target[n] = 0;
	char *deleted = strstr(target, " (deleted)");
	if (deleted)
		*deleted = 0;
	snprintf(name, size, "%s", strrchr(target, '/') + 1);
	char *dot = strrchr(name, '.');
	if (dot && dot != name)
		*dot = 0;
}

static int in_filter(DEVICE *d, const char *path)
{
	if (!d->is_file)
		return multi_contains_prefix(d->filter, path);
	if (!multi_contains_prefix(d->filter, path))
		return 0;
	const char *dot = strrchr(path, '.');
	const char *slash = strrchr(path, '/');
	return dot && (!slash || dot > slash) && multi_contains(d->extensions, dot + 1);
}

static void device_log(DEVICE *d, int32_t pid, int32_t access, const char *path)
{
	if (!d->logging)
		return;
	if (d->log_count == MAX_LOG) {
		memmove(d->log, d->log + 1, sizeof(LOG_RECORD) * (MAX_LOG - 1));
		d->log_count--;
	}
	LOG_RECORD *r = &d->log[d->log_count++];
	r->pid = pid;
	r->access = access;
	snprintf(r->path, sizeof r->path, "%s", path);
}

static void write_verdict(const char *request, int32_t access)
{
	char path[PATH_MAX + 16], tmp[PATH_MAX + 16];
	snprintf(path, sizeof path, "%.*s.verdict", (int)(strlen(request) - 4), request);
	snprintf(tmp, sizeof tmp, "%s.tmp", path);
	FILE *f = fopen(tmp, "w");
	if (!f)
		return;
	fputs(access == ACCESS_DENY ? "denied\n" : "allowed\n", f);
	fclose(f);
	rename(tmp, path);
}

/* Takes the requests hookclient dropped since the last call. */
static void device_poll(DEVICE *d)
{
	/* A request whose hookclient gave up (its file is gone) leaves its slot. */
	for (int i = 0; i < SLOTS(d); i++)
		if (d->slots[i].busy && access(d->slots[i].request, F_OK) != 0) {
			device_log(d, d->slots[i].pid, ACCESS_ALLOW, d->slots[i].path);
			d->slots[i].busy = 0;
		}
	DIR *dir = opendir(d->dir);
	if (!dir)
		return;
	struct dirent *e;
	while ((e = readdir(dir))) {
		size_t len = strlen(e->d_name);
		if (len < 5 || strcmp(e->d_name + len - 4, ".req") != 0)
			continue;
		char request[PATH_MAX], text[2048], verdict[PATH_MAX + 16];
		snprintf(request, sizeof request, "%s/%s", d->dir, e->d_name);
		snprintf(verdict, sizeof verdict, "%.*s.verdict", (int)(strlen(request) - 4), request);
		if (access(verdict, F_OK) == 0)
			continue; /* decided, not yet collected */
		int taken = 0;
		for (int i = 0; i < SLOTS(d); i++)
			taken |= d->slots[i].busy && strcmp(d->slots[i].request, request) == 0;
		if (taken || read_file(request, text, sizeof text) <= 0)
			continue;
		char *lines[4] = { "", "", "", "" };
		char *save = NULL, *tok = strtok_r(text, "\n", &save);
		for (int i = 0; i < 4 && tok; i++, tok = strtok_r(NULL, "\n", &save))
			lines[i] = tok;
		int function = atoi(lines[0]);
		int32_t pid = atoi(lines[1]);
		if (function < 0 || function >= SLOTS(d))
			function = 0;
		char name[256];
		process_name(pid, name, sizeof name);
		int prison = name[0] && multi_contains(d->prisoners, name);
		if (!d->hooked || (!prison && !in_filter(d, lines[2]))) {
			if (d->hooked)
				device_log(d, pid, ACCESS_ALLOW, lines[2]);
			write_verdict(request, ACCESS_ALLOW);
			continue;
		}
		SLOT *slot = &d->slots[function];
		if (slot->busy)
			continue; /* waits in the folder for its slot */
		slot->busy = 1;
		snprintf(slot->request, sizeof slot->request, "%s", request);
		slot->pid = pid;
		slot->prison = prison;
		snprintf(slot->path, sizeof slot->path, "%s", lines[2]);
		snprintf(slot->value, sizeof slot->value, "%s", lines[3]);
	}
	closedir(dir);
}

#define IO_FUNCTION(code) (((code) >> 2) & 0xFFF)

WINAPI_EXPORT BOOL DeviceIoControl(HANDLE handle, DWORD code, void *in, DWORD in_size, void *out, DWORD out_size,
	DWORD *returned, void *overlapped)
{
	DEVICE *d = handle;
	BOOL ok = 1;
	if (!d || d == INVALID_HANDLE_VALUE || (d->magic != DEV_MAGIC && d->magic != DEV_CLOSED)) {
		errno = EBADF;
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	if (returned)
		*returned = 0;
	pthread_mutex_lock(&d->lock);
	if (d->magic != DEV_MAGIC) {
		pthread_mutex_unlock(&d->lock);
		errno = EBADF;
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	switch (IO_FUNCTION(code)) {
	case 0x800: /* hook */
		device_mark_hooked(d, 1);
		break;
	case 0x801: /* unhook: whatever waits is let through */
		for (int i = 0; i < SLOTS(d); i++)
			if (d->slots[i].busy) {
				write_verdict(d->slots[i].request, ACCESS_ALLOW);
				d->slots[i].busy = 0;
			}
		device_mark_hooked(d, 0);
		break;
	case 0x802: /* logging */
		ok = in && in_size >= 4;
		if (ok)
			d->logging = *(int32_t *)in != 0;
		break;
	case 0x803: { /* filter: keys, or folders then extensions */
		size_t used = 0;
		ok = in && in_size > 0;
		if (!ok)
			break;
		free(d->filter);
		free(d->extensions);
		d->filter = multi_copy(in, in_size, &used);
		d->extensions = d->is_file && used < in_size ? multi_copy((char *)in + used, in_size - used, NULL) : NULL;
		break;
	}
	case 0x804: /* prisoners */
		ok = in && in_size > 0;
		if (ok) {
			free(d->prisoners);
			d->prisoners = multi_copy(in, in_size, NULL);
		}
		break;
	case 0x805: { /* the wait slots, each as RECORD_*_WAIT */
		size_t rec = 12 + KEY_LEN + (d->is_file ? 0 : VALUE_LEN);
		device_poll(d);
		ok = out && out_size >= rec * SLOTS(d);
		if (!ok) {
			set_error(ERROR_INSUFFICIENT_BUFFER);
			break;
		}
		memset(out, 0, rec * SLOTS(d));
		for (int i = 0; i < SLOTS(d); i++) {
			char *p = (char *)out + rec * i;
			SLOT *s = &d->slots[i];
			if (!s->busy)
				continue;
			int32_t head[3] = { s->pid, ACCESS_UNDEFINED, s->prison };
			memcpy(p, head, sizeof head);
			snprintf(p + 12, KEY_LEN, "%s", s->path);
			if (!d->is_file)
				snprintf(p + 12 + KEY_LEN, VALUE_LEN, "%s", s->value);
		}
		if (returned)
			*returned = (DWORD)(rec * SLOTS(d));
		break;
	}
	case 0x806: { /* the decided requests since the last call: count, then RECORDs */
		size_t rec = sizeof(LOG_RECORD);
		device_poll(d);
		ok = out && out_size >= 4;
		if (!ok) {
			set_error(ERROR_INSUFFICIENT_BUFFER);
			break;
		}
		int n = d->log_count;
		if ((size_t)n > (out_size - 4) / rec)
			n = (int)((out_size - 4) / rec);
		*(int32_t *)out = n;
		memcpy((char *)out + 4, d->log, rec * n);
		memmove(d->log, d->log + n, rec * (d->log_count - n));
		d->log_count -= n;
		if (returned)
			*returned = (DWORD)(4 + rec * n);
		break;
	}
	case 0x807: { /* the verdict for a slot */
		int32_t *args = in;
		ok = in && in_size >= 8 && args[0] >= 0 && args[0] < SLOTS(d) && d->slots[args[0]].busy;
		if (!ok) {
			set_error(ERROR_INVALID_PARAMETER);
			break;
		}
		SLOT *s = &d->slots[args[0]];
		int32_t verdict = args[1] == ACCESS_DENY ? ACCESS_DENY : ACCESS_ALLOW;
		write_verdict(s->request, verdict);
		device_log(d, s->pid, verdict, s->path);
		s->busy = 0;
		break;
	}
	default:
		ok = 0;
		set_error(ERROR_INVALID_PARAMETER);
	}
	pthread_mutex_unlock(&d->lock);
	if (!ok)
		errno = EINVAL;
	return ok;
}

/* ---------------------------------------------------------------- WinInet, through the system proxy setting */

#define INET_MAGIC 0x494e4554

typedef struct {
	int magic;
	int kind; /* 0 session, 1 connection, 2 request */
	char host[256];
	int port;
	char verb[16];
	char object[1024];
} INET_HANDLE;

static INET_HANDLE *inet_new(int kind)
{
	INET_HANDLE *h = calloc(1, sizeof *h);
	h->magic = INET_MAGIC;
	h->kind = kind;
	return h;
}

WINAPI_EXPORT HANDLE InternetOpenA(const char *agent, DWORD access_type, const char *proxy, const char *bypass, DWORD flags)
{
	return inet_new(0);
}

WINAPI_EXPORT HANDLE InternetConnectA(HANDLE session, const char *server, uint16_t port, const char *user, const char *password,
	DWORD service, DWORD flags, intptr_t context)
{
	INET_HANDLE *s = session;
	if (!s || s->magic != INET_MAGIC || !server) {
		set_error(ERROR_INVALID_HANDLE);
		return NULL;
	}
	INET_HANDLE *c = inet_new(1);
	snprintf(c->host, sizeof c->host, "%s", server);
	c->port = port ? port : 80;
	return c;
}

WINAPI_EXPORT HANDLE HttpOpenRequestA(HANDLE connect, const char *verb, const char *object, const char *version,
	const char *referer, const char **accept, DWORD flags, intptr_t context)
{
	INET_HANDLE *c = connect;
	if (!c || c->magic != INET_MAGIC || c->kind != 1) {
		set_error(ERROR_INVALID_HANDLE);
		return NULL;
	}
	INET_HANDLE *r = inet_new(2);
	snprintf(r->host, sizeof r->host, "%s", c->host);
	r->port = c->port;
	snprintf(r->verb, sizeof r->verb, "%s", verb && *verb ? verb : "GET");
	/* WinInet takes the object name as a URL path: backslashes become slashes. */
	snprintf(r->object, sizeof r->object, "%s%s", object && (*object == '/' || *object == '\\') ? "" : "/", object ? object : "");
	for (char *p = r->object; *p; p++)
		if (*p == '\\')
			*p = '/';
	return r;
}

/* Mono's garbage collector stops threads with signals, which interrupt blocking calls: a
 * connect so interrupted goes on, and is waited for here. */
static int connect_finish(int fd)
{
	struct pollfd p = { fd, POLLOUT, 0 };
	int err = 0;
	socklen_t len = sizeof err;
	int n;
	while ((n = poll(&p, 1, 10000)) < 0 && errno == EINTR)
		;
	return n == 1 && getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &len) == 0 && err == 0;
}

static int tcp_connect(const char *host, int port)
{
	struct addrinfo hints = { 0 }, *res, *ai;
	char service[16];
	int fd = -1;
	hints.ai_socktype = SOCK_STREAM;
	snprintf(service, sizeof service, "%d", port);
	if (getaddrinfo(host, service, &hints, &res) != 0)
		return -1;
	for (ai = res; ai; ai = ai->ai_next) {
		fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
		if (fd < 0)
			continue;
		struct timeval tv = { 10, 0 };
		setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
		setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
		if (connect(fd, ai->ai_addr, ai->ai_addrlen) == 0 || (errno == EINTR && connect_finish(fd)))
			break;
		close(fd);
		fd = -1;
	}
	freeaddrinfo(res);
	return fd;
}

static int send_all(int fd, const char *data, size_t len)
{
	while (len) {
		ssize_t n = send(fd, data, len, 0);
		if (n < 0 && errno == EINTR)
			continue;
		if (n <= 0)
			return -1;
		data += n;
		len -= (size_t)n;
	}
	return 0;
}

/* Sends the request, to the proxy of http_proxy where one is set, and reads the response's
 * status line: TRUE once the server has answered. */
WINAPI_EXPORT BOOL HttpSendRequestA(HANDLE request, const char *headers, DWORD headers_length, const char *optional, DWORD optional_length)
{
	INET_HANDLE *r = request;
	char proxy_host[256] = "", head[4096];
	int proxy_port = 0;
	if (!r || r->magic != INET_MAGIC || r->kind != 2) {
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	const char *proxy = getenv("http_proxy") ? getenv("http_proxy") : getenv("HTTP_PROXY");
	if (proxy && *proxy) {
		const char *p = strstr(proxy, "://") ? strstr(proxy, "://") + 3 : proxy;
		size_t n = strcspn(p, ":/");
		snprintf(proxy_host, sizeof proxy_host, "%.*s", (int)n, p);
		proxy_port = p[n] == ':' ? atoi(p + n + 1) : 80;
	}
	int fd = proxy_host[0] ? tcp_connect(proxy_host, proxy_port) : tcp_connect(r->host, r->port);
	if (fd < 0) {
		set_error(ERROR_INTERNET_CANNOT_CONNECT);
		return 0;
	}
	size_t hlen = headers ? (headers_length == (DWORD)-1 ? strlen(headers) : headers_length) : 0;
	int n;
	if (proxy_host[0])
		n = snprintf(head, sizeof head, "%s http://%s:%d%s HTTP/1.0\r\n", r->verb, r->host, r->port, r->object);
	else
		n = snprintf(head, sizeof head, "%s %s HTTP/1.0\r\n", r->verb, r->object);
	n += snprintf(head + n, sizeof head - n, "Host: %s\r\nContent-Length: %u\r\n%.*s", r->host, (unsigned)optional_length, (int)hlen, headers ? headers : "");
	if (hlen < 2 || strncmp(head + n - 2, "\r\n", 2) != 0)
		n += snprintf(head + n, sizeof head - n, "\r\n");
	n += snprintf(head + n, sizeof head - n, "\r\n");
	char status[64] = "";
	ssize_t got = -1;
	BOOL ok = send_all(fd, head, (size_t)n) == 0 && (optional_length == 0 || send_all(fd, optional, optional_length) == 0);
	while (ok && (got = recv(fd, status, sizeof status - 1, 0)) < 0 && errno == EINTR)
		;
	ok = ok && got > 0 && strncmp(status, "HTTP/", 5) == 0;
	close(fd);
	if (!ok)
		set_error(ERROR_INTERNET_CANNOT_CONNECT);
	return ok;
}

WINAPI_EXPORT BOOL InternetCloseHandle(HANDLE handle)
{
	INET_HANDLE *h = handle;
	if (!h || h->magic != INET_MAGIC) {
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	h->magic = 0;
	free(h);
	return 1;
}

/* ---------------------------------------------------------------- shlwapi */

#define URL_ESCAPE_SEGMENT_ONLY 0x00002000
#define URL_ESCAPE_PERCENT 0x00001000

/* Escapes the characters a URL may not hold as they are (controls, spaces, non-ASCII and
 * " < > \ ^ ` { | } [ ] ~), as %XX; '%' only with URL_ESCAPE_PERCENT. Without
 * URL_ESCAPE_SEGMENT_ONLY nothing after a '?' or '#' is escaped. */
WINAPI_EXPORT int32_t UrlEscapeA(const char *url, char *escaped, DWORD *size, DWORD flags)
{
	static const char unsafe[] = " \"<>\\^`{|}[]~";
	static const char hex[] = "0123456789ABCDEF";
	if (!url || !escaped || !size)
		return (int32_t)0x80070057; /* E_INVALIDARG */
	size_t need = 1;
	int stop = 0;
	for (const unsigned char *p = (const unsigned char *)url; *p; p++) {
		if (!(flags & URL_ESCAPE_SEGMENT_ONLY) && (*p == '?' || *p == '#'))
			stop = 1;
		int esc = !stop && (*p < 0x20 || *p >= 0x7F || strchr(unsafe, *p) || (*p == '%' && (flags & URL_ESCAPE_PERCENT)));
		need += esc ? 3 : 1;
	}
	if (need > *size) {
		*size = (DWORD)need;
		return (int32_t)0x80004003; /* E_POINTER */
	}
	char *o = escaped;
	stop = 0;
	for (const unsigned char *p = (const unsigned char *)url; *p; p++) {
		if (!(flags & URL_ESCAPE_SEGMENT_ONLY) && (*p == '?' || *p == '#'))
			stop = 1;
		if (!stop && (*p < 0x20 || *p >= 0x7F || strchr(unsafe, *p) || (*p == '%' && (flags & URL_ESCAPE_PERCENT)))) {
			*o++ = '%';
			*o++ = hex[*p >> 4];
			*o++ = hex[*p & 15];
		}
		else
			*o++ = (char)*p;
	}
	*o = 0;
	*size = (DWORD)(o - escaped);
	return 0;
}

/* ---------------------------------------------------------------- kernel32: handles */

WINAPI_EXPORT BOOL CloseHandle(HANDLE handle)
{
	DEVICE *d = handle;
	if (!d || d == INVALID_HANDLE_VALUE || d->magic != DEV_MAGIC) {
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	pthread_mutex_lock(&d->lock);
	for (int i = 0; i < SLOTS(d); i++)
		if (d->slots[i].busy)
			write_verdict(d->slots[i].request, ACCESS_ALLOW);
	if (d->hooked)
		device_mark_hooked(d, 0);
	d->magic = DEV_CLOSED;
	free(d->filter);
	free(d->extensions);
	free(d->prisoners);
	d->filter = d->extensions = d->prisoners = NULL;
	pthread_mutex_unlock(&d->lock);
	/* The record is kept: a thread still calling DeviceIoControl with the closed handle finds it
	 * closed, as Windows answers ERROR_INVALID_HANDLE. */
	return 1;
}
