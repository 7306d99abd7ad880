/*
 * image.c - our own stand-in for the native image library and the live view window renderer,
 * written from the C# declarations and callers in src/.
 *
 * Image library: a small working replacement.
 *  - Formats: Mono8(+signed)/10/12/14/16, Mono10/12 packed, Bayer GR/RG/GB/BG 8/10/12/16 and
 *    10/12 packed, RGB8/BGR8, RGBA8/BGRA8, RGB/BGR10, RGB/BGR12, RGB16, internal BGR16. YUV,
 *    planar and the V1/V2 packed RGB formats are refused (InvalidParameter).
 *  - Malloc: mono stays mono (packed mono becomes Mono10/12, 2 bytes a pixel); Bayer and colour
 *    become BGR8 packed from 8-bit input, internal BGR16 (48-bit, full 16-bit scale) above.
 *    Buffers are tracked, so Free frees only ours.
 *  - FromRawToImageEx: bilinear demosaic for every algorithm 0..8; gains 4096 = 1.0.
 *  - GetAverage: RECT left/top inclusive, right/bottom exclusive, clipped. Colour and Bayer fill
 *    BGR48_B/G/R on a 16-bit scale (8-bit average x 257); mono fills MONO8_Y or MONO16_Y.
 *  - LUT: uint32 entries; Colors 1 uses LutR for all channels, 3 uses R/G/B.
 *  - Flip/Rotate in place; a Bayer format is retagged so the mosaic order stays right.
 *  - Save: TIFF (uncompressed), BMP (8-bit gray + palette or 24-bit), JPEG (libjpeg), RAW, and
 *    the library's own container (ESaveFileFormat 4): "SVRLIMG1", then width, height, pixel
 *    format and byte count (uint32 little endian), then the buffer.
 *  - Processing: red/green compensation, lens undistortion through the map that MapInit keeps
 *    in the struct's InternalUndistortMap (without one it is refused).
 *
 * Live view window: a plain stand-in, nothing is drawn. The handle points at the state:
 *   0 magic | 4 type | 8 RECT frame | 24 SIZE max | 32 POINT offset | 40, 48 double zoom X, Y |
 *   56 uint64 frames shown | 64 ImageInfo of the last frame shown (ImageBuffer: our copy) |
 *   128 uint32 options[3] | 140 algorithm | 144 gains R, G, B. Zoom is percent shown, from 100.
 */
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stddef.h>
#include <math.h>
#include <setjmp.h>
#include <pthread.h>
#include <jpeglib.h>

enum { OK = 0, E_BUFSIZE = -1, E_HANDLE = -2, E_NODATA = -5, E_ERROR = -6, E_PARAM = -7,
       E_FILENAME = -9, E_FILEIO = -11 };

typedef struct {
    uint32_t PixelFormat, SizeX, SizeY, ImageSize;
    uint8_t *ImageBuffer;
    uint64_t TimeStamp;
    uint32_t MissingPackets, AnnouncedBuffers, QueuedBuffers, OffsetX, OffsetY, AwaitDelivery, BlockID;
} ImageInfo;
typedef struct { int32_t Left, Top, Right, Bottom; } RECT_;
typedef struct { int32_t X, Y; } POINT_;
typedef struct { int32_t cx, cy; } SIZE_;
typedef struct { POINT_ Offset; double ZoomRatioX, ZoomRatioY; } ZoomPos;
typedef union { POINT_ p; SIZE_ s; RECT_ r; ZoomPos z; } IVWCallbackValue;
typedef struct { uint32_t LUTEntries, PixelDepth, Colors; uint32_t *Lut[3]; /* R,G,B */ } LUTInfo;
typedef struct { RECT_ Rect; uint32_t BTh, GTh, RTh, BGain, GGain, RGain; } CompROI;
typedef struct { uint32_t NumOfROI; CompROI ROI[10]; } CompStruct;
typedef struct {
    double cx, cy, fx, fy, k1, k2, k3, p1, p2;
    int32_t Interpolation;
    void *InternalUndistortMap;
} UndistortStruct;
typedef void (*ivw_cb)(void *window, uint32_t type, IVWCallbackValue *value);

_Static_assert(sizeof(ImageInfo) == 64, "ImageInfo layout");
_Static_assert(sizeof(IVWCallbackValue) == 24, "IVWCallbackValue layout");
_Static_assert(offsetof(LUTInfo, Lut) == 16, "LUTInfo layout");
_Static_assert(sizeof(CompStruct) == 404, "CompStruct layout");
_Static_assert(offsetof(UndistortStruct, InternalUndistortMap) == 80, "UndistortStruct layout");

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;

/* ---------------------------------------------------------------- pixel formats */
#define PF_MONO8   0x01080001u
#define PF_MONO8S  0x01080002u
#define PF_MONO10  0x01100003u
#define PF_MONO10P 0x010C0004u
#define PF_MONO12  0x01100005u
#define PF_MONO12P 0x010C0006u
#define PF_MONO14  0x01100025u
#define PF_MONO16  0x01100007u
#define PF_BGR8    0x02180015u
#define PF_BGR16I  0x02300000u

enum { K_MONO, K_BAYER, K_COL };
typedef struct {
    int kind, bits, bps, packed, spp, rgb, cfa;
    uint32_t group;            /* Bayer: the GR format of its group of four */
} pfd;

/* colour (0 B, 1 G, 2 R) at [(y & 1) * 2 + (x & 1)] for GR, RG, GB, BG */
static const uint8_t cfa_tab[4][4] = { {1, 2, 0, 1}, {2, 1, 1, 0}, {1, 0, 2, 1}, {0, 1, 1, 2} };

