/* Stand-in for the SIB V2.0 master board (FT2232 "SIB V2.0 A/B") with its SP3x sub-board.
 * Port A goes to the JTAG chain (jtag.c). Port B speaks the frame protocol of
 * src/IxviTec/Server/Communication: requests as RequestFrameEncoder writes them, replies and event
 * frames (frame number < 1024) as ResponseFrameDecoder reads them, DLE doubled, CRC-16/CCITT 0xFFFF.
 * Codes sent through DeviceBase (all but the "standard" ones) carry a leading MasterBoardPort byte.
 * A frame with an unknown command code gets an error frame (code 0xFFFF, its frame number, data
 * ErrorCode.UnknownCommand and the code) instead of a reply. Starting firmware (StartProgram, or a
 * StartEepromProgram of a stored image, which then runs with that image's version) restarts the µC
 * system time. State (GPIO, VADJ DACs on I2C bus 0 at 0x2D/0x2C, EEPROMs with TLV content,
 * UART/SPI/LF/I2C settings, PP2 counter, breakpoints) lives in memory. Settings of a "kind = sib"
 * section:
 *   sib_board_id (SIB2M001), sib_subboard_id (SP350001), sib_subboard_type (SP3x),
 *   sib_subboard_port (1 = Master, 2 = Aux), sib_subboard_plugged (1),
 *   sib_fw_version, sib_fpga_version, sib_base_fw_version, sib_bootloader_version (0x0100),
 *   sib_fw_products (SP3x, comma separated), sib_vadj1_mv, sib_vadj2_mv (3300),
 *   sib_eeprom, sib_subboard_eeprom (hex bytes at EEPROM address 0, instead of the default TLV),
 *   sib_no_reply, sib_esc (command codes as hex bytes, none by default: frames left unanswered /
 *   answered Esc the first time their frame number comes, so the resent frame gets the reply).
 * Tests: boardsim_sib_event(serial, code, data, n) sends an event frame (sub-board plug 0xFFFE /
 * unplug 0xFFFD, push button up 0xFFFC / down 0xFFFB, GPIO 0xFFFA, VADJ 0xFFF8/0xFFF7, UART 0xF014
 * ...; UART data only while the UART is enabled) and applies what it means to the board's state. */
#include "ft2232.h"
#include "jtag.h"
#include "sp35.h"
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define DLE 0x10
#define SOH 0x01
#define EOT 0x04
#define ACK 0x06
#define NAK 0x15
#define ESC 0x1B
#define EE_SIZE 0x10000
#define MAXDATA 65534
#define NPORT 9 /* GpioPort A..F, Led, Switch, Vadj */
#define MAX_SIB 16

extern pthread_mutex_t boardsim_lock; /* d2xx.c */
uint32_t FT_CreateDeviceInfoList(uint32_t *n);

typedef struct {
  uint8_t *rx, r[MAXDATA];
  int rxn, st, evno;
  char id[2][8];                         /* master board, sub-board */
  int sub_port, plugged, sp35, fw, fpga, basefw, boot;
  uint8_t ee[2][EE_SIZE];
  uint16_t out[NPORT], dir[NPORT], in[NPORT], mask[NPORT];
  uint8_t ext[NPORT];                    /* in[] set from outside: inputs read in[] */
  int lvl[4], pp2cnt;                    /* pp0 pp1 pp2 xreset as last sent to the sensor */
  int i2c_st, i2c_addr, dac_ptr[2], instr; /* bus 0: 0 idle, 1 address next, 2 addressed */
  uint8_t dac[2][2];                     /* [0x2D, 0x2C][register 0x00, 0x80] */
  int i2c_bus, i2c_baud, slave_addr, slave_n, spi_en, spi_slave, spi_n, uart_div, uart_en, mux;
  uint8_t slave_data[MAXDATA], spi_data[MAXDATA], spi_cfg[7], lf_cfg[10];
  int watch[26], nwatch, esc_fno;
  long long t0_us, slept_us; /* start time, time slept by Sleep frames */
} sib_t;

static ft2232_t *boards[MAX_SIB];
static int nboards;

