/* Stand-in for the UWLink interface board (FT2232 "Uwlink A/B" plus its controller and the sensor
 * subboard). Port A: MPSSE bytes (CUWLink.ResetDevice, FtdiJtag) go to jtag.c. Port B: the
 * messages of src/PeldeLor/Core/SIBMessage.cs:
 *   DLE SOH | id16 cmd8 len16 content[len] crc16 | 55 DLE EOT   (big-endian, DLE doubled inside,
 *   CRC-16/CCITT init FFFF over id..content); a reply's content = 06 (ACK) data.. or 15 (NAK) code,
 *   code 01 = board ID not found, 02 = refused request, 03 = no I2C answer.
 * Commands (data -> reply data): 1 GetMainboardID, 2 GetSubboardID (-> ID chars);
 *   3 GetBoardInfo (ID chars -> stored info); 4 GetFWInfo (-> firmware info);
 *   5 WriteEeprom (ID[8] offset16 bytes -> stored info; the info then ends after these bytes;
 *   an EEPROM holds 1024 bytes, a write past that is refused with code 02);
 *   6 I2CWrite (0x6C payload..), 7 I2CRead (0x6D count -> count bytes) to the sensor at 0x36;
 *   8 SetPort (5 bytes): pulses pin "reset" 1/0, then pin("pinmode", byte 0) (the sensor's mode:
 *   0 reduced test/plain reset, 2 programming, 3 normal); 9 EnableSerial, 10 DisableSerial.
 * Frames not ending in 55 DLE EOT are not this protocol and get no answer.
 * Settings: mainboard (IFXUWLNK), subboard (SP370000 with sensor = sp37, else SP400000),
 * mainboardinfo / boardinfo / fwinfo (hex bytes, BoardInfo.cs tag format; defaults built below),
 * serial (used in the default infos). */
#include "ft2232.h"
#include "jtag.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { GetMainboardID = 1, GetSubboardID, GetBoardInfo, GetFWInfo, WriteEeprom, I2CWrite, I2CRead,
       SetPort, EnableSerial, DisableSerial };
#define DLE 0x10
#define SOH 0x01
#define EOT 0x04
#define EOM 0x55
#define ACK 0x06
#define NAK 0x15
#define INFO_MAX 1024

typedef struct { char id[9]; uint8_t info[INFO_MAX]; int len; } eeprom_t;
typedef struct {
  eeprom_t ee[2];               /* mainboard, subboard */
  uint8_t fw[256];
  int fwlen, serial;
  uint8_t rx[INFO_MAX + 64];    /* unescaped frame being received */
  int nrx, in, dle, over;        /* over: frame longer than rx, refused */
} uwlink_t;

static int tag(uint8_t *p, int t, const void *v, int n) {
  p[0] = (uint8_t)t;
  p[1] = (uint8_t)n;
  memcpy(p + 2, v, n);
  return n + 2;
}

static int default_info(uint8_t *p, const char *serial, const char *major, const char *desc) {
  int n = tag(p, 0x01, serial, strlen(serial));
  n += tag(p + n, 0x02, major, strlen(major));
  n += tag(p + n, 0x03, desc, strlen(desc));
  n += tag(p + n, 0x04, "\x00\x01", 2);         /* hardware revision 1 */
  n += tag(p + n, 0x08, "boardsim", 8);         /* producer */
  n += tag(p + n, 0x13, "01/15/2020", 10);      /* production date */
  n += tag(p + n, 0x11, "\x00", 1);             /* do-not-update: no */
  return n;
}

void uwlink_init(ft2232_t *b) {
  uwlink_t *u = calloc(1, sizeof *u);
  char serial[40], major[8], desc[40];
  const char *sub = cfg_get(b->cfg, "subboard", strcmp(cfg_get(b->cfg, "sensor", ""), "sp37") ? "SP400000" : "SP370000");
  b->state = u;
  snprintf(u->ee[0].id, sizeof u->ee[0].id, "%s", cfg_get(b->cfg, "mainboard", "IFXUWLNK"));
  snprintf(u->ee[1].id, sizeof u->ee[1].id, "%s", sub);
  snprintf(serial, sizeof serial, "%.32s", cfg_get(b->cfg, "serial", "UW0001"));
  if (!(u->ee[0].len = cfg_hex(b->cfg, "mainboardinfo", u->ee[0].info, INFO_MAX)))
    u->ee[0].len = default_info(u->ee[0].info, serial, "UWLINK", "UWLink interface board");
  snprintf(major, sizeof major, "%.4sUW", sub);  /* SP400000 -> SP40UW, SP370000 -> SP37UW */
  snprintf(desc, sizeof desc, "%.4s UWLink subboard", sub);
  strcat(serial, "-1");
  if (!(u->ee[1].len = cfg_hex(b->cfg, "boardinfo", u->ee[1].info, INFO_MAX)))
    u->ee[1].len = default_info(u->ee[1].info, serial, major, desc);
  if (!(u->fwlen = cfg_hex(b->cfg, "fwinfo", u->fw, sizeof u->fw))) {
    u->fwlen = tag(u->fw, 0x14, "SP40", 4);       /* supported products */
    u->fwlen += tag(u->fw + u->fwlen, 0x14, "SP37", 4);
    u->fwlen += tag(u->fw + u->fwlen, 0x15, "\x01\x03", 2);  /* firmware version 1.3 */
    u->fwlen += tag(u->fw + u->fwlen, 0x1B, "\x01\x00", 2);  /* bootloader version 1.0 */
  }
}