static int describe(uint32_t pf, pfd *d)
{
    static const struct { uint32_t pf; uint8_t bits, spp, rgb; } col[] = {
        {0x02180014u, 8, 3, 1}, {PF_BGR8, 8, 3, 0}, {0x02200016u, 8, 4, 1}, {0x02200017u, 8, 4, 0},
        {0x02300018u, 10, 3, 1}, {0x02300019u, 10, 3, 0}, {0x0230001Au, 12, 3, 1},
        {0x0230001Bu, 12, 3, 0}, {0x02300033u, 16, 3, 1}, {PF_BGR16I, 16, 3, 0} };
    static const struct { uint32_t base; uint8_t bits, packed; } bay[] = {
        {0x01080008u, 8, 0}, {0x0110000Cu, 10, 0}, {0x01100010u, 12, 0},
        {0x010C0026u, 10, 1}, {0x010C002Au, 12, 1}, {0x0110002Eu, 16, 0} };
    memset(d, 0, sizeof *d);
    d->spp = 1;
    switch (pf) {
    case PF_MONO8: case PF_MONO8S: d->bits = 8; d->bps = 1; return 0;
    case PF_MONO10: d->bits = 10; d->bps = 2; return 0;
    case PF_MONO12: d->bits = 12; d->bps = 2; return 0;
    case PF_MONO14: d->bits = 14; d->bps = 2; return 0;
    case PF_MONO16: d->bits = 16; d->bps = 2; return 0;
    case PF_MONO10P: d->bits = 10; d->packed = 1; return 0;
    case PF_MONO12P: d->bits = 12; d->packed = 1; return 0;
    }
    for (size_t i = 0; i < sizeof col / sizeof col[0]; i++)
        if (col[i].pf == pf) {
            d->kind = K_COL; d->bits = col[i].bits; d->bps = d->bits > 8 ? 2 : 1;
            d->spp = col[i].spp; d->rgb = col[i].rgb;
            return 0;
        }
    for (size_t i = 0; i < sizeof bay / sizeof bay[0]; i++)
        if (pf >= bay[i].base && pf < bay[i].base + 4) {
            d->kind = K_BAYER; d->bits = bay[i].bits; d->packed = bay[i].packed;
            d->bps = d->packed ? 0 : (d->bits > 8 ? 2 : 1);
            d->cfa = (int)(pf - bay[i].base); d->group = bay[i].base;
            return 0;
        }
    return -1;
}

static uint64_t need_bytes(const ImageInfo *im, const pfd *d)
{
    uint64_t n = (uint64_t)im->SizeX * im->SizeY;
    return d->packed ? (n + 1) / 2 * 3 : n * d->bps * d->spp;
}

/* Checks an input image; fills d. */
static int check_img(const ImageInfo *im, pfd *d)
{
    if (!im) return E_PARAM;
    if (!im->ImageBuffer) return E_NODATA;
    if (describe(im->PixelFormat, d) || !im->SizeX || !im->SizeY) return E_PARAM;
    if (im->ImageSize && im->ImageSize < need_bytes(im, d)) return E_BUFSIZE;
    return OK;
}

static inline uint32_t rd(const uint8_t *p, int bps)
{
    if (bps == 1) return *p;
    uint16_t v; memcpy(&v, p, 2); return v;
}
static inline void wr(uint8_t *p, int bps, uint32_t v)
{
    if (bps == 1) *p = (uint8_t)v; else { uint16_t w = (uint16_t)v; memcpy(p, &w, 2); }
}

/* Reads row y as W * spp samples in their own bit depth and order. */
static void read_row(const ImageInfo *im, const pfd *d, uint32_t y, uint16_t *dst)
{
    const uint8_t *b = im->ImageBuffer;
    size_t W = im->SizeX, n = W * d->spp;
    if (d->packed) {
        for (size_t x = 0; x < W; x++) {
            size_t i = (size_t)y * W + x;
            const uint8_t *p = b + (i >> 1) * 3;
            if (d->bits == 10)
                dst[x] = (i & 1) ? (uint16_t)((p[2] << 2) | ((p[1] >> 4) & 3)) : (uint16_t)((p[0] << 2) | (p[1] & 3));
            else
                dst[x] = (i & 1) ? (uint16_t)((p[2] << 4) | (p[1] >> 4)) : (uint16_t)((p[0] << 4) | (p[1] & 15));
        }
    } else if (d->bps == 1) {
        const uint8_t *r = b + (size_t)y * n;
        for (size_t i = 0; i < n; i++) dst[i] = r[i];
    } else
        memcpy(dst, b + (size_t)y * n * 2, n * 2);
}

/* Scales a sample of the given depth to 16 bits (full scale maps to 65535). */
static inline uint32_t up16(uint32_t v, int bits)
{
    return bits >= 16 ? v : ((v << (16 - bits)) | (v >> (2 * bits - 16))) & 0xFFFF;
}
static inline uint32_t gain(uint32_t v, uint32_t g, uint32_t max)
{
    uint64_t r = ((uint64_t)v * g + 2048) >> 12;
    return r > max ? max : (uint32_t)r;
}
/* Index of channel c (0 B, 1 G, 2 R) within a colour pixel. */
static inline int chan(const pfd *d, int c) { return d->rgb ? 2 - c : c; }

/* Reads row y as 16-bit-scale samples, 1 (gray) or 3 (B, G, R) a pixel; returns the count. */
static int row16(const ImageInfo *im, const pfd *d, uint32_t y, uint16_t *tmp, uint16_t *out)
{
    read_row(im, d, y, tmp);
    if (d->kind != K_COL) {
        for (uint32_t x = 0; x < im->SizeX; x++) out[x] = (uint16_t)up16(tmp[x], d->bits);
        return 1;
    }
    for (uint32_t x = 0; x < im->SizeX; x++)
        for (int c = 0; c < 3; c++)
            out[x * 3 + c] = (uint16_t)up16(tmp[x * d->spp + chan(d, c)], d->bits);
    return 3;
}

/* ---------------------------------------------------------------- buffer registry */
static void **g_bufs;
static size_t g_nbufs, g_capbufs;

static int reg_add(void *p)
{
    pthread_mutex_lock(&g_lock);
    if (g_nbufs == g_capbufs) {
        size_t nc = g_capbufs ? g_capbufs * 2 : 16;
        void **nb = realloc(g_bufs, nc * sizeof *nb);
        if (!nb) { pthread_mutex_unlock(&g_lock); return -1; }
        g_bufs = nb; g_capbufs = nc;
    }
    g_bufs[g_nbufs++] = p;
    pthread_mutex_unlock(&g_lock);
    return 0;
}
static int reg_del(void *p)
{
    int found = 0;
    pthread_mutex_lock(&g_lock);
    for (size_t i = 0; i < g_nbufs; i++)
        if (g_bufs[i] == p) { g_bufs[i] = g_bufs[--g_nbufs]; found = 1; break; }
    pthread_mutex_unlock(&g_lock);
    return found;
}

