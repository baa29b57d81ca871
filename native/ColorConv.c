/* ColorConv.c - the program's own colour library: conversions shared by WorkData and MLib */
#include <math.h>
#include "ColorConv.h"

void ColorConv_RGBtoHSL(const double rgb[3], double hsl[3])
{
	double r = rgb[0], g = rgb[1], b = rgb[2];
	double mx = fmax(r, fmax(g, b)), mn = fmin(r, fmin(g, b));
	double d = mx - mn, l = (mx + mn) / 2, h;

	// grey (also round-off noise after a Lab round trip) has no hue
	if (d < 1e-9) {
		hsl[0] = 0; hsl[1] = 0; hsl[2] = l;
		return;
	}
	if (mx == r)      h = (g - b) / d;
	else if (mx == g) h = (b - r) / d + 2;
	else              h = (r - g) / d + 4;
	h *= 60;
	if (h < 0) h += 360;
	if (h >= 360) h -= 360;
	hsl[0] = h;
	hsl[1] = d / (1 - fabs(2 * l - 1));
	hsl[2] = l;
}

void ColorConv_HSLtoRGB(const double hsl[3], double rgb[3])
{
	double h = fmod(hsl[0], 360), s = hsl[1], l = hsl[2];
	double c, x, m, r, g, b;

	if (h < 0) h += 360;
	c = (1 - fabs(2 * l - 1)) * s;
	x = c * (1 - fabs(fmod(h / 60, 2) - 1));
	m = l - c / 2;
	switch ((int)(h / 60) % 6) {
	case 0:  r = c; g = x; b = 0; break;
	case 1:  r = x; g = c; b = 0; break;
	case 2:  r = 0; g = c; b = x; break;
	case 3:  r = 0; g = x; b = c; break;
	case 4:  r = x; g = 0; b = c; break;
	default: r = c; g = 0; b = x; break;
	}
	rgb[0] = r + m; rgb[1] = g + m; rgb[2] = b + m;
}

// linear RGB -> XYZ (D65)
static const double kSRGB[9] = {
	0.4124564, 0.3575761, 0.1804375,
	0.2126729, 0.7151522, 0.0721750,
	0.0193339, 0.1191920, 0.9503041 };
static const double kAdobe[9] = {
	0.5767309, 0.1855540, 0.1881852,
	0.2973769, 0.6273491, 0.0752741,
	0.0270343, 0.0706872, 0.9911085 };
#define ADOBE_GAMMA (563.0 / 256.0)

static const double *matrix(int cs) { return cs == 2 ? kAdobe : kSRGB; }

// encoded -> linear (odd-symmetric so out-of-gamut values survive)
static double to_linear(int cs, double v)
{
	double a = fabs(v), r;
	if (cs == 2) r = pow(a, ADOBE_GAMMA);
	else r = a <= 0.04045 ? a / 12.92 : pow((a + 0.055) / 1.055, 2.4);
	return copysign(r, v);
}

static double from_linear(int cs, double v)
{
	double a = fabs(v), r;
	if (cs == 2) r = pow(a, 1 / ADOBE_GAMMA);
	else r = a <= 0.0031308 ? a * 12.92 : 1.055 * pow(a, 1 / 2.4) - 0.055;
	return copysign(r, v);
}

static void mul3(const double *m, const double *v, double *o)
{
	int i;
	for (i = 0; i < 3; i++)
		o[i] = m[i * 3] * v[0] + m[i * 3 + 1] * v[1] + m[i * 3 + 2] * v[2];
}

// white of the space (RGB 1,1,1), so RGB white is exactly L 100 a 0 b 0
static void white(int cs, double w[3])
{
	static const double one[3] = { 1, 1, 1 };
	mul3(matrix(cs), one, w);
}

static double lab_f(double t)
{
	const double e = 6.0 / 29;
	return t > e * e * e ? cbrt(t) : t / (3 * e * e) + 4.0 / 29;
}

static double lab_finv(double t)
{
	const double e = 6.0 / 29;
	return t > e ? t * t * t : 3 * e * e * (t - 4.0 / 29);
}

void ColorConv_RGBtoLab(int cs, const double rgb[3], double lab[3])
{
	double lin[3], xyz[3], w[3], fx, fy, fz;
	int i;

	for (i = 0; i < 3; i++) lin[i] = to_linear(cs, rgb[i]);
	mul3(matrix(cs), lin, xyz);
	white(cs, w);
	fx = lab_f(xyz[0] / w[0]); fy = lab_f(xyz[1] / w[1]); fz = lab_f(xyz[2] / w[2]);
	lab[0] = 116 * fy - 16;
	lab[1] = 500 * (fx - fy);
	lab[2] = 200 * (fy - fz);
}

void ColorConv_LabtoRGB(int cs, const double lab[3], double rgb[3])
{
	const double *m = matrix(cs);
	double w[3], xyz[3], lin[3], inv[9], det;
	double fy = (lab[0] + 16) / 116;
	int i;

	white(cs, w);
	xyz[0] = w[0] * lab_finv(fy + lab[1] / 500);
	xyz[1] = w[1] * lab_finv(fy);
	xyz[2] = w[2] * lab_finv(fy - lab[2] / 200);
	// inverse of the 3x3 matrix (cofactors)
	inv[0] = m[4] * m[8] - m[5] * m[7];
	inv[1] = m[2] * m[7] - m[1] * m[8];
	inv[2] = m[1] * m[5] - m[2] * m[4];
	inv[3] = m[5] * m[6] - m[3] * m[8];
	inv[4] = m[0] * m[8] - m[2] * m[6];
	inv[5] = m[2] * m[3] - m[0] * m[5];
	inv[6] = m[3] * m[7] - m[4] * m[6];
	inv[7] = m[1] * m[6] - m[0] * m[7];
	inv[8] = m[0] * m[4] - m[1] * m[3];
	det = m[0] * inv[0] + m[1] * inv[3] + m[2] * inv[6];
	for (i = 0; i < 9; i++) inv[i] /= det;
	mul3(inv, xyz, lin);
	for (i = 0; i < 3; i++) rgb[i] = from_linear(cs, lin[i]);
}

int ColorConv_Holds(const int *e, double h, double s, double l, double *hh)
{
	int k;
	if (s < e[7] || s > e[11] || l < e[8] || l > e[12]) return 0;
	for (k = -360; k <= 360; k += 360)
		if (h + k >= e[6] && h + k <= e[10]) {
			*hh = h + k;
			return 1;
		}
	return 0;
}
