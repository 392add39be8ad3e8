/*
 * Runs per-pixel color operations over a raw buffer of 32-bit pixels, where each method treats the
 * pointer as ww*hh contiguous pixels with no row padding. Most methods copy each pixel into a
 * local uint, edit its four bytes through a byte pointer and write it back to the same slot or to
 * the matching slot of a second buffer. Bytes 0, 1 and 2 are indexed into the blue, green and red
 * lookup tables of ImageLookupTables, and byte 3 is the top byte; every pixel these methods write
 * gets 255 there. The color-counting methods share one pattern: rent a block from
 * ImageLookupTables, use it as a bit set with one bit per 24-bit color, and hand it back on every
 * exit path. Grayscale, sepia and the color transfer take weights from ImageLookupTables and clamp
 * each result to the byte range with sign-mask arithmetic.
 */
using System;
internal sealed class PixelFilters
{
/// <summary>
/// Counts distinct 24-bit colors and stops as soon as a 257th one appears. It returns true in that
/// case with counter at 257, and otherwise returns false with counter holding the exact count. For
/// example, an image with 300 colors gives true and 257, and one with 12 colors gives false and 12.
/// counter is overwritten even when the method throws partway.
/// </summary>
internal static unsafe bool TryCountColorsUpTo256(int hh, int ww, uint *bmp, ref int counter)
{
PooledBlock d = null;
Exception e=null; int n, i;
int i1, i2;
uint *dpt, e0;
// The argument checks and the rent come before the try block, so their exceptions reach the caller
// unwrapped and no block is held yet.
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
d=ImageLookupTables.Rent2MBuffer();
if(d==null) throw new InvalidStateException();
// Any exception raised during the scan is wrapped in LookupMissException after the block is
// returned, so the pool gets the block back on the normal path, the early path and the failing
// path.
try
{
// e0 treats the rented block as a bit set with one bit per possible color: 2^24 bits, which is
// 524,288 uints or 2 MiB. The counts come out right only if those bits are clear when the block is
// handed over.
e0=(uint*)d.baseAddress;dpt=bmp;
n = ww*hh; counter = 0;
for(i=0;i<n;i++)
{
// The top byte is masked off, so two pixels that differ only in byte 3 count as one color, and the
// word index stays below 524,288. For color 0x0000A7, i2 is word 5 (0xA7 >> 5) and i1 is bit 7
// (0xA7 & 0x1F).
i1 = (int)(*dpt) & 0x00ffffff; i2 = i1 >> 5; i1 = (int)(*dpt) & 0x1f;
if((e0[i2] & (1 << i1)) == 0)
{
++counter;
// d is set to null after the return so that the catch handler cannot hand the same block back a
// second time.
if(counter > 256) { ImageLookupTables.Return2MBuffer(d); d=null; return true; }
// The bit is set only on the first sighting, so a later pixel with the same color skips the
// increment.
e0[i2] |= ((uint)1 << i1);
}
dpt += 1;
}
ImageLookupTables.Return2MBuffer(d); d = null;
return false;
}
catch(Exception ex){e=new LookupMissException(ex);if(d!=null) ImageLookupTables.Return2MBuffer(d); d=null; throw e;}
}


/// <summary>
/// Works like the 256 version with a caller-chosen limit. It returns true once more than maxcol
/// distinct colors are seen; for example, maxcol 4 on a five-color image gives true with counter 5.
/// Otherwise it returns false with the exact count.
/// </summary>
internal static unsafe bool TryCountColorsUpTo(int hh, int ww, uint *bmp, int maxcol, ref int counter)
{
PooledBlock d = null;
Exception e=null; int n, i;
int i1, i2;
uint *dpt, e0;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
// A limit below 1 is rejected, because even a one-pixel image would then exceed it at once.
if(maxcol<1) throw new InvalidArgumentException();
d=ImageLookupTables.Rent2MBuffer();
if(d==null) throw new InvalidStateException();
try
{
e0=(uint*)d.baseAddress;dpt=bmp;
n = ww*hh; counter = 0;
for(i=0;i<n;i++)
{
i1 = (int)(*dpt) & 0x00ffffff; i2 = i1 >> 5; i1 = (int)(*dpt) & 0x1f;
if((e0[i2] & (1 << i1)) == 0)
{
++counter;
// The test is strictly greater than, so an image with exactly maxcol colors still returns false.
if(counter > maxcol) { ImageLookupTables.Return2MBuffer(d); d=null; return true; }
e0[i2] |= ((uint)1 << i1);
}
dpt += 1;
}
ImageLookupTables.Return2MBuffer(d); d = null;
return false;
}
catch(Exception ex){e=new LookupMissException(ex);if(d!=null) ImageLookupTables.Return2MBuffer(d); d=null; throw e;}
}


/// <summary>
/// Reports whether every pixel has equal bytes 0, 1 and 2, ignoring byte 3. It reads only and holds
/// no pooled block.
/// </summary>
internal static unsafe bool IsGrayscale(int hh, int ww,uint* bmp)
{
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
var n = ww * hh;
int k, c=0;
byte r, g, b;
// t is the byte view of the current pixel and is derived again from dpt after each step.
byte* t = (byte*)&bmp[0];
uint* dpt = bmp;
for(int i=0; i<n; ++i)
{
    r = *t;
    g = *(t+1);
    b = *(t+2);
    bool c1 = r == g;
    bool c2 = r == b;
    // k is 1 when any of the three bytes differ; for example, (10,10,11) fails because r differs
    // from b.
    k = (c1 && c2) ? 0 : 1;
    c |= k;
    // c only ever gains bits, so it latches at 1 and the loop stops at the first non-gray pixel
    // instead of scanning the rest.
    if(c == 1)break;
    dpt += 1;
    t = (byte*)dpt;
}
// c is still 0 only if every pixel passed.
if(c == 0) return true;
return false;
}


/// <summary>
/// Returns the number of distinct 24-bit colors, using the same bit set as the Try methods but
/// without a limit. The result lies between 1 and the smaller of ww*hh and 2^24.
/// </summary>
internal static unsafe int CountDistinctColors(int hh, int ww, uint* bmp)
{
PooledBlock d=null;
Exception e=null;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
int n, i;
int i1, i2, counter = 0;
uint* dpt, e0;
d=ImageLookupTables.Rent2MBuffer();
if(d==null) throw new InvalidStateException();
try
{
e0=(uint*)d.baseAddress;
dpt = bmp;
n = ww * hh;
for(i=0;i<n;i++)
{
// Same word and bit split as above: the high 19 bits of the color select the uint and the low 5
// bits select the bit.
i1 = (int)(*dpt) & 0x00ffffff; i2 = i1 >> 5; i1 = (int)(*dpt) & 0x1f;
if((e0[i2] & (1 << i1)) == 0)
{
++counter;
e0[i2] |= ((uint)1 << i1);
}
dpt = dpt + 1;
}
ImageLookupTables.Return2MBuffer(d); d=null;
return counter;
}
catch(Exception ex){e=new LookupMissException(ex);if(d!=null) ImageLookupTables.Return2MBuffer(d); d=null; throw e;}
}


/// <summary>
/// Collects the distinct 24-bit colors and then overwrites the start of bmp with them in ascending
/// order, each with top byte 0xFF. It returns their count, and pixels from index counter onward
/// keep their old values. For example, pixels 0x00000010, 0xFF000005 and 0x00000010 give 2, with
/// bmp[0] = 0xFF000005 and bmp[1] = 0xFF000010 and bmp[2] unchanged.
/// </summary>
internal static unsafe int BuildColorPalette(int hh, int ww, uint *bmp)
{
PooledBlock d=null;
Exception e=null;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
int n, i;
int i1, i2, counter = 0, k = 0;
uint* dpt, e0;
d=ImageLookupTables.Rent2MBuffer();
if(d==null) throw new InvalidStateException();
try
{
e0=(uint*)d.baseAddress;
dpt = bmp;
n = ww * hh;
for(i=0;i<n;i++)
{
i1 = (int)(*dpt) & 0x00ffffff; i2 = i1 >> 5; i1 = (int)(*dpt) & 0x1f;
if((e0[i2] & (1 << i1)) == 0)
{
++counter;
e0[i2] |= ((uint)1 << i1);
}
dpt = dpt + 1;
}
// dpt is reset to the input buffer, so the palette replaces image data. The write index k never
// passes counter, and counter is at most ww*hh, so the writes stay inside the buffer.
dpt = bmp;
// The second pass visits every one of the 16,777,216 colors whatever the image size, which is what
// makes the palette come out sorted.
for(i=0;i<0x1000000;i++)
{
i2 = i >> 5; i1 = i & 0x1f;
if((e0[i2] & (1 << i1)) != 0)
{
// The bit index i doubles as the color value, and ORing 0xFF000000 sets the top byte.
dpt[k] = (uint)(i | unchecked((int)0xff000000));
k++;
}
}
ImageLookupTables.Return2MBuffer(d); d=null;
return counter;
}
catch(Exception ex){e=new LookupMissException(ex);if(d!=null) ImageLookupTables.Return2MBuffer(d); d=null; throw e;}
}


/// <summary>
/// Rewrites bmp in place as gray. method101 set to true inverts each pixel before the weighting.
/// </summary>
internal static unsafe void ApplyGrayscale(int hh, int ww, uint* bmp, bool method101)
{
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(method101==false)GrayscaleNormal(hh,ww,bmp);
else GrayscaleFromNegative(hh,ww,bmp);
}


/// <summary>
/// Forms a weighted gray from the three color bytes and writes it to all three bytes with byte 3 at
/// 255.
/// </summary>
static unsafe void GrayscaleNormal(int hh, int ww, uint *bmp)
{
int n, gray, sgn, i;
uint sample;
byte *p;
uint *dpt;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
n = ww * hh;
// p aliases the local sample, so byte edits change sample and the whole uint is stored back
// afterwards.
p =(byte *)&sample; dpt = bmp;
for(i=0;i<n;i++)
{
sample = *dpt;
// Adding 0.5 before truncating rounds the summed table weights half up for non-negative sums.
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[0]] + ImageLookupTables.GreenWeights[p[1]] + ImageLookupTables.RedWeights[p[2]]);
// sgn is -1 when gray is below 255 and 0 otherwise. The next line therefore keeps gray or
// substitutes 255: gray 100 stays 100, and gray 300 becomes 255.
sgn = (gray-255)>>31;
p[0] = (byte)((~sgn&255)|(sgn&gray));
p[1]=p[0]; p[2]=p[0]; p[3]=255;
*dpt = sample; dpt += 1;
}
}
/// <summary>
/// Same as the normal grayscale, but each of bytes 0 to 2 is first replaced by 255 minus itself.
/// </summary>
static unsafe void GrayscaleFromNegative(int hh, int ww, uint *bmp)
{
int n, gray, sgn, i;
uint sample;
byte *p;
uint *dpt;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample; dpt = bmp;
for(i=0;i<n;i++)
{
sample = *dpt;
// The inversion happens on the local copy before the table lookups, so the weights see the
// negative values.
p[0] = (byte)(255-p[0]);p[1]=(byte)(255-p[1]);p[2]=(byte)(255-p[2]);
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[0]] + ImageLookupTables.GreenWeights[p[1]] + ImageLookupTables.RedWeights[p[2]]);
sgn = (gray-255)>>31;
p[0] = (byte)((~sgn&255)|(sgn&gray));
p[1]=p[0]; p[2]=p[0]; p[3]=255;
*dpt = sample; dpt += 1;
}
}


