/*
 * camera.c - stand-in for the native camera-factory library: the J_Factory_*, J_Camera_*,
 * J_Node_*, J_DataStream_* and J_Event_* entry points declared in src/Jai_FactoryWrapper.cs
 * (image.c has the J_Image_* part). It is NOT a driver and talks to no hardware: it simulates
 * a few GigE Vision cameras in the process for SyviRel's tests and example. Written from the
 * C# declarations and their callers.
 *
 * Cameras: from the text file named by SYVIREL_STUB_CAMERAS (unreadable file: J_Factory_Open
 * gives FileIO), else DEFAULT_CAMERAS below. One camera a line, fields separated by ';' or
 * tab, blanks trimmed, empty lines and '#' lines ignored, bad lines reported on stderr:
 *   model; manufacturer; serial; MAC; IP; interface ID ("FD::..." or "SD::..."); user name;
 *   sensor width; height; pixel format; device class 0..3 [; tick frequency, default 1e9]
 * Pixel format is an entry name (Mono8..16 or Bayer{GR,RG,GB,BG}{8,10,12,16}); a mono camera
 * offers the Mono entries, a Bayer camera the four depths of its pattern (others are NI).
 * Lines with identical fields but the interface ID are one device seen through two drivers.
 * Camera ID: "TL=>GevTL , INT=><interface ID> , DEV=>::ID-><MAC>::<IP>" (< 128 chars). The
 * list is seen after the first J_Factory_UpdateCameraList. The registry file is ignored.
 *
 * Devices keep their feature values for the life of the process, open or not. One open with
 * control access per device (another gives AccessDenied), any number of read-only ones
 * (J_Camera_OpenMc with ReadOnly): there writable nodes read as RO and writes, commands and
 * register writes give AccessDenied.
 *
 * Nodes: table D[]. Unknown name: InvalidParameter; write to a read-only node: AccessDenied;
 * out of range, bad increment, unknown entry, unparsable text: GenICamError, with node name
 * and text for J_Factory_GetGenICamErrorInfo (per thread). Width, Height and PixelFormat are
 * RO between AcquisitionStart and AcquisitionStop. Change callbacks run on the thread that made
 * the change, after the lock is released. TestEventGenerate queues GEV_EVENT_CMD (ID 0x9001,
 * 4 data bytes = big-endian event count) to each open camera of the device that registered it
 * and sets EventTestTimestamp/EventTestData (event ID "9001"). DeviceReset queues CONNECTION
 * Disconnected, then Connected; values are kept.
 *
 * Registers (big-endian): 0x0000-0x09FF bootstrap (0x0004 device mode: class in bits 28-30
 * and, where the library reads it, bits 1-2; MAC 0x0008, IP 0x0024, vendor 0x0048, model 0x0068,
 * version 0x0088, serial 0x00D8, user name 0x00E8 (writable), tick frequency 0x093C (8 bytes),
 * timestamp control 0x0944 (write 2 latches, 1 resets), latched value 0x0948); 0x10000-0x10FFF
 * RAM (LUTValueAll at 0x10100; the integer and float register nodes UserDataInt, UserDataFloat and
 * UserDataDouble at 0x10200, 0x10208 and 0x10210).
 *
 * Stream: a thread per started data stream takes a queued buffer every 1/AcquisitionFrameRate,
 * fills it and moves it to the output queue, which is the NEW_BUFFER event queue. Frame n (the
 * block ID, from 1 at each start), sx = OffsetX + (ReverseX ? Width-1-x : x), sy = OffsetY + y:
 *   mono  v = (sx + sy + 4n) & 0xFF
 *   Bayer bars white, yellow, cyan, green, magenta, red, blue, black:
 *         bar = ((sx + 4n) % SensorWidth) * 8 / SensorWidth, channel on 200, off 16,
 *         mosaic phase from buffer coordinates
 * stored as v << (depth-8) (16 bits: v*257), 2-byte pixels little-endian. A frame larger
 * than its buffer is cut and counted corrupt (dropped if PassCorruptFrames is 0); with no
 * queued buffer it is counted lost.
 *
 * Conditions: a wait returns WaitExit after ExitCondition (sticky) or CloseCondition,
 * WaitSignal on a pending SignalCondition (auto-reset) or while an event registered on the
 * condition has data, else WaitTimeout. Only condition handles (or NULL) can be registered.
 *
 * Locking: g_mx guards all state; g_ctl serialises start/stop/revoke/close so stream threads
 * are joined without g_mx held.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define DEFAULT_CAMERAS \
 "SIM-C640;SyviRel stand-in;C0001;02-53-59-00-00-11;192.168.10.11;FD::MAC->02-53-59-00-00-01::192.168.10.1;ColourCam;640;480;BayerRG8;0\n" \
 "SIM-C640;SyviRel stand-in;C0001;02-53-59-00-00-11;192.168.10.11;SD::MAC->02-53-59-00-00-01::192.168.10.1;ColourCam;640;480;BayerRG8;0\n" \
 "SIM-M640;SyviRel stand-in;M0002;02-53-59-00-00-12;192.168.10.12;SD::MAC->02-53-59-00-00-01::192.168.10.1;MonoCam;640;480;Mono8;0;25000000\n" \
 "SIM-R320;SyviRel stand-in;R0003;02-53-59-00-00-13;192.168.10.13;SD::MAC->02-53-59-00-00-01::192.168.10.1;Receiver;320;240;Mono8;1\n"

/* EFactoryError */
enum { OK = 0, E_BUFSIZE = -1, E_HANDLE = -2, E_ID = -3, E_ACCESS = -4, E_NODATA = -5,
       E_ERROR = -6, E_PARAM = -7, E_ADDRESS = -10, E_FILEIO = -11, E_GENICAM = -12 };
/* EConfNodeType (INode = 100, then consecutive) */
enum { T_CAT = 101, T_INT = 102, T_ENUM = 103, T_ENTRY = 104, T_REG = 106, T_INTREG = 107, T_FLOAT = 108,
       T_FLOATREG = 109,
       T_STR = 118, T_BOOL = 119, T_CMD = 120 };
enum { A_NI, A_NA, A_WO, A_RO, A_RW, A_UNDEF };          /* EConfAccessMode */
enum { V_BEG, V_EXP, V_GURU, V_INVIS, V_UNDEF = 99 };    /* EConfVisibility */
enum { F_CUST = 1, F_STREAM = 2, F_DEPR = 4, F_NOCACHE = 8, F_SEL = 16 };
enum { EV_NEW_BUFFER = 0, EV_GEV = 1, EV_CONNECTION = 4 }; /* EDeviceEventType */
enum { W_TIMEOUT = 0, W_SIGNAL = 1, W_EXIT = 2 };          /* ECondWaitResult */
enum { B_ANN, B_IN, B_OUT, B_APP, B_FILL };                /* buffer states */
#define REC_SIZE 556      /* DeviceEventData */
#define MAXCAMS 64
#define TEST_EVENT_ID 0x9001
#define TEST_EVENT_STR "9001"

/* ---------------------------------------------------------------- node table */
typedef struct { const char *name, *disp; int64_t val; } edef;

static const edef E_PIX[] = {
    {"Mono8", "Mono 8", 0x01080001}, {"Mono10", "Mono 10", 0x01100003},
    {"Mono12", "Mono 12", 0x01100005}, {"Mono16", "Mono 16", 0x01100007},
    {"BayerGR8", "Bayer GR 8", 0x01080008}, {"BayerRG8", "Bayer RG 8", 0x01080009},
    {"BayerGB8", "Bayer GB 8", 0x0108000A}, {"BayerBG8", "Bayer BG 8", 0x0108000B},
    {"BayerGR10", "Bayer GR 10", 0x0110000C}, {"BayerRG10", "Bayer RG 10", 0x0110000D},
    {"BayerGB10", "Bayer GB 10", 0x0110000E}, {"BayerBG10", "Bayer BG 10", 0x0110000F},
    {"BayerGR12", "Bayer GR 12", 0x01100010}, {"BayerRG12", "Bayer RG 12", 0x01100011},
    {"BayerGB12", "Bayer GB 12", 0x01100012}, {"BayerBG12", "Bayer BG 12", 0x01100013},
    {"BayerGR16", "Bayer GR 16", 0x0110002E}, {"BayerRG16", "Bayer RG 16", 0x0110002F},
    {"BayerGB16", "Bayer GB 16", 0x01100030}, {"BayerBG16", "Bayer BG 16", 0x01100031}};
static const edef E_GAIN[] = {{"AnalogAll", "Analog All", 0}, {"DigitalAll", "Digital All", 1}};
static const edef E_ACQ[] = {{"Continuous", "Continuous", 0}, {"SingleFrame", "Single Frame", 1},
                             {"MultiFrame", "Multi Frame", 2}};
#define NE(a) .ents = a, .nents = (int)(sizeof a / sizeof a[0])

enum {
    N_Root, N_DeviceControl, N_DeviceVendorName, N_DeviceModelName, N_DeviceVersion, N_DeviceID,
    N_DeviceUserID, N_DeviceTemperature, N_DeviceReset, N_UserDataInt, N_UserDataFloat, N_UserDataDouble,
    N_ImageFormatControl, N_SensorWidth, N_SensorHeight, N_Width, N_Height, N_OffsetX, N_OffsetY,
    N_PixelFormat, N_ReverseX,
    N_AcquisitionControl, N_AcquisitionMode, N_AcquisitionStart, N_AcquisitionStop,
    N_AcquisitionFrameRate, N_ExposureTime,
    N_AnalogControl, N_GainSelector, N_GainRaw,
    N_LUTControl, N_LUTValueAll,
    N_EventControl, N_TestEventGenerate, N_EventTestTimestamp, N_EventTestData,
    N_ActionControl, N_ActionDeviceKey, N_ActionGroupKey, N_ActionGroupMask,
    N_TransportLayerControl, N_PayloadSize, N_GevSCPSPacketSize, N_GevTimestampTickFrequency,
    N_GevTimestampControlLatch, N_GevTimestampValue,
    N_COUNT
};
#define E_COUNT 25           /* entries of all enumerations */
_Static_assert(sizeof E_PIX / sizeof *E_PIX + sizeof E_GAIN / sizeof *E_GAIN + sizeof E_ACQ / sizeof *E_ACQ == E_COUNT,
               "E_COUNT must match the enumeration tables");
#define NH_COUNT (N_COUNT + E_COUNT)

typedef struct {
    const char *name, *disp, *tip;
    int parent, type, acc, vis, fl;
    const char *unit, *repr, *evid;
    int64_t imin, imax, iinc, idef;          /* imax 0 = no limit; iinc 0 = 1 */
    double fmin, fmax, finc, fdef;           /* finc 0 = no increment */
    int prec, notation, poll;                /* poll 0 = none (-1 reported) */
    const edef *ents; int nents;
    uint32_t addr, len;
} ndef;

#define N_(id, nm, dn, par, ty, ac, vi, tp, ...) \
    [id] = { .name = nm, .disp = dn, .parent = par, .type = ty, .acc = ac, .vis = vi, .tip = tp, __VA_ARGS__ }
#define CAT_(id, nm, dn, tp) N_(id, nm, dn, N_Root, T_CAT, A_RO, V_BEG, tp)

