/* native64.c - stands in for AutomationPanel.Nativex64.dll (ConsoleNativeUtil):
 * - units: the table UNITS below (each unit: its quantity, and gain/offset to
 *   the quantity's SI unit) and SYS (the SI / metric / English unit of each
 *   quantity); unit system 3 (and any other number) keeps the original unit.
 * - TranslateString: the text itself, or its translation from
 *   $SUPPORTDIR/Translate.txt ("text=translation" lines, UTF-8; "\n", "\t",
 *   "\=" and "\\" escapes; ';' starts a comment line).
 * - CheckMenuSecurity / CheckApplicationSecurity / GetUsers: $SUPPORTDIR/
 *   Permissions.ini, sections [Menus] and [Applications] with "name=allow|deny"
 *   lines (a bare "name" line also denies; "*" is the default of the section;
 *   applications match by full path or file name); [Users] lists user names.
 *   No file (or no entry): everything allowed, but for an "All Tasks" name,
 *   which the file must allow by its own line or by "*".
 * - LogCreate/LogWrite/LogSetMode/LogDestroy: lines "time<TAB>type<TAB>text"
 *   appended to $SUPPORTDIR/Logs/<title>.log; mode 0 pauses a log.
 * - FindSupportFiles_* / _FindSupportFile: files under $SUPPORTDIR\<SubDir>
 *   (Pattern: wildcards, several separated by ';'; Flags bit 1 = subfolders
 *   too), full paths, sorted. _FindSupportFile looks in SubDir, then its
 *   subfolders, then the whole solution folder.
 * - TimeStamp_*: local time "YYYY-MM-DD HH:MM:SS" (FormatTime flags: bit 1
 *   adds ".ffffff", bit 2 = UTC; SecsUSecsToSystemTime adds ".mmm").
 * Length protocol of the StringBuilder calls: 0 = done, >0 = size needed
 * (incl. NUL) when the buffer is too small, <0 = unknown. */
#define _GNU_SOURCE
#include "common.h"
#include <dirent.h>
#include <fnmatch.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>

/* ---- units ------------------------------------------------------------------ */
static const struct { const char *u, *q; double g, o; } UNITS[] = {
    {"K", "Temperature", 1, 0}, {"degC", "Temperature", 1, 273.15}, {"degF", "Temperature", 5.0 / 9, 459.67 * 5 / 9},
    {"Pa", "Pressure", 1, 0}, {"kPa", "Pressure", 1e3, 0}, {"bar", "Pressure", 1e5, 0}, {"mbar", "Pressure", 100, 0},
    {"psi", "Pressure", 6894.757293168, 0},
    {"rad/s", "Rotational Speed", 1, 0}, {"rpm", "Rotational Speed", 0.10471975511965977, 0},
    {"m3/s", "Volume Flow", 1, 0}, {"L/min", "Volume Flow", 1.0 / 60000, 0}, {"gal/min", "Volume Flow", 3.785411784e-3 / 60, 0},
    {"Nm", "Torque", 1, 0}, {"lbf.ft", "Torque", 1.3558179483314, 0},
    {"m", "Length", 1, 0}, {"mm", "Length", 1e-3, 0}, {"in", "Length", 0.0254, 0}, {"ft", "Length", 0.3048, 0},
    {"kg", "Mass", 1, 0}, {"lbm", "Mass", 0.45359237, 0},
    {"N", "Force", 1, 0}, {"kN", "Force", 1e3, 0}, {"lbf", "Force", 4.4482216152605, 0},
    {"W", "Power", 1, 0}, {"kW", "Power", 1e3, 0}, {"hp", "Power", 745.69987158227, 0},
    {"s", "Time", 1, 0}, {"min", "Time", 60, 0}, {"h", "Time", 3600, 0},
    {"V", "Voltage", 1, 0}, {"mV", "Voltage", 1e-3, 0}, {"A", "Current", 1, 0}, {"%", "Ratio", 1, 0},
};
static const char *SYS[][4] = {      /* quantity, SI, metric, English */
    {"Temperature", "K", "degC", "degF"}, {"Pressure", "Pa", "bar", "psi"},
    {"Rotational Speed", "rad/s", "rpm", "rpm"}, {"Volume Flow", "m3/s", "L/min", "gal/min"},
    {"Torque", "Nm", "Nm", "lbf.ft"}, {"Length", "m", "mm", "in"}, {"Mass", "kg", "kg", "lbm"},
    {"Force", "N", "N", "lbf"}, {"Power", "W", "kW", "hp"}, {"Time", "s", "s", "s"},
    {"Voltage", "V", "V", "V"}, {"Current", "A", "A", "A"}, {"Ratio", "%", "%", "%"},
};
#define NU (int)(sizeof UNITS / sizeof *UNITS)
#define NS (int)(sizeof SYS / sizeof *SYS)

