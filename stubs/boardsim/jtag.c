/* Stand-in for interface A of the SIB V2.0 board (also used for the UWLink's): the FT2232 MPSSE
 * engine as src/IxviTec/Server/Jtag/FtdiJtag.cs drives it, with the JTAG chain
 * TDI -> XCF04S PROM (IR 8) -> XC3S1000 FPGA (IR 6) -> TDO that JtagProgrammer scans and programs,
 * and the port's GPIO pins (low bit 7 = FPGA DONE; undriven inputs read 1).
 * Opcodes: LSB-first data/TMS shifts (0x19 0x1B 0x2A 0x2C 0x39 0x3B 0x4B 0x6B and the other
 * LSB-first combinations), 0x80-0x83 pins, 0x84/0x85 loopback, 0x86 divisor, 0x87 send immediate;
 * anything else answers 0xFA <opcode> like the chip. No timing.
 * FPGA: JPROGRAM clears DONE; a CFG_IN scan after JSTART that carries the sync word AA995566 sets
 * it at Update-DR, unless a write of the IDCODE register after the sync word (packet 30018001, then
 * the IDCODE: an image for another device) does not name this FPGA. PROM: ISC_ERASE clears it,
 * ISC_DATA_SHIFT (0xED) scans latch a 4096-bit page, ISC_PROGRAM stores it, CONFIG (0xEE) reloads
 * the FPGA, which ends configured if the stored pages hold such an image.
 * Settings: fpga_configured (default 1: DONE set, PROM holding an image); a reload of the boards
 * (boardsim_reload) starts the chain anew from them. Called under d2xx.c's board lock. */
#include "jtag.h"
#include <stdlib.h>
#include <string.h>

enum { TLR, RTI, SELDR, CAPDR, SHDR, EX1DR, PAUDR, EX2DR, UPDDR, SELIR, CAPIR, SHIR, EX1IR, PAUIR, EX2IR, UPDIR };
static const uint8_t next_state[16][2] = { /* [state][tms] */
  {RTI, TLR}, {RTI, SELDR}, {CAPDR, SELIR}, {SHDR, EX1DR}, {SHDR, EX1DR}, {PAUDR, UPDDR}, {PAUDR, EX2DR},
  {SHDR, UPDDR}, {RTI, SELDR}, {CAPIR, TLR}, {SHIR, EX1IR}, {SHIR, EX1IR}, {PAUIR, UPDIR}, {PAUIR, EX2IR},
  {SHIR, UPDIR}, {RTI, SELDR}};

#define SYNC 0xAA995566u
#define PAGE 4096
enum { PROM, FPGA };
enum { IR_FPGA_IDCODE = 0x09, CFG_IN = 0x05, JPROGRAM = 0x0B, JSTART = 0x0D };
enum { IR_PROM_IDCODE = 0xFE, ISC_ERASE = 0xE8, ISC_PROGRAM = 0xEA, ISC_ADDRESS_SHIFT = 0xEB,
       ISC_DATA_SHIFT = 0xED, CONFIG = 0xEE };

typedef struct {
  uint32_t idcode, ir_reset, ir_shift, ir;
  int irlen, drlen, drpos;   /* DR: circular shift register, logical bit 0 (next out) at dr[drpos] */
  uint8_t dr[PAGE];
} tapdev_t;

typedef struct { uint32_t win; int sync, bits, id_next, id_err; } cfgscan_t; /* FPGA config logic */

typedef struct jtag {
  ft2232_t *b;
  struct jtag *next;
  int gen;                   /* cfg_generation() of the boards this state belongs to */
  tapdev_t dev[2];
  int state, tms, loopback;
  uint16_t value, dir;
  int done, jstart, prom_image;
  cfgscan_t fcfg, pcfg;      /* the image in the current CFG_IN scan / stored in the PROM */
  uint8_t page[PAGE];
  uint8_t *pend, *out;
  int npend, nout, cout;
} jtag_t;

static jtag_t *all;

