/* ColorConv.h - the program's own colour library: conversions shared by WorkData and MLib */
#ifndef COLORCONV_H
#define COLORCONV_H

/* RGB 0..1, HSL: H 0..360, S and L 0..1 */
void ColorConv_RGBtoHSL(const double rgb[3], double hsl[3]);
/* hue may be outside 0..360 (wrapped) */
void ColorConv_HSLtoRGB(const double hsl[3], double rgb[3]);

/* cs 1 = sRGB, 2 = Adobe RGB (1998), D65; Lab L 0..100 */
void ColorConv_RGBtoLab(int cs, const double rgb[3], double lab[3]);
/* result not clamped */
void ColorConv_LabtoRGB(int cs, const double lab[3], double rgb[3]);

/* entry e of a partial list (lower H,S,L at e[6..8], upper at e[10..12], whole units, lower/upper
   hue unwrapped around the base) holds the colour h (0..360), s, l (0..100); *hh is h turned
   by -360, 0 or +360 into the entry's hue range */
int ColorConv_Holds(const int *e, double h, double s, double l, double *hh);

#endif
