/* Stand-in for the SP49 sensor chip on the SP49 interface board (I2C address 0x36), answering the
 * frames of src/PeldeLor/Core/SP49CMSISDAPBoard.cs and ProgrammerMainboard.ReadSubboardID.
 * Frames: mode entry 1F 5A (programming), 75 71 (test), 98 76 (run), no CRC; all other commands are
 * opcode, payload, CRC-16/CCITT (0xFFFF) high byte first. The next read returns the reply:
 *   A1 a16 data[32]  write line     -> status                 A2 a16  read line -> status data[32]
 *   A3               lock           -> status                 A4 mask erase     -> status erased?
 *   A7 a16 n16       CRC check      -> status crc16           AD      flash off -> status
 *   A8 p16 / A9 p16 00 00 / AA / AB  measure P / A / T / V    -> status value16
 *   AF arm           RC oscillator  -> diag_rc                B1      ext. caps -> diag_caps
 * each followed by the reply's CRC. Status: 0 ok, 1 locked, 2 frame CRC bad, 3 address, 4 unknown
 * opcode or wrong length.
 * Flash: 0x1000_0000..0x1000_87FF, a16 = low 16 bits; erased bytes read 0x00, locked ones 0xFF.
 * 0x40/0x41 silicon version (0A 11 = "A11"), 0x3C0/0x3C1 product code and 0x3E0..0x3E3 ID (both
 * reversed), 0x3C5 code-address nibble (0x0F -> 0x1000_3C00). Writable: 0x1400 (user config
 * sector) .. 0x87FF; erase mask bit 0 = code 0x1800..0x87FF, bit i = 1 KiB sector 4+i.
 * Pins: "reset" held = silent, released = running (shipping state when the code start line 0x3C00
 * is erased, i.e. no application); "isolate" = silent. Commands are answered in programming/test mode.
 * A locked chip (A3, or setting locked = 1) refuses erase and line writes (status 1) and reads 0xFF
 * from 0x1400 up; the ID/config sector below stays readable. The code lock word 69 69 at 0x53FE
 * makes 0x1800..0x53FF read 0xFF from the next mode entry on (erasing clears it).
 * Settings: id (4 hex bytes), product (2 hex bytes), silicon (word at 0x40, default A11), locked,
 * raw_a, raw_p, raw_t, raw_v (defaults 300, 250, 25, 3000), diag_rc, diag_caps (default 0),
 * boot, user_config (hex bytes at 0x0800 / 0x1400, default erased), bad_crc (opcodes, hex bytes,
 * whose replies carry a wrong CRC). */
#include "boardsim.h"
#include <stdlib.h>
#include <string.h>

#define FLASH 0x8800
#define USER 0x1400
#define CODE 0x1800
enum { RESET, RUN, SHIP, PROG, TEST };
/* frame length (CRC included) per opcode 0xA1..0xB1; 0 = not an SP49 command */
static const uint8_t len[17] = {37, 5, 3, 4, 0, 0, 7, 5, 7, 3, 3, 0, 3, 0, 4, 0, 3};

typedef struct {
  uint8_t f[FLASH], rep[40], bad_crc[8];
  int nrep, mode, isolated, locked, code_lock, nbad_crc, bad_reply;
} sp49_t;

static void reply(sp49_t *c, const uint8_t *d, int n) {
  uint16_t crc = crc16_ccitt(0xFFFF, d, n) ^ (c->bad_reply ? 0xFFFF : 0);
  memcpy(c->rep, d, n);
  c->rep[n] = crc >> 8;
  c->rep[n + 1] = crc & 0xFF;
  c->nrep = n + 2;
}

static void reply3(sp49_t *c, int st, int v) {
  uint8_t r[3] = {st, v >> 8, v & 0xFF};
  reply(c, r, 3);
}

static int erased(sp49_t *c, int a, int n) {
  while (n--) if (c->f[a++]) return 0;
  return 1;
}

