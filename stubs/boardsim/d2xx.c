/* Stand-in for the FTDI D2XX driver library (ftd2xx.dll / libftd2xx.so): the subset of its C API
 * that the project calls (FTD2XXNative, the FTD2XX_NET stand-in). Every FT2232 board of the
 * settings (kind = uwlink | sib) shows as two nodes, interface A and B; bytes written to a port go
 * to the board's code (uwlink.c, sib.c), which answers through ft_reply() into a per-port queue.
 * Each FT_OpenEx gives a new handle; like the driver's, it stays invalid once its port is closed or
 * the boards are reloaded, even when the port is opened again. */
#include "ft2232.h"
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR,
       FT_INSUFFICIENT_RESOURCES, FT_INVALID_PARAMETER };
#define FT_OPEN_BY_SERIAL_NUMBER 1
#define FT_OPEN_BY_DESCRIPTION 2
#define FT_OPEN_BY_LOCATION 4
#define FT_DEVICE_2232C 4
#define READ_TIMEOUT_DEFAULT 100 /* ms, until FT_SetTimeouts */
#define READ_TIMEOUT_MAX 2000    /* ms; no read waits longer, so a missing reply never hangs the caller */

typedef struct {
  uint32_t Flags, Type, ID, LocId;
  char SerialNumber[16];
  char Description[64];
  void *ftHandle;
} FT_DEVICE_LIST_INFO_NODE;

typedef struct { /* FT_PROGRAM_DATA (version 2): only the leading part is read */
  uint32_t Signature1, Signature2, Version;
  uint16_t VendorId, ProductId;
  char *Manufacturer, *ManufacturerId, *Description, *SerialNumber;
} FT_PROGRAM_DATA;

typedef struct { /* what the board's EEPROM makes it show on USB */
  uint16_t vid, pid;
  char serial[15], desc[62], manufacturer[32], manufacturer_id[8];
} identity_t;

typedef struct {
  int board, port, open;
  uint32_t rd_timeout;
  uint8_t *q;
  int qn, qcap;
  void *handle;  /* of the current open: a never freed cell holding this port's address */
} port_t;

#define MAX_FT 16
pthread_mutex_t boardsim_lock = PTHREAD_MUTEX_INITIALIZER; /* around every board/sensor call */
static pthread_mutex_t qlock = PTHREAD_MUTEX_INITIALIZER;   /* receive queues */
static pthread_cond_t qcond = PTHREAD_COND_INITIALIZER;
static ft2232_t ft[MAX_FT];
static identity_t ident[MAX_FT];
static port_t ports[MAX_FT][2];
static int nft = -1, gen = -1;

static void init(void) {
  const section_t *s;
  int n;
  pthread_mutex_lock(&boardsim_lock);
  if (gen != cfg_generation()) {
    gen = cfg_generation();
    n = cfg_boards(&s);
    nft = 0;
    for (int i = 0; i < n && nft < MAX_FT; i++) {
      const char *kind = cfg_get(&s[i], "kind", "");
      ft2232_t *b = &ft[nft];
      identity_t *id = &ident[nft];
      if (strcmp(kind, "uwlink") && strcmp(kind, "sib")) continue;
      *b = (ft2232_t){ 0 };
      b->cfg = &s[i];
      b->kind = kind;
      id->vid = (uint16_t)cfg_int(b->cfg, "usb_vid", 0x058B);
      id->pid = (uint16_t)cfg_int(b->cfg, "usb_pid", 0x002D);
      snprintf(id->serial, sizeof id->serial, "%s", cfg_get(b->cfg, "serial", ""));
      snprintf(id->desc, sizeof id->desc, "%s", cfg_get(b->cfg, "usb_description",
               strcmp(kind, "sib") ? "DAS JTAG over USB Uwlink" : "SIB V2.0"));
      snprintf(id->manufacturer, sizeof id->manufacturer, "Pelrebex Technologies");
      snprintf(id->manufacturer_id, sizeof id->manufacturer_id, "IF");
      for (int p = 0; p < 2; p++) ports[nft][p] = (port_t){ .board = nft, .port = p, .rd_timeout = READ_TIMEOUT_DEFAULT };
      b->sensor = sensor_create(b->cfg);
      if (strcmp(kind, "sib")) uwlink_init(b); else sib_init(b);
      nft++;
    }
  }
  pthread_mutex_unlock(&boardsim_lock);
}