static long long now_us(void) {
  struct timespec ts;
  clock_gettime(CLOCK_MONOTONIC, &ts);
  return ts.tv_sec * 1000000LL + ts.tv_nsec / 1000;
}

static uint32_t be32(const uint8_t *d) { return (uint32_t)d[0] << 24 | d[1] << 16 | d[2] << 8 | d[3]; }

/* ---- frames ---- */

static int frame_bytes(uint8_t *o, int fno, int code, int status, const uint8_t *d, int n) {
  uint8_t h[7] = { fno >> 8, fno, code >> 8, code, (n + 1) >> 8, n + 1, status };
  uint16_t crc = crc16_ccitt(crc16_ccitt(0xFFFF, h, 7), d, n);
  uint8_t c[2] = { crc >> 8, crc };
  int k = 0;
  o[k++] = DLE, o[k++] = SOH;
  for (int i = 0; i < 9 + n; i++) {
    uint8_t x = i < 7 ? h[i] : i < 7 + n ? d[i - 7] : c[i - 7 - n];
    if (x == DLE) o[k++] = DLE;
    o[k++] = x;
  }
  o[k++] = DLE, o[k++] = EOT;
  return k;
}

static void send_frame(ft2232_t *b, int fno, int code, int status, const uint8_t *d, int n) {
  uint8_t *o = malloc(2 * n + 22);
  ft_reply(b, 1, o, frame_bytes(o, fno, code, status, d, n));
  free(o);
}

static void event(ft2232_t *b, int code, const uint8_t *d, int n) {
  sib_t *s = b->state;
  send_frame(b, s->evno, code, ACK, d, n);
  s->evno = (s->evno + 1) % 1024;
}

/* ---- GPIO; the sub-board's relative ports X/Y/Z (128..130) are A/B/C on Master, D/E/F on Aux ---- */

static int gport(sib_t *s, int p) {
  if (p >= 128 && p <= 130) p = p - 128 + (s->sub_port == 2 ? 3 : 0);
  return p < NPORT ? p : -1;
}

static uint16_t gread(sib_t *s, int p) {
  return s->ext[p] ? (s->out[p] & s->dir[p]) | (s->in[p] & ~s->dir[p]) : s->out[p];
}

static const struct { int y, bit, pin; const char *name; } pins[] = {
  { 0, 0, 0, "pp0" }, { 0, 1, 1, "pp1" }, { 0, 9, 3, "xreset" }, { 1, 9, 2, "pp2" },
  { 1, 12, 0, "pp0" }, { 1, 10, 1, "pp1" }, { 1, 14, 3, "xreset" } };

static void gpio_set(ft2232_t *b, int p, int dir, int mask, int val) {
  sib_t *s = b->state;
  uint16_t before = gread(s, p), *reg = dir ? &s->dir[p] : &s->out[p];
  *reg = (*reg & ~mask) | (val & mask);
  for (int i = 0; i < 7 && s->plugged && !dir; i++) { /* a written sensor line, sent when its level changes */
    int lv = s->out[p] >> pins[i].bit & 1, pin = pins[i].pin;
    if (p != (s->sub_port == 2 ? 3 : 0) + pins[i].y || !(mask >> pins[i].bit & 1) || s->lvl[pin] == lv)
      continue;
    if (pin == 2 && lv) s->pp2cnt++;
    s->lvl[pin] = lv;
    if (b->sensor) b->sensor->ops->pin(b->sensor, pins[i].name, lv);
  }
  uint16_t after = gread(s, p);
  if ((before ^ after) & s->mask[p]) event(b, 0xFFFA, (uint8_t[]){ p, after >> 8, after }, 3);
}

/* ---- VADJ DACs: GetVoltageMetaCommand gives (int)(((255 - reg00) / (255 - reg80) + 1) * 1235) ---- */

static int dac_of(int addr7) { return addr7 == 0x2D ? 0 : addr7 == 0x2C ? 1 : -1; }

