/* rdb.c - stands in for remotedbx64.dll, the RDB server (the channel database
 * that the programs of a test cell share). Here the table lives in this
 * process: RDBConnect (or the first call that needs it) loads it from the text
 * file named by RDBChannelFile= in $SUPPORTDIR/AutomationPanel.ini (default
 * DB\channels.txt); writes change it in memory only.
 *
 * Channel file: ';' or '#' starts a comment line. Keys before the first block:
 * MaxStrLength=<n> (default 256, the string field size incl. NUL). Each channel
 * is a block "[name]" followed by "Field=value" lines (field names below,
 * case-blind); "Channel Type" gives the type by name or number (TYPES); a type
 * containing "String" makes a string channel (field "String Value"), any other
 * a numeric one (dEU, EU, limits, ...). "Maximum Elements=N" makes an array of
 * N elements (-1: one per circuit of Circuits= plus element 0), addressed as
 * name[i] (name alone = element 0); "Field[i]=value" sets one element.
 * A block "[Buffer <name>]" with Channels=a,b,... TimeDiff=<s> Samples=<n>
 * defines a global memory buffer (GBM) sampling those channels every TimeDiff
 * seconds (samples are taken when the buffer is read).
 *
 * Handles: ((channel+1)<<16) | (slot<<6) | field, slot = 0 for "name", i+1 for
 * "name[i]". Return codes: 0 = success. Reads/writes whose length differs from
 * the field's size convert: 8 = double, 4 = float (int32 for integer fields),
 * 2 = int16. Writing dEU/Pending dEU/EU/Pending EU sets all four; then Limit
 * Status (when Limits Active), Data Quality Status and Mean/Minimum/Maximum/
 * Std Deviation are updated. Flags 1 = UINT64, 2 = INT64 (RDB.Flags): dEU then
 * holds the integer's 8 bytes (RDBWrite/RDBRead/RDBReadDoubleMany with 8 bytes
 * move them as they are; RDBReadDouble/RDBWriteDouble convert). "Channel Name"
 * and "Maximum Elements" cannot be written; "Channel Type" read through
 * name[i] of an "X Array" channel gives the element type X. */
#define _GNU_SOURCE
#include "common.h"
#include <ctype.h>
#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

enum { NO_T, I16_T, INT_T, STR_T, FLT_T, DBL_T };
enum { K_ALL, K_NUM, K_STR, K_ARR };
static const struct { const char *name; char type, kind; } FD[] = {
    {"Channel Name", STR_T, K_ALL}, {"Alias", STR_T, K_ALL}, {"Customer Name", STR_T, K_ALL},
    {"Module Name", STR_T, K_ALL}, {"Description", STR_T, K_ALL}, {"Channel Type", I16_T, K_ALL},
    {"Flags", I16_T, K_ALL}, {"Read Only", FLT_T, K_ALL}, {"Maximum Elements", I16_T, K_ARR},
    {"String Value", STR_T, K_STR}, {"Long String Max Length", INT_T, K_STR},
    {"dEU", DBL_T, K_NUM}, {"Pending dEU", DBL_T, K_NUM}, {"EU", FLT_T, K_NUM},
    {"Pending EU", FLT_T, K_NUM}, {"Units Label", STR_T, K_NUM}, {"Decimal Point", FLT_T, K_NUM},
    {"Low Limit", FLT_T, K_NUM}, {"Low Warning", FLT_T, K_NUM}, {"High Warning", FLT_T, K_NUM},
    {"High Limit", FLT_T, K_NUM}, {"Low EU", FLT_T, K_NUM}, {"High EU", FLT_T, K_NUM},
    {"Limits Active", FLT_T, K_NUM}, {"Limit Status", FLT_T, K_NUM},
    {"Data Quality Status", FLT_T, K_NUM}, {"Data Quality Low", FLT_T, K_NUM},
    {"Data Quality High", FLT_T, K_NUM}, {"Data Quality Active", FLT_T, K_NUM},
    {"Mean", FLT_T, K_NUM}, {"Maximum", FLT_T, K_NUM}, {"Minimum", FLT_T, K_NUM},
    {"Std Deviation", FLT_T, K_NUM},
};
enum { F_NAME, F_ALIAS, F_CUST, F_MOD, F_DESC, F_TYPE, F_FLAGS, F_RO, F_MAXEL, F_SVAL, F_LSMAX,
       F_DEU, F_PDEU, F_EU, F_PEU, F_UNITS, F_DEC, F_LOLIM, F_LOWARN, F_HIWARN, F_HILIM, F_LOEU,
       F_HIEU, F_LIMACT, F_LIMSTAT, F_DQSTAT, F_DQLO, F_DQHI, F_DQACT, F_MEAN, F_MAX, F_MIN, F_STD, NF };