static int unit(const char *u)
{
    for (int i = 0; u && i < NU; i++) if (!strcmp(UNITS[i].u, u)) return i;
    for (int i = 0; u && i < NU; i++) if (!strcasecmp(UNITS[i].u, u)) return i;
    return -1;
}
static int quantity(const char *q) { for (int i = 0; q && i < NS; i++) if (!strcasecmp(SYS[i][0], q)) return i; return -1; }

EXPORT int GetConversionFactor(const char *src, const char *dst, double *m, double *b)
{
    int a = unit(src), z = unit(dst);
    *m = 1, *b = 0;
    if (src && dst && !strcmp(src, dst)) return 1;
    if (a < 0 || z < 0 || strcmp(UNITS[a].q, UNITS[z].q)) return 0;
    *m = UNITS[a].g / UNITS[z].g, *b = (UNITS[a].o - UNITS[z].o) / UNITS[z].g;
    return 1;
}

EXPORT int GetUnitConvertInfo(const char *from, int sys, char *label, int n, double *m, double *b)
{
    int u = unit(from), q = u < 0 ? -1 : quantity(UNITS[u].q);
    const char *to = sys >= 0 && sys <= 2 && q >= 0 ? SYS[q][sys + 1] : from ? from : "";
    ap_put(label, n, to);
    return GetConversionFactor(from ? from : "", to, m, b);
}

/* Join the strings chosen by pick(i) with delim into buf: length protocol. */
static int join(char *buf, int n, const char *delim, int count, const char *(*pick)(int, const void *), const void *ctx)
{
    size_t cap = 64, o = 0;
    char *s = calloc(1, cap);
    for (int i = 0; i < count; i++) {
        const char *p = pick(i, ctx);
        if (!p) continue;
        size_t need = o + strlen(p) + strlen(delim) + 1;
        if (need > cap) s = realloc(s, cap = need * 2);
        o += (size_t)sprintf(s + o, "%s%s", o ? delim : "", p);
    }
    int r = ap_put(buf, n, s);
    free(s);
    return r;
}
static const char *pick_unit(int i, const void *q) { return !q || !strcmp(UNITS[i].q, q) ? UNITS[i].u : NULL; }
static const char *pick_quantity(int i, const void *c) { (void)c; return SYS[i][0]; }

EXPORT int FillUnitString(const char *u, char *buf, int n)
{
    int i = unit(u);
    if (i < 0) { ap_put(buf, n, ""); return -1; }
    return join(buf, n, "\n", NU, pick_unit, UNITS[i].q);
}
EXPORT int GetAllUnitTypes(char *buf, int n) { return join(buf, n, "\n", NS, pick_quantity, NULL); }
EXPORT int GetUnitType(const char *u, char *buf, int n) { int i = unit(u), r = ap_put(buf, n, i < 0 ? "" : UNITS[i].q); return i < 0 ? -1 : r; }
EXPORT int GetDefaultUnit(const char *q, char *buf, int n) { int i = quantity(q), r = ap_put(buf, n, i < 0 ? "" : SYS[i][1]); return i < 0 ? -1 : r; }
EXPORT int GetDelimitedUserUnits(char *buf, int n, const char *delim) { return join(buf, n, delim ? delim : "\n", NU, pick_unit, NULL); }

/* ---- translation ---------------------------------------------------------- */
static char **dict;
static int ndict;
static char dict_path[AP_PATH];
static time_t dict_mtime;
static pthread_mutex_t dict_mx = PTHREAD_MUTEX_INITIALIZER;

static char *unesc(char *s)
{
    char *o = s, *r = s;
    for (; *s; s++) {
        if (*s == '\\' && s[1]) { s++; *o++ = *s == 'n' ? '\n' : *s == 't' ? '\t' : *s; }
        else *o++ = *s;
    }
    *o = 0;
    return r;
}