static const ndef D[N_COUNT] = {
    CAT_(N_Root, "Root", "Root", "Root category of the feature tree."),
    CAT_(N_DeviceControl, "DeviceControl", "Device Control", "Information about and control of the device."),
    N_(N_DeviceVendorName, "DeviceVendorName", "Vendor Name", N_DeviceControl, T_STR, A_RO, V_BEG,
       "Name of the manufacturer of the device.", .addr = 0x48, .len = 32),
    N_(N_DeviceModelName, "DeviceModelName", "Model Name", N_DeviceControl, T_STR, A_RO, V_BEG,
       "Model of the device.", .addr = 0x68, .len = 32),
    N_(N_DeviceVersion, "DeviceVersion", "Device Version", N_DeviceControl, T_STR, A_RO, V_BEG,
       "Version of the device.", .addr = 0x88, .len = 32),
    N_(N_DeviceID, "DeviceID", "Device ID", N_DeviceControl, T_STR, A_RO, V_BEG,
       "Serial number of the device.", .addr = 0xD8, .len = 16),
    N_(N_DeviceUserID, "DeviceUserID", "Device User ID", N_DeviceControl, T_STR, A_RW, V_BEG,
       "User-programmable name of the device (at most 16 characters).", .fl = F_STREAM, .addr = 0xE8, .len = 16),
    N_(N_DeviceTemperature, "DeviceTemperature", "Device Temperature", N_DeviceControl, T_FLOAT, A_RO, V_EXP,
       "Temperature of the device.", .fl = F_NOCACHE, .unit = "C", .fmin = -40, .fmax = 125, .fdef = 42.5,
       .prec = 1, .notation = 1, .poll = 1000),
    N_(N_DeviceReset, "DeviceReset", "Device Reset", N_DeviceControl, T_CMD, A_RW, V_GURU,
       "Resets the device; the connection drops and comes back."),
    N_(N_UserDataInt, "UserDataInt", "User Data Int", N_DeviceControl, T_INTREG, A_RW, V_GURU,
       "Free 8-byte integer register.", .addr = 0x10200, .len = 8),
    N_(N_UserDataFloat, "UserDataFloat", "User Data Float", N_DeviceControl, T_FLOATREG, A_RW, V_GURU,
       "Free 4-byte float register.", .addr = 0x10208, .len = 4),
    N_(N_UserDataDouble, "UserDataDouble", "User Data Double", N_DeviceControl, T_FLOATREG, A_RW, V_GURU,
       "Free 8-byte float register.", .addr = 0x10210, .len = 8),
    CAT_(N_ImageFormatControl, "ImageFormatControl", "Image Format Control", "Size and format of the image."),
    N_(N_SensorWidth, "SensorWidth", "Sensor Width", N_ImageFormatControl, T_INT, A_RO, V_EXP,
       "Effective width of the sensor in pixels.", .repr = "PureNumber"),
    N_(N_SensorHeight, "SensorHeight", "Sensor Height", N_ImageFormatControl, T_INT, A_RO, V_EXP,
       "Effective height of the sensor in pixels.", .repr = "PureNumber"),
    N_(N_Width, "Width", "Width", N_ImageFormatControl, T_INT, A_RW, V_BEG,
       "Width of the image in pixels.", .fl = F_STREAM, .imin = 16, .iinc = 4, .repr = "Linear"),
    N_(N_Height, "Height", "Height", N_ImageFormatControl, T_INT, A_RW, V_BEG,
       "Height of the image in pixels.", .fl = F_STREAM, .imin = 16, .iinc = 2, .repr = "Linear"),
    N_(N_OffsetX, "OffsetX", "Offset X", N_ImageFormatControl, T_INT, A_RW, V_EXP,
       "Horizontal offset of the image from the sensor origin.", .fl = F_STREAM, .iinc = 4, .repr = "Linear"),
    N_(N_OffsetY, "OffsetY", "Offset Y", N_ImageFormatControl, T_INT, A_RW, V_EXP,
       "Vertical offset of the image from the sensor origin.", .fl = F_STREAM, .iinc = 2, .repr = "Linear"),
    N_(N_PixelFormat, "PixelFormat", "Pixel Format", N_ImageFormatControl, T_ENUM, A_RW, V_BEG,
       "Format of the pixels in the image.", .fl = F_STREAM, NE(E_PIX)),
    N_(N_ReverseX, "ReverseX", "Reverse X", N_ImageFormatControl, T_BOOL, A_RW, V_EXP,
       "Mirrors the image horizontally.", .fl = F_STREAM),
    CAT_(N_AcquisitionControl, "AcquisitionControl", "Acquisition Control", "Image acquisition."),
    N_(N_AcquisitionMode, "AcquisitionMode", "Acquisition Mode", N_AcquisitionControl, T_ENUM, A_RW, V_BEG,
       "Acquisition mode of the device.", .fl = F_STREAM, NE(E_ACQ)),
    N_(N_AcquisitionStart, "AcquisitionStart", "Acquisition Start", N_AcquisitionControl, T_CMD, A_RW, V_BEG,
       "Starts the acquisition of the device."),
    N_(N_AcquisitionStop, "AcquisitionStop", "Acquisition Stop", N_AcquisitionControl, T_CMD, A_RW, V_BEG,
       "Stops the acquisition of the device."),
    N_(N_AcquisitionFrameRate, "AcquisitionFrameRate", "Acquisition Frame Rate", N_AcquisitionControl, T_FLOAT,
       A_RW, V_BEG, "Rate at which frames are sent.", .fl = F_STREAM, .unit = "Hz", .fmin = 1, .fmax = 200,
       .fdef = 30, .prec = 2, .notation = 1, .repr = "Linear"),
    N_(N_ExposureTime, "ExposureTime", "Exposure Time", N_AcquisitionControl, T_FLOAT, A_RW, V_BEG,
       "Exposure time.", .fl = F_STREAM, .unit = "us", .fmin = 10, .fmax = 1000000, .finc = 1, .fdef = 10000,
       .prec = 0, .notation = 1, .repr = "Logarithmic"),
    CAT_(N_AnalogControl, "AnalogControl", "Analog Control", "Gain."),
    N_(N_GainSelector, "GainSelector", "Gain Selector", N_AnalogControl, T_ENUM, A_RW, V_BEG,
       "Selects which gain GainRaw controls.", .fl = F_STREAM | F_SEL, NE(E_GAIN)),
    N_(N_GainRaw, "GainRaw", "Gain (Raw)", N_AnalogControl, T_INT, A_RW, V_BEG,
       "Raw gain of the selected gain.", .fl = F_STREAM | F_DEPR, .imax = 100, .repr = "Linear"),
    CAT_(N_LUTControl, "LUTControl", "LUT Control", "Look-up table."),
    N_(N_LUTValueAll, "LUTValueAll", "LUT Value All", N_LUTControl, T_REG, A_RW, V_GURU,
       "The whole 16-entry look-up table as one register.", .fl = F_CUST, .addr = 0x10100, .len = 16),
    CAT_(N_EventControl, "EventControl", "Event Control", "Events."),
    N_(N_TestEventGenerate, "TestEventGenerate", "Test Event Generate", N_EventControl, T_CMD, A_RW, V_EXP,
       "Makes the device send a test event (event ID 0x9001)."),
    N_(N_EventTestTimestamp, "EventTestTimestamp", "Event Test Timestamp", N_EventControl, T_INT, A_RO, V_EXP,
       "Timestamp of the last test event.", .fl = F_NOCACHE, .repr = "PureNumber", .evid = TEST_EVENT_STR),
    N_(N_EventTestData, "EventTestData", "Event Test Data", N_EventControl, T_INT, A_RO, V_EXP,
       "Data of the last test event (number of test events).", .fl = F_NOCACHE | F_CUST, .imax = 0xFFFFFFFF,
       .repr = "HexNumber", .evid = TEST_EVENT_STR),
    CAT_(N_ActionControl, "ActionControl", "Action Control", "Action commands."),
    N_(N_ActionDeviceKey, "ActionDeviceKey", "Action Device Key", N_ActionControl, T_INT, A_RW, V_EXP,
       "Device key an action command must carry.", .imax = 0xFFFFFFFF, .repr = "HexNumber"),
    N_(N_ActionGroupKey, "ActionGroupKey", "Action Group Key", N_ActionControl, T_INT, A_RW, V_EXP,
       "Group key an action command must carry.", .imax = 0xFFFFFFFF, .repr = "HexNumber"),
    N_(N_ActionGroupMask, "ActionGroupMask", "Action Group Mask", N_ActionControl, T_INT, A_RW, V_EXP,
       "Group mask that must share a bit with the command's mask.", .imax = 0xFFFFFFFF, .repr = "HexNumber"),
    CAT_(N_TransportLayerControl, "TransportLayerControl", "Transport Layer Control", "Transport layer."),
    N_(N_PayloadSize, "PayloadSize", "Payload Size", N_TransportLayerControl, T_INT, A_RO, V_EXP,
       "Bytes of one frame (Width * Height * bytes per pixel).", .imax = 0x7FFFFFFF, .repr = "PureNumber"),
    N_(N_GevSCPSPacketSize, "GevSCPSPacketSize", "Packet Size", N_TransportLayerControl, T_INT, A_RW, V_EXP,
       "Size of the stream packets.", .fl = F_STREAM, .unit = "B", .imin = 576, .imax = 9000, .iinc = 4,
       .idef = 1500, .repr = "Linear"),
    N_(N_GevTimestampTickFrequency, "GevTimestampTickFrequency", "Timestamp Tick Frequency",
       N_TransportLayerControl, T_INT, A_RO, V_EXP, "Timestamp ticks per second.", .unit = "Hz",
       .repr = "PureNumber"),
    N_(N_GevTimestampControlLatch, "GevTimestampControlLatch", "Timestamp Latch", N_TransportLayerControl,
       T_CMD, A_RW, V_EXP, "Latches the current timestamp into GevTimestampValue."),
    N_(N_GevTimestampValue, "GevTimestampValue", "Timestamp Value", N_TransportLayerControl, T_INT, A_RO, V_EXP,
       "Latched timestamp.", .fl = F_NOCACHE, .repr = "PureNumber"),
};

/* ---------------------------------------------------------------- objects */
typedef int (*nodecb)(void *);
struct cam; struct dstream; struct cond;

typedef struct dev {
    struct dev *next;
    char model[32], vendor[32], serial[16], mac[18], ip[16], user[17];
    uint8_t macb[6];
    uint32_t ipv;
    int sw, sh, dclass, bayer;               /* bayer: 0 mono, 1..4 = GR, RG, GB, BG */
    int64_t fmt0;
    uint64_t freq, latched;
    struct timespec t0;
    int64_t iv[N_COUNT], gain[2];
    double fv[N_COUNT];
    int acq, ctl_open;
    uint16_t evblock;
    uint32_t evcount;
    uint8_t ram[0x1000];
} dev;

typedef struct { char id[200], ifid[80]; dev *d; } fcam;
typedef struct factory { struct factory *next; fcam cam[MAXCAMS]; int n, ndisc, forceip; uint16_t ackid; } factory;

