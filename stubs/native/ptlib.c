/* ptlib.c - stands in for ptlib.dll and ptlibx64.dll (built as libptlib.so and
 * libptlibx64.so): the circuits of the solution (Circuits= in
 * $SUPPORTDIR/AutomationPanel.ini, e.g. "Cct1,Cct2"; circuit indexes start at
 * 1, index 0 and unknown IDs have none), the system log reader and CSV
 * exporter, and HtmlHelpW (no help viewer here: the topic asked for is
 * appended to $SUPPORTDIR/Logs/HtmlHelp.log).
 *
 * System log file (plain text, UTF-8): one event per line
 *     YYYY-MM-DD HH:MM:SS[.ffffff]<TAB><type number><TAB><text>
 * time in UTC; "\n", "\t" and "\\" in the text stand for newline, tab and
 * backslash. "#TYPE <number> <name>" lines declare the event types (when none
 * is declared: -1 Error, -2 Limit, -3 Log, -4 Comment, -5 Security,
 * -6 Message, -7 Check); other lines starting with '#' or ';' are comments; a
 * line "[any title]" starts a new section (events before the first one are
 * section 0, then 1, 2, ...). SysLogGetFirstEventHandle(h, -1) walks all the
 * events, (h, n) those of section n.
 * Event buffer (SysLog.GetNextEvent): ushort size (12 + text + NUL), short
 * type, uint32 UTC seconds, uint32 microseconds, text, NUL.
 * SL_INFO (SysLogGetInfo): see struct below.
 * SysLogExport: Start/End times are local ("YYYY-MM-DD HH:MM[:SS]",
 * "YYYY/MM/DD ...", "M/D/YYYY h:mm[:ss] [AM|PM]", empty = open), the CSV has
 * "Time,Type,Text" (local time); the status channel, when given, gets the
 * result text (string channel) or the number of events (numeric channel). */
#define _GNU_SOURCE
#include "common.h"
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

/* ---- circuits (WinBC) ------------------------------------------------- */
EXPORT int GetCircuitIDs(char *out)              /* "Cct1,Cct2," (StringBuilder(1024)) */
{
    char ids[AP_MAXCCT][64];
    int n = ap_circuits(ids, AP_MAXCCT), o = 0;
    out[0] = 0;
    for (int i = 0; i < n && o + (int)strlen(ids[i]) + 2 < 1024; i++)
        o += sprintf(out + o, "%s,", ids[i]);
    return n;
}
EXPORT int GetCircuitIDFromIndex(int idx, char *out)  /* StringBuilder(32): 31 chars */
{
    char ids[AP_MAXCCT][64];
    int n = ap_circuits(ids, AP_MAXCCT);
    ap_put(out, 32, idx >= 1 && idx <= n ? ids[idx - 1] : "");
    return idx >= 1 && idx <= n;
}
EXPORT int GetCircuitIndex(const char *id)
{
    char ids[AP_MAXCCT][64];
    int n = ap_circuits(ids, AP_MAXCCT);
    for (int i = 0; id && i < n; i++) if (!strcasecmp(ids[i], id)) return i + 1;
    return -1;
}

/* ---- help --------------------------------------------------------------- */
EXPORT int HtmlHelpW(void *hwnd, const uint16_t *file, unsigned cmd, void *data)
{
    char dir[AP_PATH], path[AP_PATH + 16], *topic = ap_utf16_to_utf8(file);
    time_t now = time(NULL);
    char ts[32];
    (void)hwnd, (void)data;
    ap_path(dir, sizeof dir, "Logs", 1);
    ap_mkdirs(dir);
    snprintf(path, sizeof path, "%s/HtmlHelp.log", dir);
    strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", localtime(&now));
    FILE *f = fopen(path, "a");
    if (f) { fprintf(f, "%s\tcommand=%u\t%s\n", ts, cmd, topic); fclose(f); }
    free(topic);
    return 1;
}

/* ---- system log ------------------------------------------------------------ */
typedef struct { uint16_t cbSize, nTypes; int32_t nEvents, nSections; uint32_t FirstTime, LastTime; char FilePath[260]; } SL_INFO;
typedef struct { short type; int sec; uint32_t secs, usecs; char *text; } Ev;
typedef struct { char path[AP_PATH]; int nt, nev, nsec; short types[64]; char *tname[64]; Ev *ev; } Log;

static void unescape(char *s)
{
    char *o = s;
    for (; *s; s++) {
        if (*s == '\\' && s[1]) { s++; *o++ = *s == 'n' ? '\n' : *s == 't' ? '\t' : *s; }
        else *o++ = *s;
    }
    *o = 0;
}

static void add_type(Log *l, int t, const char *name)
{
    for (int i = 0; i < l->nt; i++) if (l->types[i] == t) return;
    if (l->nt < 64) l->types[l->nt] = (short)t, l->tname[l->nt++] = strdup(name);
}