static const char *TYPES[] = { "Virtual", "Virtual String", "Virtual Array", "Virtual String Array",
    "Calculated", "Analog Input", "Analog Output", "Digital Input", "Digital Output", "System",
    "System String", NULL };

typedef struct { union { double d; uint64_t u; } v; char *s; } Val;
typedef struct { double n, sum, sq; } Stat;
typedef struct { char *name; int nel, isstr; uint64_t has; Val *val; Stat *st; } Chan;
typedef struct { uint32_t s, ns; double v; } Samp;
typedef struct { char name[128]; int nc, *ci, cap, cnt, head; double dt, last; Samp *sm; } Buf;

static Chan *ch;
static int nch, loaded, maxstr = 256, nbuf;
static Buf bufs[10];
static char dbfile[AP_PATH];
static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;
#define LOCK pthread_mutex_lock(&mx)
#define UNLOCK pthread_mutex_unlock(&mx)
#define V(c, e) (&(c)->val[(size_t)(e) * NF])

static int fsize(int f) { static const int sz[] = {0, 2, 4, 0, 4, 8}; return FD[f].type == STR_T ? maxstr : sz[(int)FD[f].type]; }
static int strmax(Chan *c, int e, int f)
{
    int l = f == F_SVAL ? (int)V(c, e)[F_LSMAX].v.d : 0;
    return l > 0 ? l : maxstr - 1;
}
static double rawnum(Val *x, uint64_t u)
{
    int fl = (int)x[F_FLAGS].v.d;
    double d;
    if (fl & 1) return (double)u;
    if (fl & 2) return (double)(int64_t)u;
    memcpy(&d, &u, 8);
    return d;
}
static uint64_t numraw(Val *x, double d)
{
    int fl = (int)x[F_FLAGS].v.d;
    uint64_t u;
    if (fl & 1) return d <= 0 ? 0 : (uint64_t)d;
    if (fl & 2) return (uint64_t)(int64_t)d;
    memcpy(&u, &d, 8);
    return u;
}
static double num(Val *x, int f) { return FD[f].type == DBL_T ? rawnum(x, x[f].v.u) : x[f].v.d; }

/* Limit Status (RealtimeValue.LimitStatus codes) and Data Quality Status. */
static void status(Val *x)
{
    double v = num(x, F_DEU);
    int ls = 0, dq = 0;
    if (x[F_LIMACT].v.d > 0.5)
        ls = v < x[F_LOLIM].v.d ? 3 : v > x[F_HILIM].v.d ? 4 : v < x[F_LOWARN].v.d ? 1 : v > x[F_HIWARN].v.d ? 2 : 0;
    if (x[F_DQACT].v.d > 0.5) dq = 2 | (v < x[F_DQLO].v.d || v > x[F_DQHI].v.d);
    x[F_LIMSTAT].v.d = ls;
    x[F_DQSTAT].v.d = dq;
}

static void set_value(Chan *c, int e, double v, const uint64_t *raw)
{
    Val *x = V(c, e);
    Stat *s = &c->st[e];
    uint64_t r = raw ? *raw : numraw(x, v);
    if (raw) v = rawnum(x, r);
    x[F_DEU].v.u = x[F_PDEU].v.u = r;
    x[F_EU].v.d = x[F_PEU].v.d = (float)v;
    s->n++, s->sum += v, s->sq += v * v;
    double m = s->sum / s->n;
    x[F_MEAN].v.d = (float)m;
    x[F_STD].v.d = (float)sqrt(fmax(0, s->sq / s->n - m * m));
    if (s->n == 1 || v < x[F_MIN].v.d) x[F_MIN].v.d = (float)v;
    if (s->n == 1 || v > x[F_MAX].v.d) x[F_MAX].v.d = (float)v;
    status(x);
}

static int is_value(int f) { return f == F_DEU || f == F_PDEU || f == F_EU || f == F_PEU; }