typedef struct nh { struct cam *cam; int id, entry; nodecb cb; int imp_acc, imp_vis; } nh;
typedef struct cam { struct cam *next; factory *f; dev *d; int ro; struct dstream *ds; nh h[NH_COUNT]; } cam;

typedef struct buf {
    struct buf *next, *nq;
    uint8_t *base; uint32_t size; void *priv;
    int st, newdata;
    uint64_t ts, number;
    uint32_t fmt, w, h, ox, oy, missing, block;
} buf;

typedef struct dstream {
    struct dstream *next; cam *c;
    buf *all, *inh, *intl, *outh, *outt;
    uint32_t nall, nin, nout, block, mcip, param[8];
    pthread_t th; int live, stop, grabbing;
    uint64_t want, got, delivered, lost, corrupt, number;
    pthread_cond_t cv;
} dstream;

typedef struct rec { struct rec *next; uint32_t len; uint8_t d[REC_SIZE]; } rec;
typedef struct event { struct event *next; int type; cam *c; dstream *s; struct cond *cond; rec *h, *t; uint32_t n; } event;
typedef struct cond { struct cond *next; pthread_cond_t cv; int sig, exitf, dead, waiters; } cond;

static pthread_mutex_t g_mx = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t g_ctl = PTHREAD_MUTEX_INITIALIZER;
static dev *g_devs; static factory *g_facts; static cam *g_cams;
static dstream *g_dss; static event *g_evs; static cond *g_conds;

#define FINDER(fn, T, head) \
    static T *fn(const void *p) { for (T *x = head; x && p; x = x->next) if ((const void *)x == p) return x; return NULL; }
FINDER(find_fact, factory, g_facts)
FINDER(find_cam, cam, g_cams)
FINDER(find_ds, dstream, g_dss)
FINDER(find_ev, event, g_evs)
FINDER(find_cond, cond, g_conds)
#define UNLINK(T, head, obj) do { T **pp_ = &(head); while (*pp_ && *pp_ != (obj)) pp_ = &(*pp_)->next; \
                                  if (*pp_) *pp_ = (obj)->next; } while (0)

static nh *find_nh(const void *p)
{
    for (cam *c = g_cams; c && p; c = c->next)
        if ((const char *)p >= (const char *)c->h && (const char *)p < (const char *)(c->h + NH_COUNT) &&
            ((const char *)p - (const char *)c->h) % sizeof(nh) == 0)
            return (nh *)p;
    return NULL;
}

/* Node callbacks are collected under the lock and run by unlock(), after the lock is released. */
typedef struct { nodecb fn; void *h; } cbcall;
static __thread cbcall t_cb[64];
static __thread int t_ncb;
static __thread char t_edesc[1024], t_enode[128];

static void lock(void) { pthread_mutex_lock(&g_mx); }
static void ctl_lock(void) { pthread_mutex_lock(&g_ctl); pthread_mutex_lock(&g_mx); }
static void unlock(void)
{
    cbcall run[64];
    int n = t_ncb;
    memcpy(run, t_cb, n * sizeof *run);
    t_ncb = 0;
    pthread_mutex_unlock(&g_mx);
    for (int i = 0; i < n; i++) run[i].fn(run[i].h);
}
static int ctl_unlock(int r) { unlock(); pthread_mutex_unlock(&g_ctl); return r; }
#define RET(x) do { int r_ = (x); unlock(); return r_; } while (0)
#define NEED(p) do { if (!(p)) RET(E_PARAM); } while (0)
#define GET(T, var, finder, h) T *var; lock(); if (!(var = finder(h))) RET(E_HANDLE)
#define FACT GET(factory, f, find_fact, fh)
#define CAM GET(cam, c, find_cam, ch)
#define DS GET(dstream, s, find_ds, dsh)
#define EVT GET(event, e, find_ev, ev)
#define COND GET(cond, c, find_cond, ch)

static void queue_cb(dev *d, int id)
{
    for (cam *c = g_cams; c; c = c->next)
        if (c->d == d && c->h[id].cb && t_ncb < 64) t_cb[t_ncb++] = (cbcall){c->h[id].cb, &c->h[id]};
}

static int gerr(int code, const char *node, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(t_edesc, sizeof t_edesc, fmt, ap);
    va_end(ap);
    snprintf(t_enode, sizeof t_enode, "%s", node ? node : "");
    return code;
}

/* StringBuilder convention: copy with NUL, *size = length used incl. NUL; too small -> error. */
static int put_str(char *b, uint32_t *size, const char *s)
{
    if (!size) return E_PARAM;
    uint32_t need = (uint32_t)strlen(s) + 1;
    if (b && *size < need) {
        if (*size) { memcpy(b, s, *size - 1); b[*size - 1] = 0; }
        *size = need;
        return E_BUFSIZE;
    }
    if (b) memcpy(b, s, need);
    *size = need;
    return OK;
}

static uint64_t ticks(dev *d)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    int64_t s = t.tv_sec - d->t0.tv_sec;
    long ns = t.tv_nsec - d->t0.tv_nsec;
    if (ns < 0) { s--; ns += 1000000000L; }
    return (uint64_t)s * d->freq + (uint64_t)ns * d->freq / 1000000000u;
}

static void init_cv(pthread_cond_t *cv)
{
    pthread_condattr_t a;
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(cv, &a);
    pthread_condattr_destroy(&a);
}

/* ---------------------------------------------------------------- device state */
static int pix_index(int64_t v)
{
    for (int i = 0; i < (int)(sizeof E_PIX / sizeof E_PIX[0]); i++) if (E_PIX[i].val == v) return i;
    return -1;
}
static int pix_depth(int i) { static const int dd[4] = {8, 10, 12, 16}; return dd[i < 4 ? i : (i - 4) / 4]; }
static int64_t payload(dev *d)
{
    int i = pix_index(d->iv[N_PixelFormat]);
    return d->iv[N_Width] * d->iv[N_Height] * (i >= 0 && pix_depth(i) > 8 ? 2 : 1);
}
static int entry_avail(dev *d, int id, int e)
{
    if (id != N_PixelFormat) return 1;
    return d->bayer ? e >= 4 && (e - 4) % 4 == d->bayer - 1 : e < 4;
}
static int entry_base(int id)
{
    int b = 0;
    for (int i = 0; i < id; i++) b += D[i].nents;
    return b;
}

static int64_t iget(dev *d, int id)
{
    switch (id) {
    case N_SensorWidth: return d->sw;
    case N_SensorHeight: return d->sh;
    case N_GainRaw: return d->gain[d->iv[N_GainSelector] & 1];
    case N_PayloadSize: return payload(d);
    case N_GevTimestampTickFrequency: return (int64_t)d->freq;
    case N_GevTimestampValue: return (int64_t)d->latched;
    default: return d->iv[id];
    }
}
static void limits(dev *d, int id, int64_t *mn, int64_t *mx, int64_t *inc)
{
    *mn = D[id].imin; *mx = D[id].imax ? D[id].imax : INT64_MAX; *inc = D[id].iinc ? D[id].iinc : 1;
    switch (id) {
    case N_Width: *mx = d->sw - d->iv[N_OffsetX]; break;
    case N_Height: *mx = d->sh - d->iv[N_OffsetY]; break;
    case N_OffsetX: *mx = d->sw - d->iv[N_Width]; break;
    case N_OffsetY: *mx = d->sh - d->iv[N_Height]; break;
    }
}
static void istore(dev *d, int id, int64_t v)
{
    int64_t *p = id == N_GainRaw ? &d->gain[d->iv[N_GainSelector] & 1] : &d->iv[id];
    if (*p == v) return;
    *p = v;
    queue_cb(d, id);
    if (id == N_Width || id == N_Height || id == N_PixelFormat) queue_cb(d, N_PayloadSize);
    if (id == N_GainSelector) queue_cb(d, N_GainRaw);
}
static const char *str_of(dev *d, int id)
{
    switch (id) {
    case N_DeviceVendorName: return d->vendor;
    case N_DeviceModelName: return d->model;
    case N_DeviceVersion: return "1.0.0 (stand-in)";
    case N_DeviceID: return d->serial;
    default: return d->user;
    }
}

static void push_rec(event *e, const void *p, uint32_t len)
{
    if (e->n >= 1024) return;
    rec *r = calloc(1, sizeof *r);
    if (!r) return;
    r->len = len;
    memcpy(r->d, p, len);
    if (e->t) e->t->next = r; else e->h = r;
    e->t = r;
    e->n++;
}
static void flush_recs(event *e)
{
    while (e->h) { rec *r = e->h; e->h = r->next; free(r); }
    e->t = NULL;
    e->n = 0;
}
static void notify(cond *c) { if (c) pthread_cond_broadcast(&c->cv); }
static void cam_event(dev *d, int type, const void *p, uint32_t len)
{
    for (event *e = g_evs; e; e = e->next)
        if (e->c && e->c->d == d && e->type == type) { push_rec(e, p, len); notify(e->cond); }
}
static void conn_event(dev *d, int32_t status) { cam_event(d, EV_CONNECTION, &status, 4); }

static void test_event(dev *d)
{
    uint8_t r[REC_SIZE] = {0};
    uint16_t id = TEST_EVENT_ID, ch = 0, len = 4, blk = ++d->evblock ? d->evblock : ++d->evblock;
    uint64_t ts = ticks(d);
    uint32_t cnt = htonl(++d->evcount);
    memcpy(r, &id, 2); memcpy(r + 2, &ch, 2); memcpy(r + 4, &blk, 2);
    memcpy(r + 6, &ts, 8); memcpy(r + 14, &len, 2); memcpy(r + 16, &cnt, 4);
    cam_event(d, EV_GEV, r, REC_SIZE);
    d->iv[N_EventTestTimestamp] = (int64_t)ts;
    d->iv[N_EventTestData] = d->evcount;
    for (int i = 0; i < N_COUNT; i++)
        if (D[i].evid && !strcmp(D[i].evid, TEST_EVENT_STR)) queue_cb(d, i);
}

/* Bootstrap register image (big-endian). */
static void put32(uint8_t *p, uint32_t v) { v = htonl(v); memcpy(p, &v, 4); }
static void boot_image(dev *d, uint8_t *m)
{
    memset(m, 0, 0xA00);
    put32(m + 0x00, 0x00010002);
    put32(m + 0x04, 0x80000000u | (uint32_t)d->dclass << 28 | (uint32_t)d->dclass << 1);
    put32(m + 0x08, d->macb[0] << 8 | d->macb[1]);
    put32(m + 0x0C, (uint32_t)d->macb[2] << 24 | d->macb[3] << 16 | d->macb[4] << 8 | d->macb[5]);
    put32(m + 0x24, d->ipv);
    put32(m + 0x34, 0xFFFFFF00);
    strncpy((char *)m + 0x48, d->vendor, 32);
    strncpy((char *)m + 0x68, d->model, 32);
    strncpy((char *)m + 0x88, str_of(d, N_DeviceVersion), 32);
    strncpy((char *)m + 0xA8, "Simulated camera, not a device", 48);
    strncpy((char *)m + 0xD8, d->serial, 16);
    memcpy(m + 0xE8, d->user, 16);
    put32(m + 0x938, 3000);
    put32(m + 0x93C, (uint32_t)(d->freq >> 32)); put32(m + 0x940, (uint32_t)d->freq);
    put32(m + 0x948, (uint32_t)(d->latched >> 32)); put32(m + 0x94C, (uint32_t)d->latched);
}