static Log *log_open(const char *file)
{
    char line[32768];
    Log *l = calloc(1, sizeof *l);
    ap_path(l->path, sizeof l->path, file, 0);
    FILE *f = fopen(l->path, "r");
    if (!f) { free(l); return NULL; }
    while (fgets(line, sizeof line, f)) {
        char *s = line, *t1, *t2;
        int Y, M, D, h, m, n = 0, tn;
        double sec;
        if (!strncmp(s, "\xEF\xBB\xBF", 3)) s += 3;
        s[strcspn(s, "\r\n")] = 0;
        if (!strncasecmp(s, "#TYPE", 5) && sscanf(s + 5, "%d %n", &tn, &n) == 1) { add_type(l, tn, ap_trim(s + 5 + n)); continue; }
        if (*s == '#' || *s == ';') continue;
        if (*ap_trim(s) == '[') { l->nsec++; continue; }
        if (!(t1 = strchr(s, '\t')) || !(t2 = strchr(t1 + 1, '\t'))) continue;
        if (sscanf(s, "%d-%d-%d%*[ T]%d:%d:%lf", &Y, &M, &D, &h, &m, &sec) != 6) continue;
        struct tm tm = { .tm_year = Y - 1900, .tm_mon = M - 1, .tm_mday = D, .tm_hour = h, .tm_min = m, .tm_sec = (int)sec };
        l->ev = realloc(l->ev, sizeof(Ev) * (size_t)(l->nev + 1));
        Ev *e = &l->ev[l->nev++];
        e->type = (short)atoi(t1 + 1), e->sec = l->nsec;
        e->secs = (uint32_t)timegm(&tm), e->usecs = (uint32_t)((sec - (int)sec) * 1e6 + 0.5);
        unescape(e->text = strdup(t2 + 1));
    }
    fclose(f);
    if (!l->nt) {
        static const char *def[] = { "Error", "Limit", "Log", "Comment", "Security", "Message", "Check" };
        for (int i = 0; i < 7; i++) add_type(l, -1 - i, def[i]);
    }
    return l;
}

static void log_free(Log *l)
{
    for (int i = 0; i < l->nev; i++) free(l->ev[i].text);
    for (int i = 0; i < l->nt; i++) free(l->tname[i]);
    free(l->ev);
    free(l);
}

static const char *type_text(Log *l, int t)
{
    for (int i = 0; i < l->nt; i++) if (l->types[i] == t) return l->tname[i];
    return "Unknown";
}

EXPORT void *SysLogOpenExisting(const char *path) { return path ? log_open(path) : NULL; }
EXPORT int SysLogClose(void *h, int isnew) { (void)isnew; if (!h) return 0; log_free(h); return 1; }

EXPORT int SysLogGetInfo(void *h, SL_INFO *info)
{
    Log *l = h;
    SL_INFO i = { sizeof(SL_INFO), 0, 0, 0, 0, 0, "" };
    if (!l || !info || info->cbSize < 4) return 0;
    i.cbSize = info->cbSize, i.nTypes = (uint16_t)l->nt, i.nEvents = l->nev, i.nSections = l->nsec + 1;
    for (int k = 0; k < l->nev; k++) {
        if (!i.FirstTime || l->ev[k].secs < i.FirstTime) i.FirstTime = l->ev[k].secs;
        if (l->ev[k].secs > i.LastTime) i.LastTime = l->ev[k].secs;
    }
    ap_put(i.FilePath, sizeof i.FilePath, l->path);
    memcpy(info, &i, info->cbSize < sizeof i ? info->cbSize : sizeof i);
    return 1;
}

/* Type handles: index + 1; 0 = no more. */
EXPORT void *SysLogGetFirstTypeHandle(void *h) { Log *l = h; return l && l->nt ? (void *)1 : NULL; }
EXPORT int SysLogGetNextType(void *h, void **ht, short *type, char *text)  /* text: StringBuilder(256) */
{
    Log *l = h;
    intptr_t i = ht ? (intptr_t)*ht - 1 : -1;
    if (!l || i < 0 || i >= l->nt) return 0;
    if (type) *type = l->types[i];
    if (text) ap_put(text, 256, l->tname[i]);
    *ht = i + 1 < l->nt ? (void *)(i + 2) : NULL;
    return 1;
}