/// <summary>
/// Rewrites bmp in place with the sepia tables. method101 set to true inverts bytes 0 to 2 first.
/// </summary>
internal static unsafe void ApplySepia(int hh, int ww, uint* bmp, bool method101)
{
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(method101==false)SepiaNormal(hh,ww,bmp);
else SepiaFromNegative(hh,ww,bmp);
}


/// <summary>
/// Each output byte is a rounded sum of three table lookups, one per input byte, so every output
/// channel mixes all three inputs.
/// </summary>
static unsafe void SepiaNormal(int hh, int ww, uint *bmp)
{
int n, sgn, i;
int red, grn, blu;
uint sample;
byte *p;
uint *dpt;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample; dpt = bmp;
for(i=0;i<n;i++)
{
sample = *dpt;
// All three sums read p before any byte is overwritten, so each output uses the original input
// values.
red = (int)(0.5+ImageLookupTables.SepiaRedR[p[2]] + ImageLookupTables.SepiaGreenR[p[1]] + ImageLookupTables.SepiaBlueR[p[0]]);
grn = (int)(0.5+ImageLookupTables.SepiaRedG[p[2]] + ImageLookupTables.SepiaGreenG[p[1]] + ImageLookupTables.SepiaBlueG[p[0]]);
blu = (int)(0.5+ImageLookupTables.SepiaRedB[p[2]] + ImageLookupTables.SepiaGreenB[p[1]] + ImageLookupTables.SepiaBlueB[p[0]]);
// Here sgn is -1 only when the sum exceeds 255, which is the reverse of the grayscale test. For
// example, blu 270 becomes 255 and blu 200 stays 200.
sgn = (255-blu)>>31; p[0] = (byte)((~sgn&blu)|(sgn&255));
sgn = (255-grn)>>31; p[1] = (byte)((~sgn&grn)|(sgn&255));
sgn = (255-red)>>31; p[2] = (byte)((~sgn&red)|(sgn&255));
p[3]=255;
*dpt = sample; dpt += 1;
}
}
/// <summary>
/// Sepia applied to the negative: bytes 0 to 2 are inverted and then fed through the same tables
/// and clamps.
/// </summary>
static unsafe void SepiaFromNegative(int hh, int ww, uint *bmp)
{
int n, sgn, i;
int red, grn, blu;
uint sample;
byte *p;
uint *dpt;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample; dpt = bmp;
for(i=0;i<n;i++)
{
sample = *dpt;
// This inversion must come before the three sums, since they read the inverted bytes.
p[0] = (byte)(255-p[0]);p[1]=(byte)(255-p[1]);p[2]=(byte)(255-p[2]);
red = (int)(0.5+ImageLookupTables.SepiaRedR[p[2]] + ImageLookupTables.SepiaGreenR[p[1]] + ImageLookupTables.SepiaBlueR[p[0]]);
grn = (int)(0.5+ImageLookupTables.SepiaRedG[p[2]] + ImageLookupTables.SepiaGreenG[p[1]] + ImageLookupTables.SepiaBlueG[p[0]]);
blu = (int)(0.5+ImageLookupTables.SepiaRedB[p[2]] + ImageLookupTables.SepiaGreenB[p[1]] + ImageLookupTables.SepiaBlueB[p[0]]);
sgn = (255-blu)>>31; p[0] = (byte)((~sgn&blu)|(sgn&255));
sgn = (255-grn)>>31; p[1] = (byte)((~sgn&grn)|(sgn&255));
sgn = (255-red)>>31; p[2] = (byte)((~sgn&red)|(sgn&255));
p[3]=255;
*dpt = sample; dpt += 1;
}
}


