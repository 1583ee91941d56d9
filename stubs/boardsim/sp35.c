/* Stand-in for the SP35 / PMA5110 / SP37 sensor chip (8051 core with flash) on the SIB V2.0
 * SP3x sub-board: its side of the I2C traffic that src/SIBClientSP35/Commands produce, the
 * operation mode latched from PP0/PP1 at the XRESET rising edge, and the PC for sib.c's
 * breakpoint watch (sp35.h). State lives in memory; every reply is computed from it.
 * Writes (address byte stripped); "->" is what the following reads return (kept until the next
 * write; nothing prepared, Normal mode or XRESET low = NAK). a16 = address high, low.
 *  Program (request CRC-16 appended, reply CRC-16 appended): a16 -> line[32]; a16 line[32] write;
 *   A1 code lock; A2 mask erase; A3 mask -> not-erased mask; A4 -> status (b0 CRC fail, b1 length/
 *   exec error, b2-3 errors, b4-7 commands pending = 0); A5 m -> m, 30 x 00; A6 -> CrcError crc16;
 *   A7/A8 gain[1|2] [rate] -> status comp raw rawT (pressure/acceleration); A9 / AA -> status comp
 *   raw (temperature / supply voltage). A bad CRC or length only sets the status bits.
 *  Test: 00 memory test -> 0; 03 ROM test -> crc16; 06/09 sel write/check diagonal, 0C/0F inv
 *   write/check checkerboard -> 0 match; 12 flash to FF, 15 -> 0 if all FF; 18 mask -> not-erased
 *   mask; 1B run flash code from 0x4000 (as debug 15); 1E a16 [R0-R7 DPTR] -> R0-R7 DPH DPL;
 *   21 SFRs from XDATA 80-FF; 24/27 IDATA, 2A/2D SFR, 42/45 XDATA write/read (addr [data]);
 *   30 mask erase -> not-erased mask; 33 a16 line[32]; 36 a16 -> line[32]; a16 alone -> line[32]
 *   (reduced form); a16 line[32] crc16 (program form); 39/C3 -> manu rev, 51/C6 -> CST rev;
 *   3C dir out [dir3 out3] Vout; 3F -> Vin P1 P3; 48/4B [loc] temperature / voltage -> status;
 *   42/45 gain[1|2] offset [rate loc] pressure / acceleration -> status; 4E target16 adcm adcc1
 *   -> offset value16; C0 -> CrcError crc16; C9 erase code and config (shipping state) ->
 *   not-erased mask.
 *  Debug: 00/03 SFR, 06/09 IDATA, 1B/1E XDATA write/read; 0C a16 set PC, 0F -> PC16; 12 step;
 *   15 run until the PC stops moving (a jump to itself such as SJMP $); 18 a16 run until
 *   PC = a16; 1B, 1E a16.., 21, 3C, 3F, 42, 45, 48, 4B as in Test.
 * Flash: 64 KB, erased value 0xD1 (PeldeLor's SP37 "blank-check" byte, as in sp37.c); sector bit 0
 * = code 0x4000-0x577F, bit 1 = user config 0x5780-0x57FF, bit 2 = product information page
 * 0x5800-0x5FFF (Test mode only), holding at 0x5840 the manufacturing and CST revisions (2 bytes
 * each), at 0x584E the product code and at 0x5850 the 4-byte ID (the line ReadSensorID reads).
 * Locks: writing the line holding 0x577F / 0x57FF arms the code / user config lock, which takes
 * effect at the next entry into Program mode; SetCodeLock (0xA1) locks the code sector at once. A
 * locked sector reads blank and refuses line writes in Program mode until it is erased.
 * Settings keys: id (4 hex bytes), product (2 hex bytes), locked (1 = both locks in effect),
 * manu_rev, cst_rev, raw_v (mV), raw_t (ADC, degC = (raw-500)/10), raw_a, raw_p (ints),
 * dut_rev (0 Sp37A0, 1 Sp37A1: layout of the 5-byte 0xA7/0xA8 requests). */
#include "sp35.h"
#include <stdlib.h>
#include <string.h>

enum { TEST, DEBUG, PROGRAM, NORMAL, HELD };   /* OperationMode values; HELD = XRESET low */
enum { BLANK = 0xD1, CODE = 0x4000, UCS = 0x5780, INFO = 0x5800, INFO_END = 0x6000, PINFO = 0x5840 };
static const int sect_lo[3] = { CODE, UCS, INFO }, sect_hi[3] = { UCS, INFO, INFO_END };

