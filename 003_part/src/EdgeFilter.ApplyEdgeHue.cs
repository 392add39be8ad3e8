/*
 * Applies a 3x3 edge-enhancing convolution to a buffer of packed 32-bit Argb pixels. Each blue,
 * green and red channel becomes fourteen times the centre minus its eight neighbours, clamped to
 * 0..1530, mapped through ImageLookupTables.Step6Table, with output alpha set to 255. ApplyEdgeHue
 * splits the image into interior, side columns, top and bottom rows, and corners, and together
 * these write each output pixel exactly once. Border pixels reuse their own edge row or column in
 * place of missing neighbours. All sections read only the source and write only the target, which
 * is the caller's destination or a pooled block; the result is copied back into the source at the
 * end when requested or when the pooled block was used.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

/// <summary>
/// Provides edge enhancement on buffers of packed 32-bit Argb pixels.
/// </summary>
internal sealed partial class EdgeFilter
{
	/// <summary>
	/// Runs the edge kernel over an application-created buffer and 
	/// writes the result either into an application-created buffer 
	/// or back into the source buffer.
	/// </summary>
	/// <param name="width">The width, in pixels, of the rectangle.</param>
	/// <param name="height">The height, in pixels, of the rectangle.</param>
	/// <param name="iSrc">
	/// A pointer to the buffer with image data in packed 32-bit Argb pixels 
	/// presented in a sequential array. 
	/// The array must be at least height x width x 4 bytes.
	/// </param>
	/// <param name="iDst">
	/// A pointer to the destination buffer in packed 32-bit Argb pixels 
	/// arranged in a sequential array, or null to use a pooled 
	/// scratch buffer and write the result back into the source.
	/// </param>
	/// <param name="writeBack">
	/// True to copy the result back into the source buffer.
	/// </param>
	private static unsafe void ApplyEdgeHue(int width, int height,
		uint* iSrc, uint* iDst, bool writeBack)
	{
		// These checks run before the try block, so their exceptions reach the caller unwrapped
		// and nothing has been allocated yet.
		if (width < 1) throw new InvalidArgumentException();
		if (height < 1) throw new InvalidArgumentException();
		if (iSrc == (uint*)0) throw new InvalidArgumentException();

		// Pixel count of the image; it sizes the pooled block and is the number of uints copied
		// back at the end.
		int operands = width * height;
		// Non-null only while this call owns a pooled block; it also forces the final copy back
		// into the source, since the block is released before returning.
		PooledBlock myIdst = null;
		try
		{
			uint* myScratch;
			// With no destination, the result goes to a pooled scratch block and is later copied
			// over the source.
			if (iDst == (uint*)0)
			{
				// Bytes needed, rounded up to a multiple of 4096; for example 100x100 pixels need
				// 40000 bytes, 40000 / 4096 is 9, so 9 * 4096 + 4096 = 40960 is requested, while
				// an exact multiple such as 4096 stays unchanged.
				int iRequired = operands * 4;
				if (iRequired % 4096 != 0) iRequired = ((iRequired / 4096) * 4096) + 4096;
				myIdst = BlockAllocator.AllocateStandardBytes(iRequired, false);
				// The cast to object makes this a plain reference test; the AbortException thrown
				// here is caught below and rethrown wrapped.
				if ((object)myIdst == null) throw new AbortException();
				myScratch = (uint*)myIdst.baseAddress;
			}
			else
			{
				// A caller-supplied destination must hold at least width x height uints, since
				// every section writes up to the last pixel.
				myScratch = iDst;
			}

			// One output pixel is assembled here through t0, byte by byte in memory order blue,
			// green, red, alpha, the same order in which input channels are read at byte offsets
			// 0, 1 and 2.
			uint addr = 0;
			byte* t0 = (byte*)&addr;

			//Interior pixels.
			if (width >= 3 && height >= 3)
			{
				// Starts at row 1, column 1, the first pixel that has all eight neighbours.
				uint* g = myScratch + width + 1; //always points to the output pixel

				// Tap naming used by every section: u, v and w are the left, middle and right
				// columns, and the digits 0, 1 and 2 are the rows above, at and below the output
				// pixel, so v1 is the centre.
				byte* u0 = (byte*)iSrc;
				byte* u1 = u0 + (width * 4);
				byte* u2 = u1 + (width * 4);

				byte* v0 = u0 + 4;
				byte* v1 = u1 + 4;
				byte* v2 = u2 + 4;

				byte* w0 = v0 + 4;
				byte* w1 = v1 + 4;
				byte* w2 = v2 + 4;
				// Each pass covers one interior row, from row 1 to row height - 2.
				for (int i1 = 0; i1 < height - 2; i1++)
				{
					for (int i2 = 0; i2 < width - 2; i2++)
					{
						//Evaluate the convolution kernel.
						int evA, evR, evG, evB;
						// Centre weight is 16 - 2 = 14 and each of the eight neighbours is -1, so
						// the weights sum to 6: a flat area of value 100 gives 1400 - 800 = 600,
						// while a centre of 255 among zeros gives 3570.
						evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
						// Branch-free lower clamp: for a negative sum, evB >> 31 is all ones and
						// its complement masks the value to 0, for example -50 becomes 0;
						// non-negative sums pass unchanged.
						evB = ~(evB >> 31) & evB;
						// evA becomes all ones only when the sum exceeds 1530 (6 x 255), and the
						// next line then selects 1530; for example 3570 gives 1530 - 3570 < 0, so
						// the result is 1530.
						evA = (1530 - evB) >> 31;
						evB = (~evA & evB) | (evA & 1530);

						evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
						evG = ~(evG >> 31) & evG;
						evA = (1530 - evG) >> 31;
						evG = (~evA & evG) | (evA & 1530);

						evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
						evR = ~(evR >> 31) & evR;
						evA = (1530 - evR) >> 31;
						evR = (~evA & evR) | (evA & 1530);

						// The two clamps keep every index within 0..1530, the whole range used to
						// look up Step6Table.
						t0[0] = ImageLookupTables.Step6Table[evB];
						t0[1] = ImageLookupTables.Step6Table[evG];
						t0[2] = ImageLookupTables.Step6Table[evR];
						// Output alpha is fixed at 255; the input alpha byte at offset 3 is never
						// read.
						t0[3] = 255;

						*g = addr;

						//Advance every output/input pixel.
						g++;
						// Every tap moves 4 bytes, one pixel to the right, keeping the 3x3 window
						// centred on the pixel at g.
						u0 += 4;
						u1 += 4;
						u2 += 4;
						v0 += 4;
						v1 += 4;
						v2 += 4;
						w0 += 4;
						w1 += 4;
						w2 += 4;
					}
					//At this point we must advance across the edges.
					g += 2;
					// Skips 2 pixels, the last column of this row and the first of the next; with
					// width 5, three outputs leave g at row 1 column 4, and adding 2 lands on row
					// 2 column 1.
					u0 += 8;
					u1 += 8;
					u2 += 8;
					v0 += 8;
					v1 += 8;
					v2 += 8;
					w0 += 8;
					w1 += 8;
					w2 += 8;
				}
			}

			//Left and right columns.
			if (height >= 3)
			{
				// With at least two columns there is a distinct left and right column to fill; a
				// single column takes the other branch.
				if (width >= 2)
				{
					// First output is row 1, column 0; the side columns exclude the corner rows.
					uint* g = myScratch + width;
					byte* u0 = (byte*)iSrc;
					byte* u1 = u0 + (width * 4);
					byte* u2 = u1 + (width * 4);

					// The missing left column is replaced by column 0 itself, so the left taps
					// read the same pixels as the centre column.
					byte* v0 = u0;
					byte* v1 = u1;
					byte* v2 = u2;

					byte* w0 = v0 + 4;
					byte* w1 = v1 + 4;
					byte* w2 = v2 + 4;
					for (int i1 = 0; i1 < height - 2; i1++)
					{
						//Evaluate the convolution kernel.
						int evA, evR, evG, evB;
						evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
						evB = ~(evB >> 31) & evB;
						evA = (1530 - evB) >> 31;
						evB = (~evA & evB) | (evA & 1530);

						evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
						evG = ~(evG >> 31) & evG;
						evA = (1530 - evG) >> 31;
						evG = (~evA & evG) | (evA & 1530);

						evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
						evR = ~(evR >> 31) & evR;
						evA = (1530 - evR) >> 31;
						evR = (~evA & evR) | (evA & 1530);

						t0[0] = ImageLookupTables.Step6Table[evB];
						t0[1] = ImageLookupTables.Step6Table[evG];
						t0[2] = ImageLookupTables.Step6Table[evR];
						t0[3] = 255;

						*g = addr;

						//Advance one row down.
						g += width;
						// One row down is width pixels, or width * 4 bytes for the byte taps; v
						// and w are rebuilt from u each time.
						u0 += width * 4;
						u1 += width * 4;
						u2 += width * 4;
						v0 = u0;
						v1 = u1;
						v2 = u2;
						w0 = v0 + 4;
						w1 = v1 + 4;
						w2 = v2 + 4;
					}

					// Right column starts at row 1, column width - 1.
					g = myScratch + (width * 2) - 1;
					// w0 points at row 0's last pixel; v copies w to stand in for the missing
					// right column, and u is column width - 2, which with width 2 is column 0.
					w0 = (byte*)(iSrc + width) - 4;
					w1 = w0 + (width * 4);
					w2 = w1 + (width * 4);
					v0 = w0;
					v1 = w1;
					v2 = w2;
					u0 = v0 - 4;
					u1 = v1 - 4;
					u2 = v2 - 4;
					for (int i1 = 0; i1 < height - 2; i1++)
					{
						//Evaluate the convolution kernel.
						int evA, evR, evG, evB;
						evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
						evB = ~(evB >> 31) & evB;
						evA = (1530 - evB) >> 31;
						evB = (~evA & evB) | (evA & 1530);

						evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
						evG = ~(evG >> 31) & evG;
						evA = (1530 - evG) >> 31;
						evG = (~evA & evG) | (evA & 1530);

						evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
						evR = ~(evR >> 31) & evR;
						evA = (1530 - evR) >> 31;
						evR = (~evA & evR) | (evA & 1530);

						t0[0] = ImageLookupTables.Step6Table[evB];
						t0[1] = ImageLookupTables.Step6Table[evG];
						t0[2] = ImageLookupTables.Step6Table[evR];
						t0[3] = 255;

						*g = addr;

						//Advance one row down.
						g += width;
						w0 += width * 4;
						w1 += width * 4;
						w2 += width * 4;
						v0 = w0;
						v1 = w1;
						v2 = w2;
						u0 = v0 - 4;
						u1 = v1 - 4;
						u2 = v2 - 4;
					}
				}
				else
				{
					// With width 1 every pixel is a row, so the row stride is 4 bytes, and u, v
					// and w all share one column because both side columns are missing.
					uint* g = myScratch + 1;
					byte* u0 = (byte*)iSrc;
					byte* u1 = u0 + 4;
					byte* u2 = u1 + 4;

					byte* v0 = u0;
					byte* v1 = u1;
					byte* v2 = u2;

					byte* w0 = v0;
					byte* w1 = v1;
					byte* w2 = v2;
					// Covers rows 1 to height - 2, the single column without its two end pixels.
					for (int i1 = 0; i1 < height - 2; i1++)
					{
						//Evaluate the convolution kernel.
						int evA, evR, evG, evB;
						evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
						evB = ~(evB >> 31) & evB;
						evA = (1530 - evB) >> 31;
						evB = (~evA & evB) | (evA & 1530);

						evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
						evG = ~(evG >> 31) & evG;
						evA = (1530 - evG) >> 31;
						evG = (~evA & evG) | (evA & 1530);

						evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
						evR = ~(evR >> 31) & evR;
						evA = (1530 - evR) >> 31;
						evR = (~evA & evR) | (evA & 1530);

						t0[0] = ImageLookupTables.Step6Table[evB];
						t0[1] = ImageLookupTables.Step6Table[evG];
						t0[2] = ImageLookupTables.Step6Table[evR];
						t0[3] = 255;

						*g = addr;

						//Advance one row down.
						g++;
						// Moving 4 bytes here is one full row down, since a row is one pixel wide.
						u0 += 4;
						u1 += 4;
						u2 += 4;
						v0 = u0;
						v1 = u1;
						v2 = u2;
						w0 = v0;
						w1 = v1;
						w2 = v2;
					}
				}
			}

			//Top and bottom rows.
			if (width >= 3)
			{
				// Top and bottom are distinct rows only with height 2 or more; a single row takes
				// the other branch.
				if (height >= 2)
				{
					// Top row starts at column 1, skipping the corner; the missing row above is
					// replaced by row 0 itself, so u1 and u0 coincide while u2 reads row 1.
					uint* g = myScratch + 1;
					byte* u0 = (byte*)iSrc;
					byte* u1 = u0;
					byte* u2 = u1 + (width * 4);

					byte* v0 = u0 + 4;
					byte* v1 = v0;
					byte* v2 = u2 + 4;

					byte* w0 = v0 + 4;
					byte* w1 = w0;
					byte* w2 = v2 + 4;
					for (int i1 = 0; i1 < width - 2; i1++)
					{
						//Evaluate the convolution kernel.
						int evA, evR, evG, evB;
						evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
						evB = ~(evB >> 31) & evB;
						evA = (1530 - evB) >> 31;
						evB = (~evA & evB) | (evA & 1530);

						evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
						evG = ~(evG >> 31) & evG;
						evA = (1530 - evG) >> 31;
						evG = (~evA & evG) | (evA & 1530);

						evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
						evR = ~(evR >> 31) & evR;
						evA = (1530 - evR) >> 31;
						evR = (~evA & evR) | (evA & 1530);

						t0[0] = ImageLookupTables.Step6Table[evB];
						t0[1] = ImageLookupTables.Step6Table[evG];
						t0[2] = ImageLookupTables.Step6Table[evR];
						t0[3] = 255;

						*g = addr;

						//Advance one pixel to the right.
						g++;
						u0 += 4;
						// Each top-row tap stays equal to its middle-row tap so row 0 remains
						// doubled as the row above.
						u1 = u0;
						u2 += 4;
						v0 = u0 + 4;
						v1 = v0;
						v2 = u2 + 4;
						w0 = v0 + 4;
						w1 = w0;
						w2 = v2 + 4;
					}

					// Bottom row starts at row height - 1, column 1.
					g = myScratch + (width * height) - width + 1;
					// u0 points at row height - 2, the row above the bottom one.
					u0 = (byte*)(iSrc + (width * height) - (width * 2));
					u1 = u0 + (width * 4);
					// The missing row below is replaced by the bottom row itself.
					u2 = u1;
					v0 = u0 + 4;
					v1 = u1 + 4;
					v2 = v1;
					w0 = v0 + 4;
					w1 = v1 + 4;
					w2 = w1;
					for (int i1 = 0; i1 < width - 2; i1++)
					{
						//Evaluate the convolution kernel.
						int evA, evR, evG, evB;
						evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
						evB = ~(evB >> 31) & evB;
						evA = (1530 - evB) >> 31;
						evB = (~evA & evB) | (evA & 1530);

						evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
						evG = ~(evG >> 31) & evG;
						evA = (1530 - evG) >> 31;
						evG = (~evA & evG) | (evA & 1530);

						evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
						evR = ~(evR >> 31) & evR;
						evA = (1530 - evR) >> 31;
						evR = (~evA & evR) | (evA & 1530);

						t0[0] = ImageLookupTables.Step6Table[evB];
						t0[1] = ImageLookupTables.Step6Table[evG];
						t0[2] = ImageLookupTables.Step6Table[evR];
						t0[3] = 255;

						*g = addr;

						//Advance one pixel to the right.
						g++;
						u0 += 4;
						u1 += 4;
						u2 = u1;
						v0 = u0 + 4;
						v1 = u1 + 4;
						v2 = v1;
						w0 = v0 + 4;
						w1 = v1 + 4;
						w2 = w1;
					}
				}
				else
				{
					// With one row, above, centre and below all read row 0, so only the columns
					// differ.
					uint* g = myScratch + 1;
					byte* u0 = (byte*)iSrc;
					byte* u1 = u0;
					byte* u2 = u1;

					byte* v0 = u0 + 4;
					byte* v1 = v0;
					byte* v2 = v1;

					byte* w0 = v0 + 4;
					byte* w1 = w0;
					byte* w2 = w1;
					for (int i1 = 0; i1 < width - 2; i1++)
					{
						//Evaluate the convolution kernel.
						int evA, evR, evG, evB;
						evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
						evB = ~(evB >> 31) & evB;
						evA = (1530 - evB) >> 31;
						evB = (~evA & evB) | (evA & 1530);

						evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
						evG = ~(evG >> 31) & evG;
						evA = (1530 - evG) >> 31;
						evG = (~evA & evG) | (evA & 1530);

						evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
						evR = ~(evR >> 31) & evR;
						evA = (1530 - evR) >> 31;
						evR = (~evA & evR) | (evA & 1530);

						t0[0] = ImageLookupTables.Step6Table[evB];
						t0[1] = ImageLookupTables.Step6Table[evG];
						t0[2] = ImageLookupTables.Step6Table[evR];
						t0[3] = 255;

						*g = addr;

						//Advance one pixel to the right.
						g++;
						u0 += 4;
						u1 = u0;
						u2 = u1;
						v0 = u0 + 4;
						v1 = v0;
						v2 = v1;
						w0 = v0 + 4;
						w1 = w0;
						w2 = w1;
					}
				}
			}

			//Filling the edges at least to all sides is done.
			//Now fill in the corners.
			if (width >= 2 && height >= 2)
			{
				// Top-left corner: both the row above and the column to the left are replaced by
				// the corner's own row and column.
				uint* g = myScratch;
				byte* u0 = (byte*)iSrc;
				byte* u1 = u0;
				byte* u2 = u1 + (width * 4);

				byte* v0 = u0;
				byte* v1 = v0;
				byte* v2 = u2;

				byte* w0 = v0 + 4;
				byte* w1 = w0;
				byte* w2 = v2 + 4;

				int evA, evR, evG, evB;
				evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
				evB = ~(evB >> 31) & evB;
				evA = (1530 - evB) >> 31;
				evB = (~evA & evB) | (evA & 1530);

				evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
				evG = ~(evG >> 31) & evG;
				evA = (1530 - evG) >> 31;
				evG = (~evA & evG) | (evA & 1530);

				evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
				evR = ~(evR >> 31) & evR;
				evA = (1530 - evR) >> 31;
				evR = (~evA & evR) | (evA & 1530);

				t0[0] = ImageLookupTables.Step6Table[evB];
				t0[1] = ImageLookupTables.Step6Table[evG];
				t0[2] = ImageLookupTables.Step6Table[evR];
				t0[3] = 255;

				*g = addr;

				// Top-right corner at index width - 1; w equals v so the last column stands in for
				// the missing one on the right.
				g = myScratch + width - 1;
				w0 = (byte*)(iSrc + width) - 4;
				w1 = w0;
				w2 = w1 + (width * 4);
				v0 = w0;
				v1 = v0;
				v2 = w2;
				u0 = v0 - 4;
				u1 = u0;
				u2 = v2 - 4;

				evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
				evB = ~(evB >> 31) & evB;
				evA = (1530 - evB) >> 31;
				evB = (~evA & evB) | (evA & 1530);

				evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
				evG = ~(evG >> 31) & evG;
				evA = (1530 - evG) >> 31;
				evG = (~evA & evG) | (evA & 1530);

				evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
				evR = ~(evR >> 31) & evR;
				evA = (1530 - evR) >> 31;
				evR = (~evA & evR) | (evA & 1530);

				t0[0] = ImageLookupTables.Step6Table[evB];
				t0[1] = ImageLookupTables.Step6Table[evG];
				t0[2] = ImageLookupTables.Step6Table[evR];
				t0[3] = 255;

				*g = addr;

				// Bottom-left corner at the first pixel of the last row; the last row doubles as
				// the row below.
				g = myScratch + (width * height) - width;
				u0 = (byte*)(iSrc + (width * height) - (width * 2));
				u1 = u0 + (width * 4);
				u2 = u1;
				v0 = u0;
				v1 = u1;
				v2 = v1;
				w0 = v0 + 4;
				w1 = v1 + 4;
				w2 = w1;

				evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
				evB = ~(evB >> 31) & evB;
				evA = (1530 - evB) >> 31;
				evB = (~evA & evB) | (evA & 1530);

				evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
				evG = ~(evG >> 31) & evG;
				evA = (1530 - evG) >> 31;
				evG = (~evA & evG) | (evA & 1530);

				evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
				evR = ~(evR >> 31) & evR;
				evA = (1530 - evR) >> 31;
				evR = (~evA & evR) | (evA & 1530);

				t0[0] = ImageLookupTables.Step6Table[evB];
				t0[1] = ImageLookupTables.Step6Table[evG];
				t0[2] = ImageLookupTables.Step6Table[evR];
				t0[3] = 255;

				*g = addr;

				// Bottom-right corner, the final pixel; both the right column and the lower row
				// are replaced by the pixel's own.
				g = myScratch + (width * height) - 1;
				w0 = (byte*)(iSrc + (width * height) - width) - 4;
				w1 = w0 + (width * 4);
				w2 = w1;
				v0 = w0;
				v1 = w1;
				v2 = v1;
				u0 = v0 - 4;
				u1 = v1 - 4;
				u2 = u1;

				evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
				evB = ~(evB >> 31) & evB;
				evA = (1530 - evB) >> 31;
				evB = (~evA & evB) | (evA & 1530);

				evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
				evG = ~(evG >> 31) & evG;
				evA = (1530 - evG) >> 31;
				evG = (~evA & evG) | (evA & 1530);

				evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
				evR = ~(evR >> 31) & evR;
				evA = (1530 - evR) >> 31;
				evR = (~evA & evR) | (evA & 1530);

				t0[0] = ImageLookupTables.Step6Table[evB];
				t0[1] = ImageLookupTables.Step6Table[evG];
				t0[2] = ImageLookupTables.Step6Table[evR];
				t0[3] = 255;

				*g = addr;
			}
			else if (width == 1 && height == 1)
			{
				// A 1x1 image has all nine taps on the one pixel, giving 14v - 8v = 6v, for
				// example 100 gives 600.
				uint* g = myScratch;

				byte* u0 = (byte*)iSrc;
				byte* u1 = u0;
				byte* u2 = u1;

				byte* v0 = u0;
				byte* v1 = v0;
				byte* v2 = v1;

				byte* w0 = v0;
				byte* w1 = w0;
				byte* w2 = w1;

				int evA, evR, evG, evB;
				evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
				evB = ~(evB >> 31) & evB;
				evA = (1530 - evB) >> 31;
				evB = (~evA & evB) | (evA & 1530);

				evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
				evG = ~(evG >> 31) & evG;
				evA = (1530 - evG) >> 31;
				evG = (~evA & evG) | (evA & 1530);

				evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
				evR = ~(evR >> 31) & evR;
				evA = (1530 - evR) >> 31;
				evR = (~evA & evR) | (evA & 1530);

				t0[0] = ImageLookupTables.Step6Table[evB];
				t0[1] = ImageLookupTables.Step6Table[evG];
				t0[2] = ImageLookupTables.Step6Table[evR];
				t0[3] = 255;

				*g = addr;
			}
			else if (width == 1)
			{
				// Top end of a single column with height 2 or more; u2 is the next pixel, which is
				// the row below because the row stride is 4 bytes.
				uint* g = myScratch;

				byte* u0 = (byte*)iSrc;
				byte* u1 = u0;
				byte* u2 = u1 + 4;

				byte* v0 = u0;
				byte* v1 = v0;
				byte* v2 = u2;

				byte* w0 = v0;
				byte* w1 = v1;
				byte* w2 = v2;

				int evA, evR, evG, evB;
				evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
				evB = ~(evB >> 31) & evB;
				evA = (1530 - evB) >> 31;
				evB = (~evA & evB) | (evA & 1530);

				evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
				evG = ~(evG >> 31) & evG;
				evA = (1530 - evG) >> 31;
				evG = (~evA & evG) | (evA & 1530);

				evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
				evR = ~(evR >> 31) & evR;
				evA = (1530 - evR) >> 31;
				evR = (~evA & evR) | (evA & 1530);

				t0[0] = ImageLookupTables.Step6Table[evB];
				t0[1] = ImageLookupTables.Step6Table[evG];
				t0[2] = ImageLookupTables.Step6Table[evR];
				t0[3] = 255;

				*g = addr;

				// Bottom end of the single column, index height - 1; u0 is the pixel above and the
				// last pixel doubles as the row below.
				g = myScratch + (width * height) - width;
				u0 = (byte*)(iSrc + (width * height) - (width * 2));
				u1 = u0 + 4;
				u2 = u1;
				v0 = u0;
				v1 = u1;
				v2 = v1;
				w0 = v0;
				w1 = v1;
				w2 = v2;

				evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
				evB = ~(evB >> 31) & evB;
				evA = (1530 - evB) >> 31;
				evB = (~evA & evB) | (evA & 1530);

				evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
				evG = ~(evG >> 31) & evG;
				evA = (1530 - evG) >> 31;
				evG = (~evA & evG) | (evA & 1530);

				evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
				evR = ~(evR >> 31) & evR;
				evA = (1530 - evR) >> 31;
				evR = (~evA & evR) | (evA & 1530);

				t0[0] = ImageLookupTables.Step6Table[evB];
				t0[1] = ImageLookupTables.Step6Table[evG];
				t0[2] = ImageLookupTables.Step6Table[evR];
				t0[3] = 255;

				*g = addr;
			}
			else
			{
				// Left end of a single row with width 2 or more; u repeats the centre for the
				// missing left neighbour and w is the next pixel.
				uint* g = myScratch;

				byte* u0 = (byte*)iSrc;
				byte* u1 = u0;
				byte* u2 = u1;

				byte* v0 = u0;
				byte* v1 = v0;
				byte* v2 = v1;

				byte* w0 = v0 + 4;
				byte* w1 = w0;
				byte* w2 = w1;

				int evA, evR, evG, evB;
				evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
				evB = ~(evB >> 31) & evB;
				evA = (1530 - evB) >> 31;
				evB = (~evA & evB) | (evA & 1530);

				evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
				evG = ~(evG >> 31) & evG;
				evA = (1530 - evG) >> 31;
				evG = (~evA & evG) | (evA & 1530);

				evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
				evR = ~(evR >> 31) & evR;
				evA = (1530 - evR) >> 31;
				evR = (~evA & evR) | (evA & 1530);

				t0[0] = ImageLookupTables.Step6Table[evB];
				t0[1] = ImageLookupTables.Step6Table[evG];
				t0[2] = ImageLookupTables.Step6Table[evR];
				t0[3] = 255;

				*g = addr;

				// Right end of the single row at index width - 1; w repeats the centre for the
				// missing right neighbour.
				g = myScratch + width - 1;
				w0 = (byte*)(iSrc + width) - 4;
				w1 = w0;
				w2 = w1;
				v0 = w0;
				v1 = v0;
				v2 = v1;
				u0 = v0 - 4;
				u1 = u0;
				u2 = u1;

				evB = 0 - *u0 - *u1 - *u2 - *v0 + (*v1 << 4) - (*v1 << 1) - *v2 - *w0 - *w1 - *w2;
				evB = ~(evB >> 31) & evB;
				evA = (1530 - evB) >> 31;
				evB = (~evA & evB) | (evA & 1530);

				evG = 0 - *(u0 + 1) - *(u1 + 1) - *(u2 + 1) - *(v0 + 1) + (*(v1 + 1) << 4) - (*(v1 + 1) << 1) - *(v2 + 1) - *(w0 + 1) - *(w1 + 1) - *(w2 + 1);
				evG = ~(evG >> 31) & evG;
				evA = (1530 - evG) >> 31;
				evG = (~evA & evG) | (evA & 1530);

				evR = 0 - *(u0 + 2) - *(u1 + 2) - *(u2 + 2) - *(v0 + 2) + (*(v1 + 2) << 4) - (*(v1 + 2) << 1) - *(v2 + 2) - *(w0 + 2) - *(w1 + 2) - *(w2 + 2);
				evR = ~(evR >> 31) & evR;
				evA = (1530 - evR) >> 31;
				evR = (~evA & evR) | (evA & 1530);

				t0[0] = ImageLookupTables.Step6Table[evB];
				t0[1] = ImageLookupTables.Step6Table[evG];
				t0[2] = ImageLookupTables.Step6Table[evR];
				t0[3] = 255;

				*g = addr;
			}

			//Copy the result back into the source buffer.
			if (writeBack || (object)myIdst != null)
			{
				// The copy runs only after every section, so each tap above read original source
				// values and never a filtered one; with a pooled block the copy is the only way
				// the result survives.
				for (int i0 = 0; i0 < operands; i0++)
				{
					iSrc[i0] = myScratch[i0];
				}
			}
			if ((object)myIdst != null)
			{
				// Setting the field to null after Dispose keeps the catch block from releasing the
				// same block twice.
				myIdst.Dispose();
				myIdst = null;
			}
		}
		catch (Exception ex)
		{
			// Releases the pooled block on any failure inside the try, including the allocation
			// failure above.
			if ((object)myIdst != null)
			{
				myIdst.Dispose();
				myIdst = null;
			}
			// Any exception from the work, including AbortException, reaches the caller as
			// LookupMissException wrapping the original.
			throw new LookupMissException((object)ex);
		}
	}
}