static void sp49_write(sensor_t *s, const uint8_t *d, int n) {
  sp49_t *c = s->state;
  const section_t *cfg = s->cfg;
  int a = n > 2 ? d[1] << 8 | d[2] : 0, st = 0;
  uint8_t r[33];
  if (c->mode == RESET || c->isolated || n < 2) return;
  if (n == 2 && ((d[0] == 0x1F && d[1] == 0x5A) || (d[0] == 0x75 && d[1] == 0x71))) {
    c->mode = d[0] == 0x1F ? PROG : TEST;
    c->code_lock = c->f[0x53FE] == 0x69 && c->f[0x53FF] == 0x69;
    return;
  }
  if (n == 2 && d[0] == 0x98 && d[1] == 0x76) { c->mode = erased(c, 0x3C00, 32) ? SHIP : RUN; return; }
  if (c->mode < PROG) return;
  c->bad_reply = memchr(c->bad_crc, d[0], c->nbad_crc) != NULL;
  if (crc16_ccitt(0xFFFF, d, n)) { reply3(c, 2, 0); return; }
  if (d[0] < 0xA1 || d[0] > 0xB1 || n != len[d[0] - 0xA1]) { reply(c, (uint8_t[]){4}, 1); return; }
  switch (d[0]) {
  case 0xA1:
    if (a < USER || a + 32 > FLASH) st = 3;
    else if (c->locked) st = 1;
    else memcpy(c->f + a, d + 3, 32);
    reply(c, (uint8_t[]){st}, 1);
    break;
  case 0xA2:
    r[0] = a + 32 > FLASH ? 3 : 0;
    if (r[0] || (c->locked && a >= USER) || (c->code_lock && a >= CODE && a < 0x5400)) memset(r + 1, 0xFF, 32);
    else memcpy(r + 1, c->f + a, 32);
    reply(c, r, 33);
    break;
  case 0xA3:
    c->locked = 1;
    reply(c, (uint8_t[]){0}, 1);
    break;
  case 0xA4: {
    int ok = 1;
    for (int b = 0; b < 8; b++) {
      int lo = b ? (4 + b) * 0x400 : CODE, sz = b ? 0x400 : FLASH - CODE;
      if (!(d[1] >> b & 1)) continue;
      if (!c->locked) memset(c->f + lo, 0, sz);
      ok &= erased(c, lo, sz);
    }
    reply(c, (uint8_t[]){c->locked, !ok}, 2);
    break;
  }
  case 0xA7: {
    int l = d[3] << 8 | d[4];
    if (a + l > FLASH || l < 2) reply3(c, 3, 0);
    else reply3(c, crc16_ccitt(0xFFFF, c->f + a, l) != 0, crc16_ccitt(0xFFFF, c->f + a, l - 2));
    break;
  }
  case 0xA8: reply3(c, 0, cfg_int(cfg, "raw_p", 250)); break;
  case 0xA9: reply3(c, 0, cfg_int(cfg, "raw_a", 300)); break;
  case 0xAA: reply3(c, 0, cfg_int(cfg, "raw_t", 25)); break;
  case 0xAB: reply3(c, 0, cfg_int(cfg, "raw_v", 3000)); break;
  case 0xAD: reply(c, (uint8_t[]){0}, 1); break;
  case 0xAF: reply(c, (uint8_t[]){cfg_int(cfg, "diag_rc", 0)}, 1); break;
  case 0xB1: reply(c, (uint8_t[]){cfg_int(cfg, "diag_caps", 0)}, 1); break;
  }
}

static int sp49_read(sensor_t *s, uint8_t *d, int n) {
  sp49_t *c = s->state;
  if (c->mode < PROG || c->isolated) return 0;
  memset(d, 0xFF, n);
  memcpy(d, c->rep, n < c->nrep ? n : c->nrep);
  return n;
}

static void sp49_pin(sensor_t *s, const char *name, int level) {
  sp49_t *c = s->state;
  if (!strcmp(name, "isolate")) c->isolated = level;
  if (!strcmp(name, "reset")) c->mode = level ? RESET : erased(c, 0x3C00, 32) ? SHIP : RUN;
}

static const struct sensor_ops ops = {sp49_write, sp49_read, sp49_pin};

sensor_t *sp49_create(const section_t *cfg) {
  sensor_t *s = calloc(1, sizeof *s);
  sp49_t *c = calloc(1, sizeof *c);
  uint8_t id[4] = {0x01, 0x23, 0x45, 0x67}, pc[2] = {0x00, 0x49};
  long si;
  s->ops = &ops;
  s->cfg = cfg;
  s->state = c;
  si = strtol(cfg_get(cfg, "silicon", "A11"), NULL, 16);
  c->f[0x40] = si >> 8;
  c->f[0x41] = si & 0xFF;
  cfg_hex(cfg, "id", id, 4);
  cfg_hex(cfg, "product", pc, 2);
  for (int i = 0; i < 4; i++) c->f[0x3E3 - i] = id[i];
  c->f[0x3C1] = pc[0];
  c->f[0x3C0] = pc[1];
  c->f[0x3C5] = 0x0F;
  cfg_hex(cfg, "boot", c->f + 0x800, 0xC00);
  cfg_hex(cfg, "user_config", c->f + USER, 0x400);
  c->nbad_crc = cfg_hex(cfg, "bad_crc", c->bad_crc, sizeof c->bad_crc);
  c->locked = cfg_int(cfg, "locked", 0);
  c->mode = erased(c, 0x3C00, 32) ? SHIP : RUN;
  return s;
}
