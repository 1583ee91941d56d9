/* Stand-in: what the SIB V2.0 board model (sib.c) needs from the SP35 sensor model (sp35.c) on
 * top of struct sensor_ops. The SP3x sub-board wires the chip to the master board like this:
 *  - ops->write / ops->read: the DUT's I2C transfers (8-bit address 0x6C write / 0x6D read, the
 *    address byte stripped), for frames 0x6C/0x6D, 0x60/0x61 to address 0x6C/0x6D, and the
 *    register loops of 0xB4/0xB5 ({cmd, addr+i} then a 1-byte read; {cmd, addr+i, data[i]}).
 *    Board "Step" (0xB2) and each step of "multiple single step" (0xB3) are the debug single step
 *    write {0x12}.
 *  - ops->pin: "pp0", "pp1", "xreset" (port X bits 0, 1, 9, or the external-bus copies P_PP0,
 *    P_PP1, P_XRESET on port Y bits 12, 10, 14) and "pp2" (port Y bit 9), level 0/1, sent only on a
 *    change. ResetSp3xMetaCommand pulls xreset low, sets pp0/pp1 (Test 0/0, Debug 1/0, Program 0/1,
 *    Normal 1/1) and pp2 (1 only for Normal), then raises xreset: the mode is latched there.
 *    PMA5110 reset (0xA2) gives the same sequence. */
#ifndef SP35_H
#define SP35_H
#include "boardsim.h"

/* The program counter of the DUT's CPU (0..0xFFFF), as debug command 0x0F reads it. sib.c reads it
 * after every frame while breakpoint polling (0xB0) or RunUntil (0xB3) waits, and sends the
 * breakpoint event 0xF000 once it equals one of the breakpoints. */
int sp35_pc(sensor_t *s);

#endif
