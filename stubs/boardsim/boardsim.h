/* Stand-in for the interface boards and sensors that this project drives (no hardware here).
 * One shared library, libboardsim.so, holds every simulated board; the build links
 * libftd2xx.so, libkernel32.so and FTDIBoardInterface.dll to it so that all callers share
 * one process-wide state. Boards come from a plain settings file (boards.conf beside this
 * file, or the path in BOARDSIM_SETTINGS). */
#ifndef BOARDSIM_H
#define BOARDSIM_H
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

/* ---- settings: "[board]" sections of "key = value" lines, '#' starts a comment ---- */
#define MAX_KV 64
typedef struct { char key[40]; char val[1024]; } kv_t;
typedef struct { int n; kv_t kv[MAX_KV]; } section_t;
const char *cfg_get(const section_t *s, const char *key, const char *def);
long cfg_int(const section_t *s, const char *key, long def);           /* decimal or 0x hex */
int cfg_hex(const section_t *s, const char *key, uint8_t *out, int max); /* "01 02 a0" -> bytes */
int cfg_boards(const section_t **out);                                   /* loads once, returns count */
int cfg_generation(void); /* changes when boardsim_reload() makes the boards come from the settings again */

/* CRC-16/CCITT, poly 0x1021, MSB first, no final xor (the sensors' and frames' CRC). */
uint16_t crc16_ccitt(uint16_t init, const uint8_t *d, int n);

/* ---- sensors: one model per kind, one instance per board that carries it ---- */
typedef struct sensor sensor_t;
struct sensor_ops {
  /* one I2C write transfer (payload after the address byte, CRC bytes included as sent) */
  void (*write)(sensor_t *s, const uint8_t *d, int n);
  /* one I2C read transfer of n bytes; returns n, or 0 when the sensor does not answer */
  int (*read)(sensor_t *s, uint8_t *d, int n);
  /* a control line changed: "reset", "isolate", "pp0", "pp1", "pp2", "pinmode" ... */
  void (*pin)(sensor_t *s, const char *name, int level);
};
struct sensor {
  const struct sensor_ops *ops;
  const section_t *cfg;   /* the board's settings section (sensor keys live there too) */
  void *state;
};
sensor_t *sensor_create(const section_t *cfg);   /* by cfg "sensor" = sp40 | sp49 | sp37 | sp35 */
sensor_t *sp40_create(const section_t *cfg);
sensor_t *sp49_create(const section_t *cfg);
sensor_t *sp37_create(const section_t *cfg);
sensor_t *sp35_create(const section_t *cfg);

#endif
