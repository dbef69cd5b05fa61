/* Stands in for the IXXAT VCI driver library (vcinpl.dll) with its USB-to-CAN adapter and for the CANopen
   nodes of the board under test on that bus: the functions the stations import, written from their calls.
   A message the station posts reaches the nodes when the controller runs at their bit rate; a node answers
   an SDO read (40 idx sub) with the object's value (43 ...) or an abort (80 ...), through the acceptance
   filter into the channel's receive queue. Adapters, bit rate and nodes come from can.txt in the working
   folder, read at each call (see stubs/Can/can.txt). Built by stubs/Can/up.sh as "\DLL\vcinpl.dll" beside
   the program, the name Mono looks for. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define VCI_OK 0
#define VCI_E_TIMEOUT 0xE0000002u
#define VCI_E_NO_MORE_ITEMS 0xE0000003u
#define VCI_E_INVALID_HANDLE 0xE0000005u

static int enum_next, started, active;
static uint32_t bitrate, acc_code, acc_mask;
static uint8_t queue[16][20];
static int queued;

/* The line of can.txt whose first fields are key (and a, when given), in n fields; 0 when there is none. */
static int state(const char *key, const char *a, int nth, char f[6][64])
{
    char line[256];
    int found = 0, seen = 0;
    FILE *s = fopen("can.txt", "r");
    while (s && !found && fgets(line, sizeof line, s)) {
        int n = 0;
        for (char *p = strtok(line, ";\r\n"); p && n < 6; p = strtok(NULL, ";\r\n"))
            strncpy(f[n], p, 63), f[n++][63] = 0;
        found = n > 1 && !strcmp(f[0], key) && (!a || !strcmp(f[1], a)) && seen++ == nth;
    }
    if (s)
        fclose(s);
    return found;
}

uint32_t vciInitialize(void) { return VCI_OK; }
uint32_t vciEnumDeviceOpen(uint32_t *h) { enum_next = 0; *h = 1; return VCI_OK; }
uint32_t vciEnumDeviceClose(uint32_t h) { return VCI_OK; }

/* VCIDEVICEINFO: the adapter's object id first, its description at byte 48. */
uint32_t vciEnumDeviceNext(uint32_t h, uint8_t *info)
{
    char f[6][64];
    if (!state("adapter", NULL, enum_next, f))
        return VCI_E_NO_MORE_ITEMS;
    memset(info, 0, 176);
    int64_t id = ++enum_next;
    memcpy(info, &id, 8);
    strncpy((char *)info + 48, f[1], 127);
    return VCI_OK;
}

uint32_t vciDeviceOpen(int64_t *id, uint32_t *h)
{
    char f[6][64];
    if (*id < 1 || !state("adapter", NULL, (int)(*id - 1), f))
        return VCI_E_INVALID_HANDLE;
    *h = (uint32_t)*id;
    return VCI_OK;
}

uint32_t vciDeviceClose(uint32_t h) { return VCI_OK; }

/* One CAN controller (bus type 1 in the high byte). */
uint32_t vciDeviceGetCaps(uint32_t h, uint16_t *caps)
{
    caps[0] = 1;
    caps[1] = 0x0101;
    return VCI_OK;
}

uint32_t vciFormatError(uint32_t err, char *text, uint32_t len)
{
    snprintf(text, len, err ? "VCI error 0x%08X" : "No error", err);
    return VCI_OK;
}

uint32_t canControlOpen(uint32_t dev, uint16_t no, uint32_t *h) { *h = 1; started = 0; return VCI_OK; }
uint32_t canControlClose(uint32_t h) { started = 0; return VCI_OK; }
uint32_t canControlStart(uint32_t h, int start) { started = start; return VCI_OK; }

/* SJA1000 timing at 16 MHz: bit rate from the prescaler and the two segments. */
uint32_t canControlInitialize(uint32_t h, uint8_t mode, uint8_t btr0, uint8_t btr1)
{
    bitrate = 8000000 / ((btr0 & 0x3F) + 1) / (3 + (btr1 & 0x0F) + ((btr1 >> 4) & 7));
    return VCI_OK;
}

uint32_t canControlSetAccFilter(uint32_t h, int ext, uint32_t code, uint32_t mask)
{
    acc_code = code;
    acc_mask = mask;
    return VCI_OK;
}

uint32_t canChannelOpen(uint32_t dev, uint32_t no, int excl, uint32_t *h) { *h = 1; queued = 0; active = 0; return VCI_OK; }
uint32_t canChannelInitialize(uint32_t h, uint16_t rx, uint16_t rxt, uint16_t tx, uint16_t txt) { return VCI_OK; }
uint32_t canChannelActivate(uint32_t h, int enable) { active = enable; return VCI_OK; }
uint32_t canChannelClose(uint32_t h) { active = 0; queued = 0; return VCI_OK; }

/* CANMSG: time stamp, identifier (byte 4), type (byte 8, 0 = data), length (byte 10), data (byte 12). */
uint32_t canChannelPostMessage(uint32_t h, const uint8_t *msg)
{
    char f[6][64], node[8], index[8], sub[4];
    uint32_t id;
    memcpy(&id, msg + 4, 4);
    if (!started || !active || !state("bitrate", NULL, 0, f) || bitrate != (uint32_t)atoi(f[1]))
        return VCI_OK;                                      /* nobody on the bus hears it */
    if ((id & 0x780) != 0x600 || msg[12] != 0x40 || queued == 16)
        return VCI_OK;
    snprintf(node, sizeof node, "%u", id & 0x7F);
    if (!state("node", node, 0, f))
        return VCI_OK;                                      /* no such node */
    snprintf(index, sizeof index, "%X", msg[13] | msg[14] << 8);
    snprintf(sub, sizeof sub, "%u", msg[15]);
    uint32_t value = 0x06020000, reply = 0x580 + (id & 0x7F);  /* abort: object does not exist */
    uint8_t command = 0x80;
    for (int i = 0; state("node", node, i, f); i++)
        if (!strcasecmp(f[2], index) && !strcmp(f[3], sub)) {
            sscanf(f[4], "%x", &value);
            command = 0x43;
        }
    if (((reply << 1) & acc_mask) != (acc_code & acc_mask))
        return VCI_OK;
    uint8_t *r = queue[queued++];
    memset(r, 0, 20);
    memcpy(r + 4, &reply, 4);
    r[10] = 8;
    r[12] = command;
    memcpy(r + 13, msg + 13, 3);
    memcpy(r + 16, &value, 4);
    return VCI_OK;
}

uint32_t canChannelReadMessage(uint32_t h, uint32_t timeout, uint8_t *msg)
{
    if (!queued) {
        usleep(timeout * 1000);
        return VCI_E_TIMEOUT;
    }
    memcpy(msg, queue[0], 20);
    memmove(queue[0], queue[1], --queued * 20);
    return VCI_OK;
}