/// <summary>
/// Replaces each of bytes 0 to 2 with 255 minus itself and forces byte 3 to 255. For example,
/// 0x00102030 becomes 0xFFEFDFCF.
/// </summary>
internal static unsafe void Invert(int hh, int ww, uint *bmp)
{
int n, i;
uint sample;
byte *p;
uint *dpt;

if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
 sample = *dpt; p[0] = (byte)(255-p[0]);p[1]=(byte)(255-p[1]);p[2]=(byte)(255-p[2]);
 p[3]=255; *dpt = sample; dpt += 1;
}
}


/// <summary>
/// schannel is a bit mask of bytes to invert: bit 0 is byte 0, bit 1 is byte 1 and bit 2 is byte 2.
/// For example, 5 inverts bytes 0 and 2, and 7 inverts all three.
/// </summary>
internal static unsafe void InvertChannels(int hh, int ww, uint *bmp, int schannel)
{
int n, i;
uint sample;
byte *p;
uint *dpt;

if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(schannel<0 || schannel>7) throw new InvalidArgumentException();
// A mask of 0 returns before the loop, so the pixels stay as they were, including byte 3.
if(schannel==0) return;
n = ww * hh;
p =(byte *)&sample; dpt= bmp;

// Each case has its own loop, so the mask is tested once per call rather than once per pixel.
switch(schannel)
{
 case 0:throw new InvalidStateException();
 case 1: for(i=0;i<n;i++){ sample=*dpt;*p=(byte)(255 -*p);p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 2: for(i=0;i<n;i++){ sample=*dpt;p[1]=(byte)(255 -p[1]);p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 3: for(i=0;i<n;i++){ sample=*dpt;*p=(byte)(255 -*p);p[1]=(byte)(255 -p[1]);p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 4: for(i=0;i<n;i++){ sample=*dpt;p[2]=(byte)(255 -p[2]);p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 5: for(i=0;i<n;i++){ sample=*dpt;*p=(byte)(255 -*p);p[2]=(byte)(255-p[2]);p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 6: for(i=0;i<n;i++){ sample=*dpt;p[1]=(byte)(255-p[1]);p[2]=(byte)(255-p[2]);p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 7: for(i=0;i<n;i++){ sample=*dpt;*p=(byte)(255-*p) ;p[1]=(byte)(255-p[1]);p[2]=(byte)(255-p[2]);p[3]=0xff;*dpt = sample; dpt += 1;} break;
 default: throw new InvalidStateException();
}
}


/// <summary>
/// Inverts byte 0 only and copies the result into bytes 1 and 2, so bytes 1 and 2 of the input are
/// discarded. For example, byte 0 of 0x40 gives 0xBF in all three.
/// </summary>
internal static unsafe void InvertToGray(int hh, int ww, uint *bmp)
{
int n, i;
uint sample;
byte *p;
uint *dpt;

if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
 sample = *dpt; *(p+0) = (byte)(255-*p);
 p[1]=p[0]; p[2]=p[0]; p[3]=255;
 *dpt = sample; dpt += 1;
}
}


/// <summary>
/// Copies byte 0 into bytes 1 and 2 so each pixel becomes a gray of its byte-0 value.
/// </summary>
internal static unsafe void SpreadBlueToAll(int hh, int ww,  uint *bmp)
{
int n, i;
uint sample;
byte *p;
uint *dpt;

if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
n = ww *hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
 // ORing 0xFF000000 into sample sets byte 3 directly, the same effect as p[3] = 255 elsewhere.
 sample=*dpt; p[1]=*p; p[2]=*p; sample |= 0xff000000; *dpt = sample;
 dpt += 1;
}
}


/// <summary>
/// schannel is a bit mask of bytes to keep, with the same bit order as InvertChannels; every other
/// byte of bytes 0 to 2 is zeroed. For example, 3 keeps bytes 0 and 1 and zeroes byte 2, and 0
/// zeroes all three, leaving opaque black.
/// </summary>
internal static unsafe void ClearChannels(int hh, int ww, uint *bmp, int schannel)
{
int n, i;
uint sample;
byte *p;
uint *dpt;

if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(schannel<0 || schannel>7) throw new InvalidArgumentException();
// A mask of 7 keeps every byte, so the method returns without touching any pixel, byte 3 included.
if(schannel==7) return;
n = ww * hh;
p =(byte *)&sample; dpt= bmp;

switch(schannel)
{
 case 0: for(i=0;i<n;i++){ sample=*dpt;*p=0;p[1]=0;p[2]=0;p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 1: for(i=0;i<n;i++){ sample=*dpt;p[1]=0;p[2]=0;p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 2: for(i=0;i<n;i++){ sample=*dpt;*p=0;p[2]=0;p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 3: for(i=0;i<n;i++){ sample=*dpt;p[2]=0;p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 4: for(i=0;i<n;i++){ sample=*dpt;*p=0;p[1]=0;p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 5: for(i=0;i<n;i++){ sample=*dpt;p[1]=0;p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 6: for(i=0;i<n;i++){ sample=*dpt;*p=0;p[3]=0xff;*dpt = sample; dpt += 1;} break;
 case 7: throw new InvalidStateException();
 default: throw new InvalidStateException();
}
}


/// <summary>
/// Writes the gray version of bmp into zz and leaves bmp unchanged. zz must hold at least ww*hh
/// pixels.
/// </summary>
internal static unsafe void CopyGrayscale(int hh, int ww, uint* bmp, uint* zz, bool method101)
{
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
if(method101==false)CopyGrayscaleNormal(hh,ww,bmp,zz);
else CopyGrayscaleFromNegative(hh,ww,bmp, zz);
}


/// <summary>
/// Same arithmetic as GrayscaleNormal, but the result goes to zz. Each pixel is read into sample
/// before its slot in zz is written, so zz may be the same buffer as bmp.
/// </summary>
static unsafe void CopyGrayscaleNormal(int hh, int ww, uint* bmp, uint* zz)
{
int n, gray, sgn, i;
uint sample;
byte *p =(byte *)&sample;
uint *dpt, e0;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
n = ww*hh;
dpt = bmp;
e0=zz;
for(i=0;i<n;i++)
{
sample = *dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[0]] + ImageLookupTables.GreenWeights[p[1]] + ImageLookupTables.RedWeights[p[2]]);
sgn = (gray-255)>>31;
p[0] = (byte)((~sgn&255)|(sgn&gray));
p[1]=p[0]; p[2]=p[0]; p[3]=255;
*e0 = sample;
  dpt = dpt + 1;
  e0 +=1;
}
}


/// <summary>
/// Builds each output pixel from two sources. The gray and the two color differences come from the
/// bmp pixel, and the base level comes from byte 0 of the pixel already in zz. The result is
/// written back into zz with byte 3 at 255.
/// </summary>
internal static unsafe void TransformColorsTo(int hh, int ww, uint* bmp, uint* zz)
{
int n, gray, sgn, i;
uint sample, target;
byte *p =(byte *)&sample;
byte *q =(byte *)&target;
uint *dpt, e0;
int cr, cb, lc;
int c24, c25, c26;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
n = ww*hh;
dpt = bmp;
e0=zz;
for(i=0;i<n;i++)
{
sample = *dpt;
// zz is read as well as written, so it must already hold valid pixel data before the call.
target = *e0;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[0]] + ImageLookupTables.GreenWeights[p[1]] + ImageLookupTables.RedWeights[p[2]]);
sgn = (gray-255)>>31;
// gray is clamped to at most 255 so that the differences below stay within ±255.
gray = (~sgn&255)|(sgn&gray);
// Byte 2 minus gray ranges from -255 to 255, and the +256 offset moves it to an index from 1 to
// 511. For example, byte 2 of 200 with gray 120 reads entry 336.
cr = ImageLookupTables.ClampedCr[p[2] - gray + 256];
cb = ImageLookupTables.ClampedCb[p[0] - gray + 256];
// lc is byte 0 of the destination pixel, and each output channel adds a color offset to it.
lc = q[0];
c24=lc+ImageLookupTables.CrToRed[cr];
// The first two steps clamp c24 to 0..255: a negative sign mask zeroes it, and then a negative 255
// - c24 swaps in 255. For example, -10 becomes 0, 300 becomes 255 and 128 stays 128.
sgn = c24 >> 31; c24 = (~sgn)&c24;
sgn=255-c24; c24=(~(sgn>>31))&c24|(sgn>>31&255);
c25=lc+ImageLookupTables.CrToGreen[cr]+ImageLookupTables.CbToGreen[cb];
sgn = c25 >> 31; c25 = (~sgn)&c25;
sgn=255-c25; c25=(~(sgn>>31))&c25|(sgn>>31&255);
c26=lc+ImageLookupTables.CbToBlue[cb];
sgn = c26 >> 31; c26 = (~sgn)&c26;
sgn=255-c26; c26=(~(sgn>>31))&c26|(sgn>>31&255);
// The results go out in reverse order of computation: c26 to byte 0, c25 to byte 1 and c24 to byte
// 2.
q[0] = (byte)(c26);q[1] = (byte)(c25);q[2] = (byte)(c24);q[3]=255;
*e0 = target;
  dpt = dpt + 1;
  e0 +=1;
}
}


/// <summary>
/// Inverts bytes 0 to 2 of each source pixel, grays them with the weight tables, and stores the
/// result in zz; bmp is left unchanged.
/// </summary>
static unsafe void CopyGrayscaleFromNegative(int hh, int ww, uint* bmp, uint* zz)
{
int n, gray, sgn, i;
uint sample;
byte *p =(byte *)&sample;
uint *dpt, e0;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
n = ww*hh;
dpt = bmp;
e0=zz;
for(i=0;i<n;i++)
{
sample = *dpt;
p[0] = (byte)(255-p[0]);p[1]=(byte)(255-p[1]);p[2]=(byte)(255-p[2]);
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[0]] + ImageLookupTables.GreenWeights[p[1]] + ImageLookupTables.RedWeights[p[2]]);
sgn = (gray-255)>>31;
p[0] = (byte)((~sgn&255)|(sgn&gray));
p[1]=p[0]; p[2]=p[0]; p[3]=255;
*e0 = sample;
  dpt = dpt + 1;
  e0 +=1;
}
}


/// <summary>
/// Writes the sepia version of bmp into zz and leaves bmp unchanged. method101 set to true selects
/// the negative variant.
/// </summary>
internal static unsafe void CopySepia(int hh, int ww, uint* bmp, uint* zz, bool method101)
{
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
if(method101==false)CopySepiaNormal(hh,ww,bmp,zz);
else CopySepiaFromNegative(hh,ww,bmp, zz);
}


/// <summary>
/// Same sums and clamps as SepiaNormal, but the result goes to the same index in zz.
/// </summary>
static unsafe void CopySepiaNormal(int hh, int ww, uint* bmp, uint* zz)
{
int n, sgn, i;
int red, grn, blu;
uint sample;
byte *p =(byte *)&sample;
uint *dpt, e0;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
n = ww*hh;
dpt = bmp;
e0=zz;
for(i=0;i<n;i++)
{
sample = *dpt;
red = (int)(0.5+ImageLookupTables.SepiaRedR[p[2]] + ImageLookupTables.SepiaGreenR[p[1]] + ImageLookupTables.SepiaBlueR[p[0]]);
grn = (int)(0.5+ImageLookupTables.SepiaRedG[p[2]] + ImageLookupTables.SepiaGreenG[p[1]] + ImageLookupTables.SepiaBlueG[p[0]]);
blu = (int)(0.5+ImageLookupTables.SepiaRedB[p[2]] + ImageLookupTables.SepiaGreenB[p[1]] + ImageLookupTables.SepiaBlueB[p[0]]);
sgn = (255-blu)>>31; p[0] = (byte)((~sgn&blu)|(sgn&255));
sgn = (255-grn)>>31; p[1] = (byte)((~sgn&grn)|(sgn&255));
sgn = (255-red)>>31; p[2] = (byte)((~sgn&red)|(sgn&255));
p[3]=255;
*e0 = sample;
  dpt = dpt + 1;
  e0 +=1;
}
}


/// <summary>
/// Same as SepiaFromNegative, but the result goes to zz.
/// </summary>
static unsafe void CopySepiaFromNegative(int hh, int ww, uint* bmp, uint* zz)
{
int n, sgn, i;
int red, grn, blu;
uint sample;
byte *p =(byte *)&sample;
uint *dpt, e0;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
n = ww*hh;
dpt = bmp;
e0=zz;
for(i=0;i<n;i++)
{
sample = *dpt;
p[0] = (byte)(255-p[0]);p[1]=(byte)(255-p[1]);p[2]=(byte)(255-p[2]);
red = (int)(0.5+ImageLookupTables.SepiaRedR[p[2]] + ImageLookupTables.SepiaGreenR[p[1]] + ImageLookupTables.SepiaBlueR[p[0]]);
grn = (int)(0.5+ImageLookupTables.SepiaRedG[p[2]] + ImageLookupTables.SepiaGreenG[p[1]] + ImageLookupTables.SepiaBlueG[p[0]]);
blu = (int)(0.5+ImageLookupTables.SepiaRedB[p[2]] + ImageLookupTables.SepiaGreenB[p[1]] + ImageLookupTables.SepiaBlueB[p[0]]);
sgn = (255-blu)>>31; p[0] = (byte)((~sgn&blu)|(sgn&255));
sgn = (255-grn)>>31; p[1] = (byte)((~sgn&grn)|(sgn&255));
sgn = (255-red)>>31; p[2] = (byte)((~sgn&red)|(sgn&255));
p[3]=255;
*e0 = sample;
  dpt = dpt + 1;
  e0 +=1;
}
}


/// <summary>
/// Writes the inversion of bytes 0 to 2 into zz with byte 3 at 255; bmp is only read.
/// </summary>
internal static unsafe void CopyInvertedTo(int hh, int ww, uint *bmp, uint *zz)
{
int n, i;
uint sample;
byte *p;
uint *dpt, e0;

if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;e0=zz;
for(i=0;i<n;i++)
{
 sample = *dpt; p[0] = (byte)(255-p[0]);p[1]=(byte)(255-p[1]);p[2]=(byte)(255-p[2]);
 p[3]=255; *e0 = sample; dpt += 1; e0 += 1;
}
}


/// <summary>
/// Writes 255 minus byte 0 into bytes 0, 1 and 2 of each zz pixel, so bytes 1 and 2 of the source
/// do not affect the result.
/// </summary>
internal static unsafe void CopyInvertedToGray(int hh, int ww, uint *bmp, uint *zz)
{
int n, i;
uint sample;
byte *p;
uint *dpt, e0;

if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;e0=zz;
for(i=0;i<n;i++)
{
 sample = *dpt; *(p+0) = (byte)(255-*p);
 p[1]=p[0]; p[2]=p[0]; p[3]=255;
 *e0 = sample; dpt += 1; e0 += 1;
}
}


/// <summary>
/// Same keep-mask as ClearChannels, written to zz.
/// </summary>
internal static unsafe void CopyClearedChannelsTo(int hh, int ww, uint *bmp, uint *zz, int schannel)
{
int n, i;
uint sample;
byte *p;
uint *dpt, e0;

if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
if(schannel<0 || schannel>7) throw new InvalidArgumentException();
// A mask of 7 returns before any write, so zz keeps whatever it held before the call.
if(schannel==7) return;
n = ww * hh;
p =(byte *)&sample; dpt= bmp; e0=zz;

switch(schannel)
{
 case 0: for(i=0;i<n;i++){ sample=*dpt;*p=0;p[1]=0;p[2]=0;p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 1: for(i=0;i<n;i++){ sample=*dpt;p[1]=0;p[2]=0;p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 2: for(i=0;i<n;i++){ sample=*dpt;*p=0;p[2]=0;p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 3: for(i=0;i<n;i++){ sample=*dpt;p[2]=0;p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 4: for(i=0;i<n;i++){ sample=*dpt;*p=0;p[1]=0;p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 5: for(i=0;i<n;i++){ sample=*dpt;p[1]=0;p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 6: for(i=0;i<n;i++){ sample=*dpt;*p=0;p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 7: throw new InvalidStateException();
 default: throw new InvalidStateException();
}
}


/// <summary>
/// Same invert-mask as InvertChannels, written to zz.
/// </summary>
internal static unsafe void CopyInvertedChannelsTo(int hh, int ww, uint *bmp, uint *zz, int schannel)
{
int n, i;
uint sample;
byte *p;
uint *dpt, e0;

if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(zz==null) throw new InvalidArgumentException();
if(schannel<0 || schannel>7) throw new InvalidArgumentException();
// A mask of 0 returns without writing, so zz is left as it was.
if(schannel==0) return;
n = ww * hh;
p =(byte *)&sample; dpt= bmp; e0=zz;

switch(schannel)
{
 case 0:throw new InvalidStateException();
 case 1: for(i=0;i<n;i++){ sample=*dpt;*p=(byte)(255 -*p);p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 2: for(i=0;i<n;i++){ sample=*dpt;p[1]=(byte)(255 -p[1]);p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 3: for(i=0;i<n;i++){ sample=*dpt;*p=(byte)(255 -*p);p[1]=(byte)(255 -p[1]);p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 4: for(i=0;i<n;i++){ sample=*dpt;p[2]=(byte)(255 -p[2]);p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 5: for(i=0;i<n;i++){ sample=*dpt;*p=(byte)(255 -*p);p[2]=(byte)(255-p[2]);p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 6: for(i=0;i<n;i++){ sample=*dpt;p[1]=(byte)(255-p[1]);p[2]=(byte)(255-p[2]);p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 case 7: for(i=0;i<n;i++){ sample=*dpt;*p=(byte)(255-*p) ;p[1]=(byte)(255-p[1]);p[2]=(byte)(255-p[2]);p[3]=0xff;*e0 = sample; dpt += 1; e0 += 1;} break;
 default: throw new InvalidStateException();
}
}


/// <summary>
/// Turns each pixel into opaque black when byte 0 is below clr, and into 0xFFFFFFFF otherwise.
/// </summary>
internal static unsafe void SetAlphaByBlueThreshold(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
// clr is limited to 1..254, so both outcomes stay possible: byte 0 of 0 is always below it, and
// byte 0 of 255 never is.
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
 sample=*dpt;
 // Subtraction binds before the shift, so i1 is -1 when byte 0 < clr and 0 otherwise. Then ~i1 |
 // (i1 & 0xFF000000) gives 0xFF000000 or 0xFFFFFFFF; with clr 128, byte 0 of 100 gives black and
 // 200 gives white.
 i1=*p-clr>>31;
 *dpt=(uint)(~i1|i1 & unchecked((int)0xff000000));
 dpt += 1;
}
}


/// <summary>
/// Sets byte 2 to 0 when it is below clr and to 255 otherwise. Bytes 0 and 1 are kept and byte 3 is
/// forced to 255.
/// </summary>
internal static unsafe void PixelPool(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
 sample=*dpt;
 // The byte cast of ~i1 is 0 when i1 is -1 and 255 when i1 is 0, which makes byte 2 a two-level
 // value.
 i1=*(p+2)-clr>>31;
 *(p + 2)=(byte)~i1;p[3]=0xff;
 *dpt=sample;
 dpt += 1;
}
}


/// <summary>
/// Same two-level threshold as PixelPool, applied to byte 1 instead of byte 2.
/// </summary>
internal static unsafe void SetAlphaByGreenThreshold(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
 sample=*dpt;
 i1=*(p+1)-clr>>31;
 *(p + 1)=(byte)~i1;p[3]=0xff;
 *dpt=sample;
 dpt += 1;
}
}


/// <summary>
/// Same two-level threshold applied to byte 0, in place.
/// </summary>
internal static unsafe void InvertBlueByThreshold(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
 sample=*dpt;
 i1=*p-clr>>31;
 *p=(byte)~i1;p[3]=0xff;
 *dpt=sample;
 dpt += 1;
}
}


/// <summary>
/// Same black-or-white result as SetAlphaByBlueThreshold, but written to dst with bmp left
/// unchanged.
/// </summary>
internal static unsafe void CopyAlphaByBlueThresholdTo(int hh, int ww, uint* bmp, uint* dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*upt=(uint)(~i1|i1 & unchecked((int)0xff000000));
dpt += 1;upt+=1;
}
}


/// <summary>
/// Thresholds byte 2 to 0 or 255, keeps bytes 0 and 1, and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyAlphaByRedThresholdTo(int hh, int ww, uint* bmp, uint* dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+2)-clr>>31;
*(p +2)=(byte)~i1;p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Thresholds byte 1 to 0 or 255 and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyAlphaByGreenThresholdTo(int hh, int ww, uint* bmp, uint* dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+1)-clr>>31;
*(p +1)=(byte)~i1;p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Thresholds byte 0 to 0 or 255 and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyInvertedBlueThresholdTo(int hh, int ww, uint* bmp, uint* dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*p=(byte)~i1;p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Same black-or-white rule as SetAlphaByBlueThreshold, applied in place on bmp.
/// </summary>
internal static unsafe void SetAlphaByBlueThresholdCopy(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*dpt=(uint)(~i1|i1 & unchecked((int)0xff000000));
dpt += 1;
}
}


/// <summary>
/// Thresholds byte 2 to 0 or 255 in place, keeping bytes 0 and 1.
/// </summary>
internal static unsafe void SetAlphaByRedThresholdCopy(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+2)-clr>>31;
*(p + 2)=(byte)~i1;p[3]=0xff;
*dpt=sample;
dpt += 1;
}
}


/// <summary>
/// Thresholds byte 1 to 0 or 255 in place.
/// </summary>
internal static unsafe void SetAlphaByGreenThresholdCopy(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+1)-clr>>31;
*(p + 1)=(byte)~i1;p[3]=0xff;
*dpt=sample;
dpt += 1;
}
}


/// <summary>
/// Thresholds byte 0 to 0 or 255 in place.
/// </summary>
internal static unsafe void InvertBlueThresholdCopy(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*p=(byte)~i1;p[3]=0xff;
*dpt=sample;
dpt += 1;
}
}


/// <summary>
/// Thresholds byte 2 to 0 or 255 and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyInvertedRedThresholdTo(int hh, int ww, uint* bmp, uint* dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+2)-clr>>31;
*(p +2)=(byte)~i1;p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Thresholds byte 1 to 0 or 255 and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyInvertedGreenThresholdTo(int hh, int ww, uint* bmp, uint* dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+1)-clr>>31;
*(p +1)=(byte)~i1;p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Thresholds byte 0 to 0 or 255 and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyInvertedBlueThresholdOnly(int hh, int ww, uint* bmp, uint* dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*p=(byte)~i1;p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Writes 0xFF000000 to dst where byte 0 is below clr and 0xFFFFFFFF elsewhere.
/// </summary>
internal static unsafe void CopyAlphaByBlueThresholdWithDest(int hh, int ww, uint* bmp, uint* dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*upt=(uint)(~i1|i1 & unchecked((int)0xff000000));
dpt += 1;upt+=1;
}
}


/// <summary>
/// Keeps pixels whose byte 0 is below clr, with byte 3 forced to 255, and turns the rest into
/// 0xFFFFFFFF.
/// </summary>
internal static unsafe void ThresholdInvertRed(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;

for(i=0;i<n;i++)
{
sample=*dpt;
// & binds before |, so the result is ~i1 | (i1 & (sample | 0xFF000000)). With clr 100, 0x00123456
// (byte 0 is 86) becomes 0xFF123456, and any byte 0 of 100 or more gives 0xFFFFFFFF.
i1=*p-clr>>31;
*dpt=(uint)~i1|(uint)i1 & (0xff000000|sample);
dpt += 1;
}
}


/// <summary>
/// Leaves byte 2 alone when it is below clr and raises it to 255 otherwise. With clr 100, 80 stays
/// 80 and 150 becomes 255.
/// </summary>
internal static unsafe void ThresholdInvertGreen(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+2)-clr>>31;
*(p +2)=(byte)(~i1|(i1 & *(p+2)));
p[3]=0xff;
*dpt=sample;
dpt += 1;
}
}


/// <summary>
/// Same saturating threshold applied to byte 1.
/// </summary>
internal static unsafe void ThresholdInvertGreenInPlace(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+1)-clr>>31;
*(p +1)=(byte)(~i1|(i1 & *(p+1)));
p[3]=0xff;
*dpt=sample;
dpt += 1;
}
}


/// <summary>
/// Same saturating threshold applied to byte 0.
/// </summary>
internal static unsafe void ThresholdInvertBlue(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*p=(byte)(~i1|(i1 & *p));
p[3]=0xff;
*dpt=sample;
 dpt += 1;
}
}


/// <summary>
/// Saturates byte 2 at or above clr to 255 and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyThresholdInvertRedTo(int hh, int ww, uint* bmp, uint *dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+2)-clr>>31;
*(p +2)=(byte)(~i1|(i1 & *(p+2)));
p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Saturates byte 1 at or above clr to 255 and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyThresholdInvertGreenTo(int hh, int ww, uint* bmp, uint *dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+1)-clr>>31;
*(p +1)=(byte)(~i1|(i1 & *(p+1)));
p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Saturates byte 0 at or above clr to 255 and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyThresholdInvertBlueTo(int hh, int ww, uint* bmp, uint *dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*p=(byte)(~i1|(i1 & *p));
p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Same rule as ThresholdInvertRed, written to dst: a pixel whose byte 0 is below clr is copied as
/// opaque, and the rest become 0xFFFFFFFF.
/// </summary>
internal static unsafe void CopyAlphaThresholdBlueTo(int hh, int ww, uint* bmp, uint *dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(dst==null) throw new InvalidArgumentException();
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*upt=(uint)~i1|(uint)i1 & (0xff000000|sample);
dpt += 1;upt+=1;
}
}


/// <summary>
/// The opposite split to ThresholdInvertRed: pixels whose byte 0 is below clr become 0xFF000000,
/// and the rest are kept with byte 3 forced to 255.
/// </summary>
internal static unsafe void ThresholdAlphaMask(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
// With i1 at -1, the first term vanishes and the second gives opaque black. With i1 at 0, the
// first term keeps the pixel and the second adds nothing.
i1=*p-clr>>31;
*dpt=(uint)~i1 & (0xff000000|sample) | (uint)(i1 & unchecked((int)0xff000000));
dpt += 1;
}
}


/// <summary>
/// Zeroes byte 2 when it is below clr and keeps it otherwise. With clr 100, 80 becomes 0 and 150
/// stays 150.
/// </summary>
internal static unsafe void ClearRedThreshold(int hh, int ww, uint* bmp,int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+2)-clr>>31;
*(p +2)=(byte)(~i1 & *(p+2));
p[3]=0xff;
*dpt=sample;
dpt += 1;
}
}