static port_t *port_of(void *h) {
  port_t *p;
  init();
  if (!h) return NULL;
  p = *(port_t **)h;
  return p->open && p->handle == h ? p : NULL;
}

/* Node i of the list is port i % 2 of FT2232 board i / 2. */
static uint32_t locid(int i) { return 0x10 * (i / 2 + 1) + 1 + i % 2; }
static void node_serial(int i, char *out) { snprintf(out, 16, "%s%c", ident[i / 2].serial, 'A' + i % 2); }
static void node_desc(int i, char *out) { snprintf(out, 64, "%s %c", ident[i / 2].desc, 'A' + i % 2); }

static void qclear(port_t *p) {
  pthread_mutex_lock(&qlock);
  p->qn = 0;
  pthread_mutex_unlock(&qlock);
}

void ft_reply(ft2232_t *b, int port, const uint8_t *d, int n) {
  port_t *p = &ports[b - ft][port];
  pthread_mutex_lock(&qlock);
  if (p->qn + n > p->qcap) {
    p->qcap = (p->qn + n) * 2;
    p->q = realloc(p->q, p->qcap);
  }
  memcpy(p->q + p->qn, d, n);
  p->qn += n;
  pthread_cond_broadcast(&qcond);
  pthread_mutex_unlock(&qlock);
}

/* ---- device list and open/close ---- */

EXPORT uint32_t FT_CreateDeviceInfoList(uint32_t *n) {
  init();
  *n = 2 * nft;
  return FT_OK;
}

EXPORT uint32_t FT_GetDeviceInfoList(FT_DEVICE_LIST_INFO_NODE *list, uint32_t *n) {
  init();
  pthread_mutex_lock(&boardsim_lock);
  for (int i = 0; i < 2 * nft; i++) {
    identity_t *id = &ident[i / 2];
    port_t *p = &ports[i / 2][i % 2];
    FT_DEVICE_LIST_INFO_NODE *e = &list[i];
    memset(e, 0, sizeof *e);
    e->Flags = p->open ? 1 : 0; /* FT_FLAGS_OPENED; full speed */
    e->Type = FT_DEVICE_2232C;
    e->ID = (uint32_t)id->vid << 16 | id->pid;
    e->LocId = locid(i);
    node_serial(i, e->SerialNumber);
    node_desc(i, e->Description);
    e->ftHandle = p->open ? p->handle : NULL;
  }
  *n = 2 * nft;
  pthread_mutex_unlock(&boardsim_lock);
  return FT_OK;
}

EXPORT uint32_t FT_OpenEx(void *arg, uint32_t flags, void **handle) {
  uint32_t st = FT_DEVICE_NOT_FOUND;
  char name[64];
  init();
  *handle = NULL;
  pthread_mutex_lock(&boardsim_lock);
  for (int i = 0; i < 2 * nft; i++) {
    port_t *p = &ports[i / 2][i % 2];
    if (flags == FT_OPEN_BY_LOCATION) {
      if ((uint32_t)(uintptr_t)arg != locid(i)) continue;
    } else {
      if (flags == FT_OPEN_BY_SERIAL_NUMBER) node_serial(i, name);
      else if (flags == FT_OPEN_BY_DESCRIPTION) node_desc(i, name);
      else break;
      if (!arg || strcmp(arg, name)) continue;
    }
    if (p->open) { st = FT_DEVICE_NOT_OPENED; break; } /* already open elsewhere */
    p->open = ft[i / 2].open[i % 2] = 1;
    p->rd_timeout = READ_TIMEOUT_DEFAULT;
    ft[i / 2].bitmode[i % 2] = 0;
    qclear(p);
    *(port_t **)(p->handle = malloc(sizeof p)) = p;
    *handle = p->handle;
    st = FT_OK;
    break;
  }
  pthread_mutex_unlock(&boardsim_lock);
  return st;
}