static int reg_io(cam *c, int64_t a, uint8_t *p, uint32_t n, int wr)
{
    dev *d = c->d;
    if (!n) return OK;
    if (a < 0) return E_ADDRESS;
    if (wr && c->ro) return E_ACCESS;
    if (a >= 0x10000 && a + n <= 0x11000) {
        if (wr) {
            memcpy(d->ram + (a - 0x10000), p, n);
            if (a < 0x10110 && a + n > 0x10100) queue_cb(d, N_LUTValueAll);
        } else memcpy(p, d->ram + (a - 0x10000), n);
        return OK;
    }
    if (a + n > 0xA00) return E_ADDRESS;
    uint8_t m[0xA00];
    boot_image(d, m);
    if (!wr) { memcpy(p, m + a, n); return OK; }
    if (a >= 0xE8 && a + n <= 0xF8) {
        memcpy(m + a, p, n);
        memcpy(d->user, m + 0xE8, 16);
        d->user[16] = 0;
        queue_cb(d, N_DeviceUserID);
        return OK;
    }
    if (a == 0x944 && n == 4) {
        uint32_t v;
        memcpy(&v, p, 4);
        v = ntohl(v);
        if (v & 1) clock_gettime(CLOCK_MONOTONIC, &d->t0);
        if (v & 2) { d->latched = ticks(d); queue_cb(d, N_GevTimestampValue); }
        return OK;
    }
    return E_ACCESS;
}

/* ---------------------------------------------------------------- camera list */
static char *trim(char *s)
{
    while (*s == ' ' || *s == '\r') s++;
    char *e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\r')) *--e = 0;
    return s;
}

static int copy_field(char *dst, size_t cap, const char *src)
{
    if (strlen(src) >= cap) return -1;
    strcpy(dst, src);
    return 0;
}

static const char *parse_line(factory *f, char *line)
{
    char *fl[12];
    int n = 0;
    for (char *p = line; n < 12;) {
        fl[n++] = p;
        p += strcspn(p, ";\t");
        if (!*p) break;
        *p++ = 0;
    }
    for (int i = 0; i < n; i++) fl[i] = trim(fl[i]);
    if (n < 11) return "needs at least 11 fields";
    if (f->n >= MAXCAMS) return "too many cameras";
    dev t;
    memset(&t, 0, sizeof t);
    if (copy_field(t.model, sizeof t.model, fl[0]) || copy_field(t.vendor, sizeof t.vendor, fl[1]) ||
        copy_field(t.serial, sizeof t.serial, fl[2]) || copy_field(t.user, sizeof t.user, fl[6]))
        return "model/manufacturer must be < 32, serial < 16, user name <= 16 characters";
    int k = 0;
    if (sscanf(fl[3], "%hhx%*1[-:]%hhx%*1[-:]%hhx%*1[-:]%hhx%*1[-:]%hhx%*1[-:]%hhx%n", &t.macb[0], &t.macb[1],
               &t.macb[2], &t.macb[3], &t.macb[4], &t.macb[5], &k) != 6 || fl[3][k])
        return "bad MAC address";
    snprintf(t.mac, sizeof t.mac, "%02X-%02X-%02X-%02X-%02X-%02X", t.macb[0], t.macb[1], t.macb[2],
             t.macb[3], t.macb[4], t.macb[5]);
    struct in_addr ia;
    if (inet_pton(AF_INET, fl[4], &ia) != 1) return "bad IP address";
    t.ipv = ntohl(ia.s_addr);
    inet_ntop(AF_INET, &ia, t.ip, sizeof t.ip);
    if ((strncmp(fl[5], "FD::", 4) && strncmp(fl[5], "SD::", 4)) || strlen(fl[5]) > 60)
        return "interface ID must start with FD:: or SD:: (at most 60 characters)";
    t.sw = atoi(fl[7]) / 4 * 4;
    t.sh = atoi(fl[8]) / 2 * 2;
    if (t.sw < 16 || t.sh < 16 || t.sw > 8192 || t.sh > 65536) return "width must be 16..8192, height 16..65536";
    int pi = -1;
    for (int i = 0; i < (int)(sizeof E_PIX / sizeof E_PIX[0]); i++)
        if (!strcasecmp(fl[9], E_PIX[i].name)) pi = i;
    if (pi < 0) return "unknown pixel format";
    t.fmt0 = E_PIX[pi].val;
    t.bayer = pi < 4 ? 0 : (pi - 4) % 4 + 1;
    char *end;
    t.dclass = (int)strtol(fl[10], &end, 10);
    if (*end || t.dclass < 0 || t.dclass > 3) return "device class must be 0..3";
    t.freq = 1000000000u;
    if (n > 11 && *fl[11]) {
        t.freq = strtoull(fl[11], &end, 10);
        if (*end || !t.freq || t.freq > 10000000000ull) return "bad tick frequency";
    }
    fcam *fc = &f->cam[f->n];
    snprintf(fc->ifid, sizeof fc->ifid, "%s", fl[5]);
    snprintf(fc->id, sizeof fc->id, "TL=>GevTL , INT=>%s , DEV=>::ID->%s::%s", fl[5], t.mac, t.ip);
    for (int i = 0; i < f->n; i++)
        if (!strcmp(f->cam[i].id, fc->id)) return "duplicate camera";
    dev *d;
    for (d = g_devs; d; d = d->next)
        if (!strcmp(d->mac, t.mac) && !strcmp(d->model, t.model) && !strcmp(d->vendor, t.vendor) &&
            !strcmp(d->serial, t.serial) && !strcmp(d->ip, t.ip) && d->sw == t.sw && d->sh == t.sh &&
            d->fmt0 == t.fmt0 && d->dclass == t.dclass && d->freq == t.freq)
            break;
    if (!d) {
        if (!(d = malloc(sizeof *d))) return "out of memory";
        *d = t;
        for (int i = 0; i < N_COUNT; i++) { d->iv[i] = D[i].idef; d->fv[i] = D[i].fdef; }
        d->iv[N_Width] = t.sw;
        d->iv[N_Height] = t.sh;
        d->iv[N_PixelFormat] = t.fmt0;
        for (int i = 0; i < 16; i++) d->ram[0x100 + i] = (uint8_t)(i * 16);
        clock_gettime(CLOCK_MONOTONIC, &d->t0);
        d->next = g_devs;
        g_devs = d;
    }
    fc->d = d;
    f->n++;
    return NULL;
}

static int load_cams(factory *f)
{
    const char *path = getenv("SYVIREL_STUB_CAMERAS");
    char *text;
    if (path && *path) {
        FILE *fp = fopen(path, "rb");
        if (!fp) return E_FILEIO;
        text = calloc(1, 1 << 20);
        size_t got = text ? fread(text, 1, (1 << 20) - 1, fp) : 0;
        (void)got;
        fclose(fp);
    } else {
        path = "default set";
        text = strdup(DEFAULT_CAMERAS);
    }
    if (!text) return E_ERROR;
    int no = 0;
    for (char *line = text, *nl; line; line = nl) {
        if ((nl = strchr(line, '\n'))) *nl++ = 0;
        no++;
        char *s = trim(line);
        if (!*s || *s == '#') continue;
        const char *why = parse_line(f, s);
        if (why) fprintf(stderr, "camera stand-in: %s line %d ignored: %s\n", path, no, why);
    }
    free(text);
    return OK;
}

/* ---------------------------------------------------------------- factory */
int J_Factory_Open(const char *registry, void **fh)
{
    (void)registry;
    if (!fh) return E_PARAM;
    *fh = NULL;
    factory *f = calloc(1, sizeof *f);
    if (!f) return E_ERROR;
    lock();
    int r = load_cams(f);
    if (r) { free(f); RET(r); }
    f->next = g_facts;
    g_facts = f;
    *fh = f;
    RET(OK);
}

int J_Factory_GetInfo(int32_t type, char *b, int32_t *size)
{
    static const char *info[4] = {"1.0.0-standin", __DATE__, __TIME__,
                                  "SyviRel stand-in (simulated cameras, not a driver)"};
    if (type < 0 || type > 3 || !size) return E_PARAM;
    uint32_t s = *size < 0 ? 0 : (uint32_t)*size;
    int r = put_str(b, &s, info[type]);
    *size = (int32_t)s;
    return r;
}

int J_Factory_UpdateCameraList(void *fh, int32_t *changed)
{
    FACT;
    int was = f->ndisc;
    f->ndisc = f->n;
    if (changed) *changed = was != f->ndisc;
    RET(OK);
}

int J_Factory_GetNumOfCameras(void *fh, uint32_t *n) { FACT; NEED(n); *n = (uint32_t)f->ndisc; RET(OK); }

int J_Factory_GetCameraIDByIndex(void *fh, int32_t i, char *b, uint32_t *size)
{
    FACT;
    NEED(b && size);
    if (i < 0 || i >= f->ndisc) RET(E_PARAM);
    RET(put_str(b, size, f->cam[i].id));
}

static fcam *find_fcam(factory *f, const char *id)
{
    for (int i = 0; id && i < f->ndisc; i++)
        if (!strcmp(f->cam[i].id, id)) return &f->cam[i];
    return NULL;
}

int J_Factory_GetCameraInfo(void *fh, const char *id, int32_t type, char *b, uint32_t *size)
{
    FACT;
    fcam *fc = find_fcam(f, id);
    if (!fc) RET(E_ID);
    dev *d = fc->d;
    const char *s;
    switch (type) {
    case 0: s = d->vendor; break;
    case 1: s = d->model; break;
    case 2: s = d->ip; break;
    case 3: s = d->mac; break;
    case 4: s = d->serial; break;
    case 5: s = d->user; break;
    case 100: s = fc->ifid; break;
    default: RET(E_PARAM);
    }
    RET(put_str(b, size, s));
}

int J_Factory_EnableForceIp(void *fh, uint32_t on) { FACT; f->forceip = on != 0; RET(OK); }

int J_Factory_GetGenICamErrorInfo(void *info)
{
    if (!info) return E_PARAM;
    memcpy(info, t_edesc, 1024);
    memcpy((char *)info + 1024, t_enode, 128);
    return OK;
}

/* Acks (12 bytes, packed): Status 0, Type 0x0101, Length 0, ID, IP as a number (host order). */
int J_Factory_SendActionCommand(void *fh, uint32_t dkey, uint32_t gkey, uint32_t gmask, void *acks, uint32_t *num)
{
    FACT;
    NEED(num);
    uint32_t cap = acks ? *num : 0, cnt = 0;
    if (!++f->ackid) f->ackid = 1;
    for (int i = 0; i < f->n; i++) {
        dev *d = f->cam[i].d;
        int seen = 0;
        for (int j = 0; j < i; j++) seen |= f->cam[j].d == d;
        if (seen || d->iv[N_ActionDeviceKey] != dkey || d->iv[N_ActionGroupKey] != gkey ||
            !(d->iv[N_ActionGroupMask] & gmask))
            continue;
        if (acks && cnt < cap) {
            uint8_t *a = (uint8_t *)acks + 12 * cnt;
            uint16_t st = 0, ty = 0x0101, ln = 0, id = f->ackid;
            memcpy(a, &st, 2); memcpy(a + 2, &ty, 2); memcpy(a + 4, &ln, 2); memcpy(a + 6, &id, 2);
            memcpy(a + 8, &d->ipv, 4);
        }
        cnt++;
    }
    *num = acks ? (cnt < cap ? cnt : cap) : cnt;
    RET(OK);
}