static void store_num(Chan *c, int e, int f, double v)
{
    Val *x = V(c, e);
    if (is_value(f)) { set_value(c, e, v, NULL); return; }
    switch (FD[f].type) {
    case I16_T: x[f].v.d = (short)v; break;
    case INT_T: x[f].v.d = (int)v; break;
    case FLT_T: x[f].v.d = (float)v; break;
    case DBL_T: x[f].v.u = numraw(x, v); break;
    }
    if (!c->isstr) status(x);
}

static void store_str(Chan *c, int e, int f, const char *s, int len)
{
    Val *x = V(c, e);
    int l = (int)strnlen(s, (size_t)len), m = strmax(c, e, f);
    if (l > m) l = m;
    free(x[f].s);
    x[f].s = strndup(s, (size_t)l);
}

static int field(const char *name)
{
    for (int f = 0; f < NF; f++) if (!strcasecmp(FD[f].name, name)) return f;
    return -1;
}

static int type_num(const char *t)
{
    char *end;
    long n = strtol(t, &end, 10);
    if (end != t && !*end) return (int)n;
    for (int i = 0; TYPES[i]; i++) if (!strcasecmp(TYPES[i], t)) return i;
    return -1;
}

static Chan *find(const char *name) { for (int i = 0; i < nch; i++) if (!strcasecmp(ch[i].name, name)) return &ch[i]; return NULL; }

/* Channel of "name" or "name[i]"; *slot = 0 or i+1. */
static Chan *lookup(const char *name, int *slot)
{
    char b[512], *br, *end;
    Chan *c;
    if (!name) return NULL;
    snprintf(b, sizeof b, "%s", name);
    char *n = ap_trim(b);
    *slot = 0;
    if ((c = find(n))) return c;
    if (!(br = strchr(n, '['))) return NULL;
    long i = strtol(br + 1, &end, 10);
    if (end == br + 1 || *end != ']' || end[1] || i < 0 || i > 1022) return NULL;
    *br = 0;
    if (!(c = find(ap_trim(n))) || !(c->has >> F_MAXEL & 1) || i >= c->nel) return NULL;
    *slot = (int)i + 1;
    return c;
}

static int valid_char(char c, int idx)
{
    if (idx == 0) return isalpha((unsigned char)c) != 0;
    return isalnum((unsigned char)c) || c == '_' || c == '.' || c == '[' || c == ']';
}

static int valid_name(const char *n, char *msg, int len)
{
    const char *why = NULL;
    int rc = 0;
    if (!n || !*n) rc = 1, why = "The name is empty";
    else if ((int)strlen(n) > maxstr - 1) rc = 4, why = "The name is too long";
    else if (!valid_char(n[0], 0)) rc = 5, why = "The name must start with a letter";
    else for (const char *p = n + 1; *p && !rc; p++)
        if (!valid_char(*p, 1)) rc = 6, why = "Only letters, digits, '_', '.', '[' and ']' are allowed";
    if (msg && len > 0) ap_put(msg, len, why ? why : "");
    return rc;
}