EXPORT uint32_t FT_Close(void *h) {
  port_t *p = port_of(h);
  if (!p) return FT_INVALID_HANDLE;
  pthread_mutex_lock(&boardsim_lock);
  p->open = ft[p->board].open[p->port] = 0;
  pthread_mutex_unlock(&boardsim_lock);
  qclear(p);
  return FT_OK;
}

/* ---- configuration: stored where the board code can see it, otherwise accepted ---- */

EXPORT uint32_t FT_ResetDevice(void *h) {
  port_t *p = port_of(h);
  if (!p) return FT_INVALID_HANDLE;
  qclear(p);
  return FT_OK;
}

EXPORT uint32_t FT_Purge(void *h, uint32_t mask) {
  port_t *p = port_of(h);
  if (!p) return FT_INVALID_HANDLE;
  if (mask & 1) qclear(p); /* FT_PURGE_RX */
  return FT_OK;
}

EXPORT uint32_t FT_SetTimeouts(void *h, uint32_t rd, uint32_t wr) {
  port_t *p = port_of(h);
  if (!p) return FT_INVALID_HANDLE;
  p->rd_timeout = rd == 0 || rd > READ_TIMEOUT_MAX ? READ_TIMEOUT_MAX : rd;
  return FT_OK;
}

EXPORT uint32_t FT_SetBitMode(void *h, uint8_t mask, uint8_t mode) {
  port_t *p = port_of(h);
  if (!p) return FT_INVALID_HANDLE;
  pthread_mutex_lock(&boardsim_lock);
  ft[p->board].bitmode[p->port] = mode;
  pthread_mutex_unlock(&boardsim_lock);
  return FT_OK;
}

EXPORT uint32_t FT_SetBaudRate(void *h, uint32_t baud) {
  port_t *p = port_of(h);
  if (!p) return FT_INVALID_HANDLE;
  pthread_mutex_lock(&boardsim_lock);
  ft[p->board].baud[p->port] = baud;
  pthread_mutex_unlock(&boardsim_lock);
  return FT_OK;
}

EXPORT uint32_t FT_SetLatencyTimer(void *h, uint8_t ms) { return port_of(h) ? FT_OK : FT_INVALID_HANDLE; }
EXPORT uint32_t FT_SetDataCharacteristics(void *h, uint8_t bits, uint8_t stop, uint8_t parity) { return port_of(h) ? FT_OK : FT_INVALID_HANDLE; }
EXPORT uint32_t FT_SetFlowControl(void *h, uint16_t flow, uint8_t xon, uint8_t xoff) { return port_of(h) ? FT_OK : FT_INVALID_HANDLE; }
EXPORT uint32_t FT_CyclePort(void *h) { return port_of(h) ? FT_OK : FT_INVALID_HANDLE; }
/* The event handle is not signalled: the managed callers poll the queue. */
EXPORT uint32_t FT_SetEventNotification(void *h, uint32_t mask, void *event) { return port_of(h) ? FT_OK : FT_INVALID_HANDLE; }

/* ---- data ---- */

EXPORT uint32_t FT_Write(void *h, const void *buf, uint32_t n, uint32_t *written) {
  port_t *p = port_of(h);
  if (!p) return FT_INVALID_HANDLE;
  pthread_mutex_lock(&boardsim_lock);
  if (!strcmp(ft[p->board].kind, "sib")) sib_write(&ft[p->board], p->port, buf, (int)n);
  else uwlink_write(&ft[p->board], p->port, buf, (int)n);
  pthread_mutex_unlock(&boardsim_lock);
  *written = n;
  return FT_OK;
}

