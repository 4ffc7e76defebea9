/* common.h - helpers shared by the native stand-ins (compiled into each .so):
 * locating $SYSTEMDIR (the folder of the .so) and $SUPPORTDIR (the solution
 * folder), turning Windows-style paths into Linux ones, reading INI keys,
 * the solution's circuit list, and UTF-16 <-> UTF-8 for LPWStr parameters. */
#ifndef AP_COMMON_H
#define AP_COMMON_H
#include <stddef.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))
#define AP_PATH 1024
#define AP_MAXCCT 64

void ap_sysdir(char *out, size_t n);                 /* folder of this .so */
void ap_supportdir(char *out, size_t n);             /* $SUPPORTDIR */
/* Expand $SUPPORTDIR/$SYSTEMDIR/$EXECUTEDIR, '\' -> '/', prefix $SUPPORTDIR when
 * relative and rel_to_support is set, then match missing components case-blind. */
void ap_path(char *out, size_t n, const char *in, int rel_to_support);
/* Value of key in [section] (NULL or "" = before the first section) of an INI
 * file. A line without '=' counts as key with value "". 1 = found. */
int ap_ini(const char *file, const char *section, const char *key, char *out, size_t n);
/* Key of $SUPPORTDIR/AutomationPanel.ini (empty section), else def. */
void ap_setting(const char *key, const char *def, char *out, size_t n);
int ap_circuits(char ids[][64], int max);            /* Circuits= list */
/* Copy src into an n-byte buffer: 0 when it fits, else the size needed
 * (length + 1), having copied what fits. */
int ap_put(char *dst, int n, const char *src);
char *ap_trim(char *s);
int ap_mkdirs(const char *dir);
char *ap_utf16_to_utf8(const uint16_t *w);           /* malloc'd */
int ap_utf8_to_utf16(const char *s, uint16_t *w, int n); /* units needed incl. NUL */
#endif
