/* Replacement for the colour-matching engine Ucs32P.dll: the entry points the program's
   class UCS declares, handed on to LittleCMS 2. Handles are indices into small tables. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <lcms2.h>

#define UCS_OK 0
#define UCS_ERR_PARAM 1
#define UCS_ERR_PROFILE 2
#define UCS_ERR_XFORM 3
#define UCS_ERR_FULL 4
#define UCS_ONDISK 0
#define UCS_PTRMEM 4
#define MAXH 256

#pragma pack(push, 1)
typedef struct { uint32_t reqVersion; int32_t reserved[128]; } ucsInitInfo;
typedef struct {
	uint32_t version, type, byteOrder, openMode;
	char filename[256];
	uint32_t reqVersion; int32_t reserved[19];
} ucsProfileDescriptor;
typedef struct {
	uint32_t version, type, byteOrder, openMode;
	const unsigned char *pPointer;
	uint32_t reqVersion; int32_t reserved[19];
} ucsProfileDescriptorForMEM;
typedef struct {
	uint16_t version, numComps;
	unsigned char *baseAddr[4];
	uint32_t numPixels;
	uint16_t bits[4];
	uint16_t pixelDist, isBounded;
	uint32_t rowBytes;
	int32_t boundsRect[4];
	uint16_t notByteAligned;
	uint16_t bitOffsets[4];
	uint32_t hasAlphaChannel;
} ucsPixmap;
#pragma pack(pop)

static cmsHPROFILE profs[MAXH];
static cmsHTRANSFORM xforms[MAXH];

static cmsHPROFILE open_desc(const void *d)
{
	uint32_t type = ((const uint32_t *)d)[1];
	if (type == UCS_ONDISK) {
		char path[257];
		memcpy(path, ((const ucsProfileDescriptor *)d)->filename, 256);
		path[256] = 0;
		for (char *p = path; *p; p++) if (*p == '\\') *p = '/';
		return path[0] ? cmsOpenProfileFromFile(path, "r") : NULL;
	}
	if (type == UCS_PTRMEM) {
		const unsigned char *m = ((const ucsProfileDescriptorForMEM *)d)->pPointer;
		if (!m) return NULL;
		uint32_t size = (uint32_t)m[0] << 24 | m[1] << 16 | m[2] << 8 | m[3];
		return cmsOpenProfileFromMem(m, size);
	}
	return NULL;
}

static int put(void **tab, void *h)
{
	for (int i = 1; i < MAXH; i++)
		if (!tab[i]) { tab[i] = h; return i; }
	return 0;
}

static void *get(void **tab, uint32_t h) { return h > 0 && h < MAXH ? tab[h] : NULL; }

uint32_t UCSInitialize(ucsInitInfo *info) { (void)info; return UCS_OK; }
uint32_t UCSTerminate(void) { return UCS_OK; }

uint32_t UCSOpenProfile(void *desc, uint32_t *profHdl, int access)
{
	(void)access;
	if (!desc || !profHdl) return UCS_ERR_PARAM;
	cmsHPROFILE p = open_desc(desc);
	if (!p) return UCS_ERR_PROFILE;
	int h = put(profs, p);
	if (!h) { cmsCloseProfile(p); return UCS_ERR_FULL; }
	*profHdl = h;
	return UCS_OK;
}

uint32_t UCSCloseProfile(uint32_t h)
{
	cmsHPROFILE p = get(profs, h);
	if (!p) return UCS_ERR_PARAM;
	cmsCloseProfile(p);
	profs[h] = NULL;
	return UCS_OK;
}

uint32_t UCSCreateColorMatchingXform(void *src, void *dst, void *a, uint32_t *hXform,
	int b, int c, int hints, int intent)
{
	(void)a; (void)b; (void)c; (void)hints;
	if (!src || !dst || !hXform) return UCS_ERR_PARAM;
	cmsHPROFILE ps = open_desc(src), pd = open_desc(dst);
	cmsHTRANSFORM x = NULL;
	if (ps && pd)
		x = cmsCreateTransform(ps, TYPE_RGB_8, pd, TYPE_RGB_8,
			intent >= 1 && intent <= 3 ? (cmsUInt32Number)intent : INTENT_PERCEPTUAL, 0);
	if (ps) cmsCloseProfile(ps);
	if (pd) cmsCloseProfile(pd);
	if (!ps || !pd) return UCS_ERR_PROFILE;
	if (!x) return UCS_ERR_XFORM;
	int h = put(xforms, x);
	if (!h) { cmsDeleteTransform(x); return UCS_ERR_FULL; }
	*hXform = h;
	return UCS_OK;
}

uint32_t UCSEnableCache(uint32_t h, uint32_t cache) { (void)cache; return get(xforms, h) ? UCS_OK : UCS_ERR_PARAM; }
uint32_t UCSDisableCache(uint32_t h) { return get(xforms, h) ? UCS_OK : UCS_ERR_PARAM; }

uint32_t UCSDisposeXform(uint32_t h)
{
	cmsHTRANSFORM x = get(xforms, h);
	if (!x) return UCS_ERR_PARAM;
	cmsDeleteTransform(x);
	xforms[h] = NULL;
	return UCS_OK;
}

uint32_t UCSMatchPixmap(uint32_t h, ucsPixmap *src, ucsPixmap *dst, void *a, uint32_t b)
{
	(void)a; (void)b;
	cmsHTRANSFORM x = get(xforms, h);
	if (!x || !src || !dst || src->numComps != 3 || dst->numComps != 3) return UCS_ERR_PARAM;
	unsigned char in[3 * 1024], out[3 * 1024];
	size_t sd = src->pixelDist, dd = dst->pixelDist, n = src->numPixels;
	for (size_t i0 = 0; i0 < n; i0 += 1024) {
		size_t m = n - i0 < 1024 ? n - i0 : 1024;
		for (size_t j = 0; j < m; j++)
			for (int k = 0; k < 3; k++) in[j * 3 + k] = src->baseAddr[k][(i0 + j) * sd];
		cmsDoTransform(x, in, out, (cmsUInt32Number)m);
		for (size_t j = 0; j < m; j++)
			for (int k = 0; k < 3; k++) dst->baseAddr[k][(i0 + j) * dd] = out[j * 3 + k];
	}
	return UCS_OK;
}
