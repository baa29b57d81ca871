/* MLib.c - the program's own colour library: builds the 3D colour table and its 10-grid resample */
#include <stdlib.h>
#include <math.h>
#include "../ColorConv.h"

// same layout as the C# structs (sequential)
typedef struct { int curve_num; int point_num; unsigned short table[4608]; } PSE_GAMMA_LUT;
typedef struct { unsigned int grid_num; unsigned int dim; double point[33 * 33 * 33 * 3]; } PSE_LUT_3D;
typedef struct { unsigned short dim; unsigned short generation_id; unsigned short point_num; unsigned short point[3 * 10 * 10 * 10]; } PSE_LUCKY_3D_2;

#define GRID 33
#define ENTRY 21	// ints per PF3 partial entry

static double clamp01(double v) { return v < 0 ? 0 : v > 1 ? 1 : v; }
static double wrap360(double h) { h = fmod(h, 360); return h < 0 ? h + 360 : h; }
static double wrap180(double d) { d = wrap360(d); return d > 180 ? d - 360 : d; }

// curve k at x (0..1), linear interpolation, result 0..1
static double curve(const PSE_GAMMA_LUT *g, int k, double x)
{
	const unsigned short *t = g->table + k * g->point_num;
	double pos = clamp01(x) * (g->point_num - 1);
	int i = (int)pos;
	if (i >= g->point_num - 1) return t[g->point_num - 1] / 65535.0;
	return (t[i] + (t[i + 1] - t[i]) * (pos - i)) / 65535.0;
}

// polynomial matrix: 3 rows x 20 terms, 4096 = 1
static void apply_matrix(const int *m, double c[3])
{
	double r = c[0], g = c[1], b = c[2], o[3];
	double t[20] = { r, g, b, r * r, g * g, b * b, r * g, g * b, b * r,
		r * r * r, g * g * g, b * b * b, r * r * g, r * r * b, g * g * r, g * g * b,
		b * b * r, b * b * g, r * g * b, 1 };
	int k, i;
	for (k = 0; k < 3; k++) {
		for (o[k] = 0, i = 0; i < 20; i++) o[k] += m[k * 20 + i] * t[i];
		o[k] = clamp01(o[k] / 4096);
	}
	for (k = 0; k < 3; k++) c[k] = o[k];
}

// lightness, saturation and hue curves of the six hues (c*6 + h), blended by hue
static void apply_lab_curves(const PSE_GAMMA_LUT *g, double hsl[3])
{
	int h0 = (int)(hsl[0] / 60) % 6, n, k;
	double t = (hsl[0] - h0 * 60) / 60, w, d, x, L = 0, S = 0, dh = 0;

	for (n = 0; n < 2; n++) {
		k = (h0 + n) % 6;
		w = n ? t : 1 - t;
		L += w * curve(g, k, hsl[2]);
		S += w * curve(g, 6 + k, hsl[1]);
		// hue: offset from the centre, -30..30 mapped to 0..1; the shift is read within
		// +-15, where the curve is not clipped, and holds beyond
		d = wrap180(hsl[0] - k * 60);
		x = (fmax(-15, fmin(15, d)) + 30) / 60;
		dh += w * (curve(g, 12 + k, x) - x) * 60;
	}
	hsl[0] = wrap360(hsl[0] + dh); hsl[1] = clamp01(S); hsl[2] = clamp01(L);
}

// add w x change (whole units) of entry e to an HSL colour (H degrees, S/L 0..1)
static void add_change(double hsl[3], const int *e, double w)
{
	hsl[0] = wrap360(hsl[0] + w * e[14]);
	hsl[1] = clamp01(hsl[1] + w * e[15] / 100);
	hsl[2] = clamp01(hsl[2] + w * e[16] / 100);
}

// defined colours: weight by hue distance from each base, smooth width at the edges
static void apply_defined(const int *part, double hsl[3])
{
	int j, count = part ? part[1] : 0;
	double in[3] = { hsl[0], hsl[1], hsl[2] };

	if (hsl[1] <= 0) return;	// greys have no hue
	for (j = 0; j < count; j++) {
		const int *e = part + 2 + j * ENTRY;
		double span = wrap360(e[10] - e[6]), half, sm = e[18], d, w;
		half = (span == 0 ? 360 : span) / 2;	// lower/upper may arrive wrapped into 0..359
		d = fabs(wrap180(in[0] - e[2]));	// weights from the incoming hue
		if (sm <= 0) w = d <= half;
		else w = d <= half - sm / 2 ? 1 : d >= half + sm / 2 ? 0 : (half + sm / 2 - d) / sm;
		if (w > 0) add_change(hsl, e, w);
	}
}