/* ---------------------------------------------------------------- malloc / convert */
static uint32_t out_format(const ImageInfo *im, const pfd *d)
{
    if (d->kind == K_MONO)
        return d->packed ? (d->bits == 10 ? PF_MONO10 : PF_MONO12) : im->PixelFormat;
    return d->bits == 8 ? PF_BGR8 : PF_BGR16I;
}
static uint64_t out_bytes(const ImageInfo *im, const pfd *d)
{
    uint64_t n = (uint64_t)im->SizeX * im->SizeY;
    if (d->kind == K_MONO) return n * (d->bits > 8 ? 2 : 1);
    return n * (d->bits == 8 ? 3 : 6);
}
static void copy_meta(ImageInfo *o, const ImageInfo *i)
{
    o->SizeX = i->SizeX; o->SizeY = i->SizeY; o->TimeStamp = i->TimeStamp;
    o->MissingPackets = i->MissingPackets; o->OffsetX = i->OffsetX; o->OffsetY = i->OffsetY;
    o->BlockID = i->BlockID;
}

int32_t J_Image_Malloc(const ImageInfo *in, ImageInfo *out)
{
    pfd d;
    if (!in || !out) return E_PARAM;
    if (describe(in->PixelFormat, &d) || !in->SizeX || !in->SizeY) return E_PARAM;
    uint64_t n = out_bytes(in, &d);
    if (n > 0xFFFFFFFFu) return E_BUFSIZE;
    uint8_t *p = calloc(1, (size_t)n);
    if (!p) return E_ERROR;
    if (reg_add(p)) { free(p); return E_ERROR; }
    copy_meta(out, in);
    out->PixelFormat = out_format(in, &d);
    out->ImageSize = (uint32_t)n;
    out->ImageBuffer = p;
    return OK;
}

int32_t J_Image_Free(ImageInfo *im)
{
    if (!im) return E_PARAM;
    if (!im->ImageBuffer) return OK;
    if (!reg_del(im->ImageBuffer)) return E_PARAM;   /* not ours: never free foreign memory */
    free(im->ImageBuffer);
    im->ImageBuffer = NULL;
    im->ImageSize = 0;
    return OK;
}

static void demosaic_px(const uint16_t *pl, uint32_t W, uint32_t H, int cfa, uint32_t x, uint32_t y, uint32_t v[3])
{
    uint32_t s[3] = {0, 0, 0}, n[3] = {0, 0, 0};
    int c0 = cfa_tab[cfa][(y & 1) * 2 + (x & 1)];
    for (int dy = -1; dy <= 1; dy++) {
        int64_t yy = (int64_t)y + dy;
        if (yy < 0 || yy >= H) continue;
        for (int dx = -1; dx <= 1; dx++) {
            int64_t xx = (int64_t)x + dx;
            if (xx < 0 || xx >= W) continue;
            int c = cfa_tab[cfa][(yy & 1) * 2 + (xx & 1)];
            s[c] += pl[yy * W + xx]; n[c]++;
        }
    }
    for (int c = 0; c < 3; c++) v[c] = n[c] ? (s[c] + n[c] / 2) / n[c] : 0;
    v[c0] = pl[(size_t)y * W + x];
}

int32_t J_Image_FromRawToImageEx(const ImageInfo *in, ImageInfo *out, int32_t alg,
                                        uint32_t rg, uint32_t gg, uint32_t bg)
{
    pfd d;
    int e = check_img(in, &d);
    if (e) return e;
    if (!out) return E_PARAM;
    if (!out->ImageBuffer) return E_NODATA;
    if (alg < 0 || alg > 8) return E_PARAM;
    uint64_t n = out_bytes(in, &d);
    if (out->ImageSize < n) return E_BUFSIZE;
    uint32_t W = in->SizeX, H = in->SizeY, max = (1u << d.bits) - 1, g[3] = {bg, gg, rg};
    uint8_t *o = out->ImageBuffer;
    uint16_t *tmp = malloc((size_t)W * 4 * sizeof *tmp);
    if (!tmp) return E_ERROR;
    if (d.kind == K_MONO) {                          /* mono is copied, gains do not apply */
        if (!d.packed) memmove(o, in->ImageBuffer, (size_t)n);
        else for (uint32_t y = 0; y < H; y++) { read_row(in, &d, y, tmp); memcpy(o + (size_t)y * W * 2, tmp, (size_t)W * 2); }
    } else {                                         /* Bayer (bilinear) or colour */
        uint16_t *pl = d.kind == K_BAYER ? malloc((size_t)W * H * sizeof *pl) : NULL;
        if (d.kind == K_BAYER && !pl) { free(tmp); return E_ERROR; }
        for (uint32_t y = 0; pl && y < H; y++) read_row(in, &d, y, pl + (size_t)y * W);
        for (uint32_t y = 0; y < H; y++) {
            if (!pl) read_row(in, &d, y, tmp);
            for (uint32_t x = 0; x < W; x++) {
                uint32_t v[3];
                size_t i = ((size_t)y * W + x) * 3;
                if (pl) demosaic_px(pl, W, H, d.cfa, x, y, v);
                else for (int c = 0; c < 3; c++) v[c] = tmp[x * d.spp + chan(&d, c)];
                for (int c = 0; c < 3; c++) {
                    uint32_t s = gain(v[c], g[c], max);
                    if (d.bits == 8) o[i + c] = (uint8_t)s; else wr(o + (i + c) * 2, 2, up16(s, d.bits));
                }
            }
        }
        free(pl);
    }
    free(tmp);
    copy_meta(out, in);
    out->PixelFormat = out_format(in, &d);
    out->ImageSize = (uint32_t)n;
    return OK;
}

/* ---------------------------------------------------------------- average */
static int clip_rect(const RECT_ *r, uint32_t W, uint32_t H, uint32_t *x0, uint32_t *y0, uint32_t *x1, uint32_t *y1)
{
    int64_t l = r->Left, t = r->Top, rr = r->Right, b = r->Bottom, s;
    if (rr < l) { s = l; l = rr; rr = s; }
    if (b < t) { s = t; t = b; b = s; }
    if (l < 0) l = 0;
    if (t < 0) t = 0;
    if (rr > W) rr = W;
    if (b > H) b = H;
    if (rr <= l || b <= t) return -1;
    *x0 = (uint32_t)l; *y0 = (uint32_t)t; *x1 = (uint32_t)rr; *y1 = (uint32_t)b;
    return 0;
}