static void dac_default(uint8_t *r, int mv) {
  int best = 1 << 30;
  for (int m = 0; m < 255; m++)
    for (int v = 0; v < 256; v++) {
      int d = abs((int)(((255.0 - v) / (255.0 - m) + 1) * 1235) - mv);
      if (d < best) best = d, r[0] = v, r[1] = m;
    }
}

/* ---- EEPROMs ---- */

static int ee_of(sib_t *s, const uint8_t *id) {
  if (!memcmp(id, s->id[0], 8)) return 0;
  return s->plugged && !memcmp(id, s->id[1], 8) ? 1 : -1;
}

static int tlv_len(const uint8_t *e) {
  int o = 0;
  while (o + 2 <= 4096 && e[o] && e[o] != 0xFF && o + 2 + e[o + 1] <= 4096) o += 2 + e[o + 1];
  return o;
}

static int tlv(uint8_t *e, int o, int tag, const void *v, int n) {
  e[o] = tag, e[o + 1] = n;
  memcpy(e + o + 2, v, n);
  return o + 2 + n;
}
#define TS(e, o, tag, str) o = tlv(e, o, tag, str, strlen(str))
#define T8(e, o, tag, x) o = tlv(e, o, tag, (uint8_t[]){ x }, 1)
#define T16(e, o, tag, x) o = tlv(e, o, tag, (uint8_t[]){ (x) >> 8 & 0xFF, (x) & 0xFF }, 2)

static void ee_default(sib_t *s, const char *subtype) {
  static const char *btn[] = { "DIP Switch 0", "DIP Switch 1", "Push Button 0", "Push Button 1",
                               "Push Button 2", "Push Button 3" };
  uint8_t *e = s->ee[0], g[64];
  int o = 0, k;
  o = tlv(e, o, 0x01, s->id[0], 8);
  TS(e, o, 0x02, "SIB V2.0");
  TS(e, o, 0x16, "Master");
  TS(e, o, 0x03, "SIB 2.0 Master Board");
  T16(e, o, 0x04, 2);
  T8(e, o, 0x05, 0);
  T8(e, o, 0x06, 0);
  TS(e, o, 0x13, "01/15/2010");
  TS(e, o, 0x08, "IxviTec");
  for (int i = 0; i < 2; i++) { /* VoltageSourceEntry(1, "VADJ1", 90, 1, 1200, 3600, 9), (2, "VADJ2", 88, ...) */
    k = 0;
    T8(g, k, 1, i + 1);
    T8(g, k, 3, i ? 88 : 90);
    T8(g, k, 4, 1);
    TS(g, k, 2, i ? "VADJ2" : "VADJ1");
    T16(g, k, 5, 1200);
    T16(g, k, 6, 3600);
    T16(g, k, 7, 9);
    o = tlv(e, o, 0x09, g, k);
  }
  T8(e, o, 0x11, 0);
  for (int i = 0; i < 6; i++) {
    k = 0;
    T8(g, k, 1, i);
    T8(g, k, 3, 1);
    TS(g, k, 2, btn[i]);
    o = tlv(e, o, 0x12, g, k);
  }
  k = 0; /* a stored firmware: version 0x0101 for "SP3x" at EEPROM 0x1000, 0x0400 bytes */
  T16(g, k, 1, 0x0101);
  T16(g, k, 3, 0x1000);
  T16(g, k, 4, 0x0400);
  TS(g, k, 0x14, "SP3x");
  o = tlv(e, o, 0x18, g, k);
  T8(e, o, 0x19, 0);
  e = s->ee[1], o = 0;
  o = tlv(e, o, 0x01, s->id[1], 8);
  TS(e, o, 0x02, subtype);
  TS(e, o, 0x16, "SP35");
  TS(e, o, 0x03, "SP3x Subboard");
  T16(e, o, 0x04, 1);
  T8(e, o, 0x05, 0);
  T8(e, o, 0x06, 0);
  TS(e, o, 0x13, "01/15/2010");
  TS(e, o, 0x08, "IxviTec");
  T8(e, o, 0x11, 0);
  T8(e, o, 0x19, 2);
}