static void load_dict(void)
{
    char path[AP_PATH], line[8192];
    struct stat st;
    ap_path(path, sizeof path, "Translate.txt", 1);
    time_t mt = stat(path, &st) ? 0 : st.st_mtime;
    if (!strcmp(path, dict_path) && mt == dict_mtime) return;
    for (int i = 0; i < 2 * ndict; i++) free(dict[i]);
    ndict = 0;
    snprintf(dict_path, sizeof dict_path, "%s", path), dict_mtime = mt;
    FILE *f = mt ? fopen(path, "r") : NULL;
    while (f && fgets(line, sizeof line, f)) {
        char *s = line, *eq;
        if (!strncmp(s, "\xEF\xBB\xBF", 3)) s += 3;
        s[strcspn(s, "\r\n")] = 0;
        if (*s == ';') continue;
        for (eq = s; *eq && *eq != '='; eq++) if (*eq == '\\' && eq[1]) eq++;
        if (!*eq || eq == s) continue;
        *eq = 0;
        dict = realloc(dict, sizeof *dict * (size_t)(2 * ndict + 2));
        dict[2 * ndict] = unesc(strdup(s)), dict[2 * ndict + 1] = unesc(strdup(eq + 1));
        ndict++;
    }
    if (f) fclose(f);
}

EXPORT int TranslateString(const uint16_t *text, uint16_t *out, int max)
{
    char *s = ap_utf16_to_utf8(text);
    const char *r = s;
    pthread_mutex_lock(&dict_mx);
    load_dict();
    for (int i = 0; i < ndict; i++) if (!strcmp(dict[2 * i], s)) { r = dict[2 * i + 1]; break; }
    int need = ap_utf8_to_utf16(r, out, out ? max : 0);
    pthread_mutex_unlock(&dict_mx);
    free(s);
    return need <= max ? 0 : need;
}

/* ---- security ---------------------------------------------------------------- */
static int allowed(const char *section, const char *a, const char *b)
{
    char ini[AP_PATH], v[256];
    ap_path(ini, sizeof ini, "Permissions.ini", 1);
    if ((a && ap_ini(ini, section, a, v, sizeof v)) || (b && ap_ini(ini, section, b, v, sizeof v)) ||
        ap_ini(ini, section, "*", v, sizeof v)) {
        static const char *no[] = { "", "deny", "denied", "no", "false", "0", "off", "refuse", "refused" };
        for (int i = 0; i < 9; i++) if (!strcasecmp(ap_trim(v), no[i])) return 0;
        return 1;
    }
    struct stat st; /* an "All Tasks" right is given only to those it is assigned to: unlisted, it is refused */
    return !(a && strstr(a, "All Tasks") && stat(ini, &st) == 0);
}
EXPORT int CheckMenuSecurity(const char *item) { return allowed("Menus", item, NULL); }
EXPORT int CheckApplicationSecurity(const char *file)
{
    char p[AP_PATH];
    snprintf(p, sizeof p, "%s", file ? file : "");
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    char *base = strrchr(p, '/');
    return allowed("Applications", p, base ? base + 1 : NULL);
}

EXPORT int GetUsers(char *buf, int n)             /* names of [Users], tab-separated */
{
    char ini[AP_PATH], line[1024], all[8192] = "";
    int in = 0;
    size_t o = 0;
    ap_path(ini, sizeof ini, "Permissions.ini", 1);
    FILE *f = fopen(ini, "r");
    while (f && fgets(line, sizeof line, f)) {
        char *s = ap_trim(line);
        if (*s == '[') { in = !strncasecmp(s, "[Users]", 7); continue; }
        if (!in || !*s || *s == ';' || *s == '#') continue;
        s[strcspn(s, "=")] = 0;
        if (o + strlen(ap_trim(s)) + 2 < sizeof all) o += (size_t)sprintf(all + o, "%s%s", o ? "\t" : "", ap_trim(s));
    }
    if (f) fclose(f);
    return ap_put(buf, n, all);
}

/* ---- logs ------------------------------------------------------------------- */
typedef struct { char path[AP_PATH]; int mode; } Lg;

EXPORT void *LogCreate(const char *title)
{
    char dir[AP_PATH], t[256];
    Lg *l = calloc(1, sizeof *l);
    snprintf(t, sizeof t, "%s", title && *title ? title : "AutomationPanel");
    for (char *c = t; *c; c++) if (strchr("/\\:*?\"<>|", *c)) *c = '_';
    ap_path(dir, sizeof dir, "Logs", 1);
    ap_mkdirs(dir);
    snprintf(l->path, sizeof l->path, "%.900s/%.100s.log", dir, t);
    l->mode = 1;
    return l;
}
EXPORT void LogDestroy(void *h) { free(h); }
EXPORT void LogSetMode(void *h, int mode) { if (h) ((Lg *)h)->mode = mode; }
EXPORT void LogWrite(void *h, const char *msg, int mode, int type)
{
    Lg *l = h;
    struct timeval tv;
    char ts[32];
    (void)mode;
    if (!l || !l->mode) return;
    gettimeofday(&tv, NULL);
    strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", localtime(&tv.tv_sec));
    FILE *f = fopen(l->path, "a");
    if (f) { fprintf(f, "%s.%03d\t%d\t%s\n", ts, (int)(tv.tv_usec / 1000), type, msg ? msg : ""); fclose(f); }
}

