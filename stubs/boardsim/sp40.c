/* Stand-in for the SP40-family sensor chip (SP40/SP41/SP47) at I2C address 0x36, as the project
 * talks to it through the SP4x programming board (SP4xI2CCommand*), the SP49 interface board
 * (SP40CMSISDAPBoard) and the UWLink board (SP40SIBBoard). No timing, no electrical model.
 *
 * Modes: normal (after power-up and after every "reset" pin change or pinmode ResetDUT/
 * DisconnectAll; reads get no answer), programming (0x1F 0x5A) and test (0x75 0x71, also
 * 0x6C 0x75 0x71 as SP40CMSISDAPBoard sends it); 0x98 0x76 returns to normal mode.
 * Programming-mode frames: opcode, parameters, CRC-16/CCITT (init 0xFFFF) high byte first. A reply
 * of n bytes is n-2 data bytes plus their CRC, so each board's read length is served.
 * Test-mode frames and replies carry no CRC.
 * Flash: 64 KiB, erased value 0x00. Code 0xC000..0xEFFF, user config (UCS) 0xF300..0xF3FF,
 * extended code 0xB800..0xBFFF, BRIRARA config 0xB000..0xB3FF. 0x69 at 0xEFFF / 0xBFFF locks the
 * code / extended sector (it reads as 0xFF from the next mode entry on; erasing clears it).
 * The UCS lock (0xA3, or key locked = 1) locks the chip from the next mode entry on: code,
 * extended and UCS sectors read as 0xFF, erase and write-line are refused (status bit 0x02).
 * Settings keys: id (4 hex bytes), product (2 hex bytes), raw_a, raw_p, raw_t, raw_v,
 * locked, silicon (word at 0xB060, e.g. C13), code_address (word at 0xB086), chip (text at 0xB3E0),
 * bad_crc (programming-mode opcodes, hex bytes, whose replies carry a wrong CRC). */
#include "boardsim.h"
#include <stdlib.h>
#include <string.h>

enum { NM, PM, TM };
enum { RAW_A, RAW_P, RAW_T, RAW_V };
#define ERASED 0x00
#define LOCKBYTE 0x69
#define ST_CRC 0x01    /* a frame arrived with a wrong CRC */
#define ST_LOCK 0x02   /* erase/write refused: chip locked */
#define ST_OFF 0x04    /* erase/write refused: flash shut down */
#define ST_CMD 0x08    /* unknown or short command */

typedef struct {
  uint8_t flash[0x10000];
  int mode, status, flash_off, ucs_lock, locked, code_lock, ext_lock, tm_meas;
  uint8_t id[4], product[2];
  int raw[4];
  uint8_t reply[64], bad_crc[8];
  int nreply, crc_reply, nbad_crc, bad_reply;
} sp40_t;

static int in(int a, int lo, int hi) { return a >= lo && a <= hi; }

static int erased(sp40_t *st, int a, int n) {
  for (int i = 0; i < n; i++)
    if (st->flash[a + i] != ERASED) return 0;
  return 1;
}

static void enter(sp40_t *st, int mode) {
  st->mode = mode;
  st->status = st->flash_off = st->nreply = st->bad_reply = 0;
  st->locked = st->ucs_lock;
  st->code_lock = st->flash[0xEFFF] == LOCKBYTE;
  st->ext_lock = st->flash[0xBFFF] == LOCKBYTE;
}

static uint8_t flash_read(sp40_t *st, int a) {
  a &= 0xFFFF;
  if ((st->locked && (in(a, 0xB800, 0xBFFF) || in(a, 0xC000, 0xEFFF) || in(a, 0xF300, 0xF3FF))) ||
      (st->code_lock && in(a, 0xC000, 0xEFFF)) || (st->ext_lock && in(a, 0xB800, 0xBFFF)))
    return 0xFF;
  return st->flash[a];
}

static void reply(sp40_t *st, const uint8_t *d, int n) {
  memcpy(st->reply, d, n);
  st->nreply = n;
}

static void word(uint8_t *p, int v) { p[0] = (uint8_t)(v >> 8); p[1] = (uint8_t)v; }

/* refuses erase/write when shut down or locked; returns 1 when allowed */
static int may_change(sp40_t *st) {
  if (st->flash_off) st->status |= ST_OFF;
  else if (st->locked) st->status |= ST_LOCK;
  return !st->flash_off && !st->locked;
}