/* ---------------------------------------------------------------- data stream internals */
static void q_push(buf **h, buf **t, uint32_t *n, buf *b)
{
    b->nq = NULL;
    if (*t) (*t)->nq = b; else *h = b;
    *t = b;
    (*n)++;
}
static buf *q_pop(buf **h, buf **t, uint32_t *n)
{
    buf *b = *h;
    if (b) { *h = b->nq; if (!*h) *t = NULL; (*n)--; b->nq = NULL; }
    return b;
}
static void q_del(buf **h, buf **t, uint32_t *n, buf *b)
{
    for (buf *x = *h, *p = NULL; x; p = x, x = x->nq)
        if (x == b) {
            if (p) p->nq = x->nq; else *h = x->nq;
            if (*t == x) *t = p;
            (*n)--;
            x->nq = NULL;
            return;
        }
}
#define INQ(s) &(s)->inh, &(s)->intl, &(s)->nin
#define OUTQ(s) &(s)->outh, &(s)->outt, &(s)->nout

static void notify_ds(dstream *s)
{
    for (event *e = g_evs; e; e = e->next) if (e->s == s) notify(e->cond);
}

typedef struct { uint32_t w, h, ox, oy, sw, n; int rev, pat, depth; } fparams;

/* Fills one frame; returns the number of bytes that did not fit. */
static uint32_t fill(uint8_t *dst, uint32_t cap, const fparams *p)
{
    static const char *lay[4] = {"GRBG", "RGGB", "GBRG", "BGGR"};
    static const uint8_t bars[8] = {7, 6, 3, 2, 5, 4, 1, 0}; /* R=4 G=2 B=1 */
    uint32_t bpp = p->depth > 8 ? 2 : 1, line = p->w * bpp, done = 0;
    for (uint32_t y = 0; y < p->h && done + line <= cap; y++, done += line) {
        uint8_t *row = dst + done;
        for (uint32_t x = 0; x < p->w; x++) {
            uint32_t sx = p->ox + (p->rev ? p->w - 1 - x : x), sy = p->oy + y, v;
            if (p->pat < 0) v = (sx + sy + 4 * p->n) & 0xFF;
            else {
                uint32_t bar = (sx + 4 * p->n) % p->sw * 8 / p->sw;
                char ch = lay[p->pat][(y & 1) * 2 + (x & 1)];
                v = bars[bar] & (ch == 'R' ? 4 : ch == 'G' ? 2 : 1) ? 200 : 16;
            }
            v = p->depth == 16 ? v * 257 : v << (p->depth - 8);
            if (bpp == 1) row[x] = (uint8_t)v;
            else { row[2 * x] = (uint8_t)v; row[2 * x + 1] = (uint8_t)(v >> 8); }
        }
    }
    return p->w * p->h * bpp - done;
}

static void ts_add(struct timespec *t, double sec)
{
    long long ns = (long long)(sec * 1e9);
    t->tv_sec += ns / 1000000000LL;
    t->tv_nsec += ns % 1000000000LL;
    if (t->tv_nsec >= 1000000000L) { t->tv_sec++; t->tv_nsec -= 1000000000L; }
}
static int ts_before(const struct timespec *a, const struct timespec *b)
{
    return a->tv_sec < b->tv_sec || (a->tv_sec == b->tv_sec && a->tv_nsec < b->tv_nsec);
}

static void *producer(void *arg)
{
    dstream *s = arg;
    struct timespec next, now;
    pthread_mutex_lock(&g_mx);
    clock_gettime(CLOCK_MONOTONIC, &next);
    while (!s->stop) {
        clock_gettime(CLOCK_MONOTONIC, &now);
        if (ts_before(&now, &next)) { pthread_cond_timedwait(&s->cv, &g_mx, &next); continue; }
        dev *d = s->c->d;
        double period = 1.0 / d->fv[N_AcquisitionFrameRate];
        ts_add(&next, period);
        if (ts_before(&next, &now)) { next = now; ts_add(&next, period); }
        s->block++;
        buf *b = q_pop(INQ(s));
        if (!b) { s->lost++; continue; }
        int pi = pix_index(d->iv[N_PixelFormat]);
        fparams p = {(uint32_t)d->iv[N_Width], (uint32_t)d->iv[N_Height], (uint32_t)d->iv[N_OffsetX],
                     (uint32_t)d->iv[N_OffsetY], (uint32_t)d->sw, s->block, (int)d->iv[N_ReverseX],
                     pi < 4 ? -1 : (pi - 4) % 4, pix_depth(pi)};
        uint32_t pk = (uint32_t)d->iv[N_GevSCPSPacketSize] - 36;
        uint64_t ts = ticks(d);
        b->st = B_FILL;
        pthread_mutex_unlock(&g_mx);
        uint32_t miss = fill(b->base, b->size, &p);
        pthread_mutex_lock(&g_mx);
        pthread_cond_broadcast(&s->cv);
        if (s->stop) { /* killed: the frame is discarded, the buffer goes back first in line */
            b->st = B_IN; b->nq = s->inh; s->inh = b; if (!s->intl) s->intl = b; s->nin++;
            break;
        }
        b->ts = ts; b->w = p.w; b->h = p.h; b->ox = p.ox; b->oy = p.oy;
        b->fmt = (uint32_t)E_PIX[pi].val; b->block = s->block; b->newdata = 1;
        b->missing = (miss + pk - 1) / pk;
        if (miss && !s->param[3]) { b->st = B_IN; q_push(INQ(s), b); s->lost++; continue; }
        b->number = ++s->number;
        b->st = B_OUT;
        q_push(OUTQ(s), b);
        s->delivered++;
        s->got++;
        if (miss) s->corrupt++;
        notify_ds(s);
        if (s->want && s->got >= s->want) break;
    }
    s->grabbing = 0;
    pthread_mutex_unlock(&g_mx);
    return NULL;
}

/* Called with g_ctl and g_mx held; g_mx is released while joining. */
static void ds_stop(dstream *s)
{
    if (s->live) {
        s->stop = 1;
        pthread_cond_broadcast(&s->cv);
        pthread_mutex_unlock(&g_mx);
        pthread_join(s->th, NULL);
        pthread_mutex_lock(&g_mx);
        s->live = 0;
    }
    s->grabbing = 0;
    s->stop = 0;
}
static void ds_free(dstream *s)
{
    ds_stop(s);
    while (s->all) { buf *b = s->all; s->all = b->next; free(b); }
    for (event *e = g_evs; e; e = e->next) if (e->s == s) { e->s = NULL; e->cond = NULL; }
    if (s->c->ds == s) s->c->ds = NULL;
    UNLINK(dstream, g_dss, s);
    pthread_cond_destroy(&s->cv);
    free(s);
}
static void cam_free(cam *c)
{
    if (c->ds) ds_free(c->ds);
    for (event *e = g_evs; e; e = e->next) if (e->c == c) { e->c = NULL; e->cond = NULL; flush_recs(e); }
    if (!c->ro) { c->d->ctl_open = 0; c->d->acq = 0; }
    UNLINK(cam, g_cams, c);
    free(c);
}

int J_Factory_Close(void *fh)
{
    ctl_lock();
    factory *f = find_fact(fh);
    int r = f ? OK : E_HANDLE;
    if (f) {
        for (cam *c = g_cams; c;)
            if (c->f == f) { cam_free(c); c = g_cams; } else c = c->next;
        UNLINK(factory, g_facts, f);
        free(f);
    }
    return ctl_unlock(r);
}

/* ---------------------------------------------------------------- camera */
static int cam_open(void *fh, const char *id, void **ch, int ro)
{
    if (!ch) return E_PARAM;
    *ch = NULL;
    FACT;
    fcam *fc = find_fcam(f, id);
    if (!fc) RET(E_ID);
    if (!ro && fc->d->ctl_open) RET(E_ACCESS);
    cam *c = calloc(1, sizeof *c);
    if (!c) RET(E_ERROR);
    c->f = f; c->d = fc->d; c->ro = ro;
    for (int i = 0; i < N_COUNT; i++) {
        c->h[i] = (nh){c, i, -1, NULL, A_UNDEF, V_UNDEF};
        for (int e = 0, b = N_COUNT + entry_base(i); e < D[i].nents; e++)
            c->h[b + e] = (nh){c, i, e, NULL, A_UNDEF, V_UNDEF};
    }
    if (!ro) c->d->ctl_open = 1;
    c->next = g_cams;
    g_cams = c;
    *ch = c;
    RET(OK);
}

int J_Camera_Open(void *fh, const char *id, void **ch) { return cam_open(fh, id, ch, 0); }

/* EDeviceAccessFlags: ReadOnly 1, Control 2, Exclusive 4; only ReadOnly alone opens read-only. */
int J_Camera_OpenMc(void *fh, const char *id, void **ch, int32_t flags, uint32_t mcip)
{
    (void)mcip;
    return cam_open(fh, id, ch, (flags & 1) && !(flags & 6));
}

int J_Camera_Close(void *ch)
{
    ctl_lock();
    cam *c = find_cam(ch);
    if (c) cam_free(c);
    return ctl_unlock(c ? OK : E_HANDLE);
}

static uint64_t fnv(const char *s, uint64_t h)
{
    for (h ^= 1469598103934665603ull; *s; s++) h = (h ^ (uint8_t)*s) * 1099511628211ull;
    return h;
}

int J_Camera_GetConfigInfo(void *ch, int32_t type, char *b, uint32_t *size)
{
    CAM;
    char g[64];
    const char *s;
    uint64_t h = fnv(c->d->model, type == 8 ? 8 : 0);
    snprintf(g, sizeof g, "%08X-%04X-%04X-%04X-%012llX", (unsigned)(h >> 32), (unsigned)(h >> 16) & 0xFFFF,
             (unsigned)h & 0xFFFF, (unsigned)(h >> 48), (unsigned long long)(h * 31) & 0xFFFFFFFFFFFFull);
    switch (type) {
    case 0: s = c->d->model; break;
    case 1: s = c->d->vendor; break;
    case 2: s = "Simulated GigE Vision camera (stand-in, no hardware)"; break;
    case 3: s = "GEV"; break;
    case 4: s = "3.1.0"; break;
    case 5: s = "1.1.0"; break;
    case 6: s = "1.0.0"; break;
    case 7: case 8: s = g; break;
    default: RET(E_PARAM);
    }
    RET(put_str(b, size, s));
}

int J_Camera_GetNumOfDataStreams(void *ch, uint32_t *n) { CAM; NEED(n); *n = 1; RET(OK); }

int J_Camera_ReadData(void *ch, int64_t addr, void *data, uint32_t *size)
{ CAM; NEED(data && size); RET(reg_io(c, addr, data, *size, 0)); }
int J_Camera_WriteData(void *ch, int64_t addr, const void *data, uint32_t *size)
{ CAM; NEED(data && size); RET(reg_io(c, addr, (uint8_t *)data, *size, 1)); }