/* ---- loading ---------------------------------------------------------- */
static void make_chan(const char *name, char **kv, int nkv, int lineno)
{
    int type = 0, maxel = 0, isarr = 0, e, f;
    char cc[AP_MAXCCT][64];
    if (valid_name(name, NULL, 0) || find(name)) {
        fprintf(stderr, "rdb: %s:%d: channel '%s' is invalid or repeated, skipped\n", dbfile, lineno, name);
        return;
    }
    for (int i = 0; i < nkv; i += 2) {
        if (!strcasecmp(kv[i], "Channel Type") && (type = type_num(kv[i + 1])) < 0) {
            fprintf(stderr, "rdb: %s: channel '%s': unknown type '%s'\n", dbfile, name, kv[i + 1]);
            type = 0;
        }
        if (!strcasecmp(kv[i], "Maximum Elements")) isarr = 1, maxel = atoi(kv[i + 1]);
    }
    const char *tn = type >= 0 && type < (int)(sizeof TYPES / sizeof *TYPES) - 1 ? TYPES[type] : "";
    ch = realloc(ch, sizeof *ch * (size_t)(nch + 1));
    Chan *c = &ch[nch++];
    memset(c, 0, sizeof *c);
    c->name = strdup(name);
    c->isstr = strstr(tn, "String") != NULL;
    c->nel = !isarr ? 1 : maxel >= 0 ? maxel : ap_circuits(cc, AP_MAXCCT) + 1;
    if (c->nel < 1 || c->nel > 1023) c->nel = c->nel < 1 ? 1 : 1023;   /* name[0..1022] */
    c->val = calloc((size_t)c->nel * NF, sizeof(Val));
    c->st = calloc((size_t)c->nel, sizeof(Stat));
    for (f = 0; f < NF; f++) {
        int k = FD[f].kind;
        if (k == K_ALL || (k == K_STR && c->isstr) || (k == K_NUM && !c->isstr) || (k == K_ARR && isarr))
            c->has |= 1ULL << f;
    }
    for (e = 0; e < c->nel; e++) {
        Val *x = V(c, e);
        for (f = 0; f < NF; f++) if (FD[f].type == STR_T && (c->has >> f & 1)) x[f].s = strdup("");
        store_str(c, e, F_NAME, name, maxstr);
        x[F_TYPE].v.d = type;
        x[F_MAXEL].v.d = maxel;
        x[F_DEC].v.d = 2;
    }
    /* two passes: settings first, then values (so limits see the settings) */
    for (int pass = 0; pass < 2; pass++)
        for (int i = 0; i < nkv; i += 2) {
            char fn[256], *br;
            long el = -1;
            snprintf(fn, sizeof fn, "%s", kv[i]);
            if ((br = strchr(fn, '['))) { el = strtol(br + 1, NULL, 10); *br = 0; ap_trim(fn); }
            if ((f = field(fn)) < 0 || !(c->has >> f & 1) || el >= c->nel) {
                if (pass) fprintf(stderr, "rdb: %s: channel '%s': no field '%s'\n", dbfile, name, kv[i]);
                continue;
            }
            if (f == F_NAME || f == F_MAXEL || f == F_TYPE || (is_value(f) || f == F_SVAL) != pass) continue;
            for (e = el < 0 ? 0 : (int)el; e < (el < 0 ? c->nel : el + 1); e++)
                if (FD[f].type == STR_T) store_str(c, e, f, kv[i + 1], 1 << 20);
                else store_num(c, e, f, strtod(kv[i + 1], NULL));
        }
    for (e = 0; e < c->nel && !c->isstr; e++) {    /* statistics start from the loaded value */
        uint64_t u = V(c, e)[F_DEU].v.u;
        memset(&c->st[e], 0, sizeof(Stat));
        set_value(c, e, 0, &u);
    }
}

static void make_buf(const char *name, char **kv, int nkv)
{
    if (nbuf >= 10) return;
    Buf *b = &bufs[nbuf];
    char list[4096] = "", *save, *t;
    memset(b, 0, sizeof *b);
    snprintf(b->name, sizeof b->name, "%s", name);
    b->dt = 1, b->cap = 1000;
    for (int i = 0; i < nkv; i += 2) {
        if (!strcasecmp(kv[i], "Channels")) snprintf(list, sizeof list, "%s", kv[i + 1]);
        if (!strcasecmp(kv[i], "TimeDiff")) b->dt = strtod(kv[i + 1], NULL);
        if (!strcasecmp(kv[i], "Samples")) b->cap = atoi(kv[i + 1]);
    }
    if (b->dt <= 0) b->dt = 1;
    if (b->cap < 1) b->cap = 1;
    b->ci = calloc(strlen(list) + 1, sizeof(int));
    for (t = strtok_r(list, ",", &save); t; t = strtok_r(NULL, ",", &save)) {
        int slot;
        Chan *c = lookup(ap_trim(t), &slot);
        if (c && !slot) b->ci[b->nc++] = (int)(c - ch);
        else fprintf(stderr, "rdb: %s: buffer '%s': no scalar channel '%s'\n", dbfile, name, ap_trim(t));
    }
    b->sm = calloc((size_t)b->cap * (size_t)(b->nc ? b->nc : 1), sizeof(Samp));
    nbuf++;
}