static void pm_command(sp40_t *st, const uint8_t *d, int n) {
  uint8_t r[40] = {0};
  int a, len, k;
  st->crc_reply = 1;
  st->nreply = 0;
  st->bad_reply = n > 0 && memchr(st->bad_crc, d[0], st->nbad_crc);
  if (n < 3 || crc16_ccitt(0xFFFF, d, n - 2) != (d[n - 2] << 8 | d[n - 1])) {
    st->status |= ST_CRC;
    r[0] = (uint8_t)st->status;
    reply(st, r, 1);
    return;
  }
  n -= 2; /* opcode + parameters */
  a = n >= 3 ? d[1] << 8 | d[2] : 0;
  switch (d[0]) {
  case 0xA1: /* write line: address, 32 bytes */
    if (n < 35) st->status |= ST_CMD;
    else if (may_change(st))
      for (k = 0; k < 32; k++) st->flash[(a + k) & 0xFFFF] = d[3 + k];
    break;
  case 0xA2: /* read line: address -> 32 bytes */
    for (k = 0; k < 32; k++) r[k] = flash_read(st, a + k);
    reply(st, r, 32);
    break;
  case 0xA3: /* set UCS lock, effective from the next mode entry */
    if (!st->flash_off) st->ucs_lock = 1;
    else st->status |= ST_OFF;
    break;
  case 0xA4: /* erase: 2 = code + UCS + extended, 3 = code, 4 = UCS, 0 = nothing */
    if (n < 2 || d[1] > 4 || d[1] == 1) { st->status |= ST_CMD; break; }
    if (d[1] == 0 || !may_change(st)) break;
    if (d[1] == 2 || d[1] == 3) memset(st->flash + 0xC000, ERASED, 0x3000);
    if (d[1] == 2 || d[1] == 4) memset(st->flash + 0xF300, ERASED, 0x100);
    if (d[1] == 2) memset(st->flash + 0xB800, ERASED, 0x800);
    break;
  case 0xA5: /* check erased: mask 0x04 extended, 0x08 code, 0x10 UCS -> bits not erased */
    if (n >= 2) {
      if ((d[1] & 0x04) && !erased(st, 0xB800, 0x800)) r[0] |= 0x04;
      if ((d[1] & 0x08) && !erased(st, 0xC000, 0x3000)) r[0] |= 0x08;
      if ((d[1] & 0x10) && !erased(st, 0xF300, 0x100)) r[0] |= 0x10;
    }
    reply(st, r, 1);
    break;
  case 0xA6: /* status, cleared by reading */
    r[0] = (uint8_t)st->status;
    st->status = 0;
    reply(st, r, 1);
    break;
  case 0xA7: { /* CRC check: address, length incl. the stored CRC -> ok, computed CRC */
    uint16_t crc = 0xFFFF;
    len = n >= 5 ? d[3] << 8 | d[4] : 0;
    for (k = 0; k < len - 2; k++) crc = crc16_ccitt(crc, st->flash + ((a + k) & 0xFFFF), 1);
    r[0] = len < 3 || crc != (st->flash[(a + len - 2) & 0xFFFF] << 8 | st->flash[(a + len - 1) & 0xFFFF]);
    word(r + 1, crc);
    reply(st, r, 3);
    break;
  }
  case 0xA8: case 0xA9: case 0xAA: case 0xAB: { /* measure P, A, T, V -> status, value, value */
    int v = st->raw[d[0] == 0xA8 ? RAW_P : d[0] == 0xA9 ? RAW_A : d[0] == 0xAA ? RAW_T : RAW_V];
    word(r + 1, v);
    word(r + 3, v);
    reply(st, r, 5);
    break;
  }
  case 0xAC: /* ID and product code */
    memcpy(r, st->id, 4);
    memcpy(r + 4, st->product, 2);
    reply(st, r, 6);
    break;
  case 0xAD: /* flash shutdown */
    st->flash_off = 1;
    break;
  default:
    st->status |= ST_CMD;
  }
}