static void reply(ft2232_t *b, int id, int cmd, int status, const uint8_t *d, int n) {
  uint8_t f[INFO_MAX + 16], out[2 * sizeof f + 5];
  int m = 0, k = 0;
  uint16_t crc;
  f[m++] = (uint8_t)(id >> 8), f[m++] = (uint8_t)id, f[m++] = (uint8_t)cmd;
  f[m++] = (uint8_t)((n + 1) >> 8), f[m++] = (uint8_t)(n + 1), f[m++] = (uint8_t)status;
  memcpy(f + m, d, n);
  m += n;
  crc = crc16_ccitt(0xFFFF, f, m);
  f[m++] = (uint8_t)(crc >> 8), f[m++] = (uint8_t)crc;
  out[k++] = DLE, out[k++] = SOH;
  for (int i = 0; i < m; i++) {
    if (f[i] == DLE) out[k++] = DLE;
    out[k++] = f[i];
  }
  out[k++] = EOM, out[k++] = DLE, out[k++] = EOT;
  ft_reply(b, 1, out, k);
}

static void nak(ft2232_t *b, int id, int cmd, uint8_t code) { reply(b, id, cmd, NAK, &code, 1); }

/* The board whose ID the request names (up to n chars, NUL padding ends it), or NULL. */
static eeprom_t *board(uwlink_t *u, const uint8_t *d, int n) {
  char id[9] = "";
  for (int i = 0; i < n && i < 8 && d[i]; i++) id[i] = (char)d[i];
  for (int i = 0; i < 2; i++)
    if (u->ee[i].id[0] && !strcmp(u->ee[i].id, id)) return &u->ee[i];
  return NULL;
}

static void request(ft2232_t *b, uwlink_t *u, const uint8_t *f, int m) {
  int id = m >= 2 ? f[0] << 8 | f[1] : 0, cmd = m >= 3 ? f[2] : 0, n = m - 7, off;
  const uint8_t *d = f + 5;
  sensor_t *s = b->sensor;
  uint8_t buf[256];
  eeprom_t *e;
  if (m < 7 || (f[3] << 8 | f[4]) != n || crc16_ccitt(0xFFFF, f, n + 5) != (f[n + 5] << 8 | f[n + 6])) {
    nak(b, id, cmd, 2);
    return;
  }
  switch (cmd) {
  case GetMainboardID:
  case GetSubboardID:
    e = &u->ee[cmd == GetSubboardID];
    if (e->id[0]) reply(b, id, cmd, ACK, (const uint8_t *)e->id, strlen(e->id));
    else nak(b, id, cmd, 1);
    return;
  case GetBoardInfo:
    if ((e = board(u, d, n))) reply(b, id, cmd, ACK, e->info, e->len);
    else nak(b, id, cmd, 1);
    return;
  case WriteEeprom:
    if (n < 10) break;
    if (!(e = board(u, d, 8))) {
      nak(b, id, cmd, 1);
      return;
    }
    off = d[8] << 8 | d[9];
    if (off + n - 10 > INFO_MAX) break;
    if (off > e->len) memset(e->info + e->len, 0xFF, off - e->len);
    memcpy(e->info + off, d + 10, n - 10);
    e->len = off + n - 10;
    reply(b, id, cmd, ACK, e->info, e->len);
    return;
  case GetFWInfo:
    reply(b, id, cmd, ACK, u->fw, u->fwlen);
    return;
  case I2CWrite:
    if (n < 1 || d[0] != 0x6C) break;
    if (!s) {
      nak(b, id, cmd, 3);
      return;
    }
    s->ops->write(s, d + 1, n - 1);
    reply(b, id, cmd, ACK, NULL, 0);
    return;
  case I2CRead:
    if (n < 2 || d[0] != 0x6D) break;
    if (!s || s->ops->read(s, buf, d[1]) != d[1]) {
      nak(b, id, cmd, 3);
      return;
    }
    reply(b, id, cmd, ACK, buf, d[1]);
    return;
  case SetPort:
    if (n < 5) break;
    if (s) {
      s->ops->pin(s, "reset", 1);
      s->ops->pin(s, "reset", 0);
      s->ops->pin(s, "pinmode", d[0]);
    }
    reply(b, id, cmd, ACK, NULL, 0);
    return;
  case EnableSerial:
  case DisableSerial:
    u->serial = cmd == EnableSerial;
    reply(b, id, cmd, ACK, NULL, 0);
    return;
  }
  nak(b, id, cmd, 2);
}

void uwlink_write(ft2232_t *b, int port, const uint8_t *d, int n) {
  uwlink_t *u = b->state;
  if (port == 0) {
    jtag_write(b, d, n);
    return;
  }
  for (int i = 0; i < n; i++) {
    uint8_t c = d[i];
    if (!u->dle && c == DLE) {
      u->dle = 1;
      continue;
    }
    if (u->dle && c == SOH) u->in = 1, u->nrx = u->over = 0;
    else if (u->dle && c == EOT) {
      if (u->in && u->over) nak(b, u->rx[0] << 8 | u->rx[1], u->rx[2], 2);
      else if (u->in && u->nrx > 0 && u->rx[u->nrx - 1] == EOM) request(b, u, u->rx, u->nrx - 1);
      u->in = 0;
    } else if (u->in && (!u->dle || c == DLE)) {
      if (u->nrx < (int)sizeof u->rx) u->rx[u->nrx++] = c;
      else u->over = 1;
    }
    u->dle = 0;
  }
}