/* 8051 instruction lengths, one digit per opcode */
static const char *ilen =
  "1231121111111111" "3231121111111111" "3211221111111111" "3211221111111111"
  "2223221111111111" "2223221111111111" "2223221111111111" "2221232222222222"
  "2221132222222222" "3221221111111111" "2221112222222222" "2221333333333333"
  "2221121111111111" "2221131122222222" "1211121111111111" "1211121111111111";

typedef struct {
  uint8_t flash[0x10000], xdata[0x10000], idata[256], sfr[256];
  int mode, pp[3], xreset, pc, armed, locked, margin, a1;   /* locks: bit 0 code, 1 config */
  int crcfail, lenerr, errors;
  int vout[4];                       /* P1 dir, P1 out, P3 dir, P3 out of the Vout test */
  long raw[4];                       /* v, t, a, p */
  uint8_t req[64], out[64];          /* last write, and the reply it prepared */
  int reqn, outn;
} chip_t;

static void fail(chip_t *c, int crc) {
  if (crc) c->crcfail = 1; else c->lenerr = 1;
  if (c->errors < 3) c->errors++;
}

static void reply(chip_t *c, const uint8_t *r, int n, int crc) {
  memcpy(c->out, r, n);
  if (crc) {
    uint16_t k = crc16_ccitt(0xFFFF, r, n);
    c->out[n++] = k >> 8;
    c->out[n++] = k & 0xFF;
  }
  c->outn = n;
}

static int locked_at(chip_t *c, int x) {
  return x >= CODE && x < INFO && c->locked >> (x >= UCS) & 1;
}

static void reply_line(chip_t *c, int a, int prog) {
  uint8_t r[32];
  for (int i = 0; i < 32; i++) {
    int x = (a + i) & 0xFFFF;
    r[i] = prog && locked_at(c, x) ? BLANK : c->flash[x];
  }
  reply(c, r, 32, prog);
}

static void write_line(chip_t *c, int a, const uint8_t *d) {
  for (int i = 0; i < 32; i++) c->flash[(a + i) & 0xFFFF] = d[i];
  if (a <= UCS - 1 && UCS - 1 < a + 32) c->armed |= 1;
  if (a <= INFO - 1 && INFO - 1 < a + 32) c->armed |= 2;
}

static int not_erased(chip_t *c, int mask) {
  int r = 0;
  for (int b = 0; b < 3; b++)
    for (int x = sect_lo[b]; (mask >> b & 1) && x < sect_hi[b]; x++)
      if (c->flash[x] != BLANK) { r |= 1 << b; break; }
  return r;
}

static void erase(chip_t *c, int mask) {
  for (int b = 0; b < 3; b++)
    if (mask >> b & 1) memset(c->flash + sect_lo[b], BLANK, sect_hi[b] - sect_lo[b]);
  c->armed &= ~mask;
  c->locked &= ~mask;
}

/* CRC-16 over the code sector except its last 3 bytes, checked against the big-endian value
 * stored at 0x577D; r = CrcError (0 None, 0xFF CrcFailed), CRC high, CRC low */
static void crc_check(chip_t *c, int prog) {
  uint16_t k = crc16_ccitt(0xFFFF, c->flash + CODE, UCS - 3 - CODE);
  uint8_t r[3] = { (c->flash[UCS - 3] << 8 | c->flash[UCS - 2]) == k ? 0 : 0xFF, k >> 8, k & 0xFF };
  reply(c, r, 3, prog);
}

/* Test patterns over code and config sector. Checkerboard: 0x55/0xAA by line, inverted on request;
 * Diagonal: bit (line + byte) & 7 set when selected, all inverted with InversionSelection. */
static int pattern(int a, int kind, int sel) {
  if (kind == 'c') return ((a >> 5) & 1 ? 0xAA : 0x55) ^ (sel & 1 ? 0xFF : 0);
  return ((sel & 1) ? 1 << (((a >> 5) + a) & 7) : 0) ^ (sel & 2 ? 0xFF : 0);
}

static void pattern_op(chip_t *c, int kind, int sel, int write) {
  int bad = 0;
  for (int a = CODE; a < INFO; a++)
    if (write) c->flash[a] = pattern(a, kind, sel);
    else bad |= c->flash[a] != pattern(a, kind, sel);
  if (!write) { uint8_t r = bad; reply(c, &r, 1, 0); }
}

