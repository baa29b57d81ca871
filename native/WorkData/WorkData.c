/* WorkData.c - the program's own colour library: fixed-point conversions, limits and image helpers */
#include <stddef.h>
#include <stdint.h>
#include <math.h>
#include "../ColorConv.h"

// same layout as the C# structs (3 x int32)
typedef struct { int Hue, Saturation, Luminance; } HSL;
typedef struct { int R, G, B; } PSE_RGB_POINT;
typedef struct { int L, a, b; } PSE_LAB_POINT;

#define FX 65536.0	// "WithHighAccuracy" values are value << 16

static int fx(double v) { return (int)lround(v * FX); }
static double clampd(double v, double lo, double hi) { return v < lo ? lo : v > hi ? hi : v; }
static int clampi(int v, int lo, int hi) { return v < lo ? lo : v > hi ? hi : v; }
static double wrap180(double d) { d = fmod(d, 360); return d > 180 ? d - 360 : d <= -180 ? d + 360 : d; }
static int wrap360i(int h) { h %= 360; return h < 0 ? h + 360 : h; }

static void hsl_in(HSL h, double o[3])
{
	o[0] = h.Hue / FX;
	o[1] = clampd(h.Saturation / FX / 100, 0, 1);
	o[2] = clampd(h.Luminance / FX / 100, 0, 1);
}

static void hsl_out(const double v[3], HSL *o)
{
	o->Hue = fx(v[0]); o->Saturation = fx(v[1] * 100); o->Luminance = fx(v[2] * 100);
}

static void rgb_in(PSE_RGB_POINT p, double o[3])
{
	o[0] = p.R / FX / 255; o[1] = p.G / FX / 255; o[2] = p.B / FX / 255;
}

// clamps out-of-gamut values to 0..255
static void rgb_out(double v[3], PSE_RGB_POINT *o)
{
	int i;
	for (i = 0; i < 3; i++) v[i] = clampd(v[i], 0, 1);
	o->R = fx(v[0] * 255); o->G = fx(v[1] * 255); o->B = fx(v[2] * 255);
}

static void lab_in(PSE_LAB_POINT p, double o[3]) { o[0] = p.L / FX; o[1] = p.a / FX; o[2] = p.b / FX; }
static void lab_out(const double v[3], PSE_LAB_POINT *o) { o->L = fx(v[0]); o->a = fx(v[1]); o->b = fx(v[2]); }

/* ---- conversions ---- */

void RGBtoHSLWithHighAccuracy(PSE_RGB_POINT in, HSL *out)
{
	double v[3];
	rgb_in(in, v); ColorConv_RGBtoHSL(v, v); hsl_out(v, out);
}

void HSLtoRGBWithHighAccuracy(HSL in, PSE_RGB_POINT *out)
{
	double v[3];
	hsl_in(in, v); ColorConv_HSLtoRGB(v, v); rgb_out(v, out);
}

void RGBtoLabWithHighAccuracy(int cs, PSE_RGB_POINT in, PSE_LAB_POINT *out)
{
	double v[3], lab[3];
	rgb_in(in, v); ColorConv_RGBtoLab(cs, v, lab); lab_out(lab, out);
}

void HSLtoLabWithHighAccuracy(int cs, HSL in, PSE_LAB_POINT *out)
{
	double v[3], lab[3];
	hsl_in(in, v); ColorConv_HSLtoRGB(v, v); ColorConv_RGBtoLab(cs, v, lab); lab_out(lab, out);
}

void LabtoHSLWithHighAccuracy(int cs, PSE_LAB_POINT in, HSL *out)
{
	double lab[3], v[3];
	int i;
	lab_in(in, lab); ColorConv_LabtoRGB(cs, lab, v);
	for (i = 0; i < 3; i++) v[i] = clampd(v[i], 0, 1);
	ColorConv_RGBtoHSL(v, v); hsl_out(v, out);
}

void LabtoRGBWithHighAccuracy(int cs, PSE_LAB_POINT in, PSE_RGB_POINT *out)
{
	double lab[3], v[3];
	lab_in(in, lab); ColorConv_LabtoRGB(cs, lab, v); rgb_out(v, out);
}

// one HSL colour from the src RGB space to the same colour as HSL in the dst space
static void convert_space(int src, int dst, HSL in, double o[3])
{
	double v[3], lab[3];
	int i;
	hsl_in(in, v); ColorConv_HSLtoRGB(v, v); ColorConv_RGBtoLab(src, v, lab);
	ColorConv_LabtoRGB(dst, lab, v);
	for (i = 0; i < 3; i++) v[i] = clampd(v[i], 0, 1);
	ColorConv_RGBtoHSL(v, o);
}