int32_t J_Image_GetAverage(const ImageInfo *im, const RECT_ *r, uint8_t *pv)
{
    pfd d;
    uint32_t x0, y0, x1, y1;
    int e = check_img(im, &d);
    if (e) return e;
    if (!r || !pv) return E_PARAM;
    if (clip_rect(r, im->SizeX, im->SizeY, &x0, &y0, &x1, &y1)) return E_PARAM;
    uint16_t *tmp = malloc((size_t)im->SizeX * d.spp * sizeof *tmp);
    if (!tmp) return E_ERROR;
    double s[3] = {0, 0, 0}, n[3] = {0, 0, 0};
    for (uint32_t y = y0; y < y1; y++) {
        read_row(im, &d, y, tmp);
        for (uint32_t x = x0; x < x1; x++) {
            if (d.kind == K_COL)
                for (int c = 0; c < 3; c++) { s[c] += tmp[x * d.spp + chan(&d, c)]; n[c]++; }
            else {
                int c = d.kind == K_BAYER ? cfa_tab[d.cfa][(y & 1) * 2 + (x & 1)] : 0;
                s[c] += tmp[x]; n[c]++;
            }
        }
    }
    free(tmp);
    memset(pv, 0, 6);
    if (d.kind == K_MONO) {
        uint32_t a = (uint32_t)floor(s[0] / n[0] + 0.5);
        if (d.bits == 8) pv[0] = (uint8_t)a; else wr(pv, 2, a);
        return OK;
    }
    double fs = 65535.0 / (double)((1u << d.bits) - 1);
    for (int c = 0; c < 3; c++)     /* BGR48_B @0, BGR48_G @2, BGR48_R @4 */
        wr(pv + 2 * c, 2, n[c] ? (uint32_t)floor(s[c] / n[c] * fs + 0.5) : 0);
    return OK;
}

/* ---------------------------------------------------------------- LUT, flip, rotate */
int32_t J_Image_LUT(ImageInfo *im, const LUTInfo *lut)
{
    pfd d;
    int e = check_img(im, &d);
    if (e) return e;
    if (!lut || !lut->Lut[0] || !lut->LUTEntries) return E_PARAM;
    if (d.packed) return E_PARAM;
    int b = d.bits, pd = (lut->PixelDepth >= 1 && lut->PixelDepth <= 16) ? (int)lut->PixelDepth : b;
    uint32_t ne = lut->LUTEntries, max = (1u << b) - 1;
    const uint32_t *t[3];
    for (int c = 0; c < 3; c++)                       /* t[] by channel: 0 B, 1 G, 2 R */
        t[c] = (lut->Colors >= 3 && lut->Lut[2 - c]) ? lut->Lut[2 - c] : lut->Lut[0];
    size_t W = im->SizeX, np = W * im->SizeY;
    for (size_t i = 0; i < np; i++)
        for (int j = 0; j < d.spp; j++) {
            int c;
            if (d.kind == K_COL) { if (j > 2) continue; c = d.rgb ? 2 - j : j; }
            else c = d.kind == K_BAYER ? cfa_tab[d.cfa][((i / W) & 1) * 2 + ((i % W) & 1)] : 2;
            uint8_t *p = im->ImageBuffer + (i * d.spp + j) * d.bps;
            uint32_t v = rd(p, d.bps);
            uint64_t idx = (ne == (1u << b)) ? v : ((uint64_t)v * ne) >> b;
            if (idx >= ne) idx = ne - 1;
            uint64_t o = t[c][idx];
            o = pd > b ? o >> (pd - b) : o << (b - pd);
            wr(p, d.bps, o > max ? max : (uint32_t)o);
        }
    return OK;
}

/* Maps a new pixel (x, y) to the old one for op: 0 flip H, 1 flip V, 2 rot 180, 3 cw, 4 ccw. */
static inline void map_old(int op, uint32_t W, uint32_t H, uint32_t x, uint32_t y, uint32_t *ox, uint32_t *oy)
{
    switch (op) {
    case 0: *ox = W - 1 - x; *oy = y; break;
    case 1: *ox = x; *oy = H - 1 - y; break;
    case 2: *ox = W - 1 - x; *oy = H - 1 - y; break;
    case 3: *ox = y; *oy = H - 1 - x; break;
    default: *ox = W - 1 - y; *oy = x; break;
    }
}

static int transform(ImageInfo *im, int op)
{
    pfd d;
    int e = check_img(im, &d);
    if (e) return e;
    if (d.packed) return E_PARAM;
    uint32_t W = im->SizeX, H = im->SizeY, NW = op >= 3 ? H : W, NH = op >= 3 ? W : H;
    size_t bpp = (size_t)d.bps * d.spp, n = (size_t)W * H * bpp;
    uint8_t *src = malloc(n);
    if (!src) return E_ERROR;
    memcpy(src, im->ImageBuffer, n);
    for (uint32_t y = 0; y < NH; y++)
        for (uint32_t x = 0; x < NW; x++) {
            uint32_t ox, oy;
            map_old(op, W, H, x, y, &ox, &oy);
            memcpy(im->ImageBuffer + ((size_t)y * NW + x) * bpp, src + ((size_t)oy * W + ox) * bpp, bpp);
        }
    free(src);
    if (d.kind == K_BAYER) {                        /* keep the mosaic order right */
        uint8_t nc[4];
        for (uint32_t k = 0; k < 4; k++) {
            uint32_t ox, oy;
            map_old(op, W, H, k & 1, k >> 1, &ox, &oy);
            nc[k] = cfa_tab[d.cfa][(oy & 1) * 2 + (ox & 1)];
        }
        for (int p = 0; p < 4; p++)
            if (!memcmp(nc, cfa_tab[p], 4)) im->PixelFormat = d.group + (uint32_t)p;
    }
    im->SizeX = NW; im->SizeY = NH;
    return OK;
}

int32_t J_Image_Flip(ImageInfo *im, int32_t type)
{
    if (type < 0 || type > 1) return E_PARAM;
    return transform(im, type);
}