/* Measurement of kind 0 v, 1 t, 2 a, 3 p from the raw settings: v[] = compensated, raw, raw t.
 * v: compensated = raw_v mV, raw = 10-bit ADC count of 3.6 V full scale; t: compensated degC =
 * (raw_t-500)/10 (signed); a/p: compensated = (raw-offset)*gain/128 (gain 128 = 1.0).
 * Returns one StatusCode: InputError (gain 0), Underflow, Overflow or OK. */
static int measure(chip_t *c, int kind, long gain, long off, int v[3]) {
  long raw = c->raw[kind], comp, lo = kind == 1 ? -32768 : 0, hi = kind == 1 ? 32767 : 0xFFFF;
  int st = 0;
  if (kind == 0) comp = raw, raw = raw * 1024 / 3600;
  else if (kind == 1) comp = (raw - 500) / 10;
  else comp = (raw - off) * gain / 128;
  if (kind >= 2 && gain == 0) st = 0x20;
  else if (comp < lo) st = 0x01, comp = lo;
  else if (comp > hi) st = 0x02, comp = hi;
  v[0] = comp & 0xFFFF; v[1] = raw & 0xFFFF; v[2] = c->raw[1] & 0xFFFF;
  return st;
}

/* Programming-mode form: status, 16-bit values big-endian (2 for v/t, 3 for a/p), CRC */
static void measure_prog(chip_t *c, int kind, long gain) {
  int v[3], n = kind < 2 ? 2 : 3;
  uint8_t r[7];
  r[0] = measure(c, kind, gain, 0, v);
  for (int i = 0; i < n; i++) r[1 + 2 * i] = v[i] >> 8, r[2 + 2 * i] = v[i] & 0xFF;
  reply(c, r, 1 + 2 * n, 1);
}

/* Direct form: status byte; the compensated value goes big-endian to XDATA at the given
 * location, or by default 0x199 v, 0x19B t, 0x19D a, 0x19F p */
static void measure_direct(chip_t *c, int kind, long gain, long off, int loc) {
  int v[3];
  uint8_t st = measure(c, kind, gain, off, v);
  if (loc < 0) loc = 0x199 + 2 * kind;
  c->xdata[loc & 0xFFFF] = v[0] >> 8;
  c->xdata[(loc + 1) & 0xFFFF] = v[0] & 0xFF;
  reply(c, &st, 1, 0);
}

/* 0x45 acceleration / 0x42 pressure request: op gain[2 on A1] offset [rate location] */
static int measure_req(chip_t *c, const uint8_t *d, int n) {
  int kind = d[0] == 0x45 ? 2 : 3, w = (n == 4 || n == 6) ? 2 : 1;
  long gain = w == 2 ? d[1] << 8 | d[2] : d[1];
  if (n < 3 || n > 6) return 0;
  measure_direct(c, kind, gain, d[1 + w], n >= 5 ? d[n - 1] : -1);
  return 1;
}

static void reset_cpu(chip_t *c, int mode) {
  c->mode = mode;
  c->pc = 0;
  memset(c->sfr, 0, sizeof c->sfr);
  c->sfr[0x81] = 0x07;
  c->crcfail = c->lenerr = c->errors = 0;
  c->outn = 0;
  if (mode == PROGRAM) c->locked = c->armed;
}

static void step(chip_t *c) {
  int op = c->flash[c->pc], b1 = c->flash[(c->pc + 1) & 0xFFFF], b2 = c->flash[(c->pc + 2) & 0xFFFF];
  int next = (c->pc + ilen[op] - '0') & 0xFFFF, sp = c->sfr[0x81];
  if ((op & 0x1F) == 0x11 || op == 0x12) {            /* ACALL, LCALL: push the return address */
    c->idata[++sp & 0xFF] = next & 0xFF;
    c->idata[++sp & 0xFF] = next >> 8;
    c->sfr[0x81] = sp;
  }
  if (op == 0x02 || op == 0x12) next = b1 << 8 | b2;                           /* LJMP, LCALL */
  else if ((op & 0x0F) == 0x01) next = (next & 0xF800) | (op >> 5) << 8 | b1;  /* AJMP, ACALL */
  else if (op == 0x80) next = (next + (int8_t)b1) & 0xFFFF;                    /* SJMP */
  else if (op == 0x73) next = (c->sfr[0xE0] + (c->sfr[0x83] << 8 | c->sfr[0x82])) & 0xFFFF;
  else if (op == 0x22 || op == 0x32) {                                         /* RET, RETI */
    next = c->idata[sp & 0xFF] << 8 | c->idata[(sp - 1) & 0xFF];
    c->sfr[0x81] = sp - 2;
  }
  c->pc = next;                      /* conditional jumps fall through; data is not modelled */
}