void HSLSettoHSLSetWithHighAccuracy(int srcCs, int dstCs, HSL *base, HSL *lower, HSL *upper, HSL *change)
{
	HSL target, *p[4];
	double o[4][3], shift[4], b, l, u;
	int i, bS, bL;

	if (srcCs == dstCs) return;
	target.Hue = base->Hue + change->Hue;
	target.Saturation = clampi(base->Saturation + change->Saturation, 0, 100 << 16);
	target.Luminance = clampi(base->Luminance + change->Luminance, 0, 100 << 16);
	p[0] = base; p[1] = lower; p[2] = upper; p[3] = &target;

	// hue shift of each colour; a grey (also black, white) has no hue or saturation:
	// its hue follows the base and it keeps its saturation (e.g. upper S 100 at L 100)
	for (i = 0; i < 4; i++) {
		convert_space(srcCs, dstCs, *p[i], o[i]);
		if (o[i][1] > 0) {
			shift[i] = wrap180(o[i][0] - p[i]->Hue / FX);
		} else {
			shift[i] = i ? shift[0] : 0;
			o[i][1] = clampd(p[i]->Saturation / FX / 100, 0, 1);
		}
	}

	// hues keep their unwrapped offsets from the base
	b = fmod(base->Hue / FX + shift[0], 360);
	if (b < 0) b += 360;
	l = b + (lower->Hue - base->Hue) / FX + shift[1] - shift[0];
	u = b + (upper->Hue - base->Hue) / FX + shift[2] - shift[0];
	if (l > b) l = b;
	if (u < b) u = b;

	bS = fx(o[0][1] * 100); bL = fx(o[0][2] * 100);
	change->Hue = fx(change->Hue / FX + shift[3] - shift[0]);
	change->Saturation = fx(o[3][1] * 100) - bS;
	change->Luminance = fx(o[3][2] * 100) - bL;
	base->Hue = fx(b); base->Saturation = bS; base->Luminance = bL;
	lower->Hue = fx(l); lower->Saturation = fx(o[1][1] * 100); lower->Luminance = fx(o[1][2] * 100);
	upper->Hue = fx(u); upper->Saturation = fx(o[2][1] * 100); upper->Luminance = fx(o[2][2] * 100);
}

/* ---- limits (whole units) ---- */

void LimitHSLColor(HSL *io, int bPriorityToL)
{
	(void)bPriorityToL;	// every H 0..359, S/L 0..100 triple is a colour in standard HSL
	io->Hue = wrap360i(io->Hue);
	io->Saturation = clampi(io->Saturation, 0, 100);
	io->Luminance = clampi(io->Luminance, 0, 100);
}

// hue on the arc from lo going up to up (wrapping); lo == up is the whole circle
static int on_arc(int h, int lo, int up)
{
	return lo == up || wrap360i(h - lo) <= wrap360i(up - lo);
}

int LimitInputValueOnHS(int type, int value, HSL base, HSL lower, HSL upper)
{
	(void)base;
	switch (type) {
	case 0:
		value = wrap360i(value);
		if (on_arc(value, lower.Hue, upper.Hue)) return value;
		// outside: the nearer end
		return wrap360i(lower.Hue - value) <= wrap360i(value - upper.Hue) ? wrap360i(lower.Hue) : wrap360i(upper.Hue);
	case 1: return clampi(value, lower.Saturation, upper.Saturation);
	case 2: return clampi(value, lower.Luminance, upper.Luminance);
	}
	return value;
}

static void limit_change(HSL base, HSL *c)
{
	c->Hue = clampi(c->Hue, -180, 180);
	c->Saturation = clampi(c->Saturation, -base.Saturation, 100 - base.Saturation);
	c->Luminance = clampi(c->Luminance, -base.Luminance, 100 - base.Luminance);
}

void LimitChangeValue(int type, int bPriorityToL, HSL base, HSL lower, HSL upper, HSL *ioChange)
{
	(void)type; (void)bPriorityToL; (void)lower; (void)upper;
	limit_change(base, ioChange);
}

void convertUIValueToMlibValue(HSL *base, HSL *lower, HSL *upper, HSL *change)
{
	if (lower->Hue > base->Hue) lower->Hue -= 360;
	if (upper->Hue < base->Hue) upper->Hue += 360;
	limit_change(*base, change);
}

/* ---- images: 24 bpp, B,G,R ---- */

void partial(uint8_t *dst, unsigned int xOff, unsigned int yOff, unsigned int dstw, unsigned int dsth,
	unsigned int dstStride, uint8_t *src, unsigned int srcw, unsigned int srch, unsigned int srcStride)
{
	unsigned int x, y, sx, sy;
	for (y = 0; y < dsth; y++) {
		uint8_t *d = dst + (size_t)y * dstStride;
		sy = y + yOff;
		for (x = 0; x < dstw; x++, d += 3) {
			sx = x + xOff;
			if (sx < srcw && sy < srch) {
				const uint8_t *s = src + (size_t)sy * srcStride + (size_t)sx * 3;
				d[0] = s[0]; d[1] = s[1]; d[2] = s[2];
			} else {
				d[0] = d[1] = d[2] = 0;
			}
		}
	}
}