/// <summary>
/// Zeroes byte 1 when it is below clr and keeps it otherwise.
/// </summary>
internal static unsafe void ClearGreenThreshold(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+1)-clr>>31;
*(p +1)=(byte)(~i1 & *(p+1));
p[3]=0xff;
*dpt=sample;
dpt += 1;
}
}


/// <summary>
/// Zeroes byte 0 when it is below clr and keeps it otherwise.
/// </summary>
internal static unsafe void ClearBlueThreshold(int hh, int ww, uint* bmp, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*p=(byte)(~i1 & *p);
p[3]=0xff;
*dpt=sample;
dpt += 1;
}
}


/// <summary>
/// Zeroes byte 2 below clr and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyClearRedThresholdTo(int hh, int ww, uint* bmp, uint *dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(dst==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+2)-clr>>31;
*(p +2)=(byte)(~i1 & *(p+2));
p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Zeroes byte 1 below clr and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyClearGreenThresholdTo(int hh, int ww, uint* bmp, uint *dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(dst==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*(p+1)-clr>>31;
*(p +1)=(byte)(~i1 & *(p+1));
p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Zeroes byte 0 below clr and writes the pixel to dst.
/// </summary>
internal static unsafe void CopyClearBlueThresholdTo(int hh, int ww, uint* bmp, uint *dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(dst==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*p=(byte)(~i1 & *p);
p[3]=0xff;
*upt=sample;
dpt += 1;upt+=1;
}
}


/// <summary>
/// Same black-or-keep rule as ThresholdAlphaMask, written to dst.
/// </summary>
internal static unsafe void CopyClearAlphaThresholdTo(int hh, int ww, uint* bmp, uint *dst, int clr)
{
int n, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
int i1;
if(bmp==null) throw new InvalidArgumentException();
if(dst==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(clr<1 || clr>254) throw new InvalidArgumentException();
n = ww * hh;
p =(byte *)&sample;
dpt=bmp;
upt=dst;
for(i=0;i<n;i++)
{
sample=*dpt;
i1=*p-clr>>31;
*upt=(uint)~i1 & (0xff000000|sample) | (uint)(i1 & unchecked((int)0xff000000));
dpt += 1;upt+=1;
}
}


/// <summary>
/// Writes the same value to every pixel. Its top byte is forced to 0xFF, so a clr of 0x00336699 is
/// stored as 0xFF336699.
/// </summary>
internal static unsafe void FillWithColor(int hh, int ww, uint* bmp, uint clr)
{
int n, i;
uint sample;
uint *dpt;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
sample = clr | 0xff000000;
n = ww * hh;
dpt=bmp;
for(i=0;i<n;i++)
{
*dpt=sample;
dpt += 1;
}
}


/// <summary>
/// n selects how the gray is formed. Cases 0 to 5 feed bytes 0, 1 and 2 into the blue, green and
/// red weight tables in different orders, and cases 6 to 8 copy byte 0, 1 or 2 directly.
/// </summary>
internal static unsafe void ConvertToGrayscaleByChannel(int hh, int ww, uint *bmp, uint n)
{
int gray, sgn, i;
uint sample;
byte *p;
uint *dpt;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
// n is unsigned, so negative codes cannot occur and this one check bounds it to 0..8.
if(n>8) throw new InvalidArgumentException();
int count = ww * hh;
p=(byte*)&sample;dpt=bmp;switch(n)
{
// Case 0 uses the natural order, the same as GrayscaleNormal.
case 0 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[0]] + ImageLookupTables.GreenWeights[p[1]] + ImageLookupTables.RedWeights[p[2]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*dpt=sample;dpt += 1;
}
return;
// Bytes 1 and 2 swap tables here: byte 2 goes through the green weights and byte 1 through the red
// weights.
case 1 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[0]] + ImageLookupTables.GreenWeights[p[2]] + ImageLookupTables.RedWeights[p[1]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*dpt=sample;dpt += 1;
}
return;
case 2 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[1]] + ImageLookupTables.GreenWeights[p[0]] + ImageLookupTables.RedWeights[p[2]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*dpt=sample;dpt += 1;
}
return;
case 3 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[1]] + ImageLookupTables.GreenWeights[p[2]] + ImageLookupTables.RedWeights[p[0]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*dpt=sample;dpt += 1;
}
return;
case 4 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[2]] + ImageLookupTables.GreenWeights[p[1]] + ImageLookupTables.RedWeights[p[0]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*dpt=sample;dpt += 1;
}
return;
case 5 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[2]] + ImageLookupTables.GreenWeights[p[0]] + ImageLookupTables.RedWeights[p[1]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*dpt=sample;dpt += 1;
}
return;
case 6 :
for(i=0; i<count; i++)
{
sample=*dpt;
// A single byte is at most 255, so the clamp below never changes it.
gray = *p;
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*dpt=sample;dpt += 1;
}
return;
case 7 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = *(p + 1);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*dpt=sample;dpt += 1;
}
return;
case 8 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = *(p + 2);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*dpt=sample;dpt += 1;
}
return;
default:return;}
}