/* StartEepromProgram: the stored firmware entry (tag 0x18) starting there becomes the running one. */
static void start_eeprom_fw(sib_t *s, int addr) {
  const uint8_t *e = s->ee[0];
  for (int o = 0, end = tlv_len(e); o < end; o += 2 + e[o + 1]) {
    int ver = -1, start = -1;
    if (e[o] != 0x18) continue;
    for (int i = o + 2; i + 2 <= o + 2 + e[o + 1]; i += 2 + e[i + 1])
      if (e[i + 1] == 2 && (e[i] == 1 || e[i] == 3)) *(e[i] == 1 ? &ver : &start) = e[i + 2] << 8 | e[i + 3];
    if (start == addr && ver >= 0) s->fw = ver, s->t0_us = now_us(), s->slept_us = 0;
  }
}

/* ---- the DUT on the sub-board's I2C bus (8-bit address 0x6C/0x6D) ---- */

static int dut_ok(ft2232_t *b) {
  sib_t *s = b->state;
  return s->plugged && b->sensor && s->i2c_bus;
}
static int is_dut(int a) { return (a & 0xFE) == 0x6C || a == 0x36; }
static int is_slave(sib_t *s, int a) { return s->slave_addr && (a == s->slave_addr || a >> 1 == s->slave_addr); }

static int dut_read(ft2232_t *b, uint8_t *r, int n) {
  return dut_ok(b) && b->sensor->ops->read(b->sensor, r, n) == n;
}

static int stored(const uint8_t *src, int have, uint8_t *r, int n) {
  for (int i = 0; i < n; i++) r[i] = i < have ? src[i] : 0xFF;
  return n;
}

static void bp_check(ft2232_t *b) {
  sib_t *s = b->state;
  if (!s->nwatch || !s->sp35 || !s->plugged || !b->sensor) return;
  int pc = sp35_pc(b->sensor) & 0xFFFF;
  for (int i = 0; i < s->nwatch; i++)
    if (s->watch[i] == pc) {
      s->nwatch = 0;
      event(b, 0xF000, (uint8_t[]){ pc >> 8, pc }, 2);
      return;
    }
}

/* ---- commands: return the status, reply data in s->r[0..*rn) ---- */

/* Data length of the codes with a fixed layout; one byte more means a leading MasterBoardPort. */
static const struct { int code, len; } fixed[] = {
  { 0x01, 0 }, { 0x02, 0 }, { 0x03, 8 }, { 0x07, 0 }, { 0x08, 8 }, { 0x09, 8 }, { 0x0A, 1 },
  { 0x0B, 4 }, { 0x0D, 4 }, { 53, 3 }, { 66, 0 }, { 0x61, 2 }, { 0x6A, 1 }, { 0x6B, 2 }, { 0x6D, 1 },
  { 0x70, 2 }, { 0x71, 1 }, { 0xA1, 1 }, { 0xA2, 2 }, { 0xB0, 5 }, { 0xB1, 0 }, { 0xB2, 1 },
  { 0xB3, 53 }, { 0xB4, 4 }, { 0xC1, 1 }, { 0xC3, 7 }, { 0xC7, 1 }, { 0xD0, 0 }, { 0xD1, 0 },
  { 0xD8, 10 } };