int32_t J_Image_Rotate(ImageInfo *im, int32_t type)
{
    static const int op[3] = {3, 4, 2};   /* 90 cw, 90 ccw, 180 */
    if (type < 0 || type > 2) return E_PARAM;
    return transform(im, op[type]);
}

/* ---------------------------------------------------------------- saving */
static void le16(uint8_t *p, uint32_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
static void le32(uint8_t *p, uint32_t v) { le16(p, v); le16(p + 2, v >> 16); }

/* Row y as bytes: 8-bit, or 16-bit little endian when deep; rgb swaps B, G, R into R, G, B. */
static void out_row(const ImageInfo *im, const pfd *d, uint32_t y, uint16_t *tmp, uint16_t *r16,
                    uint8_t *line, int rgb, int deep)
{
    int ch = row16(im, d, y, tmp, r16);
    for (size_t x = 0; x < (size_t)im->SizeX * ch; x++) {
        uint32_t v = r16[ch == 3 && rgb ? x / 3 * 3 + 2 - x % 3 : x];
        if (deep) le16(line + 2 * x, v); else line[x] = (uint8_t)(v >> 8);
    }
}

typedef struct { struct jpeg_error_mgr pub; jmp_buf jb; } jerr_t;
static void jpeg_fail(j_common_ptr c) { longjmp(((jerr_t *)c->err)->jb, 1); }

static int save_jpeg(FILE *f, const ImageInfo *im, const pfd *d, int quality, uint16_t *tmp, uint16_t *r16, uint8_t *line)
{
    struct jpeg_compress_struct ci;
    jerr_t je;
    int ch = d->kind == K_COL ? 3 : 1;
    ci.err = jpeg_std_error(&je.pub);
    je.pub.error_exit = jpeg_fail;
    if (setjmp(je.jb)) { jpeg_destroy_compress(&ci); return E_FILEIO; }
    jpeg_create_compress(&ci);
    jpeg_stdio_dest(&ci, f);
    ci.image_width = im->SizeX; ci.image_height = im->SizeY;
    ci.input_components = ch; ci.in_color_space = ch == 3 ? JCS_RGB : JCS_GRAYSCALE;
    jpeg_set_defaults(&ci);
    jpeg_set_quality(&ci, quality, TRUE);
    jpeg_start_compress(&ci, TRUE);
    for (uint32_t y = 0; y < im->SizeY; y++) {
        out_row(im, d, y, tmp, r16, line, 1, 0);
        JSAMPROW rp = line;
        jpeg_write_scanlines(&ci, &rp, 1);
    }
    jpeg_finish_compress(&ci);
    jpeg_destroy_compress(&ci);
    return OK;
}

static int save_image(FILE *f, const ImageInfo *im, const pfd *d, int fmt, int quality)
{
    uint32_t W = im->SizeX, H = im->SizeY;
    int ch = d->kind == K_COL ? 3 : 1, deep = d->bits > 8 && fmt == 1;
    size_t stride = (size_t)W * ch * (deep ? 2 : 1);
    uint16_t *tmp = malloc((size_t)W * 4 * 2), *r16 = malloc((size_t)W * 3 * 2);
    uint8_t *line = malloc(stride + 4), hdr[1078];
    int rc = OK;
    if (!tmp || !r16 || !line) { rc = E_ERROR; goto done; }

    if (fmt == 1) {                                   /* TIFF, little endian, one strip */
        static const uint16_t tags[13] = {256, 257, 258, 259, 262, 273, 277, 278, 279, 282, 283, 284, 296};
        uint32_t bits = deep ? 16 : 8, data = 192, vals[13];
        uint32_t typ[13] = {4, 4, 3, 3, 3, 4, 3, 4, 4, 5, 5, 3, 3}, cnt[13] = {1,1,1,1,1,1,1,1,1,1,1,1,1};
        memset(hdr, 0, 192);
        memcpy(hdr, "II*\0", 4); le32(hdr + 4, 8); le16(hdr + 8, 13);
        cnt[2] = (uint32_t)ch;
        vals[0] = W; vals[1] = H; vals[2] = ch == 3 ? 170 : bits; vals[3] = 1; vals[4] = ch == 3 ? 2 : 1;
        vals[5] = data; vals[6] = (uint32_t)ch; vals[7] = H; vals[8] = (uint32_t)(stride * H);
        vals[9] = 176; vals[10] = 184; vals[11] = 1; vals[12] = 2;
        for (int i = 0; i < 13; i++) {
            uint8_t *e = hdr + 10 + i * 12;
            le16(e, tags[i]); le16(e + 2, typ[i]); le32(e + 4, cnt[i]);
            if (typ[i] == 3 && cnt[i] == 1) le16(e + 8, vals[i]); else le32(e + 8, vals[i]);
        }
        for (int i = 0; i < 3; i++) le16(hdr + 170 + 2 * i, bits);
        le32(hdr + 176, 72); le32(hdr + 180, 1); le32(hdr + 184, 72); le32(hdr + 188, 1);
        if (fwrite(hdr, 1, data, f) != data) { rc = E_FILEIO; goto done; }
        for (uint32_t y = 0; y < H; y++) {
            out_row(im, d, y, tmp, r16, line, 1, deep);
            if (fwrite(line, 1, stride, f) != stride) { rc = E_FILEIO; goto done; }
        }
    } else if (fmt == 3) {                            /* BMP, bottom-up */
        size_t pad = (stride + 3) & ~(size_t)3;
        uint32_t off = 54 + (ch == 1 ? 1024 : 0);
        memset(hdr, 0, off);
        hdr[0] = 'B'; hdr[1] = 'M'; le32(hdr + 2, off + (uint32_t)(pad * H)); le32(hdr + 10, off);
        le32(hdr + 14, 40); le32(hdr + 18, W); le32(hdr + 22, H); le16(hdr + 26, 1);
        le16(hdr + 28, ch * 8); le32(hdr + 34, (uint32_t)(pad * H)); le32(hdr + 38, 2835); le32(hdr + 42, 2835);
        if (ch == 1) {
            le32(hdr + 46, 256);
            for (int i = 0; i < 256; i++) hdr[54 + 4 * i] = hdr[55 + 4 * i] = hdr[56 + 4 * i] = (uint8_t)i;
        }
        if (fwrite(hdr, 1, off, f) != off) { rc = E_FILEIO; goto done; }
        memset(line, 0, pad);
        for (uint32_t y = H; y-- > 0;) {
            out_row(im, d, y, tmp, r16, line, 0, 0);
            if (fwrite(line, 1, pad, f) != pad) { rc = E_FILEIO; goto done; }
        }
    } else
        rc = save_jpeg(f, im, d, quality, tmp, r16, line);
done:
    free(tmp); free(r16); free(line);
    return rc;
}

/* fmt: 1 TIFF, 2 JPEG, 3 BMP, 4 own container, 5 RAW */
static int save_as(const ImageInfo *im, const char *name, int fmt, int quality)
{
    pfd d;
    if (!im || !name || !*name) return !im ? E_PARAM : E_FILENAME;
    if (fmt < 1 || fmt > 5) return E_PARAM;
    uint64_t n = im->ImageSize;
    if (fmt <= 3 || !n) {                             /* images, or a buffer of unknown size */
        int e = check_img(im, &d);
        if (e) return e;
        n = n ? n : need_bytes(im, &d);
    } else if (!im->ImageBuffer) return E_NODATA;
    FILE *f = fopen(name, "wb");
    if (!f) return E_FILEIO;
    int rc = OK;
    if (fmt == 4) {
        uint8_t h[24];
        memcpy(h, "SVRLIMG1", 8);
        le32(h + 8, im->SizeX); le32(h + 12, im->SizeY); le32(h + 16, im->PixelFormat); le32(h + 20, (uint32_t)n);
        if (fwrite(h, 1, 24, f) != 24) rc = E_FILEIO;
    }
    if (fmt >= 4) {
        if (!rc && fwrite(im->ImageBuffer, 1, (size_t)n, f) != n) rc = E_FILEIO;
    } else
        rc = save_image(f, im, &d, fmt, quality);
    if (fclose(f) && !rc) rc = E_FILEIO;
    if (rc) remove(name);
    return rc;
}

int32_t J_Image_SaveFile(const ImageInfo *im, const char *name)
{
    static const struct { const char *ext; int fmt; } m[] = {
        {"tif", 1}, {"tiff", 1}, {"jpg", 2}, {"jpeg", 2}, {"bmp", 3}, {"raw", 5} };
    if (!name) return E_FILENAME;
    const char *dot = strrchr(name, '.');
    if (!dot || strchr(dot, '/') || strchr(dot, '\\')) return E_FILENAME;
    for (size_t i = 0; i < sizeof m / sizeof m[0]; i++)
        if (!strcasecmp(dot + 1, m[i].ext)) return save_as(im, name, m[i].fmt, 75);
    return E_FILENAME;
}

int32_t J_Image_SaveFileEx(const ImageInfo *im, const char *name, int32_t fmt, uint8_t param)
{
    int q = param == 0 ? 75 : (param > 100 ? 100 : param);
    return save_as(im, name, fmt, q);
}

int32_t J_Image_SaveFileRaw(const ImageInfo *im, const char *name)
{
    return save_as(im, name, 5, 0);
}

/* ---------------------------------------------------------------- processing */
/* Red compensation: in each ROI a pixel with R >= RThreshold, G <= GThreshold and B <= BThreshold
 * gets the three gains (4096 = 1.0). Green compensation likewise for G >= GThreshold with
 * R <= RThreshold and B <= BThreshold. Thresholds are in the image's own depth. */
static int compensate(ImageInfo *im, const CompStruct *p, int green)
{
    pfd d;
    int e = check_img(im, &d);
    if (e) return e;
    if (!p || p->NumOfROI > 10 || d.kind != K_COL) return E_PARAM;
    uint32_t max = (1u << d.bits) - 1, W = im->SizeX;
    for (uint32_t k = 0; k < p->NumOfROI; k++) {
        const CompROI *r = &p->ROI[k];
        uint32_t x0, y0, x1, y1, g[3] = {r->BGain, r->GGain, r->RGain};
        if (clip_rect(&r->Rect, W, im->SizeY, &x0, &y0, &x1, &y1)) continue;
        for (uint32_t y = y0; y < y1; y++)
            for (uint32_t x = x0; x < x1; x++) {
                uint8_t *px = im->ImageBuffer + ((size_t)y * W + x) * d.spp * d.bps, *q[3];
                uint32_t v[3];
                for (int c = 0; c < 3; c++) { q[c] = px + chan(&d, c) * d.bps; v[c] = rd(q[c], d.bps); }
                int hit = green ? (v[1] >= r->GTh && v[2] <= r->RTh && v[0] <= r->BTh)
                                : (v[2] >= r->RTh && v[1] <= r->GTh && v[0] <= r->BTh);
                if (hit)
                    for (int c = 0; c < 3; c++) wr(q[c], d.bps, gain(v[c], g[c], max));
            }
    }
    return OK;
}

typedef struct umap {
    struct umap *next;
    uint32_t W, H, refs, dead;
    float *xy;
} umap;
static umap *g_maps;

static void ud_src(const UndistortStruct *u, double X, double Y, float *sx, float *sy)
{
    double x = (X - u->cx) / u->fx, y = (Y - u->cy) / u->fy, r2 = x * x + y * y;
    double rad = 1 + r2 * (u->k1 + r2 * (u->k2 + r2 * u->k3));
    double xd = x * rad + 2 * u->p1 * x * y + u->p2 * (r2 + 2 * x * x);
    double yd = y * rad + u->p1 * (r2 + 2 * y * y) + 2 * u->p2 * x * y;
    *sx = (float)(xd * u->fx + u->cx);
    *sy = (float)(yd * u->fy + u->cy);
}

/* Finds the live map that InternalUndistortMap points at, made for this image size; with ref
 * set, takes a reference. Call under g_lock. */
static umap *map_find(const UndistortStruct *u, uint32_t W, uint32_t H, int ref)
{
    for (umap *m = g_maps; m; m = m->next)
        if (m == u->InternalUndistortMap && !m->dead && m->W == W && m->H == H) {
            if (ref) m->refs++;
            return m;
        }
    return NULL;
}
static void map_release(umap *m)
{
    pthread_mutex_lock(&g_lock);
    if (--m->refs == 0 && m->dead) {
        for (umap **pp = &g_maps; *pp; pp = &(*pp)->next)
            if (*pp == m) { *pp = m->next; break; }
        free(m->xy); free(m);
    }
    pthread_mutex_unlock(&g_lock);
}

static int ud_check(const UndistortStruct *u)
{
    if (!u || !(u->fx != 0 && u->fy != 0 && isfinite(u->fx) && isfinite(u->fy))) return E_PARAM;
    return (u->Interpolation < 0 || u->Interpolation > 1) ? E_PARAM : OK;
}

static int map_init(const ImageInfo *im, UndistortStruct *u)
{
    if (!im || !im->SizeX || !im->SizeY || ud_check(u)) return E_PARAM;
    uint32_t W = im->SizeX, H = im->SizeY;
    umap *m = calloc(1, sizeof *m);
    float *xy = malloc((size_t)W * H * 2 * sizeof(float));
    if (!m || !xy) { free(m); free(xy); return E_ERROR; }
    m->W = W; m->H = H; m->xy = xy;
    for (uint32_t y = 0; y < H; y++)
        for (uint32_t x = 0; x < W; x++)
            ud_src(u, x, y, xy + ((size_t)y * W + x) * 2, xy + ((size_t)y * W + x) * 2 + 1);
    pthread_mutex_lock(&g_lock);
    m->next = g_maps; g_maps = m;
    pthread_mutex_unlock(&g_lock);
    u->InternalUndistortMap = m;
    return OK;
}

static int map_free(const ImageInfo *im, UndistortStruct *u)
{
    if (!im || !u) return E_PARAM;
    pthread_mutex_lock(&g_lock);
    umap *m = map_find(u, im->SizeX, im->SizeY, 1);
    if (m) m->dead = 1;
    pthread_mutex_unlock(&g_lock);
    u->InternalUndistortMap = NULL;
    if (m) map_release(m);
    return OK;
}

static int undistort(const ImageInfo *in, ImageInfo *out, const UndistortStruct *u)
{
    pfd d;
    int e = check_img(in, &d);
    if (e) return e;
    if (ud_check(u) || d.kind == K_BAYER || d.packed || !out) return E_PARAM;
    if (!out->ImageBuffer) return E_NODATA;
    uint32_t W = in->SizeX, H = in->SizeY;
    pthread_mutex_lock(&g_lock);
    umap *m = map_find(u, W, H, 1);
    pthread_mutex_unlock(&g_lock);
    if (!m) return E_PARAM;
    size_t bpp = (size_t)d.bps * d.spp, n = (size_t)W * H * bpp;
    if (out != in && out->ImageSize < n) { map_release(m); return E_BUFSIZE; }
    const uint8_t *s = in->ImageBuffer;
    uint8_t *copy = NULL;
    if (s == out->ImageBuffer) {                      /* in place: work from a copy */
        if (!(copy = malloc(n))) { map_release(m); return E_ERROR; }
        memcpy(copy, s, n); s = copy;
    }
    for (uint32_t y = 0; y < H; y++)
        for (uint32_t x = 0; x < W; x++) {
            uint8_t *o = out->ImageBuffer + ((size_t)y * W + x) * bpp;
            float sx = m->xy[((size_t)y * W + x) * 2], sy = m->xy[((size_t)y * W + x) * 2 + 1];
            if (!u->Interpolation) {
                double rx = floor(sx + 0.5), ry = floor(sy + 0.5);
                if (rx < 0 || ry < 0 || rx >= W || ry >= H) memset(o, 0, bpp);
                else memcpy(o, s + ((size_t)ry * W + (size_t)rx) * bpp, bpp);
                continue;
            }
            if (!(sx >= 0 && sy >= 0 && sx <= W - 1 && sy <= H - 1)) { memset(o, 0, bpp); continue; }
            uint32_t x0 = (uint32_t)sx, y0 = (uint32_t)sy, x1 = x0 + 1 < W ? x0 + 1 : x0, y1 = y0 + 1 < H ? y0 + 1 : y0;
            double fx = sx - x0, fy = sy - y0;
            for (int j = 0; j < d.spp; j++) {
                size_t off = (size_t)j * d.bps;
                double a = rd(s + ((size_t)y0 * W + x0) * bpp + off, d.bps), b = rd(s + ((size_t)y0 * W + x1) * bpp + off, d.bps);
                double c = rd(s + ((size_t)y1 * W + x0) * bpp + off, d.bps), dd = rd(s + ((size_t)y1 * W + x1) * bpp + off, d.bps);
                double v = (a * (1 - fx) + b * fx) * (1 - fy) + (c * (1 - fx) + dd * fx) * fy;
                wr(o + off, d.bps, (uint32_t)(v + 0.5));
            }
        }
    map_release(m);
    free(copy);
    copy_meta(out, in);
    out->PixelFormat = in->PixelFormat;
    return OK;
}

int32_t J_Image_Processing(ImageInfo *im, int32_t fn, void *params)
{
    if (!params) return E_PARAM;
    switch (fn) {
    case 0: case 1: return compensate(im, params, 0);
    case 2: case 3: return compensate(im, params, 1);
    case 10: case 11: return undistort(im, im, params);
    case 12: return map_init(im, params);
    case 13: return map_free(im, params);
    }
    return E_PARAM;
}

int32_t J_Image_ProcessingEx(const ImageInfo *in, ImageInfo *out, int32_t fn, void *params)
{
    pfd d;
    if (!params || !out) return E_PARAM;
    if (fn >= 10 && fn <= 11) return undistort(in, out, params);
    if (fn >= 12 && fn <= 13) return J_Image_Processing((ImageInfo *)in, fn, params);
    if (fn < 0 || fn > 3) return E_PARAM;
    int e = check_img(in, &d);                        /* colour compensation into out */
    if (e) return e;
    uint64_t n = need_bytes(in, &d);
    if (!out->ImageBuffer) return E_NODATA;
    if (out->ImageSize < n) return E_BUFSIZE;
    if (out->ImageBuffer != in->ImageBuffer) memcpy(out->ImageBuffer, in->ImageBuffer, (size_t)n);
    copy_meta(out, in);
    out->PixelFormat = in->PixelFormat;
    return compensate(out, params, fn >= 2);
}

/* ---------------------------------------------------------------- live view window */
#define IVW_MAGIC 0x57564C53u
typedef struct ivw {
    uint32_t magic;
    int32_t type;
    RECT_ frame;
    SIZE_ maxsize;
    POINT_ offset;
    double zoom_x, zoom_y;
    uint64_t frames;
    ImageInfo last;
    uint32_t options[3];          /* MouseZoom, MouseCursor, CallbackMask */
    int32_t algorithm;
    uint32_t gains[3];            /* R, G, B */
    void *parent, *cbobj;
    ivw_cb cb;
    char *title;
    size_t last_cap;
    struct ivw *next;
} ivw;
_Static_assert(offsetof(ivw, last) == 64 && offsetof(ivw, options) == 128 && offsetof(ivw, gains) == 144, "ivw layout");

static ivw *g_wins;

static ivw *win_find(void *h)     /* call under g_lock */
{
    for (ivw *w = g_wins; w; w = w->next) if (w == h) return w;
    return NULL;
}
/* Runs stmt on the window under the lock; InvalidHandle for an unknown or NULL handle. */
#define WIN_DO(h, stmt) do { pthread_mutex_lock(&g_lock); ivw *w = win_find(h); if (w) { stmt; } \
                             pthread_mutex_unlock(&g_lock); return w ? OK : E_HANDLE; } while (0)