static int load(void)
{
    char rel[AP_PATH], line[8192], block[512] = "";
    char **kv = NULL;
    int nkv = 0, lineno = 0, start = 0;
    ap_setting("RDBChannelFile", "DB\\channels.txt", rel, sizeof rel);
    ap_path(dbfile, sizeof dbfile, rel, 1);
    FILE *fp = fopen(dbfile, "r");
    static int warned;
    if (!fp && !warned++) fprintf(stderr, "rdb: cannot open channel file %s\n", dbfile);
    if (!fp) return -1;
    for (int eof = 0; !eof;) {
        char *s = fgets(line, sizeof line, fp) ? line : NULL, *eq;
        eof = !s;
        lineno++;
        if (s) {
            if (!strncmp(s, "\xEF\xBB\xBF", 3)) s += 3;
            s = ap_trim(s);
            if (!*s || *s == ';' || *s == '#') continue;
        }
        if (!s || *s == '[') {                       /* end of the previous block */
            if (*block && !strncasecmp(block, "Buffer ", 7)) make_buf(ap_trim(block + 7), kv, nkv);
            else if (*block) make_chan(block, kv, nkv, start);
            for (int i = 0; i < nkv; i++) free(kv[i]);
            nkv = 0;
            if (!s) break;
            char *e = strchr(s, ']');
            if (e) *e = 0;
            snprintf(block, sizeof block, "%s", ap_trim(s + 1));
            start = lineno;
            continue;
        }
        if (!(eq = strchr(s, '='))) continue;
        *eq = 0;
        if (!*block) { if (!strcasecmp(ap_trim(s), "MaxStrLength")) maxstr = atoi(eq + 1) > 8 ? atoi(eq + 1) : 256; continue; }
        kv = realloc(kv, sizeof *kv * (size_t)(nkv + 2));
        kv[nkv++] = strdup(ap_trim(s));
        kv[nkv++] = strdup(ap_trim(eq + 1));
    }
    free(kv);
    fclose(fp);
    loaded = 1;
    return 0;
}

static int ensure(void) { return loaded ? 0 : load(); }

/* ---- field access ------------------------------------------------------ */
static Chan *dech(int h, int *e, int *slot, int *f)
{
    int ci = (h >> 16) - 1, sl = (h >> 6) & 1023, fi = h & 63;
    if (h <= 0 || ensure() || ci >= nch || fi >= NF || !(ch[ci].has >> fi & 1)) return NULL;
    if ((*e = sl ? sl - 1 : 0) >= ch[ci].nel) return NULL;
    *slot = sl, *f = fi;
    return &ch[ci];
}

static int elem_type(Chan *c, int e, int slot)
{
    int t = (int)V(c, e)[F_TYPE].v.d;
    if (slot && t >= 0 && t < (int)(sizeof TYPES / sizeof *TYPES) - 1 && strstr(TYPES[t], " Array")) {
        char n[64];
        snprintf(n, sizeof n, "%s", TYPES[t]);
        *strstr(n, " Array") = 0;
        if (type_num(n) >= 0) t = type_num(n);
    }
    return t;
}

static short rd(int h, void *buf, int len, short *rl)
{
    int e, slot, f;
    Chan *c = dech(h, &e, &slot, &f);
    if (!c || !buf || len <= 0) return -1;
    Val *x = V(c, e);
    if (FD[f].type == STR_T) {
        ap_put(buf, len, x[f].s);
        if (rl) *rl = (short)(strlen(buf) + 1);
        return 0;
    }
    double v = f == F_TYPE ? elem_type(c, e, slot) : num(x, f);
    int t = FD[f].type, n = len;
    if (len == fsize(f) && t == DBL_T) memcpy(buf, &x[f].v.u, 8);
    else if (len == 8) { memcpy(buf, &v, 8); }
    else if (len == 4 && (t == I16_T || t == INT_T)) { int32_t i = (int32_t)v; memcpy(buf, &i, 4); }
    else if (len == 4) { float fl = (float)v; memcpy(buf, &fl, 4); }
    else if (len == 2) { int16_t s = (int16_t)v; memcpy(buf, &s, 2); }
    else return -3;
    if (rl) *rl = (short)n;
    return 0;
}

static short wr(int h, const void *buf, int len)
{
    int e, slot, f;
    Chan *c = dech(h, &e, &slot, &f);
    if (!c || !buf) return -1;
    if (f == F_NAME || f == F_MAXEL) return -6;            /* the table's structure */
    int t = FD[f].type;
    double v;
    if (t == STR_T) { store_str(c, e, f, buf, len > 0 ? len : 1 << 20); return 0; }
    if (len == 8 && t == DBL_T) {
        uint64_t u;
        memcpy(&u, buf, 8);
        if (is_value(f)) set_value(c, e, 0, &u);
        else V(c, e)[f].v.u = u;
        return 0;
    }
    if (len == 8) memcpy(&v, buf, 8);
    else if (len == 4 && (t == I16_T || t == INT_T)) { int32_t i; memcpy(&i, buf, 4); v = i; }
    else if (len == 4) { float fl; memcpy(&fl, buf, 4); v = fl; }
    else if (len == 2) { int16_t s; memcpy(&s, buf, 2); v = s; }
    else return -3;
    store_num(c, e, f, v);
    return 0;
}

