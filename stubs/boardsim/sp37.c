/* Stand-in for the SP37 sensor chip on the UWLink SP37 subboard (I2C 0x6C/0x6D), answering the
 * messages of src/PeldeLor/SP37SIBBoard.cs. The UWLink's SetPort picks the mode through
 * pin("pinmode", SetPort byte 0): 0 reduced test mode, 2 programming mode, 3 normal mode;
 * pin("reset", 1) holds the chip in reset. Writes (address byte stripped), programming mode:
 *   A2 mask crc16          erase sectors (bit 0 code 0x4000..0x577F, bit 1 user config 0x5780..0x57FF)
 *   A3 mask crc16          check erased  -> next read: status crc16 (status = mask of sectors not blank)
 *   a16 data[32] crc16     write line (code and user config sectors only)
 *   a16                    set line      -> next read: data[32] crc16
 * and in reduced test mode C9 (no CRC): shipping state (the chip sleeps after each normal-mode start
 * until a line is written again). Erased bytes read 0xD1 (the HexFileInterpreter fill of SP37
 * files, "blank-check"). Writing the line that holds 0x577F / 0x57FF arms the code / user config
 * lock; an armed lock takes effect at the next entry into programming mode, after which that sector
 * reads blank and refuses line writes until it is erased. The ID line 0x5840: product code at
 * 0x584F, ID at 0x5850..0x5853. Settings: id (4 hex bytes), product (its last hex byte; the
 * program shows it as 00 xx), locked (1 = both locks armed and in effect). */
#include "boardsim.h"
#include <stdlib.h>
#include <string.h>

#define BASE 0x4000
#define SIZE 0x2000
#define UCS 0x5780
#define END 0x5800
#define BLANK 0xD1
enum { RESET, RUN, SHIP, RTM, PROG };

typedef struct {
  uint8_t f[SIZE], rep[34];
  int nrep, mode, ship, armed, locked; /* armed / locked: bit 0 code, bit 1 user config */
} sp37_t;

static void reply(sp37_t *c, const uint8_t *d, int n) {
  uint16_t crc = crc16_ccitt(0xFFFF, d, n);
  memcpy(c->rep, d, n);
  c->rep[n] = crc >> 8;
  c->rep[n + 1] = crc & 0xFF;
  c->nrep = n + 2;
}

static int sector_blank(sp37_t *c, int sec) {
  for (int a = sec ? UCS : BASE; a < (sec ? END : UCS); a++)
    if (c->f[a - BASE] != BLANK) return 0;
  return 1;
}

static void sp37_write(sensor_t *s, const uint8_t *d, int n) {
  sp37_t *c = s->state;
  int a = n >= 2 ? d[0] << 8 | d[1] : 0, sec = a >= UCS, st = 0;
  uint8_t r[32];
  if (c->mode == RTM && n == 1 && d[0] == 0xC9) { c->ship = 1; c->mode = SHIP; return; }
  if (c->mode != PROG) return;
  if (n == 2) {
    if (a < BASE || a + 32 > BASE + SIZE || (a < END && c->locked >> sec & 1)) memset(r, BLANK, 32);
    else memcpy(r, c->f + a - BASE, 32);
    reply(c, r, 32);
  } else if (crc16_ccitt(0xFFFF, d, n)) {
    reply(c, (uint8_t[]){0x80}, 1);
  } else if (n == 4 && d[0] == 0xA2) {
    for (sec = 0; sec < 2; sec++)
      if (d[1] >> sec & 1) {
        memset(c->f + (sec ? UCS : BASE) - BASE, BLANK, sec ? END - UCS : UCS - BASE);
        c->armed &= ~(1 << sec);
        c->locked &= ~(1 << sec);
      }
  } else if (n == 4 && d[0] == 0xA3) {
    for (sec = 0; sec < 2; sec++)
      if (d[1] >> sec & 1 && !sector_blank(c, sec)) st |= 1 << sec;
    reply(c, (uint8_t[]){st}, 1);
  } else if (n == 36 && a >= BASE && a + 32 <= END && !(c->locked >> sec & 1)) {
    memcpy(c->f + a - BASE, d + 2, 32);
    if (a <= UCS - 1 && UCS - 1 < a + 32) c->armed |= 1;
    if (a <= END - 1 && END - 1 < a + 32) c->armed |= 2;
    c->ship = 0;
  }
}

static int sp37_read(sensor_t *s, uint8_t *d, int n) {
  sp37_t *c = s->state;
  if (c->mode != PROG) return 0;
  memset(d, 0xFF, n);
  memcpy(d, c->rep, n < c->nrep ? n : c->nrep);
  return n;
}

static void sp37_pin(sensor_t *s, const char *name, int level) {
  sp37_t *c = s->state;
  if (!strcmp(name, "reset")) c->mode = level ? RESET : c->ship ? SHIP : RUN;
  if (strcmp(name, "pinmode")) return;
  if (level == 0) c->mode = RTM;
  if (level == 2) { c->mode = PROG; c->locked = c->armed; c->nrep = 0; }
  if (level == 3) c->mode = c->ship ? SHIP : RUN;
}

static const struct sensor_ops ops = {sp37_write, sp37_read, sp37_pin};

sensor_t *sp37_create(const section_t *cfg) {
  sensor_t *s = calloc(1, sizeof *s);
  sp37_t *c = calloc(1, sizeof *c);
  uint8_t id[4] = {0x37, 0x00, 0x12, 0x34}, pc[2] = {0x05};
  int n;
  s->ops = &ops;
  s->cfg = cfg;
  s->state = c;
  memset(c->f, BLANK, SIZE);
  cfg_hex(cfg, "id", id, 4);
  n = cfg_hex(cfg, "product", pc, 2);
  memcpy(c->f + 0x5850 - BASE, id, 4);
  c->f[0x584F - BASE] = pc[n ? n - 1 : 0];
  c->armed = c->locked = cfg_int(cfg, "locked", 0) ? 3 : 0;
  c->mode = RUN;
  return s;
}
