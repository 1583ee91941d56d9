/* Stand-in support: settings file reading and the CRC shared by the simulated boards. */
#include "boardsim.h"
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_BOARDS 32
static section_t boards[MAX_BOARDS];
static int nboards = -1, generation;

/* For tests: the settings (BOARDSIM_SETTINGS as it is now) are read again and every board and
 * sensor starts anew, as if the boards were plugged in again. */
EXPORT void boardsim_reload(void) {
  nboards = -1;
  generation++;
}

int cfg_generation(void) { return generation; }

static char *trim(char *s) {
  char *e;
  while (isspace((unsigned char)*s)) s++;
  e = s + strlen(s);
  while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
  return s;
}

int cfg_boards(const section_t **out) {
  if (nboards < 0) {
    const char *path = getenv("BOARDSIM_SETTINGS");
    FILE *f = fopen(path && *path ? path : BOARDSIM_DEFAULT_SETTINGS, "r");
    char line[1200];
    nboards = 0;
    while (f && fgets(line, sizeof line, f)) {
      char *p = strchr(line, '#'), *eq;
      if (p) *p = 0;
      p = trim(line);
      if (!strcmp(p, "[board]")) {
        if (nboards < MAX_BOARDS) boards[nboards++].n = 0;
      } else if ((eq = strchr(p, '=')) && nboards > 0) {
        section_t *s = &boards[nboards - 1];
        if (s->n == MAX_KV) continue;
        *eq = 0;
        snprintf(s->kv[s->n].key, sizeof s->kv[0].key, "%s", trim(p));
        snprintf(s->kv[s->n].val, sizeof s->kv[0].val, "%s", trim(eq + 1));
        s->n++;
      }
    }
    if (f) fclose(f);
  }
  *out = boards;
  return nboards;
}

const char *cfg_get(const section_t *s, const char *key, const char *def) {
  for (int i = 0; s && i < s->n; i++)
    if (!strcmp(s->kv[i].key, key)) return s->kv[i].val;
  return def;
}

long cfg_int(const section_t *s, const char *key, long def) {
  const char *v = cfg_get(s, key, NULL);
  return v ? strtol(v, NULL, 0) : def;
}

int cfg_hex(const section_t *s, const char *key, uint8_t *out, int max) {
  const char *v = cfg_get(s, key, "");
  int n = 0;
  while (*v && n < max) {
    char *end;
    long b;
    while (*v && !isxdigit((unsigned char)*v)) v++;
    if (!*v) break;
    b = strtol(v, &end, 16);
    out[n++] = (uint8_t)b;
    v = end;
  }
  return n;
}

uint16_t crc16_ccitt(uint16_t init, const uint8_t *d, int n) {
  uint16_t crc = init;
  for (int i = 0; i < n; i++) {
    crc ^= (uint16_t)(d[i] << 8);
    for (int b = 0; b < 8; b++) crc = (crc & 0x8000) ? (uint16_t)((crc << 1) ^ 0x1021) : (uint16_t)(crc << 1);
  }
  return crc;
}

sensor_t *sensor_create(const section_t *cfg) {
  const char *k = cfg_get(cfg, "sensor", "");
  if (!strcmp(k, "sp40")) return sp40_create(cfg);
  if (!strcmp(k, "sp49")) return sp49_create(cfg);
  if (!strcmp(k, "sp37")) return sp37_create(cfg);
  if (!strcmp(k, "sp35")) return sp35_create(cfg);
  return NULL;
}