static int command(ft2232_t *b, int code, const uint8_t *d, int n, int *rn) {
  sib_t *s = b->state;
  uint8_t *r = s->r;
  int p, a, i, fix = -1;
  *rn = 0;
  for (i = 0; i < (int)(sizeof fixed / sizeof *fixed); i++)
    if (fixed[i].code == code) fix = fixed[i].len;
  if (fix >= 0 ? n == fix + 1 : code >= 0x60 && n > (code == 0x6E)) d++, n--; /* port byte */
  if (fix >= 0 && n != fix) return NAK;
  if (code >= 0x60 && !s->plugged) return NAK;
  switch (code) {
  case 0x01: memcpy(r, s->id[0], 8); *rn = 8; return ACK;                 /* GetBoardId */
  case 0x02: if (s->plugged) memcpy(r, s->id[1], 8), *rn = 8; return ACK;  /* GetSubboardIds */
  case 0x03: case 0x09:                                                     /* GetSubboardInfo */
    if ((i = ee_of(s, d)) < 0) return NAK;
    *rn = tlv_len(s->ee[i]);
    memcpy(r, s->ee[i], *rn);
    return ACK;
  case 0x07:                                                                /* GetFirmwareInfo */
    T16(r, *rn, 0x15, s->fw);
    T16(r, *rn, 0x17, s->fpga);
    T16(r, *rn, 0x1A, s->basefw);
    T16(r, *rn, 0x1B, s->boot);
    for (const char *q = cfg_get(b->cfg, "sib_fw_products", "SP3x"); *q; q += *q == ',') {
      int len;
      q += strspn(q, " ");
      len = strcspn(q, ",");
      *rn = tlv(r, *rn, 0x14, q, len), q += len;
    }
    return ACK;
  case 0x08: if (ee_of(s, d) != 1) return NAK; r[0] = s->sub_port; *rn = 1; return ACK;
  case 0x0A: return ACK;                                                    /* Transaction */
  case 0x0C: s->t0_us = now_us(), s->slept_us = 0; return ACK;            /* StartProgram: firmware starts */
  case 0x0B: s->slept_us += be32(d); return ACK;                          /* Sleep, µs */
  case 0x0D: start_eeprom_fw(s, (int)be32(d)); return ACK;                  /* StartEepromProgram */
  case 0x20:                                                                /* EepromWrite */
    if (n < 10 || (i = ee_of(s, d)) < 0) return NAK;
    a = d[8] << 8 | d[9];
    memcpy(s->ee[i] + a, d + 10, n - 10 < EE_SIZE - a ? n - 10 : EE_SIZE - a);
    return ACK;
  case 0x21:                                                                /* EepromRead */
    if (n != 12 || (i = ee_of(s, d)) < 0) return NAK;
    a = d[8] << 8 | d[9];
    *rn = d[10] << 8 | d[11];
    if (*rn > EE_SIZE - a) *rn = EE_SIZE - a;
    if (*rn > MAXDATA) *rn = MAXDATA;
    memcpy(r, s->ee[i] + a, *rn);
    return ACK;
  case 42:                                                                  /* I2C condition, bus 0 */
    if (n != 2 || d[0] || d[1] > 2) return NAK;
    s->i2c_st = d[1] == 2 ? 0 : 1;
    return ACK;
  case 43:                                                                  /* I2C write */
    if (!s->i2c_st) return r[0] = r[1] = 0, *rn = 2, NAK;
    if (s->i2c_st == 1 && n) {
      if (dac_of(d[0] >> 1) < 0) return s->i2c_st = 0, r[0] = r[1] = 0, *rn = 2, NAK;
      s->i2c_addr = d[0], s->i2c_st = 2, s->instr = 1, d++, n--;
    }
    for (i = 0; i < n; i++, s->instr = 0)
      if (s->instr) s->dac_ptr[dac_of(s->i2c_addr >> 1)] = d[i] >> 7;
      else s->dac[dac_of(s->i2c_addr >> 1)][s->dac_ptr[dac_of(s->i2c_addr >> 1)]] = d[i];
    return ACK;
  case 44:                                                                  /* I2C read */
    if (n != 3 || s->i2c_st != 2 || !(s->i2c_addr & 1)) return r[0] = 2, *rn = 1, NAK;
    a = dac_of(s->i2c_addr >> 1);
    *rn = (d[0] << 8 | d[1]) > MAXDATA ? MAXDATA : d[0] << 8 | d[1];
    memset(r, s->dac[a][s->dac_ptr[a]], *rn);
    return ACK;
  case 48: case 56:                                                         /* GPIO read, direction read */
    if (n != 1 || (p = gport(s, d[0])) < 0) return NAK;
    a = code == 48 ? gread(s, p) : s->dir[p];
    r[0] = a >> 8, r[1] = a, *rn = 2;
    return ACK;
  case 49: case 57:                                                         /* GPIO write, direction write */
    if (n != 5 || (p = gport(s, d[0])) < 0) return NAK;
    gpio_set(b, p, code == 57, d[1] << 8 | d[2], d[3] << 8 | d[4]);
    return ACK;
  case 53:                                                                  /* GPIO event mask */
    if ((p = gport(s, d[0])) < 0) return NAK;
    s->mask[p] = d[1] << 8 | d[2];
    return ACK;
  case 66:                /* µC time in 100 µs units (the command makes TimeSpan(value * 1000 ticks)) */
    a = (int)((now_us() - s->t0_us + s->slept_us) / 100);
    r[0] = a >> 8, r[1] = a, *rn = 2;
    return ACK;
  case 0x60: case 0x6C:                                                     /* I2C write: DUT or slave */
    if (code == 0x60 && n < 1) return NAK;
    a = code == 0x6C ? 0x6C : d[0];
    if (code == 0x60) d++, n--;
    if (is_dut(a) && dut_ok(b)) b->sensor->ops->write(b->sensor, d, n);
    else if (is_slave(s, a)) event(b, 0xF010, d, n);
    else return NAK;
    return ACK;
  case 0x61: case 0x6D:                                                     /* I2C read: DUT or slave */
    a = code == 0x6D ? 0x6D : d[0];
    *rn = d[code == 0x61];
    if (is_dut(a)) return dut_read(b, r, *rn) ? ACK : (*rn = 0, NAK);
    if (!is_slave(s, a)) return *rn = 0, NAK;
    event(b, 0xF011, (uint8_t[]){ *rn }, 1);
    stored(s->slave_data, s->slave_n, r, *rn);
    return ACK;
  case 0x6A: if (d[0] > 2) return NAK; s->i2c_bus = d[0]; return ACK;      /* I2C enable */
  case 0x6B: s->i2c_baud = d[0] << 8 | d[1]; return ACK;
  case 0x6E: if (n < 1 || n > 2) return NAK; s->slave_addr = n == 2 ? d[0] << 8 | d[1] : d[0]; return ACK;
  case 0x6F: memcpy(s->slave_data, d, n); s->slave_n = n; return ACK;
  case 0x70: s->uart_div = d[0] << 8 | d[1]; return ACK;                   /* 25 MHz / (16 * baud) - 1 */
  case 0x71: s->uart_en = d[0]; return ACK;
  case 0xA1: s->mux = d[0]; return ACK;
  case 0xA2:                                                                /* PMA5110 reset: mode, scan */
    p = s->sub_port == 2 ? 3 : 0;
    gpio_set(b, p, 0, 0x203, 0);
    gpio_set(b, p, 0, 3, (d[0] == 1 || d[0] == 3) | (d[0] >= 2) << 1);
    gpio_set(b, p + 1, 0, 0x200, (d[0] == 3) << 9);
    gpio_set(b, p, 0, 0x200, 0x200);
    return ACK;
  case 0xB0:                                                                /* breakpoint polling */
    s->watch[0] = d[1] << 8 | d[2], s->watch[1] = d[3] << 8 | d[4], s->nwatch = 2;
    return ACK;
  case 0xB1: s->nwatch = 0; return ACK;
  case 0xB2:                                                                /* step */
    if (!dut_ok(b)) return NAK;
    b->sensor->ops->write(b->sensor, (uint8_t[]){ 0x12 }, 1);
    return ACK;
  case 0xB3:                                                                /* multiple single step */
    for (i = s->nwatch = 0; i < 26; i++)
      if ((a = d[1 + 2 * i] << 8 | d[2 + 2 * i]) != 0xFFFF) s->watch[s->nwatch++] = a;
    return dut_ok(b) ? ACK : NAK;
  case 0xB4:                                                                /* read multiple registers */
    if ((*rn = d[2] << 8 | d[3]) > MAXDATA) return *rn = 0, NAK;
    for (i = 0; i < *rn; i++) {
      if (!dut_ok(b)) return *rn = 0, NAK;
      b->sensor->ops->write(b->sensor, (uint8_t[]){ d[0], d[1] + i }, 2);
      if (!dut_read(b, r + i, 1)) return *rn = 0, NAK;
    }
    return ACK;
  case 0xB5:                                                                /* write multiple registers */
    if (n < 2 || !dut_ok(b)) return NAK;
    for (i = 0; i < n - 2; i++) b->sensor->ops->write(b->sensor, (uint8_t[]){ d[0], d[1] + i, d[2 + i] }, 3);
    return ACK;
  case 0xC1: s->spi_en = d[0]; return ACK;
  case 0xC3: memcpy(s->spi_cfg, d, 7); return ACK;
  case 0xC6:                                                                /* SPI query: MOSI loops back */
    if ((*rn = n) > MAXDATA) return *rn = 0, NAK;
    if (!s->spi_slave) return memcpy(r, d, n), ACK;
    event(b, 0xF013, d, n);
    event(b, 0xF012, (uint8_t[]){ n > 255 ? 255 : n }, 1);
    stored(s->spi_data, s->spi_n, r, n);
    return ACK;
  case 0xC7: s->spi_slave = d[0]; return ACK;
  case 0xC8: memcpy(s->spi_data, d, n); s->spi_n = n; return ACK;
  case 0xD0: s->pp2cnt = 0; return ACK;
  case 0xD1: r[0] = s->pp2cnt >> 8, r[1] = s->pp2cnt, *rn = 2; return ACK;
  case 0xD8: memcpy(s->lf_cfg, d, 10); return ACK;
  case 0xD9: return ACK;
  }
  return -1; /* unknown code */
}