int J_Camera_GetNumOfNodes(void *ch, uint32_t *n) { CAM; NEED(n); *n = N_COUNT; RET(OK); }

int J_Camera_GetNodeByIndex(void *ch, uint32_t i, void **h)
{ CAM; NEED(h); *h = i < N_COUNT ? &c->h[i] : NULL; RET(*h ? OK : E_PARAM); }

static nh *node_by_name(cam *c, const char *s)
{
    if (!s) return NULL;
    if (!strncmp(s, "Std::", 5)) s += 5;
    else if (!strncmp(s, "Cust::", 6)) s += 6;
    for (int i = 0; i < N_COUNT; i++) {
        if (!strcmp(s, D[i].name)) return &c->h[i];
        size_t l = strlen(D[i].name);
        if (D[i].nents && !strncmp(s, "EnumEntry_", 10) && !strncmp(s + 10, D[i].name, l) && s[10 + l] == '_')
            for (int e = 0; e < D[i].nents; e++)
                if (!strcmp(s + 11 + l, D[i].ents[e].name)) return &c->h[N_COUNT + entry_base(i) + e];
    }
    return NULL;
}

int J_Camera_GetNodeByName(void *ch, const char *name, void **h)
{ CAM; NEED(h); *h = node_by_name(c, name); RET(*h ? OK : E_PARAM); }

static int child(cam *c, const char *parent, uint32_t idx, uint32_t *count, void **h)
{
    nh *p = node_by_name(c, parent);
    if (!p || p->entry >= 0 || D[p->id].type != T_CAT) return E_PARAM;
    uint32_t k = 0;
    for (int i = 0; i < N_COUNT; i++)
        if (i != p->id && D[i].parent == p->id) {
            if (h && k == idx) { *h = &c->h[i]; return OK; }
            k++;
        }
    if (count) *count = k;
    return h ? E_PARAM : OK;
}

int J_Camera_GetNumOfSubFeatures(void *ch, const char *parent, uint32_t *n)
{ CAM; NEED(n); *n = 0; RET(child(c, parent, 0, n, NULL)); }
int J_Camera_GetSubFeatureByIndex(void *ch, const char *parent, uint32_t i, void **h)
{ CAM; NEED(h); *h = NULL; RET(child(c, parent, i, NULL, h)); }

int J_Camera_InvalidateNodes(void *ch) { CAM; RET(OK); }

static int create_ds(void *ch, uint32_t chan, void **out, uint32_t mcip)
{
    CAM;
    NEED(out);
    *out = NULL;
    if (chan != 0) RET(E_PARAM);
    if (c->ds) RET(E_ERROR);
    dstream *s = calloc(1, sizeof *s);
    if (!s) RET(E_ERROR);
    s->c = c;
    s->mcip = mcip;
    s->param[1] = s->param[3] = 1; /* CanResend, PassCorruptFrames */
    init_cv(&s->cv);
    s->next = g_dss;
    g_dss = s;
    c->ds = s;
    *out = s;
    RET(OK);
}
int J_Camera_CreateDataStream(void *ch, uint32_t chan, void **ds) { return create_ds(ch, chan, ds, 0); }
int J_Camera_CreateDataStreamMc(void *ch, uint32_t chan, void **ds, uint32_t mcip) { return create_ds(ch, chan, ds, mcip); }

/* ---------------------------------------------------------------- events */
static int reg_event(cam *c, dstream *s, int type, void *condh, void **out)
{
    if (!out) return E_PARAM;
    *out = NULL;
    cond *k = NULL;
    if (condh && !(k = find_cond(condh))) return E_HANDLE;
    for (event *e = g_evs; e; e = e->next)
        if (e->type == type && ((c && e->c == c) || (s && e->s == s))) return E_ERROR;
    event *e = calloc(1, sizeof *e);
    if (!e) return E_ERROR;
    e->type = type; e->c = c; e->s = s; e->cond = k;
    e->next = g_evs;
    g_evs = e;
    *out = e;
    if (s && s->nout) notify(k);
    return OK;
}
static int unreg_event(cam *c, dstream *s, int type)
{
    for (event *e = g_evs; e; e = e->next)
        if (e->type == type && ((c && e->c == c) || (s && e->s == s))) {
            e->c = NULL; e->s = NULL; e->cond = NULL;
            flush_recs(e);
            return OK;
        }
    return E_PARAM;
}

/* GEV_EVENT_CMD and CONNECTION fire; GEV_EVENTDATA_CMD and ERROR can be registered but never fire. */
int J_Camera_RegisterEvent(void *ch, int32_t type, void *condh, void **ev)
{ CAM; RET(type >= 1 && type <= 4 ? reg_event(c, NULL, type, condh, ev) : E_PARAM); }
int J_Camera_UnRegisterEvent(void *ch, int32_t type) { CAM; RET(unreg_event(c, NULL, type)); }

int J_DataStream_RegisterEvent(void *dsh, int32_t type, void *condh, void **ev)
{ DS; RET(type == EV_NEW_BUFFER ? reg_event(NULL, s, type, condh, ev) : E_PARAM); }
int J_DataStream_UnRegisterEvent(void *dsh, int32_t type) { DS; RET(unreg_event(NULL, s, type)); }

static uint32_t pending(event *e) { return e->type == EV_NEW_BUFFER ? (e->s ? e->s->nout : 0) : e->n; }

int J_Event_GetData(void *ev, void *data, uint32_t *size)
{
    EVT;
    NEED(data && size);
    memset(data, 0, *size < REC_SIZE ? *size : REC_SIZE); /* the rest of the record reads as zeros */
    if (e->type == EV_NEW_BUFFER) {
        if (!pending(e)) RET(E_NODATA);
        if (*size < sizeof(void *)) { *size = sizeof(void *); RET(E_BUFSIZE); }
        buf *b = q_pop(OUTQ(e->s));
        b->st = B_APP;
        memcpy(data, &b, sizeof b);
        *size = sizeof b;
        RET(OK);
    }
    rec *r = e->h;
    if (!r) RET(E_NODATA);
    if (*size < r->len) { *size = r->len; RET(E_BUFSIZE); }
    if (!(e->h = r->next)) e->t = NULL;
    e->n--;
    memcpy(data, r->d, r->len);
    *size = r->len;
    free(r);
    RET(OK);
}

int J_Event_GetInfo(void *ev, int32_t id, void *info, uint32_t *size)
{
    EVT;
    NEED(info && size);
    if (id != 0) RET(E_PARAM);
    if (*size < 4) { *size = 4; RET(E_BUFSIZE); }
    uint32_t n = pending(e);
    memcpy(info, &n, 4);
    *size = 4;
    RET(OK);
}

int J_Event_Close(void *ev) { EVT; flush_recs(e); UNLINK(event, g_evs, e); free(e); RET(OK); }

int J_Event_CreateCondition(void **out)
{
    if (!out) return E_PARAM;
    cond *c = calloc(1, sizeof *c);
    if (!c) return E_ERROR;
    init_cv(&c->cv);
    lock();
    c->next = g_conds;
    g_conds = c;
    *out = c;
    RET(OK);
}

int J_Event_SignalCondition(void *ch) { COND; c->sig = 1; notify(c); RET(OK); }
int J_Event_ExitCondition(void *ch) { COND; c->exitf = 1; notify(c); RET(OK); }

int J_Event_CloseCondition(void *ch)
{
    COND;
    UNLINK(cond, g_conds, c);
    for (event *e = g_evs; e; e = e->next) if (e->cond == c) e->cond = NULL;
    c->dead = 1;
    notify(c);
    if (!c->waiters) { pthread_cond_destroy(&c->cv); free(c); }
    RET(OK);
}

int J_Event_WaitForCondition(void *ch, uint32_t timeout, int32_t *result)
{
    COND;
    NEED(result);
    struct timespec dl;
    clock_gettime(CLOCK_MONOTONIC, &dl);
    ts_add(&dl, timeout / 1000.0);
    int expired = timeout == 0;
    c->waiters++;
    for (;;) {
        if (c->dead || c->exitf) { *result = W_EXIT; break; }
        int pend = c->sig;
        for (event *e = g_evs; e && !pend; e = e->next) pend = e->cond == c && pending(e);
        if (pend) { c->sig = 0; *result = W_SIGNAL; break; }
        if (expired) { *result = W_TIMEOUT; break; }
        if (timeout == 0xFFFFFFFFu) pthread_cond_wait(&c->cv, &g_mx);
        else expired = pthread_cond_timedwait(&c->cv, &g_mx, &dl) == ETIMEDOUT;
    }
    if (!--c->waiters && c->dead) { pthread_cond_destroy(&c->cv); free(c); }
    RET(OK);
}

/* ---------------------------------------------------------------- data stream API */
int J_DataStream_SetParam(void *dsh, int32_t cmd, void *p, uint32_t *size)
{
    DS;
    NEED(p && size);
    if (cmd < 1 || cmd > 7) RET(E_PARAM);
    if (*size < 4) { *size = 4; RET(E_BUFSIZE); }
    memcpy(&s->param[cmd], p, 4);
    *size = 4;
    RET(OK);
}

int J_DataStream_AnnounceBuffer(void *dsh, void *mem, uint32_t size, void *priv, void **bh)
{
    DS;
    NEED(mem && size && bh);
    buf *b = calloc(1, sizeof *b);
    if (!b) RET(E_ERROR);
    b->base = mem; b->size = size; b->priv = priv; b->st = B_ANN;
    b->next = s->all;
    s->all = b;
    s->nall++;
    *bh = b;
    RET(OK);
}

static buf *find_buf(dstream *s, const void *p)
{
    for (buf *b = s->all; b && p; b = b->next) if (b == p) return b;
    return NULL;
}

int J_DataStream_QueueBuffer(void *dsh, void *bh)
{
    DS;
    buf *b = find_buf(s, bh);
    if (!b) RET(E_HANDLE);
    if (b->st == B_IN || b->st == B_FILL) RET(E_ERROR);
    if (b->st == B_OUT) q_del(OUTQ(s), b);
    b->st = B_IN;
    b->newdata = 0;
    q_push(INQ(s), b);
    RET(OK);
}

int J_DataStream_RevokeBuffer(void *dsh, void *bh, void **mem, void **priv)
{
    ctl_lock();
    dstream *s = find_ds(dsh);
    buf *b = s ? find_buf(s, bh) : NULL;
    int r = b ? OK : E_HANDLE;
    if (b) {
        while (b->st == B_FILL) pthread_cond_wait(&s->cv, &g_mx);
        if (b->st == B_IN) q_del(INQ(s), b);
        if (b->st == B_OUT) q_del(OUTQ(s), b);
        UNLINK(buf, s->all, b);
        s->nall--;
        if (mem) *mem = b->base;
        if (priv) *priv = b->priv;
        free(b);
    }
    return ctl_unlock(r);
}

/* EAcqQueueType: 0 INPUT_TO_OUTPUT, 1 OUTPUT_DISCARD. */
int J_DataStream_FlushQueue(void *dsh, int32_t type)
{
    DS;
    buf *b;
    if (type == 0) {
        while ((b = q_pop(INQ(s)))) { b->st = B_OUT; q_push(OUTQ(s), b); }
        notify_ds(s);
    } else if (type == 1) {
        while ((b = q_pop(OUTQ(s)))) { b->st = B_ANN; b->newdata = 0; }
    } else RET(E_PARAM);
    RET(OK);
}

