/* Stand-in: the MPSSE engine of an FT2232 interface A with the JTAG chain behind it (jtag.c),
 * shared by the SIB V2.0 board (sib.c) and the UWLink (uwlink.c). */
#ifndef JTAG_H
#define JTAG_H
#include "ft2232.h"

/* One FT_Write to port A: MPSSE commands (a command may span writes); reads answer via ft_reply(b, 0, ..). */
void jtag_write(ft2232_t *b, const uint8_t *d, int n);
/* The FPGA's DONE pin (1 = configured). */
int jtag_fpga_done(ft2232_t *b);
#endif