/* Run: step until the PC stops moving (a jump to itself, e.g. SJMP $) */
static void run(chip_t *c) {
  for (long i = 0, pc = -1; i < 0x100000 && pc != c->pc; i++) pc = c->pc, step(c);
}

/* ExecuteFunctionFromRom: loads R0-R7 (active bank) and DPTR when given, calls the function
 * (no ROM code is modelled: it returns at once) and answers R0-R7, DPH, DPL from state */
static void exec_rom(chip_t *c, const uint8_t *d, int n) {
  int bank = (c->sfr[0xD0] >> 3 & 3) * 8;
  uint8_t r[10];
  if (n == 13) {
    memcpy(c->idata + bank, d + 3, 8);
    c->sfr[0x83] = d[11];
    c->sfr[0x82] = d[12];
  }
  memcpy(r, c->idata + bank, 8);
  r[8] = c->sfr[0x83];
  r[9] = c->sfr[0x82];
  reply(c, r, 10, 0);
}

/* Commands both debug and test mode know (same opcode and length in both) */
static int common(chip_t *c, const uint8_t *d, int n) {
  uint8_t r[2];
  if (d[0] == 0x1E && (n == 3 || n == 13)) exec_rom(c, d, n);
  else if (d[0] == 0x1B && n == 1) c->pc = CODE, run(c);                   /* run code from flash */
  else if (d[0] == 0x21 && n == 1) memcpy(c->sfr + 0x80, c->xdata + 0x80, 0x80); /* mapped SFR image */
  else if (d[0] == 0x48 && n <= 2) measure_direct(c, 1, 0, 0, n == 2 ? d[1] : -1);
  else if (d[0] == 0x4B && n <= 2) measure_direct(c, 0, 0, 0, n == 2 ? d[1] : -1);
  else if (d[0] == 0x45 && n != 2) return measure_req(c, d, n);
  else if (d[0] == 0x42 && !(c->mode == TEST && n == 3)) return measure_req(c, d, n);
  else if (d[0] == 0x3F && n == 1) {            /* Vin: P1 = PP pins (driven ones by Vout), P3 */
    int pins = c->pp[0] | c->pp[1] << 1 | c->pp[2] << 2;
    r[0] = (pins & ~c->vout[0]) | (c->vout[1] & c->vout[0]);
    r[1] = c->vout[3] & c->vout[2];
    reply(c, r, 2, 0);
  } else if (d[0] == 0x3C && (n == 3 || n == 5)) {
    c->vout[0] = d[1] & 7; c->vout[1] = d[2];
    if (n == 5) c->vout[2] = d[3], c->vout[3] = d[4];
  } else return 0;
  return 1;
}

static void prog(chip_t *c, const uint8_t *d, int n) {
  int a = n >= 2 ? d[0] << 8 | d[1] : 0;
  uint8_t r[33] = { 0 };
  if (n == 2) { reply_line(c, a, 1); return; }               /* line read: address only */
  if (n < 3 || crc16_ccitt(0xFFFF, d, n)) { fail(c, 1); return; }
  n -= 2;
  if (n == 34) {                                             /* line write: address, 32 bytes */
    if (a < CODE || a + 32 > INFO || locked_at(c, a) || locked_at(c, a + 31)) fail(c, 0);
    else write_line(c, a, d + 2);
    return;
  }
  switch (d[0] << 8 | n) {
  case 0xA101: c->armed |= 1; c->locked |= 1; break;
  case 0xA202: if (d[1] & ~3) fail(c, 0); else erase(c, d[1]); break;
  case 0xA302: r[0] = not_erased(c, d[1] & 3); reply(c, r, 1, 1); break;
  case 0xA401: r[0] = c->crcfail | c->lenerr << 1 | c->errors << 2; reply(c, r, 1, 1); break;
  case 0xA502: c->margin = r[0] = d[1]; reply(c, r, 31, 1); break;
  case 0xA601: crc_check(c, 1); break;
  case 0xA702: case 0xA802: measure_prog(c, d[0] == 0xA7 ? 3 : 2, d[1]); break;
  case 0xA703: case 0xA803: measure_prog(c, d[0] == 0xA7 ? 3 : 2, c->a1 ? d[1] << 8 | d[2] : d[1]); break;
  case 0xA704: case 0xA804: measure_prog(c, d[0] == 0xA7 ? 3 : 2, d[1] << 8 | d[2]); break;
  case 0xA901: measure_prog(c, 1, 0); break;
  case 0xAA01: measure_prog(c, 0, 0); break;
  default: fail(c, 0);
  }
}