/* ---- support files ------------------------------------------------------------ */
typedef struct { int n; char **f; } Found;

static int match(const char *name, const char *pats)
{
    char p[1024], *save, *t;
    snprintf(p, sizeof p, "%s", pats && *pats ? pats : "*");
    for (t = strtok_r(p, ";", &save); t; t = strtok_r(NULL, ";", &save))
        if (!fnmatch(ap_trim(t), name, FNM_CASEFOLD)) return 1;
    return 0;
}

static void scan(Found *r, const char *dir, const char *pats, int deep)
{
    DIR *d = opendir(dir);
    struct dirent *e;
    while (d && (e = readdir(d))) {
        char p[AP_PATH];
        struct stat st;
        if (e->d_name[0] == '.') continue;
        snprintf(p, sizeof p, "%.800s/%.200s", dir, e->d_name);
        if (stat(p, &st)) continue;
        if (S_ISDIR(st.st_mode)) { if (deep) scan(r, p, pats, deep); continue; }
        if (!match(e->d_name, pats)) continue;
        r->f = realloc(r->f, sizeof(char *) * (size_t)(r->n + 1));
        r->f[r->n++] = strdup(p);
    }
    if (d) closedir(d);
}
static int cmp(const void *a, const void *b) { return strcasecmp(*(char *const *)a, *(char *const *)b); }

static Found *find_files(const char *sub, const char *pats, unsigned flags)
{
    char dir[AP_PATH];
    Found *r = calloc(1, sizeof *r);
    ap_path(dir, sizeof dir, sub ? sub : "", 1);
    scan(r, dir, pats, flags & 1);
    qsort(r->f, (size_t)r->n, sizeof(char *), cmp);
    return r;
}

EXPORT void *FindSupportFiles_Open(const char *sub, const char *pats, unsigned flags) { return find_files(sub, pats, flags); }
EXPORT int FindSupportFiles_GetCount(void *h) { return h ? ((Found *)h)->n : 0; }
EXPORT const char *FindSupportFiles_GetAt(void *h, int i) { Found *r = h; return r && i >= 0 && i < r->n ? r->f[i] : NULL; }
EXPORT int FindSupportFiles_Close(void *h)
{
    Found *r = h;
    if (!r) return 0;
    for (int i = 0; i < r->n; i++) free(r->f[i]);
    free(r->f);
    free(r);
    return 1;
}

EXPORT int _FindSupportFile(const char *sub, const char *name, char *buf, int n)
{
    char p[AP_PATH * 2], s[AP_PATH];
    struct stat st;
    const char *hit = NULL;
    Found *r = NULL;
    snprintf(s, sizeof s, "%s", sub ? sub : "");
    snprintf(p, sizeof p, "%s%s%s", s, *s ? "/" : "", name ? name : "");
    ap_path(p, sizeof p, p, 1);
    if (name && *name && !stat(p, &st) && S_ISREG(st.st_mode)) hit = p;
    for (int pass = 0; !hit && name && *name && pass < 2; pass++) {
        if (r) FindSupportFiles_Close(r);
        r = find_files(pass ? "" : s, name, 1);
        if (r->n) hit = r->f[0];
    }
    int ret = ap_put(buf, n, hit ? hit : "");
    if (r) FindSupportFiles_Close(r);
    return ret;
}

/* ---- time stamps ------------------------------------------------------------- */
EXPORT void TimeStamp_FormatTime(unsigned flags, unsigned secs, unsigned usecs, char *buf, int n)
{
    char t[64];
    time_t s = secs;
    struct tm tm;
    strftime(t, sizeof t, "%Y-%m-%d %H:%M:%S", flags & 2 ? gmtime_r(&s, &tm) : localtime_r(&s, &tm));
    if (flags & 1) sprintf(t + strlen(t), ".%06u", usecs % 1000000);
    ap_put(buf, n, t);
}
EXPORT void TimeStamp_SecsUSecsToSystemTime(unsigned secs, unsigned usecs, char *buf, int n)
{
    char t[64];
    time_t s = secs;
    struct tm tm;
    strftime(t, sizeof t, "%Y-%m-%d %H:%M:%S", localtime_r(&s, &tm));
    sprintf(t + strlen(t), ".%03u", usecs / 1000 % 1000);
    ap_put(buf, n, t);
}