/* test mode, used on the BRIRARA config sector (page byte 0x80 = 0xB000..0xB3FF) */
static void tm_command(sp40_t *st, const uint8_t *d, int n) {
  uint8_t r[40] = {0};
  int k;
  st->crc_reply = 0;
  st->nreply = 0;
  if (n < 2) return;
  switch (d[0]) {
  case 0x36: /* load flash params: page, page + 5 */
    r[0] = n < 3 || d[1] != 0x80 || d[2] != (uint8_t)(d[1] + 5);
    reply(st, r, 1);
    break;
  case 0x24: /* erase sector: 0x00, page */
    if (n >= 3 && d[2] == 0x80) memset(st->flash + 0xB000, ERASED, 0x400);
    else r[0] = 1;
    reply(st, r, 1);
    break;
  case 0x2A: /* check erased */
    r[0] = !erased(st, 0xB000, 0x400);
    reply(st, r, 1);
    break;
  case 0x27: /* erase line: 0x00, line number, page */
    if (n >= 4 && d[3] == 0x80 && d[2] < 32) memset(st->flash + 0xB000 + d[2] * 32, ERASED, 32);
    else r[0] = 1;
    reply(st, r, 1);
    break;
  case 0x1E: /* write line: 0xFF (no CRC), page, address, 32 bytes -> status, 0 */
    if (n >= 37)
      for (k = 0; k < 32; k++) st->flash[((d[3] << 8 | d[4]) + k) & 0xFFFF] = d[5 + k];
    else r[0] = 1;
    reply(st, r, 2);
    break;
  case 0x21: /* read line: 0x00, address -> 32 bytes, status */
    if (n >= 4)
      for (k = 0; k < 32; k++) r[k] = st->flash[((d[2] << 8 | d[3]) + k) & 0xFFFF];
    else r[32] = 1;
    reply(st, r, 33);
    break;
  case 0x06: case 0x09: /* measure temperature / voltage -> status */
    st->tm_meas = d[0] == 0x06 ? RAW_T : RAW_V;
    reply(st, r, 1);
    break;
  case 0x5D: /* read the result: three words */
    for (k = 0; k < 3; k++) word(r + 2 * k, st->raw[st->tm_meas]);
    reply(st, r, 6);
    break;
  default:
    r[0] = 1;
    reply(st, r, 1);
  }
}

static void sp40_write(sensor_t *s, const uint8_t *d, int n) {
  sp40_t *st = s->state;
  if (n == 2 && d[0] == 0x1F && d[1] == 0x5A) enter(st, PM);
  else if ((n == 2 && d[0] == 0x75 && d[1] == 0x71) || (n == 3 && d[0] == 0x6C && d[1] == 0x75 && d[2] == 0x71))
    enter(st, TM);
  else if (n == 2 && d[0] == 0x98 && d[1] == 0x76) enter(st, NM);
  else if (st->mode == PM) pm_command(st, d, n);
  else if (st->mode == TM) tm_command(st, d, n);
}

static int sp40_read(sensor_t *s, uint8_t *d, int n) {
  sp40_t *st = s->state;
  int k = st->crc_reply && n >= 2 ? n - 2 : n;
  if (st->mode == NM || n <= 0) return 0;
  for (int i = 0; i < k; i++) d[i] = i < st->nreply ? st->reply[i] : 0;
  if (k < n) word(d + k, crc16_ccitt(0xFFFF, d, k) ^ (st->bad_reply ? 0xFFFF : 0));
  return n;
}

/* "reset" (either level) and pinmode ResetDUT (6) / DisconnectAll (8) restart the chip */
static void sp40_pin(sensor_t *s, const char *name, int level) {
  if (!strcmp(name, "reset") || (!strcmp(name, "pinmode") && (level == 6 || level == 8)))
    enter(s->state, NM);
}

static const struct sensor_ops sp40_ops = {sp40_write, sp40_read, sp40_pin};

sensor_t *sp40_create(const section_t *cfg) {
  sensor_t *s = calloc(1, sizeof *s);
  sp40_t *st = calloc(1, sizeof *st);
  const char *chip = cfg_get(cfg, "chip", "SP40");
  long si = strtol(cfg_get(cfg, "silicon", "C13"), NULL, 16);
  long ca = cfg_int(cfg, "code_address", 0xC000);
  uint8_t id[4] = {0x12, 0x34, 0x56, 0x78}, pc[2] = {0x00, 0x40};
  s->ops = &sp40_ops;
  s->cfg = cfg;
  s->state = st;
  memset(st->flash, ERASED, sizeof st->flash);
  word(st->flash + 0xB060, (int)si);
  word(st->flash + 0xB086, (int)ca);
  if (si == 0xC11) { /* Programmer reads the C11 code address low byte first */
    st->flash[0xB086] = (uint8_t)ca;
    st->flash[0xB087] = (uint8_t)(ca >> 8);
  }
  memcpy(st->flash + 0xB3E0, chip, strlen(chip) < 4 ? strlen(chip) : 4);
  if (cfg_hex(cfg, "id", st->id, 4) != 4) memcpy(st->id, id, 4);
  if (cfg_hex(cfg, "product", st->product, 2) != 2) memcpy(st->product, pc, 2);
  st->raw[RAW_A] = (int)cfg_int(cfg, "raw_a", 100);
  st->raw[RAW_P] = (int)cfg_int(cfg, "raw_p", 250);
  st->raw[RAW_T] = (int)cfg_int(cfg, "raw_t", 25);
  st->raw[RAW_V] = (int)cfg_int(cfg, "raw_v", 3000);
  st->ucs_lock = cfg_int(cfg, "locked", 0) != 0;
  st->nbad_crc = cfg_hex(cfg, "bad_crc", st->bad_crc, sizeof st->bad_crc);
  enter(st, NM);
  return s;
}