/* ---- exported entry points (RDB.cs) -------------------------------------- */
EXPORT short RDBConnect(const char *machine) { (void)machine; LOCK; short r = (short)ensure(); UNLOCK; return r; }
EXPORT short RDBConnectEx(const char *machine) { return RDBConnect(machine); }
EXPORT int RDBGetMaxStrLength(void) { LOCK; ensure(); UNLOCK; return maxstr; }
EXPORT int RDBGetNumChannels(void) { LOCK; ensure(); UNLOCK; return nch; }

EXPORT short RDBGetHandleEx(const char *chan, const char *fname, short *type, short *len, int *h)
{
    int slot, f = 0;
    short rc = 0;
    LOCK;
    Chan *c = ensure() ? NULL : lookup(chan, &slot);
    if (!c) rc = -1;
    else if ((f = fname ? field(fname) : -1) < 0 || !(c->has >> f & 1)) rc = -2;
    if (h) *h = rc ? -1 : ((int)(c - ch) + 1) << 16 | slot << 6 | f;
    if (type) *type = rc ? NO_T : FD[f].type;
    if (len) *len = rc ? 0 : (short)(f == F_SVAL ? strmax(c, 0, f) + 1 : fsize(f));
    UNLOCK;
    return rc;
}
EXPORT short RDBGetHandle(const char *chan, const char *fname, short *type, int *h) { return RDBGetHandleEx(chan, fname, type, NULL, h); }

EXPORT short RDBRead(int h, void *buf, short *retlen, short len) { LOCK; short r = rd(h, buf, len, retlen); UNLOCK; return r; }
EXPORT short RDBWrite(int h, const void *buf, short len) { LOCK; short r = wr(h, buf, len); UNLOCK; return r; }
EXPORT short RDBWriteString(int h, const char *s)
{
    int e, slot, f;
    short r = -1;
    LOCK;
    Chan *c = dech(h, &e, &slot, &f);
    if (c && FD[f].type == STR_T) r = wr(h, s ? s : "", 1 << 20);
    else if (c && s) {
        char *end;
        double v = strtod(s, &end);
        r = end == s ? -4 : f == F_NAME || f == F_MAXEL ? -6 : (store_num(c, e, f, v), 0);
    }
    UNLOCK;
    return r;
}
EXPORT short RDBReadDouble(int h, double *d)
{
    int e, slot, f;
    short r = -1;
    LOCK;
    Chan *c = dech(h, &e, &slot, &f);
    if (c && d && FD[f].type != STR_T) *d = f == F_TYPE ? elem_type(c, e, slot) : num(V(c, e), f), r = 0;
    UNLOCK;
    return r;
}
EXPORT short RDBWriteDouble(int h, const double *d)
{
    int e, slot, f;
    short r = -1;
    LOCK;
    Chan *c = dech(h, &e, &slot, &f);
    if (c && d && FD[f].type != STR_T) r = f == F_MAXEL ? -6 : (store_num(c, e, f, *d), 0);
    UNLOCK;
    return r;
}
EXPORT short RDBReadDoubleMany(const int *hs, int n, double *out, int *nret)
{
    short rc = 0;
    LOCK;
    for (int i = 0; i < n; i++) {
        int e, slot, f;
        Chan *c = dech(hs[i], &e, &slot, &f);
        if (!c || FD[f].type == STR_T) { out[i] = 1e30; rc = -1; continue; }
        rd(hs[i], &out[i], 8, NULL);
    }
    if (nret) *nret = n;
    UNLOCK;
    return rc;
}
/* Slots of 8 bytes for DOUBLE fields, 4 for the others (INT16 widened to int32). */
EXPORT short RDBReadMany64(const int *hs, int64_t n, void *out, int64_t *nret, int64_t outlen)
{
    short rc = 0;
    int64_t o = 0;
    LOCK;
    for (int64_t i = 0; i < n; i++) {
        int e, slot, f;
        Chan *c = dech(hs[i], &e, &slot, &f);
        int sz = c && FD[f].type == DBL_T ? 8 : 4;
        if (outlen > 0 && o + sz > outlen) { rc = -3; break; }
        if (!c || FD[f].type == STR_T) { memset((char *)out + o, 0, (size_t)sz); rc = -1; }
        else rd(hs[i], (char *)out + o, sz, NULL);
        o += sz;
    }
    if (nret) *nret = o;
    UNLOCK;
    return rc;
}