// specific colours: the first entry holding the colour applies, w 1 at the base hue, 0 at the limits
static void apply_specific(const int *part, double hsl[3])
{
	int j, count = part ? part[1] : 0;
	double hh, w;

	for (j = 0; j < count; j++) {
		const int *e = part + 2 + j * ENTRY;
		if (!ColorConv_Holds(e, hsl[0], hsl[1] * 100, hsl[2] * 100, &hh)) continue;
		if (hh <= e[2]) w = e[2] > e[6] ? (hh - e[6]) / (e[2] - e[6]) : 1;
		else w = e[10] > e[2] ? (e[10] - hh) / (e[10] - e[2]) : 1;
		add_change(hsl, e, w);
		return;
	}
}

PSE_LUT_3D *MLIBcreateRGBLUTforDotNet(PSE_GAMMA_LUT *mrgb, PSE_GAMMA_LUT *grgb, PSE_GAMMA_LUT *gab, int *matrix,
	int color_space, int part_num, int *part_definedcolor, int *part_specificcolor)
{
	PSE_LUT_3D *lut = malloc(sizeof(PSE_LUT_3D));
	double c[3], hsl[3], *p;
	int r, g, b, k;

	(void)color_space;	// HSL is taken on the RGB numbers of either space
	(void)part_num;		// base-style entries lead the specific list and are handled alike
	if (!lut) return NULL;
	lut->grid_num = GRID;
	lut->dim = 3;
	for (r = 0; r < GRID; r++)
	for (g = 0; g < GRID; g++)
	for (b = 0; b < GRID; b++) {
		c[0] = r / (GRID - 1.0); c[1] = g / (GRID - 1.0); c[2] = b / (GRID - 1.0);
		for (k = 0; k < 3; k++) c[k] = curve(mrgb, k, c[k]);
		apply_matrix(matrix, c);
		ColorConv_RGBtoHSL(c, hsl);
		apply_lab_curves(gab, hsl);
		apply_defined(part_definedcolor, hsl);
		apply_specific(part_specificcolor, hsl);
		ColorConv_HSLtoRGB(hsl, c);
		p = lut->point + ((r * GRID + g) * GRID + b) * 3;
		for (k = 0; k < 3; k++) p[k] = curve(grgb, k, c[k]);
	}
	return lut;
}

// trilinear lookup in the 33-grid table, channel ch
static double lookup(const PSE_LUT_3D *lut, const double in[3], int ch)
{
	int n = lut->grid_num, i0[3], k, corner;
	double f[3], v = 0, w;

	for (k = 0; k < 3; k++) {
		double pos = clamp01(in[k]) * (n - 1);
		i0[k] = (int)pos;
		if (i0[k] > n - 2) i0[k] = n - 2;
		f[k] = pos - i0[k];
	}
	for (corner = 0; corner < 8; corner++) {
		int dr = corner >> 2 & 1, dg = corner >> 1 & 1, db = corner & 1;
		w = (dr ? f[0] : 1 - f[0]) * (dg ? f[1] : 1 - f[1]) * (db ? f[2] : 1 - f[2]);
		v += w * lut->point[(((i0[0] + dr) * n + i0[1] + dg) * n + i0[2] + db) * 3 + ch];
	}
	return v;
}

void MLIBcalcLuckyFromLUT(PSE_LUT_3D *lut, PSE_GAMMA_LUT *linear, int color_space, PSE_LUCKY_3D_2 *lucky)
{
	int n = lucky->point_num, r, g, b, c, k;
	double in[3];

	(void)color_space;
	if (lucky->dim == 0) lucky->dim = 3;
	for (r = 0; r < n; r++)
	for (g = 0; g < n; g++)
	for (b = 0; b < n; b++) {
		int idx[3] = { r, g, b };
		for (k = 0; k < 3; k++)
			in[k] = curve(linear, k < linear->curve_num ? k : 0, idx[k] / (n - 1.0));
		for (c = 0; c < 3; c++)
			lucky->point[c * n * n * n + (r * n + g) * n + b] = (unsigned short)lround(clamp01(lookup(lut, in, c)) * 65535);
	}
}

void MLIBreleaseLUT(PSE_LUT_3D *lut)
{
	free(lut);
}