int J_DataStream_StartAcquisition(void *dsh, int32_t flags, uint64_t count)
{
    (void)flags;
    ctl_lock();
    dstream *s = find_ds(dsh);
    int r = !s ? E_HANDLE : s->grabbing ? E_ERROR : OK;
    if (!r) {
        ds_stop(s); /* joins a thread that stopped by itself */
        s->want = count;
        s->got = s->delivered = s->lost = s->corrupt = s->number = 0;
        s->block = 0;
        s->grabbing = 1;
        if (pthread_create(&s->th, NULL, producer, s)) { s->grabbing = 0; r = E_ERROR; }
        else s->live = 1;
    }
    return ctl_unlock(r);
}

int J_DataStream_StopAcquisition(void *dsh, int32_t flags)
{
    (void)flags;
    ctl_lock();
    dstream *s = find_ds(dsh);
    if (s) ds_stop(s);
    return ctl_unlock(s ? OK : E_HANDLE);
}

int J_DataStream_Close(void *dsh)
{
    ctl_lock();
    dstream *s = find_ds(dsh);
    if (s) ds_free(s);
    return ctl_unlock(s ? OK : E_HANDLE);
}

static int put_num(void *out, uint32_t *size, uint64_t v, uint32_t len)
{
    if (*size < len) { *size = len; return E_BUFSIZE; }
    if (*size >= 8) memset(out, 0, 8);
    if (len == 8) memcpy(out, &v, 8);
    else { uint32_t w = (uint32_t)v; memcpy(out, &w, 4); }
    *size = len;
    return OK;
}

/* EStreamInfoCmd: 1 ISGRABBING (4-byte bool), 2..7 counters (8 bytes). */
int J_DataStream_GetStreamInfo(void *dsh, int32_t cmd, void *info, uint32_t *size)
{
    DS;
    NEED(info && size);
    uint64_t v[8] = {0, (uint64_t)s->grabbing, s->delivered, s->lost, s->nall, s->nin, s->nout, s->corrupt};
    if (cmd < 1 || cmd > 7) RET(E_PARAM);
    RET(put_num(info, size, v[cmd], cmd == 1 ? 4 : 8));
}

/* EBufferInfoCmd 0..16 (BASE .. BLOCK_ID); 17 (not in the C# enum) = frames awaiting delivery. */
int J_DataStream_GetBufferInfo(void *dsh, void *bh, int32_t cmd, void *info, uint32_t *size)
{
    DS;
    buf *b = find_buf(s, bh);
    if (!b) RET(E_HANDLE);
    NEED(info && size);
    uint64_t v;
    uint32_t len = 4;
    switch (cmd) {
    case 0: v = (uintptr_t)b->base; len = sizeof(void *); break;
    case 1: v = b->size; break;
    case 2: v = (uintptr_t)b->priv; len = sizeof(void *); break;
    case 3: v = b->ts; len = 8; break;
    case 4: v = b->number; len = 8; break;
    case 5: v = b->newdata; break;
    case 6: v = b->st == B_IN; break;
    case 7: v = 1; break; /* image */
    case 8: v = b->fmt; break;
    case 9: v = b->w; break;
    case 10: v = b->h; break;
    case 11: v = b->ox; break;
    case 12: v = b->oy; break;
    case 13: case 14: v = 0; break;
    case 15: v = b->missing; break;
    case 16: v = b->block; break;
    case 17: v = s->nout; break;
    default: RET(E_PARAM);
    }
    RET(put_num(info, size, v, len));
}

/* ---------------------------------------------------------------- nodes */
#define NH nh *n; lock(); if (!(n = find_nh(h))) RET(E_HANDLE)
#define ND (&D[n->id])
#define ISENT (n->entry >= 0)

static int combine(int a, int b)
{
    if (b == A_UNDEF || a == b) return a;
    if (a == A_NI || b == A_NI) return A_NI;
    if (a == A_NA || b == A_NA) return A_NA;
    if (a == A_RW) return b;
    if (b == A_RW) return a;
    return A_NA;
}
static int eff_access(nh *n)
{
    dev *d = n->cam->d;
    int a;
    if (ISENT) a = entry_avail(d, n->id, n->entry) ? A_RO : A_NI;
    else {
        a = ND->acc;
        if (d->acq && (n->id == N_Width || n->id == N_Height || n->id == N_PixelFormat)) a = A_RO;
        if (n->cam->ro) a = a == A_RW ? A_RO : a == A_WO ? A_NA : a;
    }
    return combine(a, n->imp_acc);
}
static const char *acc_name(int a) { static const char *s[] = {"NI", "NA", "WO", "RO", "RW", "undefined"}; return s[a]; }
static int can_read(nh *n)
{
    int a = eff_access(n);
    return a == A_RO || a == A_RW ? OK : gerr(E_ACCESS, ND->name, "Node is not readable (access mode %s).", acc_name(a));
}
static int can_write(nh *n)
{
    if (n->cam->ro) return gerr(E_ACCESS, ND->name, "The camera is open with read-only access.");
    int a = eff_access(n);
    return a == A_WO || a == A_RW ? OK : gerr(E_ACCESS, ND->name, "Node is not writable (access mode %s).", acc_name(a));
}

static int get_int(nh *n, int64_t *v)
{
    if (ISENT || (ND->type != T_INT && ND->type != T_ENUM && ND->type != T_BOOL)) return E_PARAM;
    int r = can_read(n);
    if (!r) *v = iget(n->cam->d, n->id);
    return r;
}

static int set_int(nh *n, int64_t v)
{
    const ndef *nd = ND;
    dev *d = n->cam->d;
    if (ISENT || (nd->type != T_INT && nd->type != T_ENUM && nd->type != T_BOOL)) return E_PARAM;
    int r = can_write(n);
    if (r) return r;
    if (nd->type == T_INT) {
        int64_t mn, mx, inc;
        limits(d, n->id, &mn, &mx, &inc);
        if (v < mn) return gerr(E_GENICAM, nd->name, "Value = %lld must be greater than or equal Min = %lld.", (long long)v, (long long)mn);
        if (v > mx) return gerr(E_GENICAM, nd->name, "Value = %lld must be smaller than or equal Max = %lld.", (long long)v, (long long)mx);
        if ((v - mn) % inc)
            return gerr(E_GENICAM, nd->name, "Value = %lld must be equal Min + N * Inc (Min = %lld, Inc = %lld).",
                        (long long)v, (long long)mn, (long long)inc);
    } else if (nd->type == T_ENUM) {
        int e = -1;
        for (int i = 0; i < nd->nents; i++) if (nd->ents[i].val == v) e = i;
        if (e < 0) return gerr(E_GENICAM, nd->name, "No enumeration entry has the value %lld.", (long long)v);
        if (!entry_avail(d, n->id, e)) return gerr(E_GENICAM, nd->name, "Enumeration entry '%s' is not available.", nd->ents[e].name);
    } else if (v != 0 && v != 1) return gerr(E_GENICAM, nd->name, "A boolean takes 0 or 1, not %lld.", (long long)v);
    istore(d, n->id, v);
    return OK;
}

static int get_dbl(nh *n, double *v)
{
    if (ISENT || ND->type != T_FLOAT) return E_PARAM;
    int r = can_read(n);
    if (!r) *v = n->cam->d->fv[n->id];
    return r;
}

static int set_dbl(nh *n, double v)
{
    const ndef *nd = ND;
    if (ISENT || nd->type != T_FLOAT) return E_PARAM;
    int r = can_write(n);
    if (r) return r;
    if (!(v >= nd->fmin)) return gerr(E_GENICAM, nd->name, "Value = %g must be greater than or equal Min = %g.", v, nd->fmin);
    if (!(v <= nd->fmax)) return gerr(E_GENICAM, nd->name, "Value = %g must be smaller than or equal Max = %g.", v, nd->fmax);
    if (nd->finc > 0) {
        double k = (v - nd->fmin) / nd->finc;
        if (fabs(k - floor(k + 0.5)) > 1e-6)
            return gerr(E_GENICAM, nd->name, "Value = %g must be equal Min + N * Inc (Min = %g, Inc = %g).", v, nd->fmin, nd->finc);
    }
    dev *d = n->cam->d;
    if (d->fv[n->id] != v) { d->fv[n->id] = v; queue_cb(d, n->id); }
    return OK;
}

static int get_str(nh *n, char *out, size_t cap)
{
    const ndef *nd = ND;
    dev *d = n->cam->d;
    if (ISENT || (nd->type != T_INT && nd->type != T_ENUM && nd->type != T_BOOL && nd->type != T_FLOAT && nd->type != T_STR))
        return E_PARAM;
    int r = can_read(n);
    if (r) return r;
    int64_t v = iget(d, n->id);
    switch (nd->type) {
    case T_FLOAT: snprintf(out, cap, "%g", d->fv[n->id]); break;
    case T_STR: snprintf(out, cap, "%s", str_of(d, n->id)); break;
    case T_ENUM:
        for (int i = 0; i < nd->nents; i++)
            if (nd->ents[i].val == v) { snprintf(out, cap, "%s", nd->ents[i].name); return OK; }
        /* fall through */
    default: snprintf(out, cap, "%lld", (long long)v);
    }
    return OK;
}

static int set_str(nh *n, const char *s)
{
    const ndef *nd = ND;
    char *end;
    if (!s) return E_PARAM;
    switch (ISENT ? 0 : nd->type) {
    case T_INT: {
        long long v = strtoll(s, &end, 0);
        if (!*s || *end) return gerr(E_GENICAM, nd->name, "'%s' is not an integer.", s);
        return set_int(n, v);
    }
    case T_FLOAT: {
        double v = strtod(s, &end);
        if (!*s || *end) return gerr(E_GENICAM, nd->name, "'%s' is not a number.", s);
        return set_dbl(n, v);
    }
    case T_ENUM:
        for (int i = 0; i < nd->nents; i++)
            if (!strcmp(s, nd->ents[i].name)) return set_int(n, nd->ents[i].val);
        return can_write(n) ? E_ACCESS : gerr(E_GENICAM, nd->name, "No enumeration entry is named '%s'.", s);
    case T_BOOL:
        if (!strcmp(s, "1") || !strcasecmp(s, "true")) return set_int(n, 1);
        if (!strcmp(s, "0") || !strcasecmp(s, "false")) return set_int(n, 0);
        return can_write(n) ? E_ACCESS : gerr(E_GENICAM, nd->name, "'%s' is not a boolean (1, 0, true, false).", s);
    case T_STR: {
        int r = can_write(n);
        if (r) return r;
        if (strlen(s) > 16) return gerr(E_GENICAM, nd->name, "The string has %zu characters, at most 16 fit.", strlen(s));
        dev *d = n->cam->d;
        if (strcmp(d->user, s)) { strcpy(d->user, s); queue_cb(d, n->id); }
        return OK;
    }
    default: return E_PARAM;
    }
}

