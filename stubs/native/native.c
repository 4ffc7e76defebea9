/* native.c - stands in for AutomationPanel.Native.dll (iCentralAPI): the
 * LabCentral server's file transfer and reports, against the local folder
 * named by LabCentralFolder= in $SUPPORTDIR/AutomationPanel.ini (default
 * "LabCentral", relative to $SUPPORTDIR). No network; timeouts are unused.
 * - PutFile: copies the local file to <folder>/<Id> (Id empty: the file's
 *   name; '\' = '/'; no ".."), appends "time<TAB>Id<TAB>user<TAB>comment" to
 *   <folder>/checkin.log and returns the Id as the file id. Refused when
 *   <folder>/<Id>.lock names another user.
 * - iCentralFileLocked: TRUE when <folder>/<Id>.lock exists; its first line
 *   (the user holding the lock) is returned.
 * - GetReport: the file <folder>/<last part of the URL> (query dropped):
 *   0 = copied, >0 = its length when the buffer is too small, -1 = none. */
#define _GNU_SOURCE
#include "common.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

static int store_path(char *out, size_t n, const char *id, const char *ext)
{
    char dir[AP_PATH], rel[AP_PATH], v[AP_PATH];
    snprintf(rel, sizeof rel, "%s", id ? id : "");
    for (char *c = rel; *c; c++) if (*c == '\\') *c = '/';
    char *r = rel;
    while (*r == '/') r++;
    if (!*r || strstr(r, "..")) return 0;
    ap_setting("LabCentralFolder", "LabCentral", v, sizeof v);
    ap_path(dir, sizeof dir, v, 1);
    snprintf(out, n, "%.700s/%.300s%s", dir, r, ext);
    return 1;
}

static int lock_owner(const char *id, char *who, int n)
{
    char p[AP_PATH + 16], line[256] = "";
    FILE *f = store_path(p, sizeof p, id, ".lock") ? fopen(p, "r") : NULL;
    if (!f) { ap_put(who, n, ""); return 0; }
    if (!fgets(line, sizeof line, f)) line[0] = 0;
    fclose(f);
    ap_put(who, n, ap_trim(line));
    return 1;
}

EXPORT int PutFile(const char *id, const char *local, uint64_t *flags, char *fileid, int n, const char *comment,
                   int t1, int t2, int t3, const char *user, const char *pw)
{
    char src[AP_PATH], dst[AP_PATH + 16], who[256], buf[65536], name[AP_PATH];
    size_t k;
    (void)flags, (void)t1, (void)t2, (void)t3, (void)pw;
    if (fileid && n > 0) fileid[0] = 0;
    ap_path(src, sizeof src, local ? local : "", 0);
    const char *base = strrchr(src, '/');
    snprintf(name, sizeof name, "%s", id && *id ? id : base ? base + 1 : src);
    for (char *c = name; *c; c++) if (*c == '\\') *c = '/';
    if (!store_path(dst, sizeof dst, name, "")) return 0;
    if (lock_owner(name, who, sizeof who) && strcasecmp(who, user ? user : "")) return 0;
    FILE *in = fopen(src, "rb"), *out;
    if (!in) return 0;
    char dir[AP_PATH + 16];
    snprintf(dir, sizeof dir, "%s", dst);
    *strrchr(dir, '/') = 0;
    ap_mkdirs(dir);
    if (!(out = fopen(dst, "wb"))) { fclose(in); return 0; }
    while ((k = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, k, out);
    fclose(in);
    int ok = fclose(out) == 0;
    store_path(dst, sizeof dst, "checkin.log", "");
    FILE *log = fopen(dst, "a");
    if (log) {
        char ts[32];
        time_t now = time(NULL);
        strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", localtime(&now));
        fprintf(log, "%s\t%s\t%s\t%s\n", ts, name, user ? user : "", comment ? comment : "");
        fclose(log);
    }
    if (ok) ap_put(fileid, n, name);
    return ok;
}

EXPORT int iCentralFileLocked(const char *id, char *who, int n) { return lock_owner(id, who, n); }

EXPORT int GetReport(const char *url, char *buf, int n, const char *user, const char *pw, int t1, int t2, int t3)
{
    char last[AP_PATH], p[AP_PATH + 16];
    (void)user, (void)pw, (void)t1, (void)t2, (void)t3;
    snprintf(last, sizeof last, "%s", url ? url : "");
    last[strcspn(last, "?#")] = 0;
    for (char *c = last; *c; c++) if (*c == '\\') *c = '/';
    char *s = strrchr(last, '/');
    s = s ? s + 1 : last;
    FILE *f = store_path(p, sizeof p, s, "") ? fopen(p, "rb") : NULL;
    if (buf && n > 0) buf[0] = 0;
    if (!f) return -1;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    rewind(f);
    if (size + 1 > n) { fclose(f); return (int)size; }
    size_t got = fread(buf, 1, (size_t)size, f);
    buf[got] = 0;
    fclose(f);
    return 0;
}
