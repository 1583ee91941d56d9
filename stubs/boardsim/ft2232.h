/* Stand-in: the simulated FT2232 dual-port boards (UWLink, SIB V2.0) as the D2XX layer of
 * d2xx.c sees them. Port 0 is interface A, port 1 is interface B. */
#ifndef FT2232_H
#define FT2232_H
#include "boardsim.h"

typedef struct ft2232 ft2232_t;
struct ft2232 {
  const section_t *cfg;   /* the board's settings section */
  const char *kind;       /* "uwlink" | "sib" */
  sensor_t *sensor;       /* the sensor on its subboard, or NULL */
  void *state;            /* the kind's own state */
  uint32_t baud[2];
  int bitmode[2];
  int open[2];
};

/* Written by each board kind (uwlink.c, sib.c): init once at load, then one call per FT_Write. */
void uwlink_init(ft2232_t *b);
void uwlink_write(ft2232_t *b, int port, const uint8_t *d, int n);
void sib_init(ft2232_t *b);
void sib_write(ft2232_t *b, int port, const uint8_t *d, int n);

/* Provided by d2xx.c: queue bytes that the host reads next on that port (any thread). */
void ft_reply(ft2232_t *b, int port, const uint8_t *d, int n);
#endif