static int listed(ft2232_t *b, const char *key, int code) {
  uint8_t c[64];
  int n = cfg_hex(b->cfg, key, c, sizeof c);
  return code < 256 && memchr(c, code, n);
}

static void frame(ft2232_t *b, const uint8_t *f, int n) {
  sib_t *s = b->state;
  int fno, code, len, rn = 0, st = NAK;
  if (n < 8) return;
  fno = f[0] << 8 | f[1], code = f[2] << 8 | f[3], len = f[4] << 8 | f[5];
  if (listed(b, "sib_no_reply", code)) return;
  if (listed(b, "sib_esc", code) && s->esc_fno != fno) {
    s->esc_fno = fno;
    send_frame(b, fno, code, ESC, NULL, 0);
    return;
  }
  if (n == 8 + len && crc16_ccitt(0xFFFF, f, 6 + len) == (f[6 + len] << 8 | f[7 + len]))
    st = command(b, code, f + 6, len, &rn);
  if (st < 0) /* an error frame (ErrorCode.UnknownCommand, then the code) instead of a reply */
    send_frame(b, fno, 0xFFFF, NAK, (uint8_t[]){ 0, code >> 8, code }, 3);
  else
    send_frame(b, fno, code, st, s->r, rn);
  if (st == ACK && code == 0xB3) /* step until the PC reaches a breakpoint or stops moving */
    for (int i = 0, pc = -1; i < 0x10000 && s->nwatch && s->sp35 && pc != sp35_pc(b->sensor); i++) {
      pc = sp35_pc(b->sensor);
      b->sensor->ops->write(b->sensor, (uint8_t[]){ 0x12 }, 1);
      bp_check(b);
    }
  bp_check(b);
}

