/* Stand-in for the vendor's native ash_inet2.dll (registration, analytics, update and support SDK), interface version 2, as declared by Brivelin.CyUtil.Win32.AshInet2Api. */
/*
 * Plain behaviour: initialisation and the start checks answer Ok; there is no registration key and
 * no full version, so a trial stays a trial; the menus have no items; contacting support is allowed,
 * and a sent problem report (its text and the files added to it) is written into the folder named
 * by the environment variable ASH_INET2_REPORT_DIR. Every other call is accepted and does nothing.
 * Strings cross as UTF-16 (UnmanagedType.LPWStr); enums and BOOL as 32-bit ints.
 * Build: gcc -shared -fPIC -o libash_inet2.so ash_inet2.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define AINET_API __declspec(dllexport)
#define AINET_CALL __stdcall
#else
#define AINET_API __attribute__((visibility("default")))
#define AINET_CALL
#endif

typedef uint16_t wchar16;

enum { AINET_OK = 0, AINET_ERROR = 3, AINET_TRUE_RESULT = 8 };
enum { SW_10DAYS_PLUS_20 = 0 };

#define MAX_ITEMS 64
#define REPORT_DIR_ENV "ASH_INET2_REPORT_DIR"

/* One attachment of the pending problem report: a file path, or text held in memory. */
typedef struct
{
    char *path;
    char *text;
    char *ext;
} report_item;

static report_item report[MAX_ITEMS];
static int report_count = 0;

static size_t wlen(const wchar16 *s)
{
    size_t n = 0;
    while (s && s[n])
        n++;
    return n;
}

