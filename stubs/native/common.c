/* common.c - helpers shared by the native stand-ins (see common.h).
 * $SUPPORTDIR: the environment variable SUPPORTDIR if set, else the key
 * SupportDir= before the first [section] of Config.ini beside the .so
 * (relative to that folder), else the .so's folder itself. */
#define _GNU_SOURCE
#include "common.h"
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

char *ap_trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

int ap_put(char *dst, int n, const char *src)
{
    int len = (int)strlen(src ? src : "");
    if (!dst || n <= 0) return len + 1;
    snprintf(dst, (size_t)n, "%s", src ? src : "");
    return len < n ? 0 : len + 1;
}

void ap_sysdir(char *out, size_t n)
{
    Dl_info di;
    char buf[PATH_MAX];
    snprintf(out, n, ".");
    if (dladdr((void *)ap_sysdir, &di) && di.dli_fname) {
        if (!realpath(di.dli_fname, buf)) snprintf(buf, sizeof buf, "%s", di.dli_fname);
        char *sl = strrchr(buf, '/');
        if (sl) { *sl = 0; snprintf(out, n, "%s", *buf ? buf : "/"); }
    }
}

static void slashes(char *s)
{
    for (char *p = s; *p; p++) if (*p == '\\') *p = '/';
    for (char *p = s; *p; p++)              /* collapse "//" */
        while (p[0] == '/' && p[1] == '/') memmove(p, p + 1, strlen(p));
}

void ap_supportdir(char *out, size_t n)
{
    char sys[AP_PATH], ini[AP_PATH + 16], v[AP_PATH] = "";
    const char *env = getenv("SUPPORTDIR");
    ap_sysdir(sys, sizeof sys);
    if (env && *env) snprintf(v, sizeof v, "%s", env);
    else {
        snprintf(ini, sizeof ini, "%s/Config.ini", sys);
        ap_path(ini, sizeof ini, ini, 0);
        if (!ap_ini(ini, NULL, "SupportDir", v, sizeof v)) v[0] = 0;
    }
    slashes(v);
    if (!*v) snprintf(out, n, "%s", sys);
    else if (v[0] == '/') snprintf(out, n, "%s", v);
    else snprintf(out, n, "%s/%s", sys, v);
    size_t l = strlen(out);
    while (l > 1 && out[l - 1] == '/') out[--l] = 0;
    char real[PATH_MAX];
    if (realpath(out, real)) snprintf(out, n, "%s", real);
}

/* Replace path components that do not exist by a case-blind match. */
static void casefix(char *path, size_t n)
{
    char res[AP_PATH] = "", *save, *tok, copy[AP_PATH];
    if (access(path, F_OK) == 0) return;
    snprintf(copy, sizeof copy, "%s", path);
    if (copy[0] == '/') strcpy(res, "/");
    for (tok = strtok_r(copy, "/", &save); tok; tok = strtok_r(NULL, "/", &save)) {
        char cand[AP_PATH], best[NAME_MAX + 1];
        snprintf(best, sizeof best, "%s", tok);
        snprintf(cand, sizeof cand, "%s%s%s", res, (*res && res[strlen(res) - 1] != '/') ? "/" : "", tok);
        if (access(cand, F_OK) != 0) {
            DIR *d = opendir(*res ? res : ".");
            struct dirent *e;
            while (d && (e = readdir(d)))
                if (!strcasecmp(e->d_name, tok)) { snprintf(best, sizeof best, "%s", e->d_name); break; }
            if (d) closedir(d);
        }
        size_t l = strlen(res);
        snprintf(res + l, sizeof res - l, "%s%s", (l && res[l - 1] != '/') ? "/" : "", best);
    }
    snprintf(path, n, "%s", res);
}