static void find_offset(chip_t *c, const uint8_t *d) {
  long raw = c->raw[d[3] & 1 ? 2 : 3], o = (raw - (d[1] << 8 | d[2]) + 8) / 16, v;
  uint8_t r[3];
  o = o < 0 ? 0 : o > 255 ? 255 : o;
  v = raw - 16 * o;
  v = v < 0 ? 0 : v > 0xFFFF ? 0xFFFF : v;
  r[0] = o; r[1] = v >> 8; r[2] = v & 0xFF;
  reply(c, r, 3, 0);
}

static void test(chip_t *c, const uint8_t *d, int n) {
  int a = n >= 3 ? d[1] << 8 | d[2] : 0, ones = 1;
  uint8_t r[2] = { 0 };
  if (common(c, d, n)) return;
  if (n == 36 && !crc16_ccitt(0xFFFF, d, 36)) { write_line(c, d[0] << 8 | d[1], d + 2); return; } /* program form */
  switch (d[0] << 8 | n) {
  case 0x0001: reply(c, r, 1, 0); break;                    /* memory test: passed */
  case 0x0301: { uint16_t k = crc16_ccitt(0xFFFF, c->flash, CODE); r[0] = k >> 8; r[1] = k & 0xFF; reply(c, r, 2, 0); break; }
  case 0x0602: pattern_op(c, 'd', d[1], 1); break;
  case 0x0902: pattern_op(c, 'd', d[1], 0); break;
  case 0x0C02: pattern_op(c, 'c', d[1], 1); break;
  case 0x0F02: pattern_op(c, 'c', d[1], 0); break;
  case 0x1201: memset(c->flash + CODE, 0xFF, INFO - CODE); break;
  case 0x1501:
    for (int x = CODE; x < INFO; x++) ones &= c->flash[x] == 0xFF;
    r[0] = !ones; reply(c, r, 1, 0); break;
  case 0x1802: r[0] = not_erased(c, d[1] & 7); reply(c, r, 1, 0); break;
  case 0x2403: c->idata[d[1]] = d[2]; break;
  case 0x2702: reply(c, &c->idata[d[1]], 1, 0); break;
  case 0x2A03: c->sfr[d[1]] = d[2]; break;
  case 0x2D02: reply(c, &c->sfr[d[1]], 1, 0); break;
  case 0x3002: erase(c, d[1] & 7); r[0] = not_erased(c, d[1] & 7); reply(c, r, 1, 0); break;
  case 0x33 << 8 | 35: write_line(c, a, d + 3); break;
  case 0x3603: reply_line(c, a, 0); break;
  case 0x3901: case 0xC301: reply(c, c->flash + PINFO, 2, 0); break;
  case 0x4203: c->xdata[d[1]] = d[2]; break;
  case 0x4502: reply(c, &c->xdata[d[1]], 1, 0); break;
  case 0x4E05: find_offset(c, d); break;
  case 0x5101: case 0xC601: reply(c, c->flash + PINFO + 2, 2, 0); break;
  case 0xC001: crc_check(c, 0); break;
  case 0xC901: erase(c, 3); r[0] = not_erased(c, 3); reply(c, r, 1, 0); break;  /* shipping state */
  default:
    if (n == 2) reply_line(c, d[0] << 8 | d[1], 0);         /* reduced form of the line read */
    else fail(c, 0);
  }
}

static void debug(chip_t *c, const uint8_t *d, int n) {
  uint8_t r[2];
  if (common(c, d, n)) return;
  switch (d[0] << 8 | n) {
  case 0x0003: c->sfr[d[1]] = d[2]; break;
  case 0x0302: reply(c, &c->sfr[d[1]], 1, 0); break;
  case 0x0603: c->idata[d[1]] = d[2]; break;
  case 0x0902: reply(c, &c->idata[d[1]], 1, 0); break;
  case 0x0C03: c->pc = d[1] << 8 | d[2]; break;
  case 0x0F01: r[0] = c->pc >> 8; r[1] = c->pc & 0xFF; reply(c, r, 2, 0); break;
  case 0x1201: step(c); break;
  case 0x1501: run(c); break;
  case 0x1803:
    for (long i = 0; i < 0x100000 && c->pc != (d[1] << 8 | d[2]); i++) step(c);
    break;
  case 0x1B03: c->xdata[d[1]] = d[2]; break;
  case 0x1E02: reply(c, &c->xdata[d[1]], 1, 0); break;
  default: fail(c, 0);
  }
}