int32_t J_Image_OpenViewWindowEx(int32_t type, const char *title, const RECT_ *frame,
                                 const SIZE_ *maxsize, void *parent, void **handle)
{
    if (!handle) return E_PARAM;
    *handle = NULL;
    if (type < 0 || type > 3 || !frame || !maxsize) return E_PARAM;
    ivw *w = calloc(1, sizeof *w);
    if (!w) return E_ERROR;
    w->magic = IVW_MAGIC; w->type = type; w->frame = *frame; w->maxsize = *maxsize;
    w->parent = parent; w->zoom_x = w->zoom_y = 100.0;
    w->options[2] = 0xFFFFFFFFu;  /* every callback type until a mask is set */
    w->gains[0] = w->gains[1] = w->gains[2] = 4096;
    w->title = strdup(title ? title : "");
    pthread_mutex_lock(&g_lock);
    w->next = g_wins; g_wins = w;
    pthread_mutex_unlock(&g_lock);
    *handle = w;
    return OK;
}

int32_t J_Image_CloseViewWindow(void *h)
{
    pthread_mutex_lock(&g_lock);
    ivw *w = win_find(h);
    if (w)
        for (ivw **pp = &g_wins; *pp; pp = &(*pp)->next)
            if (*pp == w) { *pp = w->next; break; }
    pthread_mutex_unlock(&g_lock);
    if (!w) return E_HANDLE;
    w->magic = 0;
    free(w->last.ImageBuffer); free(w->title); free(w);
    return OK;
}