void ap_path(char *out, size_t n, const char *in, int rel_to_support)
{
    static const char *mac[] = { "$SUPPORTDIR", "$SYSTEMDIR", "$EXECUTEDIR" };
    char buf[AP_PATH * 2] = "", dir[AP_PATH];
    size_t o = 0;
    for (const char *p = in ? in : ""; *p && o < sizeof buf - 1;) {
        int m = -1;
        for (int i = 0; i < 3 && *p == '$'; i++)
            if (!strncasecmp(p, mac[i], strlen(mac[i]))) m = i;
        if (m < 0) { buf[o++] = *p++; continue; }
        if (m == 0) ap_supportdir(dir, sizeof dir); else ap_sysdir(dir, sizeof dir);
        o += (size_t)snprintf(buf + o, sizeof buf - o, "%s/", dir);
        if (o >= sizeof buf) o = sizeof buf - 1;
        p += strlen(mac[m]);
    }
    buf[o] = 0;
    slashes(buf);
    if (rel_to_support && buf[0] != '/') {
        ap_supportdir(dir, sizeof dir);
        snprintf(out, n, "%s/%s", dir, buf);
    } else snprintf(out, n, "%s", buf);
    casefix(out, n);
}

int ap_ini(const char *file, const char *section, const char *key, char *out, size_t n)
{
    FILE *f = fopen(file, "r");
    char line[4096];
    int in = !section || !*section, found = 0;
    if (!f) return 0;
    while (!found && fgets(line, sizeof line, f)) {
        char *s = line;
        if (!strncmp(s, "\xEF\xBB\xBF", 3)) s += 3;
        s = ap_trim(s);
        if (!*s || *s == ';' || *s == '#') continue;
        if (*s == '[') {
            char *e = strchr(s, ']');
            if (e) *e = 0;
            in = section && *section && !strcasecmp(ap_trim(s + 1), section);
            continue;
        }
        if (!in) continue;
        char *eq = strchr(s, '='), *v = (char *)"";
        if (eq) { *eq = 0; v = ap_trim(eq + 1); }
        if (!strcasecmp(ap_trim(s), key)) { snprintf(out, n, "%s", v); found = 1; }
    }
    fclose(f);
    return found;
}

void ap_setting(const char *key, const char *def, char *out, size_t n)
{
    char ini[AP_PATH];
    ap_path(ini, sizeof ini, "AutomationPanel.ini", 1);
    if (!ap_ini(ini, NULL, key, out, n)) snprintf(out, n, "%s", def);
}

int ap_circuits(char ids[][64], int max)
{
    char v[4096], *save, *t;
    int c = 0;
    ap_setting("Circuits", "", v, sizeof v);
    for (t = strtok_r(v, ",", &save); t && c < max; t = strtok_r(NULL, ",", &save))
        if (*(t = ap_trim(t))) snprintf(ids[c++], 64, "%s", t);
    return c;
}

int ap_mkdirs(const char *dir)
{
    char p[AP_PATH];
    snprintf(p, sizeof p, "%s", dir);
    for (char *s = p + 1; *s; s++)
        if (*s == '/') { *s = 0; mkdir(p, 0777); *s = '/'; }
    return mkdir(p, 0777) == 0 || errno == EEXIST ? 0 : -1;
}

char *ap_utf16_to_utf8(const uint16_t *w)
{
    size_t n = 0, o = 0;
    while (w && w[n]) n++;
    char *s = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) s[o++] = (char)c;
        else if (c < 0x800) { s[o++] = (char)(0xC0 | c >> 6); s[o++] = (char)(0x80 | (c & 63)); }
        else if (c < 0x10000) { s[o++] = (char)(0xE0 | c >> 12); s[o++] = (char)(0x80 | (c >> 6 & 63)); s[o++] = (char)(0x80 | (c & 63)); }
        else { s[o++] = (char)(0xF0 | c >> 18); s[o++] = (char)(0x80 | (c >> 12 & 63)); s[o++] = (char)(0x80 | (c >> 6 & 63)); s[o++] = (char)(0x80 | (c & 63)); }
    }
    s[o] = 0;
    return s;
}

int ap_utf8_to_utf16(const char *s, uint16_t *w, int n)
{
    int o = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra) c &= 0x3F >> extra;
        while (extra-- && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 63);
        if (c >= 0x10000) {
            if (o + 1 < n) { w[o] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10)); w[o + 1] = (uint16_t)(0xDC00 + (c & 0x3FF)); }
            o += 2;
        } else { if (o < n) w[o] = (uint16_t)c; o++; }
    }
    if (n > 0) w[o < n ? o : n - 1] = 0;
    return o + 1;
}