/* ---- entry points ---- */

void sib_init(ft2232_t *b) {
  sib_t *s = calloc(1, sizeof *s);
  int n;
  b->state = s;
  s->rx = malloc(MAXDATA + 16);
  for (int k = 0; k < 2; k++) { /* 8 ASCII characters, padded with '0' like TlvUtility does */
    const char *v = cfg_get(b->cfg, k ? "sib_subboard_id" : "sib_board_id", k ? "SP350001" : "SIB2M001");
    for (n = 0; n < 8; n++) s->id[k][n] = n < (int)strlen(v) ? v[n] : '0';
  }
  s->sub_port = cfg_int(b->cfg, "sib_subboard_port", 1);
  s->plugged = cfg_int(b->cfg, "sib_subboard_plugged", 1);
  s->sp35 = !strcmp(cfg_get(b->cfg, "sensor", ""), "sp35");
  s->fw = cfg_int(b->cfg, "sib_fw_version", 0x0100);
  s->fpga = cfg_int(b->cfg, "sib_fpga_version", 0x0100);
  s->basefw = cfg_int(b->cfg, "sib_base_fw_version", 0x0100);
  s->boot = cfg_int(b->cfg, "sib_bootloader_version", 0x0100);
  memset(s->ee, 0xFF, sizeof s->ee);
  ee_default(s, cfg_get(b->cfg, "sib_subboard_type", "SP3x"));
  for (int k = 0; k < 2; k++)
    if ((n = cfg_hex(b->cfg, k ? "sib_subboard_eeprom" : "sib_eeprom", s->r, MAXDATA)))
      memset(s->ee[k], 0xFF, EE_SIZE), memcpy(s->ee[k], s->r, n);
  dac_default(s->dac[0], cfg_int(b->cfg, "sib_vadj1_mv", 3300));
  dac_default(s->dac[1], cfg_int(b->cfg, "sib_vadj2_mv", 3300));
  for (n = 0; n < 4; n++) s->lvl[n] = -1;
  s->i2c_bus = 1;
  s->uart_en = 1;
  s->t0_us = now_us();
  for (n = 0; n < nboards && boards[n] != b; n++) {} /* d2xx.c reuses its boards at a reload */
  if (n == nboards && nboards < MAX_SIB) boards[nboards++] = b;
}