static void sp_write(sensor_t *s, const uint8_t *d, int n) {
  chip_t *c = s->state;
  c->outn = 0;
  c->reqn = n < (int)sizeof c->req ? n : (int)sizeof c->req;
  memcpy(c->req, d, c->reqn);
  if (n <= 0 || n > (int)sizeof c->req) { if (c->mode < NORMAL) fail(c, 0); return; }
  if (c->mode == PROGRAM) prog(c, d, n);
  else if (c->mode == TEST) test(c, d, n);
  else if (c->mode == DEBUG) debug(c, d, n);
}

/* The reply stays readable until the next write; nothing prepared (or Normal mode, reset) = NAK.
 * A 32-byte read after a 2-byte test-mode write is the reduced line read, whatever the opcode. */
static int sp_read(sensor_t *s, uint8_t *d, int n) {
  chip_t *c = s->state;
  if (c->mode == TEST && c->reqn == 2 && n == 32 && c->outn != 32) reply_line(c, c->req[0] << 8 | c->req[1], 0);
  if (c->mode >= NORMAL || !c->outn) return 0;
  for (int i = 0; i < n; i++) d[i] = i < c->outn ? c->out[i] : 0xFF;
  return n;
}

/* Mode at the XRESET rising edge: PP0 PP1 = 00 Test, 10 Debug, 01 Program, 11 Normal. PP2 is not
 * used: the external-bus reset never raises it, and the HRF test start stays Normal for the host. */
static void sp_pin(sensor_t *s, const char *name, int level) {
  chip_t *c = s->state;
  level = level != 0;
  if (!strcmp(name, "pp0")) c->pp[0] = level;
  else if (!strcmp(name, "pp1")) c->pp[1] = level;
  else if (!strcmp(name, "pp2")) c->pp[2] = level;
  else if (!strcmp(name, "xreset")) {
    if (!level) c->mode = HELD;
    else if (!c->xreset) reset_cpu(c, c->pp[0] ? (c->pp[1] ? NORMAL : DEBUG) : (c->pp[1] ? PROGRAM : TEST));
    c->xreset = level;
  }
}

static const struct sensor_ops ops = { sp_write, sp_read, sp_pin };

sensor_t *sp35_create(const section_t *cfg) {
  sensor_t *s = calloc(1, sizeof *s);
  chip_t *c = calloc(1, sizeof *c);
  uint8_t id[4] = { 0x35, 0x00, 0x00, 0x01 }, prod[2] = { 0x00, 0x35 };
  long manu = cfg_int(cfg, "manu_rev", 0x0101), cst = cfg_int(cfg, "cst_rev", 0x0001);
  s->ops = &ops;
  s->cfg = cfg;
  s->state = c;
  if (cfg_hex(cfg, "id", c->req, 4) == 4) memcpy(id, c->req, 4);
  if (cfg_hex(cfg, "product", c->req, 2) == 2) memcpy(prod, c->req, 2);
  c->raw[0] = cfg_int(cfg, "raw_v", 3000);
  c->raw[1] = cfg_int(cfg, "raw_t", 750);
  c->raw[2] = cfg_int(cfg, "raw_a", 1000);
  c->raw[3] = cfg_int(cfg, "raw_p", 2300);
  c->armed = c->locked = cfg_int(cfg, "locked", 0) ? 3 : 0;
  memset(c->flash, BLANK, sizeof c->flash);
  c->a1 = cfg_int(cfg, "dut_rev", 0) == 1;
  c->flash[PINFO] = manu >> 8; c->flash[PINFO + 1] = manu & 0xFF;
  c->flash[PINFO + 2] = cst >> 8; c->flash[PINFO + 3] = cst & 0xFF;
  memcpy(c->flash + PINFO + 14, prod, 2);
  memcpy(c->flash + PINFO + 16, id, 4);
  c->pp[0] = c->pp[1] = c->pp[2] = c->xreset = 1;
  reset_cpu(c, NORMAL);
  return s;
}

/* The PC as debug command 0x0F reads it; sib.c watches it for breakpoints (0xB0, 0xB3). */
int sp35_pc(sensor_t *s) { return ((chip_t *)s->state)->pc; }