static jtag_t *get(ft2232_t *b) {
  jtag_t *j;
  for (j = all; j && j->b != b; j = j->next) {}
  if (!j) {
    j = calloc(1, sizeof *j);
    j->b = b, j->next = all, j->gen = -1;
    all = j;
  }
  if (j->gen == cfg_generation()) return j;
  *j = (jtag_t){ .b = b, .next = j->next, .gen = cfg_generation(), .pend = j->pend, .out = j->out, .cout = j->cout };
  j->dev[PROM] = (tapdev_t){ .idcode = 0x05046093, .ir_reset = IR_PROM_IDCODE, .irlen = 8, .drlen = 1 };
  j->dev[FPGA] = (tapdev_t){ .idcode = 0x01428093, .ir_reset = IR_FPGA_IDCODE, .irlen = 6, .drlen = 1 };
  j->dev[PROM].ir = IR_PROM_IDCODE;
  j->dev[FPGA].ir = IR_FPGA_IDCODE;
  j->done = j->prom_image = cfg_int(b->cfg, "fpga_configured", 1) != 0;
  return j;
}

int jtag_fpga_done(ft2232_t *b) { return get(b)->done; }

static void emit(jtag_t *j, uint8_t v) {
  if (j->nout == j->cout) j->out = realloc(j->out, j->cout = j->cout * 2 + 64);
  j->out[j->nout++] = v;
}

/* One image bit: the sync word, then 32-bit packet words; an IDCODE register write must carry ours. */
static void cfg_bit(cfgscan_t *c, int bit, uint32_t idcode) {
  c->win = c->win << 1 | bit;
  if (!c->sync) {
    c->sync = c->win == SYNC;
    return;
  }
  if (++c->bits % 32) return;
  if (c->id_next && ((c->win ^ idcode) & 0x0FFFFFFF)) c->id_err = 1;
  c->id_next = c->win == 0x30018001;
}

static int cfg_ok(const cfgscan_t *c) { return c->sync && !c->id_err; }

static void capture_dr(tapdev_t *d, int k) {
  d->drlen = d->ir == d->ir_reset ? 32 : k == PROM && d->ir == ISC_DATA_SHIFT ? PAGE
           : k == PROM && d->ir == ISC_ADDRESS_SHIFT ? 16 : 1;
  d->drpos = 0;
  for (int i = 0; i < d->drlen; i++) d->dr[i] = d->ir == d->ir_reset ? (d->idcode >> i) & 1 : 0;
}

static void update_ir(jtag_t *j) {
  uint32_t f = j->dev[FPGA].ir, p = j->dev[PROM].ir;
  if (f == JPROGRAM) j->done = j->jstart = 0;
  if (f == JSTART) j->jstart = 1;
  if (p == ISC_ERASE) j->prom_image = 0, j->pcfg = (cfgscan_t){ 0 };
  if (p == ISC_PROGRAM) {
    for (int i = 0; i < PAGE; i++) cfg_bit(&j->pcfg, j->page[i], j->dev[FPGA].idcode);
    j->prom_image = cfg_ok(&j->pcfg);
  }
  if (p == CONFIG) j->done = j->prom_image, j->jstart = 0;
}

static void update_dr(jtag_t *j) {
  tapdev_t *p = &j->dev[PROM];
  if (p->ir == ISC_DATA_SHIFT && p->drlen == PAGE)
    for (int i = 0; i < PAGE; i++) j->page[i] = p->dr[(p->drpos + i) % PAGE];
  if (j->dev[FPGA].ir == CFG_IN && j->jstart && cfg_ok(&j->fcfg)) j->done = 1;
}

/* One TCK: returns TDO as sampled in the current state, then moves the TAP by TMS. */
static int clock_tck(jtag_t *j, int tms, int tdi) {
  int s = j->state, in = tdi;
  for (int k = PROM; k <= FPGA; k++) {   /* TDI side first; each passes its old bit 0 on */
    tapdev_t *d = &j->dev[k];
    int o = 0;
    if (s == CAPIR) d->ir_shift = 1;
    if (s == CAPDR) capture_dr(d, k);
    if (s == CAPDR && k == FPGA) j->fcfg = (cfgscan_t){ 0 };
    if (s == SHIR) {
      o = d->ir_shift & 1;
      d->ir_shift = d->ir_shift >> 1 | (uint32_t)in << (d->irlen - 1);
    }
    if (s == SHDR) {
      if (k == FPGA && d->ir == CFG_IN) cfg_bit(&j->fcfg, in, d->idcode);
      o = d->dr[d->drpos];
      d->dr[d->drpos] = in;
      d->drpos = (d->drpos + 1) % d->drlen;
    }
    in = o;
  }
  j->state = next_state[s][tms & 1];
  if (j->state == TLR)
    for (int k = PROM; k <= FPGA; k++) j->dev[k].ir = j->dev[k].ir_reset;
  if (j->state == UPDIR) {
    for (int k = PROM; k <= FPGA; k++) j->dev[k].ir = j->dev[k].ir_shift & ((1u << j->dev[k].irlen) - 1);
    update_ir(j);
  }
  if (j->state == UPDDR) update_dr(j);
  return j->loopback ? tdi : (s == SHDR || s == SHIR) ? in : 1;
}

