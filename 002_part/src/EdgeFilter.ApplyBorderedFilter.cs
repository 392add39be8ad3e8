internal sealed partial class EdgeFilter {
/// <summary>Applies a 3x3 sharpening filter to a 32-bit pixel image and converts each result to an opaque gray pixel through a lookup table. Border pixels use replicated neighbors, so every pixel of the image is filtered.
/// </summary>
/// <param name="width">The image width in pixels.
/// </param>
/// <param name="height">The image height in pixels.
/// </param>
/// <param name="pixels">The pixels to be filtered.
/// </param>
/// <param name="buffer">An optional work buffer of the same size; a temporary one is allocated when <c>null</c>.
/// </param>
/// <param name="copyBack">If set to <c>true</c> the result is copied back into <paramref name="pixels"/> even when a work buffer was given.
/// </param>
/// <exception cref="IndexFault">Thrown when <paramref name="width"/> &lt; 1
/// or <paramref name="height"/> &lt; 1 or <paramref name="pixels"/> is <c>null</c>
/// </exception>
private static unsafe void ApplyBorderedFilter(System.Int32 width, System.Int32 height,
System.UInt32* pixels, System.UInt32* buffer,
System.Boolean copyBack) {

System.Int32 pixelCount = 0;
System.UInt32 outputPixel = 0;
System.Byte* outputBytes = null;
System.UInt32* output = null;
System.Int32 clampMask = 0;
System.Byte* center = null;
System.Byte* top = null;
System.Byte* bottom = null;
System.Byte* left = null;
System.Byte* topLeft = null;
System.Byte* bottomLeft = null;
System.Byte* right = null;
System.Byte* topRight = null;
System.Byte* bottomRight = null;
System.Int32 sum = 0;
NativeBuffer bufferHandle = null;
System.UInt32* workBuffer = null;

// Check parameters
if (width < 1) { throw new IndexFault(); }
if (height < 1) { throw new IndexFault(); }
if (pixels == null) { throw new IndexFault(); }

try{

// Count pixels
pixelCount = width * height;

// Allocate a work buffer if none was given
if (buffer == null) {
// Rounds the byte size up to a whole multiple of 4096. For example, 1000 pixels need 4000 bytes
// and get 4096, while 2048 pixels need exactly 8192 and get 8192.
bufferHandle = BufferAllocator.dhx((((pixelCount * 4) >> 12) << 12) == (pixelCount * 4) ? pixelCount * 4 : ((((pixelCount * 4) >> 12) << 12) + 4096), false);
// An allocation failure raised here is caught below, and the caller receives it wrapped in a
// FormatFault.
if (bufferHandle == null){ throw new EmptyFault(); }
// Results go to a separate buffer because every later pixel still reads its neighbors from the
// unfiltered source. Filtering in place would feed already-converted values into the next sums.
workBuffer = (System.UInt32*)bufferHandle.dhc; }
else { workBuffer = buffer; }

// Access the bytes of the output pixel
outputBytes = (System.Byte*)&outputPixel;

// Interior pixels
if ((width >= 3) && (height >= 3)){
// Output starts at row 1, column 1. The nine byte pointers read only the lowest-addressed byte of
// each 32-bit pixel, so the other three channels never enter the sum.
output = workBuffer + width + 1;
topLeft = (System.Byte*)pixels;
left = topLeft + (width * 4);
bottomLeft = left + (width * 4);
top = topLeft + 4;
center = left + 4;
bottom = bottomLeft + 4;
topRight = top + 4;
right = center + 4;
bottomRight = bottom + 4;
// Interior pixels are handled only when both dimensions are at least 3. Every other pixel is
// filled by the border, row, column and corner passes below, and together they cover each pixel
// exactly once.
for (System.Int32 row = 0; row < height - 2; row++) {
for (System.Int32 col = 0; col < width - 2; col++) {
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
// The kernel weights are -1 for the eight neighbors and 13 for the center, which is computed as
// 16c - c - 2c. These weights total 5, so the raw sum ranges from -2040 to 3315. It is clamped to
// 0..1275, which is 5 × 255. A flat area of value v gives 5v, so LookupTables.F must hold at least
// 1276 entries.
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Advance pointers
output += 1;
// Each source pointer moves one pixel (4 bytes) while the output moves one UInt32.
topLeft += 4;
left += 4;
bottomLeft += 4;
top += 4;
center += 4;
bottom += 4;
topRight += 4;
right += 4;
bottomRight += 4;
}
// Skip the border pixels
output += 2;
// Jumps over the last column of this row and the first column of the next, which is two pixels or
// 8 bytes. That leaves the window centered on column 1 of the next row.
topLeft += 8;
left += 8;
bottomLeft += 8;
top += 8;
center += 8;
bottom += 8;
topRight += 8;
right += 8;
bottomRight += 8;
}
}

// Left and right columns
if (height >= 3){
// With width 1, the left and right columns are the same pixel, so the single-column branch below
// handles it instead.
if (width >= 2){
// Left column
output = workBuffer + width;
// The left edge is replicated: the left neighbors alias the center column.
topLeft = (System.Byte*)pixels;
left = topLeft + (width * 4);
bottomLeft = left + (width * 4);
top = topLeft;
center = left;
bottom = bottomLeft;
topRight = top + 4;
right = center + 4;
bottomRight = bottom + 4;
for (System.Int32 row = 0; row < height - 2; row++) {
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Advance pointers
output += width;
// Only the left-side pointers advance; the other six are rebuilt from them so that the aliasing
// stays exact.
topLeft += width * 4;
left += width * 4;
bottomLeft += width * 4;
top = topLeft;
center = left;
bottom = bottomLeft;
topRight = top + 4;
right = center + 4;
bottomRight = bottom + 4;
}
// Right column
output = workBuffer + (width * 2) - 1;
// This points at the last pixel of the first row. The right neighbors alias the center column
// there.
topRight = (System.Byte*)(pixels + width - 1);
right = topRight + (width * 4);
bottomRight = right + (width * 4);
top = topRight;
center = right;
bottom = bottomRight;
topLeft = top - 4;
left = center - 4;
bottomLeft = bottom - 4;
for (System.Int32 row = 0; row < height - 2; row++) {
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Advance pointers
output += width;
topRight += width * 4;
right += width * 4;
bottomRight += width * 4;
top = topRight;
center = right;
bottom = bottomRight;
topLeft = top - 4;
left = center - 4;
bottomLeft = bottom - 4;
}
}else
{
// Just a single column
output = workBuffer + 1;
// Because the width is 1, stepping one pixel (4 bytes) moves down one row. Left and right both
// alias the center.
topLeft = (System.Byte*)pixels;
left = topLeft + 4;
bottomLeft = left + 4;
top = topLeft;
center = left;
bottom = bottomLeft;
topRight = top;
right = center;
bottomRight = bottom;
for (System.Int32 row = 0; row < height - 2; row++) {
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Advance pointers
output += 1;
topLeft += 4;
left += 4;
bottomLeft += 4;
top = topLeft;
center = left;
bottom = bottomLeft;
topRight = top;
right = center;
bottomRight = bottom;
}
}
}

// Top and bottom rows
if (width >= 3){
// With height 1, the top and bottom rows are the same row, so the single-row branch handles it
// instead.
if (height >= 2){
// Top row
output = workBuffer + 1;
// The top row is replicated: the upper neighbors alias the center row.
topLeft = (System.Byte*)pixels;
left = topLeft;
bottomLeft = left + (width * 4);
top = topLeft + 4;
center = top;
bottom = bottomLeft + 4;
topRight = top + 4;
right = topRight;
bottomRight = bottom + 4;
for (System.Int32 col = 0; col < width - 2; col++) {
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Advance pointers
output += 1;
topLeft += 4;
left = topLeft;
bottomLeft += 4;
top = topLeft + 4;
center = top;
bottom = bottomLeft + 4;
topRight = top + 4;
right = topRight;
bottomRight = bottom + 4;
}
// Bottom row
output = workBuffer + pixelCount - width + 1;
// This is the start of the second-to-last row. The lower neighbors alias the last row.
topLeft = (System.Byte*)(pixels + pixelCount - (width * 2));
left = topLeft + (width * 4);
bottomLeft = left;
top = topLeft + 4;
center = left + 4;
bottom = center;
topRight = top + 4;
right = center + 4;
bottomRight = right;
for (System.Int32 col = 0; col < width - 2; col++) {
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Advance pointers
output += 1;
topLeft += 4;
left += 4;
bottomLeft = left;
top = topLeft + 4;
center = left + 4;
bottom = center;
topRight = top + 4;
right = center + 4;
bottomRight = right;
}
}else
{
// Just a single row
output = workBuffer + 1;
// With a single row, all three rows of the window alias one another, so only horizontal neighbors
// contribute.
topLeft = (System.Byte*)pixels;
left = topLeft;
bottomLeft = left;
top = topLeft + 4;
center = top;
bottom = center;
topRight = top + 4;
right = topRight;
bottomRight = right;
for (System.Int32 col = 0; col < width - 2; col++) {
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Advance pointers
output += 1;
topLeft += 4;
left = topLeft;
bottomLeft = left;
top = topLeft + 4;
center = top;
bottom = center;
topRight = top + 4;
right = topRight;
bottomRight = right;
}
}
}

// Corner pixels
if ((width >= 2) && (height >= 2)){
// Top-left corner
output = workBuffer;
// Corners replicate in both directions, so only three distinct neighbors take part besides the
// center.
topLeft = (System.Byte*)pixels;
left = topLeft;
bottomLeft = left + (width * 4);
top = topLeft;
center = top;
bottom = bottomLeft;
topRight = top + 4;
right = topRight;
bottomRight = bottom + 4;
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Top-right corner
output = workBuffer + width - 1;
// This is the last pixel of the first row.
topRight = (System.Byte*)(pixels + width - 1);
right = topRight;
bottomRight = right + (width * 4);
top = topRight;
center = top;
bottom = bottomRight;
topLeft = top - 4;
left = topLeft;
bottomLeft = bottom - 4;
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Bottom-left corner
output = workBuffer + pixelCount - width;
// This is the first pixel of the second-to-last row.
topLeft = (System.Byte*)(pixels + pixelCount - (width * 2));
left = topLeft + (width * 4);
bottomLeft = left;
top = topLeft;
center = left;
bottom = center;
topRight = top + 4;
right = center + 4;
bottomRight = right;
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Bottom-right corner
output = workBuffer + pixelCount - 1;
// This is the last pixel of the second-to-last row. The center is the final pixel of the image.
topRight = (System.Byte*)(pixels + pixelCount - width - 1);
right = topRight + (width * 4);
bottomRight = right;
top = topRight;
center = right;
bottom = center;
topLeft = top - 4;
left = center - 4;
bottomLeft = left;
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;
}else if ((width == 1) && (height == 1))
{
// Just a single pixel
output = workBuffer;
// For a lone pixel, all nine taps read the same byte. That gives 5 × value, so the result is
// LookupTables.F[5v].
topLeft = (System.Byte*)pixels;
left = topLeft;
bottomLeft = left;
top = topLeft;
center = top;
bottom = center;
topRight = top;
right = topRight;
bottomRight = right;
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;
}else if (width == 1)
{
// Top end of a single column
output = workBuffer;
// This covers width 1 and height at least 2. The pixel below is the next pixel in memory.
topLeft = (System.Byte*)pixels;
left = topLeft;
bottomLeft = left + 4;
top = topLeft;
center = top;
bottom = bottomLeft;
topRight = top;
right = topRight;
bottomRight = bottom;
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Bottom end of a single column
output = workBuffer + pixelCount - width;
// With width 1 this is pixels + pixelCount - 2, the pixel just above the last one.
topLeft = (System.Byte*)(pixels + pixelCount - (width * 2));
left = topLeft + 4;
bottomLeft = left;
top = topLeft;
center = left;
bottom = center;
topRight = top;
right = center;
bottomRight = right;
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;
}else
{
// Left end of a single row
output = workBuffer;
// This covers height 1 and width at least 2. Only the right neighbor differs from the center.
topLeft = (System.Byte*)pixels;
left = topLeft;
bottomLeft = left;
top = topLeft;
center = top;
bottom = center;
topRight = top + 4;
right = topRight;
bottomRight = right;
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;

// Right end of a single row
output = workBuffer + width - 1;
// This is the last pixel of the only row. Its left neighbor is 4 bytes earlier.
topRight = (System.Byte*)(pixels + width - 1);
right = topRight;
bottomRight = right;
top = topRight;
center = top;
bottom = center;
topLeft = top - 4;
left = topLeft;
bottomLeft = left;
// Sum pixels
sum = - *topLeft + - *top + - *topRight + - *left + (((*center) << 4) - (*center) - ((*center) << 1)) + - *right + - *bottomLeft + - *bottom + - *bottomRight;
// Clamp sum if necessary
sum = (~(sum >> 31)) & sum;
// Convert sum
clampMask = (1275 - sum) >> 31;
sum = ((~clampMask) & sum) | (clampMask & 1275);

// Set output
* outputBytes = LookupTables.F[sum];
* (outputBytes + 1) = * outputBytes;
* (outputBytes + 2) = * outputBytes;
* (outputBytes + 3) = 255;
* output = outputPixel;
}

// Copy memory if needed
if ((copyBack == true) || (bufferHandle != null)) {
// A temporary buffer is freed just below, so its result must always be copied out. A caller's
// buffer is copied only on request.
for (System.Int32 i = 0; i < pixelCount; i++) {

pixels[i] = workBuffer[i];}}

// Free memory if needed
if (bufferHandle != null) { bufferHandle.Dispose(); bufferHandle = null;

} }
catch (System.Exception exception) {
// Free memory if needed
if (bufferHandle != null) {bufferHandle.Dispose(); bufferHandle = null; }
// Any failure inside the try, including the allocation check, frees the temporary buffer and
// surfaces as a FormatFault. Argument faults are thrown before the try and are not wrapped.
throw new FormatFault((object)exception);} }

/// <summary>Runs the 3x3 filter variant selected by <paramref name="mode"/>.
/// </summary>
/// <param name="mode">The filter variant, from 0 to 2.
/// </param>
/// <param name="width">The image width in pixels.
/// </param>
/// <param name="height">The image height in pixels.
/// </param>
/// <param name="pixels">The pixels to be filtered.
/// </param>
/// <param name="buffer">An optional work buffer of the same size.
/// </param>
/// <param name="copyBack">If set to <c>true</c> the result is copied back into <paramref name="pixels"/>.
/// </param>
/// <exception cref="IndexFault">Thrown when <paramref name="mode"/> is outside 0 to 2
/// </exception>
private static unsafe void DispatchFilter(System.Int32 mode,
                             System.Int32 width,
                             System.Int32 height,
                             System.UInt32* pixels,
                             System.UInt32* buffer,
                             System.Boolean copyBack)
{
// Modes 0 and 1 both call j with the same arguments. Only mode 2 runs the replicated-border
// filter.
if ((mode < 0) || (mode > 2)) {throw new IndexFault();}
switch (mode){
case 0:
EdgeFilter.j(width, height, pixels, buffer, copyBack);break;
case 1:
EdgeFilter.j(width, height, pixels, buffer, copyBack);break;
case 2:
EdgeFilter.ApplyBorderedFilter(width, height, pixels, buffer, copyBack);break;
default:throw new LimitFault();}
}
}