void sib_write(ft2232_t *b, int port, const uint8_t *d, int n) {
  sib_t *s = b->state;
  if (port == 0) jtag_write(b, d, n);
  for (int i = 0; port == 1 && i < n; i++) {
    uint8_t c = d[i];
    switch (s->st) {
    case 0: s->st = c == DLE; break;                             /* outside a frame */
    case 1: s->st = c == SOH ? (s->rxn = 0, 2) : 0; break;       /* DLE seen outside */
    case 2:                                                      /* inside a frame */
      if (c == DLE) s->st = 3;
      else if (s->rxn < MAXDATA + 16) s->rx[s->rxn++] = c;
      else s->st = 0;
      break;
    case 3:                                                      /* DLE seen inside */
      if (c == DLE && s->rxn < MAXDATA + 16) s->rx[s->rxn++] = c, s->st = 2;
      else if (c == EOT) s->st = 0, frame(b, s->rx, s->rxn);
      else s->st = c == SOH ? (s->rxn = 0, 2) : 0;
    }
  }
}

/* A physical change for tests: sends the event frame `code` with `data` and updates the state it
 * reports (0xFFFE sub-board plugged (8-byte id), 0xFFFD unplugged, 0xFFFB / 0xFFFC push button id
 * down / up (bit id of port Switch), 0xFFFA port, 16-bit input value). Returns -1 for no such board. */
EXPORT int boardsim_sib_event(const char *serial, int code, const uint8_t *data, int n) {
  uint32_t cnt;
  ft2232_t *b = NULL;
  FT_CreateDeviceInfoList(&cnt); /* the boards as the settings give them now */
  pthread_mutex_lock(&boardsim_lock);
  for (int i = 0; i < nboards; i++)
    if (!strcmp(boards[i]->kind, "sib") && !strcmp(cfg_get(boards[i]->cfg, "serial", ""), serial)) b = boards[i];
  if (b && n >= 0 && n <= MAXDATA) {
    sib_t *s = b->state;
    int p;
    if (code == 0xFFFE) {
      s->plugged = 1;
      if (n == 8) memcpy(s->id[1], data, 8);
    } else if (code == 0xFFFD) {
      s->plugged = 0;
      for (p = 0; p < 4; p++) s->lvl[p] = -1;
    } else if ((code == 0xFFFB || code == 0xFFFC) && n == 1 && data[0] < 16) {
      s->ext[7] = 1;
      s->in[7] = (s->in[7] & ~(1 << data[0])) | (code == 0xFFFB) << data[0];
    } else if (code == 0xFFFA && n == 3 && (p = gport(s, data[0])) >= 0) {
      s->ext[p] = 1;
      s->in[p] = data[1] << 8 | data[2];
    }
    if (code != 0xF014 || s->uart_en) event(b, code, data, n);
  }
  pthread_mutex_unlock(&boardsim_lock);
  return b ? 0 : -1;
}