static uint16_t pins(jtag_t *j) {
  uint16_t ext = (uint16_t)(0xFF7F | (j->done ? 0x80 : 0));
  return (uint16_t)((j->value & j->dir) | (ext & ~j->dir));
}

/* LSB-first clocking opcodes: data out/in in bit or byte mode, or TMS bits (bit mode, no data out). */
static int shift_op(uint8_t op) {
  return op < 0x80 && (op & 0x08) && ((op & 0x40) ? (op & 0x12) == 0x02 : (op & 0x30) != 0);
}

/* Bytes the command at p[0..n) takes (when n < 3 for a byte-mode write: at least 3). */
static int cmd_len(const uint8_t *p, int n) {
  uint8_t op = p[0];
  if (!shift_op(op)) return op == 0x80 || op == 0x82 || op == 0x86 ? 3 : 1;
  if (op & 0x42) return (op & 0x50) ? 3 : 2;     /* TMS or bit mode: length [+ data] */
  if (!(op & 0x10)) return 3;                    /* byte-mode read only */
  return n < 3 ? 3 : 4 + (p[1] | p[2] << 8);     /* byte-mode write: length + data */
}

static void run(jtag_t *j, const uint8_t *p) {
  uint8_t op = p[0], r = 0;
  int rd = op & 0x20, wr = op & 0x10;
  if (!shift_op(op)) {
    if (op == 0x80) j->value = (j->value & 0xFF00) | p[1], j->dir = (j->dir & 0xFF00) | p[2];
    else if (op == 0x82) j->value = (uint16_t)((j->value & 0xFF) | p[1] << 8), j->dir = (uint16_t)((j->dir & 0xFF) | p[2] << 8);
    else if (op == 0x81) emit(j, (uint8_t)pins(j));
    else if (op == 0x83) emit(j, (uint8_t)(pins(j) >> 8));
    else if (op == 0x84 || op == 0x85) j->loopback = op == 0x84;
    else if (op != 0x86 && op != 0x87) emit(j, 0xFA), emit(j, op);
    return;
  }
  if (op & 0x40) {                               /* TMS bits, TDI from bit 7 */
    for (int i = 0; i <= p[1] && i < 7; i++) {
      j->tms = p[2] >> i & 1;
      r = (uint8_t)(r >> 1 | clock_tck(j, j->tms, p[2] >> 7) << 7);
    }
  } else if (op & 0x02) {                        /* up to 8 data bits */
    for (int i = 0; i <= p[1] && i < 8; i++) r = (uint8_t)(r >> 1 | clock_tck(j, j->tms, wr ? p[2] >> i & 1 : 0) << 7);
  } else {                                       /* data bytes */
    int n = (p[1] | p[2] << 8) + 1;
    for (int k = 0; k < n; k++) {
      r = 0;
      for (int i = 0; i < 8; i++) r |= (uint8_t)(clock_tck(j, j->tms, wr ? p[3 + k] >> i & 1 : 0) << i);
      if (rd) emit(j, r);
    }
    return;
  }
  if (rd) emit(j, r);
}

void jtag_write(ft2232_t *b, const uint8_t *d, int n) {
  jtag_t *j = get(b);
  int i = 0, len;
  j->pend = realloc(j->pend, j->npend + n + 1);
  memcpy(j->pend + j->npend, d, n);
  j->npend += n;
  while (i < j->npend && i + (len = cmd_len(j->pend + i, j->npend - i)) <= j->npend) {
    run(j, j->pend + i);
    i += len;
  }
  memmove(j->pend, j->pend + i, j->npend - i);
  j->npend -= i;
  if (j->nout) ft_reply(b, 0, j->out, j->nout);
  j->nout = 0;
}