int32_t J_Image_SetViewWindowOption(void *h, int32_t opt, const uint32_t *value)
{
    if (opt < 0 || opt > 2 || !value) return E_PARAM;
    WIN_DO(h, w->options[opt] = opt == 2 ? *value : (*value != 0));
}

int32_t J_Image_SetViewWindowCallback(void *h, void *cbobj, ivw_cb fn)
{
    WIN_DO(h, w->cbobj = cbobj; w->cb = fn);
}

int32_t J_Image_GetFrameWindowRect(void *h, RECT_ *r)
{
    if (!r) return E_PARAM;
    WIN_DO(h, *r = w->frame);
}

int32_t J_Image_ShowImageEx(void *h, const ImageInfo *im, int32_t alg, uint32_t rg, uint32_t gg, uint32_t bg)
{
    pfd d;
    if (!im) return E_PARAM;
    if (!im->ImageBuffer) return E_NODATA;
    if (alg < 0 || alg > 8) return E_PARAM;
    size_t n = im->ImageSize;
    if (!n) {
        if (describe(im->PixelFormat, &d) || !im->SizeX || !im->SizeY) return E_PARAM;
        n = (size_t)need_bytes(im, &d);
    }
    pthread_mutex_lock(&g_lock);
    ivw *w = win_find(h);
    int rc = w ? OK : E_HANDLE;
    if (w && n > w->last_cap) {
        uint8_t *nb = realloc(w->last.ImageBuffer, n);
        if (nb) { w->last.ImageBuffer = nb; w->last_cap = n; } else rc = E_ERROR;
    }
    if (!rc) {
        uint8_t *keep = w->last.ImageBuffer;
        memcpy(keep, im->ImageBuffer, n);
        w->last = *im;
        w->last.ImageBuffer = keep;
        w->last.ImageSize = (uint32_t)n;
        w->algorithm = alg; w->gains[0] = rg; w->gains[1] = gg; w->gains[2] = bg;
        w->frames++;
    }
    pthread_mutex_unlock(&g_lock);
    return rc;
}