/* UTF-16 to a newly allocated UTF-8 string (NULL gives ""). */
static char *to_utf8(const wchar16 *s)
{
    size_t n = wlen(s), i, o = 0;
    char *r = malloc(n * 4 + 1);
    for (i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80)
            r[o++] = (char)c;
        else if (c < 0x800)
        {
            r[o++] = (char)(0xC0 | (c >> 6));
            r[o++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            r[o++] = (char)(0xE0 | (c >> 12));
            r[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            r[o++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            r[o++] = (char)(0xF0 | (c >> 18));
            r[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            r[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            r[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    r[o] = 0;
    return r;
}

static wchar16 *wdup(const wchar16 *s)
{
    size_t n = wlen(s);
    wchar16 *r = calloc(n + 1, sizeof(wchar16));
    if (n)
        memcpy(r, s, n * sizeof(wchar16));
    return r;
}

static void clear_report(void)
{
    int i;
    for (i = 0; i < report_count; i++)
    {
        free(report[i].path);
        free(report[i].text);
        free(report[i].ext);
    }
    report_count = 0;
}

static int write_bytes(const char *dir, const char *name, const char *data, size_t len)
{
    char *target = malloc(strlen(dir) + strlen(name) + 2);
    FILE *f;
    int ok;
    sprintf(target, "%s/%s", dir, name);
    f = fopen(target, "wb");
    free(target);
    if (!f)
        return 0;
    ok = fwrite(data, 1, len, f) == len;
    return fclose(f) == 0 && ok;
}

static int copy_file(const char *dir, const char *path)
{
    const char *name = strrchr(path, '/');
    const char *bs = strrchr(path, '\\');
    FILE *f = fopen(path, "rb");
    char *data;
    long len;
    int ok;
    if (bs && (!name || bs > name))
        name = bs;
    name = name ? name + 1 : path;
    if (!f)
        return 0;
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(len > 0 ? len : 1);
    ok = len >= 0 && fread(data, 1, len, f) == (size_t)len;
    fclose(f);
    ok = ok && write_bytes(dir, name, data, len);
    free(data);
    return ok;
}

AINET_API int32_t AINET_CALL ainet_Init(int32_t nVersion) { return AINET_OK; }
AINET_API void AINET_CALL ainet_SetOption(int32_t nOption, int32_t bActivate) { }
AINET_API void AINET_CALL ainet_SetBaseFolder(const wchar16 *sBaseFolder) { }
AINET_API void AINET_CALL ainet_SetProductID(const wchar16 *sProduct) { }
AINET_API void AINET_CALL ainet_SetProductVersion(const wchar16 *sVersion) { }
AINET_API void AINET_CALL ainet_SetProductName(const wchar16 *sName) { }
AINET_API void AINET_CALL ainet_SetProductLang(const wchar16 *sLang) { }
AINET_API int32_t AINET_CALL ainet_StartAllChecks(void *hParentWnd) { return AINET_OK; }
AINET_API void AINET_CALL ainet_SetRegistryKey(uintptr_t hBaseKey, const wchar16 *sKey) { }
AINET_API void AINET_CALL ainet_SetUserRegistryKey(uintptr_t hBaseKey, const wchar16 *sKey) { }
AINET_API void AINET_CALL ainet_SetRegisterRegistryKey(uintptr_t hBaseKey, const wchar16 *sKey) { }
AINET_API void AINET_CALL ainet_SetSystemRegistryKey(uintptr_t hBaseKey, const wchar16 *sKey) { }
AINET_API void AINET_CALL ainet_Shutdown(void *hParentWnd) { }
AINET_API void AINET_CALL ainet_Destroy(void) { clear_report(); }

AINET_API int32_t AINET_CALL ainet_InitRegistrationManager(const wchar16 *sSecret, const wchar16 *sKeyVersion, const wchar16 *sKeyID,
                                                           const wchar16 *sVal1, const wchar16 *sVal2, const wchar16 *sVal3) { return AINET_OK; }
AINET_API int32_t AINET_CALL ainet_InitAnalyticsManager(void) { return AINET_OK; }
AINET_API void AINET_CALL ainet_AnalyticsManagerStartFeature(const wchar16 *sID) { }
AINET_API void AINET_CALL ainet_AnalyticsManagerEndFeature(const wchar16 *sID) { }

/* No registration key: an empty wide string, released by ainet_FreeWideString. */
AINET_API wchar16 *AINET_CALL ainet_RegistrationManagerGetKey(void) { return calloc(1, sizeof(wchar16)); }
AINET_API void AINET_CALL ainet_FreeWideString(wchar16 *str) { free(str); }
AINET_API void AINET_CALL ainet_FreeString(wchar16 *sBuffer) { free(sBuffer); }
AINET_API int32_t AINET_CALL ainet_RegistrationManagerGetSharewareType(void) { return SW_10DAYS_PLUS_20; }
AINET_API int32_t AINET_CALL ainet_RegistrationManagerIsFullVersion(void) { return 0; }
AINET_API wchar16 *AINET_CALL ainet_GetProductDisplayVersion(const wchar16 *sVersion) { return wdup(sVersion); }

AINET_API int32_t AINET_CALL ainet_StartManualUpdateCheck(void *hParentWnd) { return AINET_OK; }
AINET_API int32_t AINET_CALL ainet_OpenWebTargetInBrowser2(const wchar16 *sTarget, const wchar16 *sAdditionalParams) { return 1; }

AINET_API int32_t AINET_CALL ainet_GetMenuItemsCount(int32_t menu) { return 0; }
AINET_API int32_t AINET_CALL ainet_GetMenuItemsID(int32_t menu, int32_t nIndex) { return 0; }
AINET_API const wchar16 *AINET_CALL ainet_GetMenuItemsText(int32_t menu, int32_t nIndex) { return NULL; }
AINET_API void *AINET_CALL ainet_GetMenuItemsImage(int32_t menu, int32_t nIndex) { return NULL; }
AINET_API int32_t AINET_CALL ainet_ProcessMenuItem(void *hParentWnd, int32_t nID) { return AINET_OK; }

AINET_API int32_t AINET_CALL ainet_CanContactSupport(void *hParentWnd) { return AINET_TRUE_RESULT; }

AINET_API int32_t AINET_CALL ainet_ProblemReportClearFiles(void)
{
    clear_report();
    return AINET_OK;
}

AINET_API int32_t AINET_CALL ainet_ProblemReportAddFile(const wchar16 *filename)
{
    if (report_count == MAX_ITEMS)
        return AINET_ERROR;
    report[report_count].path = to_utf8(filename);
    report[report_count].text = NULL;
    report[report_count].ext = NULL;
    report_count++;
    return AINET_OK;
}

AINET_API int32_t AINET_CALL ainet_ProblemReportAddTextInMemory(const wchar16 *pAttachment, const wchar16 *pExtension)
{
    if (report_count == MAX_ITEMS)
        return AINET_ERROR;
    report[report_count].path = NULL;
    report[report_count].text = to_utf8(pAttachment);
    report[report_count].ext = to_utf8(pExtension);
    report_count++;
    return AINET_OK;
}

/* Writes each text as ProblemReport<n><extension> and copies each file under its own name. */
AINET_API int32_t AINET_CALL ainet_ProblemReportSend(void *hParentWnd)
{
    const char *dir = getenv(REPORT_DIR_ENV);
    int i, texts = 0, ok = dir != NULL && *dir != 0;
    for (i = 0; ok && i < report_count; i++)
    {
        if (report[i].path)
            ok = copy_file(dir, report[i].path);
        else
        {
            char name[64];
            snprintf(name, sizeof(name), "ProblemReport%d%s", ++texts, report[i].ext);
            ok = write_bytes(dir, name, report[i].text, strlen(report[i].text));
        }
    }
    clear_report();
    return ok ? AINET_OK : AINET_ERROR;
}