/* Event handles: (section + 2) << 32 | (index + 1), section -1 = all. */
static void *ev_handle(Log *l, int sec, int from)
{
    for (int i = from; i < l->nev; i++)
        if (sec < 0 || l->ev[i].sec == sec) return (void *)((uintptr_t)(sec + 2) << 32 | (uintptr_t)(i + 1));
    return NULL;
}
EXPORT void *SysLogGetFirstEventHandle(void *h, int section) { return h ? ev_handle(h, section < 0 ? -1 : section, 0) : NULL; }
EXPORT int SysLogGetNextEvent(void *h, void **he, unsigned char *buf)  /* buf: byte[32768] */
{
    Log *l = h;
    if (!l || !he || !*he || !buf) return 0;
    uintptr_t v = (uintptr_t)*he;
    int i = (int)(v & 0xFFFFFFFF) - 1, sec = (int)(v >> 32) - 2;
    if (i < 0 || i >= l->nev) return 0;
    Ev *e = &l->ev[i];
    size_t n = strlen(e->text);
    if (n > 32768 - 13) n = 32768 - 13;
    uint16_t size = (uint16_t)(12 + n + 1);
    memcpy(buf, &size, 2), memcpy(buf + 2, &e->type, 2), memcpy(buf + 4, &e->secs, 4), memcpy(buf + 8, &e->usecs, 4);
    memcpy(buf + 12, e->text, n);
    buf[12 + n] = 0;
    *he = ev_handle(l, sec, i + 1);
    return 1;
}

/* Local time text -> seconds; 1 = ok (empty = none). */
static int parse_time(const char *s, double *t)
{
    static const char *fmt[] = { "%Y-%m-%d %H:%M:%S", "%Y-%m-%dT%H:%M:%S", "%Y-%m-%d %H:%M", "%Y/%m/%d %H:%M:%S",
        "%Y/%m/%d %H:%M", "%m/%d/%Y %I:%M:%S %p", "%m/%d/%Y %I:%M %p", "%m/%d/%Y %H:%M:%S", "%m/%d/%Y %H:%M",
        "%Y-%m-%d", "%m/%d/%Y", NULL };
    char b[128];
    snprintf(b, sizeof b, "%s", s ? s : "");
    char *p = ap_trim(b);
    if (!*p) return 1;
    for (int i = 0; fmt[i]; i++) {
        struct tm tm = { 0 };
        char *e = strptime(p, fmt[i], &tm);
        double frac = 0;
        if (e && *e == '.') frac = strtod(e, &e);
        if (e && !*ap_trim(e)) { tm.tm_isdst = -1; *t = (double)mktime(&tm) + frac; return 1; }
    }
    return 0;
}

static void csv(FILE *f, const char *s)
{
    fputc('"', f);
    for (; *s; s++) { if (*s == '"') fputc('"', f); fputc(*s, f); }
    fputc('"', f);
}

static void status_chan(const char *chan, const char *msg, double n)
{
    char lib[AP_PATH + 32];
    short t;
    int h = -1;
    if (!chan || !*chan) return;
    ap_sysdir(lib, sizeof lib);
    strcat(lib, "/libremotedbx64.so");
    void *d = dlopen(lib, RTLD_NOW);
    short (*gh)(const char *, const char *, short *, int *) = d ? (short (*)(const char *, const char *, short *, int *))dlsym(d, "RDBGetHandle") : NULL;
    short (*ws)(int, const char *) = d ? (short (*)(int, const char *))dlsym(d, "RDBWriteString") : NULL;
    short (*wd)(int, const double *) = d ? (short (*)(int, const double *))dlsym(d, "RDBWriteDouble") : NULL;
    if (gh && ws && wd) {
        if (!gh(chan, "String Value", &t, &h)) ws(h, msg);
        else if (!gh(chan, "Pending dEU", &t, &h)) wd(h, &n);
    }
    if (d) dlclose(d);
}

EXPORT int SysLogExport(const char *file, const char *start, const char *end, const char *out, const char *chan, char *err)
{
    char msg[AP_PATH + 64], path[AP_PATH];
    double t0 = -1e300, t1 = 1e300;
    int n = 0, ok = 0;
    Log *l = NULL;
    FILE *f = NULL;
    if (!parse_time(start, &t0) || !parse_time(end, &t1)) snprintf(msg, sizeof msg, "Cannot read the time '%s' or '%s'", start ? start : "", end ? end : "");
    else if (!(l = file ? log_open(file) : NULL)) snprintf(msg, sizeof msg, "Cannot open the system log %s", file ? file : "");
    else if (ap_path(path, sizeof path, out ? out : "", 0), !(f = fopen(path, "w"))) snprintf(msg, sizeof msg, "Cannot write %s", path);
    else {
        fputs("Time,Type,Text\n", f);
        for (int i = 0; i < l->nev; i++) {
            Ev *e = &l->ev[i];
            double t = e->secs + e->usecs * 1e-6;
            if (t < t0 || t > t1) continue;
            char ts[64];
            time_t s = e->secs;
            strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", localtime(&s));
            fprintf(f, "%s.%03u,", ts, e->usecs / 1000);
            csv(f, type_text(l, e->type));
            fputc(',', f);
            csv(f, e->text);
            fputc('\n', f);
            n++;
        }
        ok = fclose(f) == 0;
        if (ok) snprintf(msg, sizeof msg, "%d events exported to %s", n, path);
        else snprintf(msg, sizeof msg, "Cannot write %s", path);
    }
    if (l) log_free(l);
    if (err) ap_put(err, 1024, msg);
    status_chan(chan, msg, n);
    return ok;
}