/// <summary>
/// Writes a gray version of bmp into dst. Codes 0 to 8 match ConvertToGrayscaleByChannel; codes 9
/// to 27 use fixed-point blends of the three bytes built from shifts.
/// </summary>
internal static unsafe void ApplyAveragingFilter(int hh, int ww, uint *bmp, uint *dst, uint n)
{
int gray, sgn, i;
uint sample;
byte *p;
uint *dpt;
uint *upt;
if(bmp==null) throw new InvalidArgumentException();
if(ww<1) throw new InvalidArgumentException();
if(hh<1) throw new InvalidArgumentException();
if(dst==null) throw new InvalidArgumentException();
// n is unsigned and capped at 27, so only the listed cases can run.
if(n>27) throw new InvalidArgumentException();
int count = ww * hh;
p=(byte*)&sample;dpt=bmp;upt=dst;switch(n)
{
#region case 
case 0 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[0]] + ImageLookupTables.GreenWeights[p[1]] + ImageLookupTables.RedWeights[p[2]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 1 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[0]] + ImageLookupTables.GreenWeights[p[2]] + ImageLookupTables.RedWeights[p[1]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 2 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[1]] + ImageLookupTables.GreenWeights[p[0]] + ImageLookupTables.RedWeights[p[2]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 3 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[1]] + ImageLookupTables.GreenWeights[p[2]] + ImageLookupTables.RedWeights[p[0]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 4 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[2]] + ImageLookupTables.GreenWeights[p[1]] + ImageLookupTables.RedWeights[p[0]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 5 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(0.5+ImageLookupTables.BlueWeights[p[2]] + ImageLookupTables.GreenWeights[p[0]] + ImageLookupTables.RedWeights[p[1]]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 6 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = *p;
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 7 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = *(p + 1);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 8 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = *(p + 2);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Each byte is halved with rounding and the halves are added. Bytes 0 and 1 of 255 give 128 + 128
// = 256, which the clamp turns into 255.
case 9 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 1)>>1) + ((*(p + 1) + 1)>>1);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 10 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 1)>>1) + ((*(p + 2) + 1)>>1);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 11 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*(p + 1) + 1)>>1) + ((*(p + 2) + 1)>>1);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 1/2 for byte 0 and 1/4 each for bytes 1 and 2; all-255 input sums to 128 + 64 + 64 =
// 256 before the clamp.
case 12 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 1)>>1) + ((*(p + 1) + 2)>>2) + ((*(p + 2) + 2)>>2);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 13 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 2)>>2) + ((*(p + 1) + 1)>>1) + ((*(p + 2) + 2)>>2);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 14 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 2)>>2) + ((*(p + 1) + 2)>>2) + ((*(p + 2) + 1)>>1);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// GrayRamp entries are summed and truncated without the 0.5 bias, so the result rounds down.
case 15 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = (int)(ImageLookupTables.GrayRamp[*p] + ImageLookupTables.GrayRamp[*(p + 1)] + ImageLookupTables.GrayRamp[*(p + 2)]);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 3/4 for byte 0 (as 1/2 + 1/4) and 1/8 each for bytes 1 and 2. All-255 input gives
// 128 + 64 + 32 + 32 = 256, then 255.
case 16 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 2)>>1) + ((*p + 2)>>2) + ((*(p + 1) + 2)>>3) + ((*(p + 2) + 1)>>3);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 17 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 2)>>1) + ((*p + 2)>>2) + ((*(p + 1) + 2)>>3) + ((*(p + 2) + 1)>>3);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 3/4 for byte 1 and 1/8 each for bytes 2 and 0.
case 18 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*(p + 1) + 2)>>1) + ((*(p + 1) + 2)>>2) + ((*(p + 2) + 2)>>3) + ((*p + 1)>>3);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 5/8 for byte 0 (as 1/2 + 1/8), 1/4 for byte 1 and 1/8 for byte 2.
case 19 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 2)>>1) + ((*p + 2)>>3) + ((*(p + 1) + 2)>>2) + ((*(p + 2) + 1)>>3);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 5/8 for byte 1, 1/4 for byte 2 and 1/8 for byte 0.
case 20 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*(p + 1) + 2)>>1) + ((*(p + 1) + 2)>>3) + ((*(p + 2) + 2)>>2) + ((*p + 1)>>3);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
case 21 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 2)>>1) + ((*p + 2)>>3) + ((*(p + 1) + 2)>>2) + ((*(p + 2) + 1)>>3);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 3/8 for byte 0 (as 1/8 + 1/4), 1/8 for byte 1 and 1/2 for byte 2.
case 22 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 2)>>3) + ((*p + 2)>>2) + ((*(p + 1) + 2)>>3) + ((*(p + 2) + 2)>>1);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 3/8 for byte 1, 1/8 for byte 2 and 1/2 for byte 0.
case 23 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*(p + 1) + 2)>>3) + ((*(p + 1) + 2)>>2) + ((*(p + 2) + 2)>>3) + ((*p + 2)>>1);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 3/8 for byte 2, 1/8 for byte 0 and 1/2 for byte 1.
case 24 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*(p + 2) + 2)>>3) + ((*(p + 2) + 2)>>2) + ((*p + 2)>>3) + ((*(p + 1) + 2)>>1);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 5/8 for byte 0, 1/8 for byte 1 and 1/4 for byte 2.
case 25 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*p + 2)>>3) + ((*p + 2)>>1) + ((*(p + 1) + 2)>>3) + ((*(p + 2) + 2)>>2);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 5/8 for byte 1, 1/8 for byte 2 and 1/4 for byte 0.
case 26 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*(p + 1) + 2)>>3) + ((*(p + 1) + 2)>>1) + ((*(p + 2) + 2)>>3) + ((*p + 2)>>2);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
// Weights are 5/8 for byte 2, 1/8 for byte 0 and 1/4 for byte 1. The rounding offset in each term
// can push the sum past 255, which is why every case ends with the same clamp.
case 27 :
for(i=0; i<count; i++)
{
sample=*dpt;
gray = ((*(p + 2) + 2)>>3) + ((*(p + 2) + 2)>>1) + ((*p + 2)>>3) + ((*(p + 1) + 2)>>2);
sgn = (gray-255)>>31;
p[0]=(byte)(( ~sgn & 255)|(sgn&gray));p[1]=p[0];p[2]=p[0];p[3]=255;
*upt=sample;dpt += 1;upt += 1;
}
return;
#endregion
default:throw new InvalidStateException();}
}
}