static int command(nh *n)
{
    if (ISENT || ND->type != T_CMD) return E_PARAM;
    int r = can_write(n);
    if (r) return r;
    dev *d = n->cam->d;
    switch (n->id) {
    case N_AcquisitionStart: d->acq = 1; break;
    case N_AcquisitionStop: d->acq = 0; break;
    case N_DeviceReset: d->acq = 0; conn_event(d, 1); conn_event(d, 0); break;
    case N_TestEventGenerate: test_event(d); break;
    case N_GevTimestampControlLatch: d->latched = ticks(d); queue_cb(d, N_GevTimestampValue); break;
    }
    return OK;
}

int J_Node_GetAccessMode(void *h, int32_t *a) { NH; NEED(a); *a = eff_access(n); RET(OK); }
int J_Node_GetNameSpace(void *h, int32_t *ns) { NH; NEED(ns); *ns = ND->fl & F_CUST ? 0 : 1; RET(OK); }
int J_Node_GetVisibility(void *h, int32_t *v)
{ NH; NEED(v); *v = ISENT ? V_BEG : ND->vis; if (n->imp_vis != V_UNDEF && n->imp_vis > *v) *v = n->imp_vis; RET(OK); }
int J_Node_Invalidate(void *h) { NH; RET(OK); }
int J_Node_GetIsCachable(void *h, uint32_t *v) { NH; NEED(v); *v = !(ND->fl & F_NOCACHE); RET(OK); }
int J_Node_GetCachingMode(void *h, int32_t *v) { NH; NEED(v); *v = ND->fl & F_NOCACHE ? 0 : 1; RET(OK); }
int J_Node_GetPollingTime(void *h, int64_t *v) { NH; NEED(v); *v = ISENT || !ND->poll ? -1 : ND->poll; RET(OK); }
int J_Node_GetIsStreamable(void *h, uint32_t *v) { NH; NEED(v); *v = !ISENT && (ND->fl & F_STREAM); RET(OK); }
int J_Node_GetIsDeprecated(void *h, uint32_t *v) { NH; NEED(v); *v = !ISENT && (ND->fl & F_DEPR); RET(OK); }
int J_Node_GetIsSelector(void *h, uint32_t *v) { NH; NEED(v); *v = !ISENT && (ND->fl & F_SEL); RET(OK); }
int J_Node_GetType(void *h, int32_t *t) { NH; NEED(t); *t = ISENT ? T_ENTRY : ND->type; RET(OK); }

static const char *node_name(nh *n, int full, char *s, size_t cap)
{
    const char *pre = full ? (ND->fl & F_CUST ? "Cust::" : "Std::") : "";
    if (ISENT) snprintf(s, cap, "%sEnumEntry_%s_%s", pre, ND->name, ND->ents[n->entry].name);
    else snprintf(s, cap, "%s%s", pre, ND->name);
    return s;
}
static const char *disp_name(nh *n) { return ISENT ? ND->ents[n->entry].disp : ND->disp ? ND->disp : ND->name; }

int J_Node_GetName(void *h, char *b, uint32_t *size, uint32_t full)
{
    NH;
    char s[160];
    RET(put_str(b, size, node_name(n, full, s, sizeof s)));
}
int J_Node_GetDisplayName(void *h, char *b, uint32_t *size) { NH; RET(put_str(b, size, disp_name(n))); }
int J_Node_GetToolTip(void *h, char *b, uint32_t *size) { NH; RET(put_str(b, size, ISENT ? "" : ND->tip)); }
int J_Node_GetDescription(void *h, char *b, uint32_t *size) { NH; RET(put_str(b, size, ISENT ? "" : ND->tip)); }
int J_Node_GetUnit(void *h, char *b, uint32_t *size) { NH; RET(put_str(b, size, !ISENT && ND->unit ? ND->unit : "")); }
int J_Node_GetDocuURL(void *h, char *b, uint32_t *size) { NH; RET(put_str(b, size, "")); }
int J_Node_GetEventID(void *h, char *b, uint32_t *size) { NH; RET(put_str(b, size, !ISENT && ND->evid ? ND->evid : "")); }

int J_Node_GetPropertyByName(void *h, const char *prop, char *val, uint32_t *vsize, char *attr, uint32_t *asize)
{
    static const char *vis[] = {"Beginner", "Expert", "Guru", "Invisible"};
    NH;
    NEED(prop);
    char nm[160];
    const char *v;
    if (!strcmp(prop, "Name")) v = node_name(n, 0, nm, sizeof nm);
    else if (!strcmp(prop, "DisplayName")) v = disp_name(n);
    else if (!strcmp(prop, "ToolTip") || !strcmp(prop, "Description")) v = ISENT ? "" : ND->tip;
    else if (!strcmp(prop, "Representation")) v = !ISENT && ND->repr ? ND->repr : "";
    else if (!strcmp(prop, "Unit")) v = !ISENT && ND->unit ? ND->unit : "";
    else if (!strcmp(prop, "EventID")) v = !ISENT && ND->evid ? ND->evid : "";
    else if (!strcmp(prop, "Visibility")) v = vis[ISENT ? 0 : ND->vis];
    else RET(E_PARAM);
    int r = put_str(val, vsize, v ? v : "");
    if (!r && attr && asize) r = put_str(attr, asize, "");
    RET(r);
}

int J_Node_ImposeAccessMode(void *h, int32_t a) { NH; if (a < A_NI || a > A_UNDEF) RET(E_PARAM); n->imp_acc = a; RET(OK); }
int J_Node_ImposeVisibility(void *h, int32_t v)
{ NH; if ((v < V_BEG || v > V_INVIS) && v != V_UNDEF) RET(E_PARAM); n->imp_vis = v; RET(OK); }

/* No node has an alias: success with a null handle. */
#define NOALIAS(fn) int fn(void *h, void **a) { NH; NEED(a); *a = NULL; RET(OK); }
NOALIAS(J_Node_GetAlias)
NOALIAS(J_Node_GetIntAlias)
NOALIAS(J_Node_GetFloatAlias)
NOALIAS(J_Node_GetEnumAlias)

int J_Node_RegisterCallback(void *h, nodecb fn) { NH; n->cb = fn; RET(OK); }

int J_Node_GetNumOfSelectedFeatures(void *h, uint32_t *k) { NH; NEED(k); *k = !ISENT && n->id == N_GainSelector; RET(OK); }
int J_Node_GetNumOfSelectingFeatures(void *h, uint32_t *k) { NH; NEED(k); *k = !ISENT && n->id == N_GainRaw; RET(OK); }
/* The only selector: GainSelector selects GainRaw. */
#define SELFEAT(fn, from, to) int fn(void *h, uint32_t i, void **o) \
    { NH; NEED(o); *o = NULL; if (ISENT || n->id != from || i) RET(E_PARAM); *o = &n->cam->h[to]; RET(OK); }
SELFEAT(J_Node_GetSelectedFeatureByIndex, N_GainSelector, N_GainRaw)
SELFEAT(J_Node_GetSelectingFeatureByIndex, N_GainRaw, N_GainSelector)

#define INTLIM(fn, field) \
    int fn(void *h, int64_t *v) { NH; NEED(v); if (ISENT || ND->type != T_INT) RET(E_PARAM); \
        int64_t mn, mx, inc; limits(n->cam->d, n->id, &mn, &mx, &inc); *v = field; RET(OK); }
INTLIM(J_Node_GetMinInt64, mn)
INTLIM(J_Node_GetMaxInt64, mx)
INTLIM(J_Node_GetInc, inc)

#define FLTPROP(fn, T, expr) \
    int fn(void *h, T *v) { NH; NEED(v); if (ISENT || ND->type != T_FLOAT) RET(E_PARAM); *v = expr; RET(OK); }
FLTPROP(J_Node_GetMinDouble, double, ND->fmin)
FLTPROP(J_Node_GetMaxDouble, double, ND->fmax)
FLTPROP(J_Node_GetFloatHasInc, uint32_t, ND->finc > 0)
FLTPROP(J_Node_GetDisplayNotation, int32_t, ND->notation)
FLTPROP(J_Node_GetDisplayPrecision, int64_t, ND->prec)
int J_Node_GetFloatInc(void *h, double *v)
{ NH; NEED(v); if (ISENT || ND->type != T_FLOAT || ND->finc <= 0) RET(E_PARAM); *v = ND->finc; RET(OK); }

int J_Node_GetValueInt64(void *h, int32_t verify, int64_t *v) { (void)verify; NH; NEED(v); RET(get_int(n, v)); }
int J_Node_SetValueInt64(void *h, int32_t verify, int64_t v) { (void)verify; NH; RET(set_int(n, v)); }
int J_Node_GetValueDouble(void *h, int32_t verify, double *v) { (void)verify; NH; NEED(v); RET(get_dbl(n, v)); }
int J_Node_SetValueDouble(void *h, int32_t verify, double v) { (void)verify; NH; RET(set_dbl(n, v)); }
int J_Node_SetValueString(void *h, int32_t verify, const char *s) { (void)verify; NH; RET(set_str(n, s)); }
int J_Node_GetValueString(void *h, int32_t verify, char *b, uint32_t *size)
{ (void)verify; NH; char s[256]; int r = get_str(n, s, sizeof s); RET(r ? r : put_str(b, size, s)); }
int J_Node_ExecuteCommand(void *h) { NH; RET(command(n)); }

int J_Node_GetNumOfEnumEntries(void *h, uint32_t *k)
{ NH; NEED(k); if (ISENT || ND->type != T_ENUM) RET(E_PARAM); *k = (uint32_t)ND->nents; RET(OK); }
int J_Node_GetEnumEntryByIndex(void *h, uint32_t i, void **o)
{
    NH; NEED(o); *o = NULL;
    if (ISENT || ND->type != T_ENUM || i >= (uint32_t)ND->nents) RET(E_PARAM);
    *o = &n->cam->h[N_COUNT + entry_base(n->id) + i];
    RET(OK);
}
int J_Node_GetEnumEntryValue(void *h, int64_t *v) { NH; NEED(v); if (!ISENT) RET(E_PARAM); *v = ND->ents[n->entry].val; RET(OK); }

static int reg_node(nh *n, uint64_t len)
{
    if (ISENT || (ND->type != T_REG && ND->type != T_INTREG && ND->type != T_FLOATREG)) return E_PARAM;
    return len > ND->len ? gerr(E_PARAM, ND->name, "The register has %u bytes.", ND->len) : OK;
}
int J_Node_GetValueRegister(void *h, void *b, uint64_t len)
{
    NH;
    NEED(b || !len);
    int r = reg_node(n, len);
    if (!r) r = can_read(n);
    if (!r) r = reg_io(n->cam, ND->addr, b, (uint32_t)len, 0);
    RET(r);
}
int J_Node_SetValueRegister(void *h, void *b, uint64_t len)
{
    NH;
    NEED(b || !len);
    int r = reg_node(n, len);
    if (!r) r = can_write(n);
    if (!r) r = reg_io(n->cam, ND->addr, b, (uint32_t)len, 1);
    RET(r);
}
#define REGPROP(fn, field) int fn(void *h, uint64_t *v) \
    { NH; NEED(v); if (ISENT || !ND->len) RET(E_PARAM); *v = ND->field; RET(OK); }
REGPROP(J_Node_GetRegisterLength, len)
REGPROP(J_Node_GetRegisterAddress, addr)