EXPORT char *RDBGetChanType(int t) { return (char *)(t >= 0 && t < (int)(sizeof TYPES / sizeof *TYPES) - 1 ? TYPES[t] : ""); }

EXPORT char *RDBGetChanField(int idx, const char *fname, int *type, int *size)
{
    static __thread char buf[4096];
    int f = fname ? field(fname) : -1;
    buf[0] = 0;
    if (type) *type = NO_T;
    if (size) *size = 0;
    LOCK;
    if (!ensure() && idx >= 0 && idx < nch && f >= 0 && (ch[idx].has >> f & 1)) {
        Val *x = V(&ch[idx], 0);
        if (FD[f].type == STR_T) ap_put(buf, sizeof buf, x[f].s);
        else snprintf(buf, sizeof buf, "%.10g", num(x, f));
        if (type) *type = FD[f].type;
        if (size) *size = fsize(f);
    }
    UNLOCK;
    return buf;
}

EXPORT short RDBListStrings32(const char *fname, char *out, int *len, int *count, int max, char delim)
{
    int f = fname ? field(fname) : -1, o = 0, n = 0;
    short rc = 0;
    LOCK;
    if (ensure() || f < 0) rc = -1;
    for (int i = 0; !rc && i < nch; i++) {
        char v[64];
        const char *s = v;
        if (!(ch[i].has >> f & 1)) continue;
        if (FD[f].type == STR_T) s = V(&ch[i], 0)[f].s;
        else snprintf(v, sizeof v, "%.10g", num(V(&ch[i], 0), f));
        int l = (int)strlen(s) + (n > 0);
        if (o + l + 1 > max) { rc = -3; break; }
        if (n) out[o++] = delim;
        memcpy(out + o, s, strlen(s));
        o += (int)strlen(s), n++;
    }
    if (out && max > 0) out[o < max ? o : max - 1] = 0;
    if (len) *len = o;
    if (count) *count = n;
    UNLOCK;
    return rc;
}

EXPORT int RDBGetLongStringMaxLen(const char *chan)
{
    int slot, r = -1;
    LOCK;
    Chan *c = ensure() ? NULL : lookup(chan, &slot);
    if (c) r = c->isstr ? (int)V(c, slot ? slot - 1 : 0)[F_LSMAX].v.d : 0;
    UNLOCK;
    return r;
}
EXPORT int RDBReadLongString(int h, char *out, int len, int maxlen, int elemlen)
{
    int e, slot, f, r = -1;
    (void)maxlen, (void)elemlen;
    LOCK;
    Chan *c = dech(h, &e, &slot, &f);
    if (c && f == F_SVAL && out && len > 0) ap_put(out, len, V(c, e)[f].s), r = 0;
    UNLOCK;
    return r;
}
EXPORT short RDBWriteLongString(int h, const char *s, int maxlen, int elemlen)
{
    int e, slot, f;
    short r = -1;
    (void)elemlen;
    LOCK;
    Chan *c = dech(h, &e, &slot, &f);
    if (c && f == F_SVAL) store_str(c, e, f, s ? s : "", maxlen > 0 ? maxlen : 1 << 20), r = 0;
    UNLOCK;
    return r;
}

EXPORT short RDBGetDBFileByIndex(int idx, char *out, short *lenread, short len)
{
    LOCK;
    short r = ensure() || idx != 0 ? -1 : 0;
    if (!r) ap_put(out, len, dbfile);
    if (lenread) *lenread = r ? 0 : (short)strlen(dbfile);
    UNLOCK;
    return r;
}
EXPORT short RDBGetDBFile(const char *chan, char *out, short *lenread, short len)
{
    int slot;
    LOCK;
    int ok = !ensure() && lookup(chan, &slot);
    UNLOCK;
    return ok ? RDBGetDBFileByIndex(0, out, lenread, len) : -1;
}

