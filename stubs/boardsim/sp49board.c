/* Stand-in for the SP49 interface board (USB CMSIS-DAP board with reset/isolate lines and an
 * I2C master toward the sensor). A small native API of our own for the managed
 * SP49_InterfaceBoard_Library stand-in; boards of kind sp49. Return values are the managed
 * SP49_InterfaceBoard_StatusValue: 0 OK, 1 board not found/connected, 2 no I2C acknowledge,
 * 3 invalid parameter. */
#include "boardsim.h"
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { OK, NOT_CONNECTED, I2C_NACK, INVALID_PARAMETER };
#define SLAVE 0x36 /* 7-bit */
#define MAX_SP49 8

extern pthread_mutex_t boardsim_lock;
static struct { const section_t *cfg; sensor_t *sensor; int i2c_on; } bd[MAX_SP49];
static int gen = -1, nbd = -1;

static void init(void) {
  const section_t *s;
  if (gen == cfg_generation()) return;
  gen = cfg_generation();
  int n = cfg_boards(&s);
  nbd = 0;
  for (int i = 0; i < n && nbd < MAX_SP49; i++)
    if (!strcmp(cfg_get(&s[i], "kind", ""), "sp49")) {
      bd[nbd].cfg = &s[i];
      bd[nbd++].sensor = sensor_create(&s[i]);
    }
}

static uint64_t serial_of(int i) { return strtoull(cfg_get(bd[i].cfg, "serial", "0"), NULL, 16); }

EXPORT int sp49_board_count(void) {
  pthread_mutex_lock(&boardsim_lock);
  init();
  pthread_mutex_unlock(&boardsim_lock);
  return nbd;
}

/* Serial number (settings "serial", hex) and firmware version text "major.minor" (settings "fw"). */
EXPORT int sp49_board_info(int idx, uint64_t *serial, char *fw, int fwlen) {
  int st = NOT_CONNECTED;
  pthread_mutex_lock(&boardsim_lock);
  init();
  if (idx >= 0 && idx < nbd) {
    *serial = serial_of(idx);
    snprintf(fw, fwlen, "%s", cfg_get(bd[idx].cfg, "fw", "1.0"));
    st = OK;
  }
  pthread_mutex_unlock(&boardsim_lock);
  return st;
}

/* Returns the board handle for the serial number, or -1. */
EXPORT int sp49_connect(uint64_t serial) {
  int h = -1;
  pthread_mutex_lock(&boardsim_lock);
  init();
  for (int i = 0; i < nbd && h < 0; i++)
    if (serial_of(i) == serial) h = i;
  pthread_mutex_unlock(&boardsim_lock);
  return h;
}

static int set_pin(int h, const char *name, int level) {
  int st = NOT_CONNECTED;
  pthread_mutex_lock(&boardsim_lock);
  init();
  if (h >= 0 && h < nbd) {
    if (!strcmp(name, "i2c")) bd[h].i2c_on = level;
    else if (bd[h].sensor) bd[h].sensor->ops->pin(bd[h].sensor, name, level);
    st = OK;
  }
  pthread_mutex_unlock(&boardsim_lock);
  return st;
}

EXPORT int sp49_reset_pin(int h, int active) { return set_pin(h, "reset", active); }
EXPORT int sp49_isolate_pin(int h, int active) { return set_pin(h, "isolate", active); }
EXPORT int sp49_i2c_on(int h, int on) { return set_pin(h, "i2c", on); }

/* One I2C frame to 7-bit address addr: a write sends len bytes of buf, a read fills buf with len bytes. */
EXPORT int sp49_i2c_transfer(int h, int addr, int is_read, uint8_t *buf, int len) {
  int st = OK;
  sensor_t *s;
  pthread_mutex_lock(&boardsim_lock);
  init();
  if (h < 0 || h >= nbd) st = NOT_CONNECTED;
  else if (len < 0 || (len > 0 && !buf)) st = INVALID_PARAMETER;
  else if (!(s = bd[h].sensor) || !bd[h].i2c_on || addr != SLAVE) st = I2C_NACK;
  else if (!is_read) s->ops->write(s, buf, len);
  else if (len > 0 && s->ops->read(s, buf, len) != len) st = I2C_NACK;
  pthread_mutex_unlock(&boardsim_lock);
  return st;
}