EXPORT uint32_t FT_Read(void *h, void *buf, uint32_t n, uint32_t *nread) {
  port_t *p = port_of(h);
  struct timespec until;
  if (!p) return FT_INVALID_HANDLE;
  clock_gettime(CLOCK_REALTIME, &until);
  until.tv_sec += p->rd_timeout / 1000;
  until.tv_nsec += (long)(p->rd_timeout % 1000) * 1000000;
  if (until.tv_nsec >= 1000000000) { until.tv_sec++; until.tv_nsec -= 1000000000; }
  pthread_mutex_lock(&qlock);
  while ((uint32_t)p->qn < n && pthread_cond_timedwait(&qcond, &qlock, &until) == 0) {}
  *nread = (uint32_t)p->qn < n ? (uint32_t)p->qn : n;
  memcpy(buf, p->q, *nread);
  memmove(p->q, p->q + *nread, p->qn - *nread);
  p->qn -= *nread;
  pthread_mutex_unlock(&qlock);
  return FT_OK;
}

EXPORT uint32_t FT_GetQueueStatus(void *h, uint32_t *rx) {
  port_t *p = port_of(h);
  if (!p) return FT_INVALID_HANDLE;
  pthread_mutex_lock(&qlock);
  *rx = p->qn;
  pthread_mutex_unlock(&qlock);
  return FT_OK;
}

EXPORT uint32_t FT_GetStatus(void *h, uint32_t *rx, uint32_t *tx, uint32_t *ev) {
  *tx = *ev = 0;
  return FT_GetQueueStatus(h, rx);
}

/* ---- information and EEPROM ---- */

EXPORT uint32_t FT_GetLibraryVersion(uint32_t *v) { *v = 0x00010408; return FT_OK; }

EXPORT uint32_t FT_GetDriverVersion(void *h, uint32_t *v) {
  if (!port_of(h)) return FT_INVALID_HANDLE;
  *v = 0x00020812;
  return FT_OK;
}

EXPORT uint32_t FT_GetDeviceInfo(void *h, uint32_t *type, uint32_t *id, char *serial, char *desc, void *dummy) {
  port_t *p = port_of(h);
  identity_t *e;
  if (!p) return FT_INVALID_HANDLE;
  pthread_mutex_lock(&boardsim_lock);
  e = &ident[p->board];
  if (type) *type = FT_DEVICE_2232C;
  if (id) *id = (uint32_t)e->vid << 16 | e->pid;
  if (serial) node_serial(2 * p->board + p->port, serial);
  if (desc) node_desc(2 * p->board + p->port, desc);
  pthread_mutex_unlock(&boardsim_lock);
  return FT_OK;
}

/* The new identity shows in the next device list (no re-enumeration is modelled).
 * A NULL string keeps what the EEPROM held. */
EXPORT uint32_t FT_EE_Program(void *h, const FT_PROGRAM_DATA *d) {
  port_t *p = port_of(h);
  identity_t *e;
  if (!p) return FT_INVALID_HANDLE;
  if (!d || d->Signature1 != 0 || d->Signature2 != 0xFFFFFFFF) return FT_INVALID_PARAMETER;
  pthread_mutex_lock(&boardsim_lock);
  e = &ident[p->board];
  e->vid = d->VendorId;
  e->pid = d->ProductId;
  if (d->Manufacturer) snprintf(e->manufacturer, sizeof e->manufacturer, "%s", d->Manufacturer);
  if (d->ManufacturerId) snprintf(e->manufacturer_id, sizeof e->manufacturer_id, "%s", d->ManufacturerId);
  if (d->Description) snprintf(e->desc, sizeof e->desc, "%s", d->Description);
  if (d->SerialNumber) snprintf(e->serial, sizeof e->serial, "%s", d->SerialNumber);
  pthread_mutex_unlock(&boardsim_lock);
  return FT_OK;
}

/* A blank EEPROM: the FT2232's stock identity and no serial number (nodes "A"/"B"). */
EXPORT uint32_t FT_EraseEE(void *h) {
  port_t *p = port_of(h);
  if (!p) return FT_INVALID_HANDLE;
  pthread_mutex_lock(&boardsim_lock);
  ident[p->board] = (identity_t){ .vid = 0x0403, .pid = 0x6010, .desc = "Dual RS232", .manufacturer = "FTDI", .manufacturer_id = "FT" };
  pthread_mutex_unlock(&boardsim_lock);
  return FT_OK;
}