EXPORT int RDBIsCharValidForChanName(char c, int idx) { return valid_char(c, idx); }
EXPORT int RDBIsValidChanNameEx(const char *name, int opts, char *msg, int len)
{
    (void)opts;
    LOCK; ensure(); UNLOCK;
    return valid_name(name, msg, len);
}

/* ---- global memory buffers ------------------------------------------------ */
static double chan_value(Chan *c)
{
    Val *x = V(c, 0);
    return c->isstr ? strtod(x[F_SVAL].s, NULL) : num(x, F_DEU);
}

/* Take the samples due since the last one (one every TimeDiff seconds). */
static void sample(Buf *b)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    double now = ts.tv_sec + ts.tv_nsec * 1e-9, t0;
    long k = b->cnt ? (long)floor((now - b->last) / b->dt) : 1;
    if (k <= 0) return;
    if (k > b->cap) k = b->cap;
    t0 = b->cnt ? fmax(b->last + b->dt, now - (k - 1) * b->dt) : now;
    for (long i = 0; i < k; i++) {
        double t = t0 + i * b->dt;
        for (int j = 0; j < b->nc; j++) {
            Samp *s = &b->sm[(size_t)j * b->cap + (size_t)b->head];
            s->s = (uint32_t)t, s->ns = (uint32_t)((t - floor(t)) * 1e9), s->v = chan_value(&ch[b->ci[j]]);
        }
        b->head = (b->head + 1) % b->cap;
        if (b->cnt < b->cap) b->cnt++;
        b->last = t;
    }
}

static Buf *gbm(int h, int *j)
{
    int i = h >> 16;
    *j = (h & 0xFFFF) - 1;
    return h > 0 && i < nbuf && *j >= 0 && *j < bufs[i].nc ? &bufs[i] : NULL;
}

/* Copy samples after (secs,nsecs) (all when since is 0), the newest max ones. */
static int gbm_read(int h, int since, uint32_t secs, uint32_t nsecs, int max, int *found, void *dest)
{
    int j, n = 0;
    LOCK;
    Buf *b = ensure() ? NULL : gbm(h, &j);
    if (b) {
        sample(b);
        int first = b->cnt;
        for (int i = 0; i < b->cnt; i++) {
            Samp *s = &b->sm[(size_t)j * b->cap + (size_t)((b->head - b->cnt + i + b->cap) % b->cap)];
            if (!since || s->s > secs || (s->s == secs && s->ns > nsecs)) { first = i; break; }
        }
        if (b->cnt - first > max) first = b->cnt - max;
        for (int i = first; i < b->cnt && dest; i++, n++)
            memcpy((char *)dest + 16 * n, &b->sm[(size_t)j * b->cap + (size_t)((b->head - b->cnt + i + b->cap) % b->cap)], 16);
    }
    if (found) *found = n;
    UNLOCK;
    return b != NULL;
}

EXPORT int GBMReadChannelHandle(int inst, const char *name)
{
    int slot, h = -1;
    LOCK;
    Chan *c = ensure() ? NULL : lookup(name, &slot);
    for (int j = 0; c && !slot && inst >= 0 && inst < nbuf && j < bufs[inst].nc; j++)
        if (bufs[inst].ci[j] == (int)(c - ch)) { h = inst << 16 | (j + 1); break; }
    UNLOCK;
    return h;
}
EXPORT int GBMReadChannelSince(int h, uint32_t s, uint32_t ns, int max, int *found, void *dest) { return gbm_read(h, 1, s, ns, max, found, dest); }
EXPORT int GBMReadChannelAll(int h, int max, int *found, void *dest) { return gbm_read(h, 0, 0, 0, max, found, dest); }
EXPORT int GBMReadBufferInfo(int inst, char *name, int *nch_, int *nel, double *dt, int *ssize, int *nsamp)
{
    LOCK;
    int ok = !ensure() && inst >= 0 && inst < nbuf;
    if (ok) {
        Buf *b = &bufs[inst];
        if (name) ap_put(name, maxstr + 1, b->name);
        if (nch_) *nch_ = b->nc;
        if (nel) *nel = b->nc;
        if (dt) *dt = b->dt;
        if (ssize) *ssize = (int)sizeof(Samp);
        if (nsamp) *nsamp = b->cap;
    }
    UNLOCK;
    return ok ? 0 : -1;
}
