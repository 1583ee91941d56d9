/* Stand-in for FTDIBoardInterface.dll, the SP4x programming board's driver DLL, bound at run
 * time by SP4xFTDIBoardInterface_Manager (cdecl exports). Boards of kind sp4x; each I2C command
 * goes to the board's sensor. Status codes are the Manager's FT_STATUS (FT_STATUS.cs). */
#include "boardsim.h"
#include <pthread.h>
#include <stdio.h>
#include <string.h>

enum { FT_OK = 0, FT_DEVICE_NOT_FOUND = 2, FT_DEVICE_NOT_OPENED = 3, FT_OTHER_ERROR = 18, FT_SP40NACK = 20,
       FT_CRCERROR = 21 };
enum { Programming = 1, Test = 3 }; /* SP40_TargetMode */
#define SLAVE 0x36
#define MAX_SP4X 8

extern pthread_mutex_t boardsim_lock;
static struct { const section_t *cfg; sensor_t *sensor; } bd[MAX_SP4X];
static int gen = -1, nbd = -1, cur = -1; /* cur: the target board connected to, or -1 */

static void init(void) {
  const section_t *s;
  if (gen == cfg_generation()) return;
  gen = cfg_generation();
  cur = -1;
  int n = cfg_boards(&s);
  nbd = 0;
  for (int i = 0; i < n && nbd < MAX_SP4X; i++)
    if (!strcmp(cfg_get(&s[i], "kind", ""), "sp4x")) {
      bd[nbd].cfg = &s[i];
      bd[nbd++].sensor = sensor_create(&s[i]);
    }
}

EXPORT uint32_t Interface_GetNumConnectedTargetBoards(void) {
  pthread_mutex_lock(&boardsim_lock);
  init();
  pthread_mutex_unlock(&boardsim_lock);
  return nbd;
}

EXPORT uint32_t Interface_GetSerialOfTargetboard(uint32_t idx, char *buf, uint32_t len) {
  uint32_t st = FT_DEVICE_NOT_FOUND;
  pthread_mutex_lock(&boardsim_lock);
  init();
  if (idx < (uint32_t)nbd && len > 0) {
    snprintf(buf, len, "%s", cfg_get(bd[idx].cfg, "serial", ""));
    st = FT_OK;
  }
  pthread_mutex_unlock(&boardsim_lock);
  return st;
}

/* The serials in 16-character slots, one per board that fits. */
EXPORT uint32_t Interface_GetSNs(char *buf, uint32_t len, uint16_t *n) {
  pthread_mutex_lock(&boardsim_lock);
  init();
  memset(buf, 0, len);
  for (*n = 0; *n < nbd && 16u * (*n + 1) <= len; (*n)++)
    snprintf(buf + 16 * *n, 16, "%s", cfg_get(bd[*n].cfg, "serial", ""));
  pthread_mutex_unlock(&boardsim_lock);
  return FT_OK;
}

EXPORT uint32_t Interface_ConnectToTargetboard(char *sn, uint32_t baud, int drive_low_only) {
  uint32_t st = FT_DEVICE_NOT_FOUND;
  pthread_mutex_lock(&boardsim_lock);
  init();
  for (int i = 0; i < nbd; i++)
    if (sn && !strcmp(sn, cfg_get(bd[i].cfg, "serial", ""))) {
      cur = i;
      st = FT_OK;
    }
  pthread_mutex_unlock(&boardsim_lock);
  return st;
}

EXPORT uint32_t Interface_DisconnectFromTargetboard(void) {
  pthread_mutex_lock(&boardsim_lock);
  cur = -1;
  pthread_mutex_unlock(&boardsim_lock);
  return FT_OK;
}

static sensor_t *target(void) { return cur >= 0 ? bd[cur].sensor : NULL; }

/* SP40Board_TargetPinMode value, handed to the sensor as is. */
EXPORT uint32_t SP40Board_SetPinMode(uint32_t mode) {
  uint32_t st = FT_DEVICE_NOT_OPENED;
  pthread_mutex_lock(&boardsim_lock);
  if (cur >= 0) {
    if (target()) target()->ops->pin(target(), "pinmode", (int)mode);
    st = FT_OK;
  }
  pthread_mutex_unlock(&boardsim_lock);
  return st;
}

/* Reset pulse, then the mode's entry key for programming or test mode. */
EXPORT uint32_t SP40Board_ResetSequence(uint32_t mode, uint32_t reset_ms, uint32_t boot_ms) {
  static const uint8_t pm[] = { 0x1F, 0x5A }, tm[] = { 0x75, 0x71 };
  sensor_t *s;
  uint32_t st = FT_DEVICE_NOT_OPENED;
  pthread_mutex_lock(&boardsim_lock);
  if (cur >= 0) {
    if ((s = target())) {
      s->ops->pin(s, "reset", 1);
      s->ops->pin(s, "reset", 0);
      if (mode == Programming) s->ops->write(s, pm, 2);
      if (mode == Test) s->ops->write(s, tm, 2);
    }
    st = FT_OK;
  }
  pthread_mutex_unlock(&boardsim_lock);
  return st;
}

/* One I2C command: transmit (+ CRC when asked), then receive and check its CRC when asked. */
static uint32_t one_command(sensor_t *s, uint8_t sa, const uint8_t *tx, uint32_t ntx, uint8_t *rx,
                            uint32_t nrx, int gen_crc, int chk_crc) {
  uint8_t buf[ntx + 2];
  if (!s || sa != SLAVE) return FT_SP40NACK;
  if (ntx > 0 || gen_crc) {
    uint16_t crc = crc16_ccitt(0xFFFF, tx, ntx);
    memcpy(buf, tx, ntx);
    buf[ntx] = crc >> 8;
    buf[ntx + 1] = crc & 0xFF;
    s->ops->write(s, buf, ntx + (gen_crc ? 2 : 0));
  }
  if (nrx == 0) return FT_OK;
  if (s->ops->read(s, rx, nrx) != (int)nrx) return FT_SP40NACK;
  if (chk_crc && (nrx < 2 || crc16_ccitt(0xFFFF, rx, nrx - 2) != (rx[nrx - 2] << 8 | rx[nrx - 1]))) return FT_CRCERROR;
  return FT_OK;
}

/* Runs the commands in order and stops at the first that fails; its status is also returned,
 * and the commands after it get FT_OTHER_ERROR (not run). */
EXPORT uint32_t SP40Board_ExecuteMulI2CCommands(uint32_t n, const uint8_t *sa, const uint8_t *tx_all,
    const uint32_t *tx_len, uint8_t *rx_all, const uint32_t *rx_len, const uint32_t *delay_tx_rx_us,
    const uint32_t *delay_after_us, const int32_t *gen_crc, const int32_t *chk_crc, uint32_t *status) {
  uint32_t st = FT_OK, txo = 0, rxo = 0;
  pthread_mutex_lock(&boardsim_lock);
  for (uint32_t i = 0; i < n; i++) {
    if (st != FT_OK) status[i] = FT_OTHER_ERROR;
    else status[i] = st = cur < 0 ? FT_DEVICE_NOT_OPENED
        : one_command(target(), sa[i], tx_all + txo, tx_len[i], rx_all + rxo, rx_len[i], gen_crc[i], chk_crc[i]);
    txo += tx_len[i];
    rxo += rx_len[i];
  }
  pthread_mutex_unlock(&boardsim_lock);
  return st;
}