static int set_offset(void *h, const POINT_ *pt, double zx, double zy)
{
    if (!pt || !(zx > 0) || !(zy > 0) || !isfinite(zx) || !isfinite(zy)) return E_PARAM;
    IVWCallbackValue v;
    memset(&v, 0, sizeof v);
    pthread_mutex_lock(&g_lock);
    ivw *w = win_find(h);
    ivw_cb cb = NULL;
    if (w) {
        w->offset = *pt; w->zoom_x = zx; w->zoom_y = zy;
        v.z.Offset = *pt; v.z.ZoomRatioX = zx; v.z.ZoomRatioY = zy;
        if (w->options[2] & 0x80u) cb = w->cb;      /* J_IVW_CB_ZOOM_POS */
    }
    pthread_mutex_unlock(&g_lock);
    if (!w) return E_HANDLE;
    if (cb) cb(h, 0x80u, &v);                         /* unlocked: it may call back into us */
    return OK;
}

int32_t J_Image_SetImageOffset(void *h, const POINT_ *pt, int32_t zoom)
{
    return set_offset(h, pt, zoom, zoom);
}

int32_t J_Image_SetImageOffsetEx(void *h, const POINT_ *pt, double zx, double zy)
{
    return set_offset(h, pt, zx, zy);
}

int32_t J_Image_GetImageOffsetEx(void *h, POINT_ *pt, double *zx, double *zy)
{
    if (!pt || !zx || !zy) return E_PARAM;
    WIN_DO(h, *pt = w->offset; *zx = w->zoom_x; *zy = w->zoom_y);
}