// nearest neighbour, sampling at pixel centres
void stretchEx(uint8_t *dst, unsigned int dstw, unsigned int dsth, unsigned int dstStride,
	uint8_t *src, unsigned int srcw, unsigned int srch, unsigned int srcStride)
{
	unsigned int x, y;
	if (srcw == 0 || srch == 0) return;
	for (y = 0; y < dsth; y++) {
		const uint8_t *srow = src + (size_t)((2ull * y + 1) * srch / (2ull * dsth)) * srcStride;
		uint8_t *d = dst + (size_t)y * dstStride;
		for (x = 0; x < dstw; x++, d += 3) {
			const uint8_t *s = srow + (size_t)((2ull * x + 1) * srcw / (2ull * dstw)) * 3;
			d[0] = s[0]; d[1] = s[1]; d[2] = s[2];
		}
	}
}

static void paint(uint8_t *p, int r, int g, int b) { p[0] = b; p[1] = g; p[2] = r; }

void YWarningImage(int w, int h, int stride, int maxRange, int minRange, uint8_t *buf)
{
	int x, y, v;
	for (y = 0; y < h; y++) {
		uint8_t *p = buf + (ptrdiff_t)y * stride;
		for (x = 0; x < w; x++, p += 3) {
			v = (299 * p[2] + 587 * p[1] + 114 * p[0] + 500) / 1000;
			if (v > maxRange) paint(p, 255, 0, 0);
			else if (v < minRange) paint(p, 0, 0, 255);
		}
	}
}

void RGBWarningImage(int w, int h, int stride, int maxRange, int minRange, uint8_t *buf)
{
	int x, y;
	for (y = 0; y < h; y++) {
		uint8_t *p = buf + (ptrdiff_t)y * stride;
		for (x = 0; x < w; x++, p += 3) {
			if (p[0] > maxRange || p[1] > maxRange || p[2] > maxRange) paint(p, 255, 0, 0);
			else if (p[0] < minRange || p[1] < minRange || p[2] < minRange) paint(p, 0, 0, 255);
		}
	}
}

// pixel as whole-unit HSL
static void pixel_hsl(const uint8_t *p, int o[3])
{
	double v[3] = { p[2] / 255.0, p[1] / 255.0, p[0] / 255.0 };
	ColorConv_RGBtoHSL(v, v);
	o[0] = (int)lround(v[0]) % 360; o[1] = (int)lround(v[1] * 100); o[2] = (int)lround(v[2] * 100);
}

void HSLWarningImage(int w, int h, int stride, HSL lower, HSL upper, uint8_t *buf)
{
	int x, y, c[3], g;
	for (y = 0; y < h; y++) {
		uint8_t *p = buf + (ptrdiff_t)y * stride;
		for (x = 0; x < w; x++, p += 3) {
			pixel_hsl(p, c);
			if (on_arc(c[0], lower.Hue, upper.Hue)
				&& c[1] >= lower.Saturation && c[1] <= upper.Saturation
				&& c[2] >= lower.Luminance && c[2] <= upper.Luminance) continue;
			// grey of the HSL lightness (max+min)/2
			g = (p[0] > p[1] ? (p[0] > p[2] ? p[0] : p[2]) : (p[1] > p[2] ? p[1] : p[2]))
			  + (p[0] < p[1] ? (p[0] < p[2] ? p[0] : p[2]) : (p[1] < p[2] ? p[1] : p[2]));
			g = (g + 1) / 2;
			paint(p, g, g, g);
		}
	}
}

// entry e of a 17-int partial list holds the colour c
static int holds(const int *e, const int c[3])
{
	double hh;
	return ColorConv_Holds(e, c[0], c[1], c[2], &hh);
}

void conflictWarningImageEx(int w, int h, int stride, uint8_t *buf, int *partialInfo, int *checkOnOff, int index, int *outConflict)
{
	int x, y, j, c[3], hit, count = partialInfo[1];
	const int *e = partialInfo + 2;

	if (index < 0 || index >= count) return;
	for (y = 0; y < h; y++) {
		uint8_t *p = buf + (ptrdiff_t)y * stride;
		for (x = 0; x < w; x++, p += 3) {
			pixel_hsl(p, c);
			if (!holds(e + index * 17, c)) continue;
			for (hit = 0, j = 0; j < index; j++)
				if (checkOnOff[j] && holds(e + j * 17, c)) { outConflict[j] = 1; hit = 1; }
			if (hit) paint(p, 255, 255, 255);
		}
	}
}
