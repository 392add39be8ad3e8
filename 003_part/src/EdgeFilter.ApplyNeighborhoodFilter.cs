/*
 * Builds a filtered copy of a 32-bit image. For every pixel it sums the byte at the lowest address
 * of each pixel in its 3x3 neighborhood, which gives 0 to 2295. It maps that sum through
 * ImageLookupTables.Step9Table and writes the table byte into the three low bytes of an output
 * pixel whose top byte is 255. The interior is done first with a sliding window of nine byte
 * pointers. Separate passes then cover the left and right columns, the top and bottom rows and the
 * corners; each repeats edge pixels in place of neighbors outside the image. Results go to a
 * destination other than the source, either the caller's buffer or a pooled block, and are copied
 * back to the source when asked or when the pooled block was used.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal sealed partial class EdgeFilter
{
	/// <summary>
	/// started_caller_side_as is the row length in pixels, since rows are started_caller_side_as*4
	/// bytes apart, and started_caller_side_by is the row count. started_caller_side_ye is read
	/// only, until the final copy back. When ok_java is non-null it must hold at least as*by pixels
	/// and receives the result. When copyBackToSource is false and ok_java is given, the source is
	/// left untouched.
	/// </summary>
	unsafe private static void ApplyNeighborhoodFilter
		(int started_caller_side_as,
		 int started_caller_side_by,
		 uint* started_caller_side_ye,
		 uint* ok_java,
		 bool copyBackToSource)
	{
		// Counts rows in the column passes and columns in the row passes, so its meaning depends
		// on the section.
		int loop_by;

		// Holds the nine-byte sum first, then is rebuilt byte by byte into the output pixel. All
		// four bytes are overwritten before it is stored, so none of the sum survives.
		uint dataBuffUintVal = 0x0;
		// Byte view of dataBuffUintVal, used to set offsets 0 to 3 of the output pixel one at a
		// time.
		byte* pptrByteDataBuffUintVal = null;

		// Write cursor into the destination buffer, counted in whole 32-bit pixels.
		uint* ptrSketchImageUint = null;

		// The nine window pointers are byte pointers, so each reads only the first byte of a
		// 32-bit pixel. Their digits do not match grid positions; for example _21 and _23 are
		// later set to columns 1 and 2 of row 0. The sum is order-independent, so only the set of
		// pixels matters. The edge passes point several of them at the same pixel to stand in for
		// neighbors outside the image.
		byte* ptrLineUintY_11 = null;
		byte* ptrLineUintY_12 = null;
		byte* ptrLineUintY_13 = null;

		byte* ptrLineUintY_21 = null;
		byte* ptrLineUintY_22 = null;
		byte* ptrLineUintY_23 = null;

		byte* ptrLineUintY_31 = null;
		byte* ptrLineUintY_32 = null;
		byte* ptrLineUintY_33 = null;

		// Total pixel count, used to size the pooled block and to bound the final copy.
		int imax = 0;

		// Pooled block owned by this method. It is released both on success and in the catch.
		PooledBlock usa = null;
		uint* protoStarted_V_Java = null;

		// These checks sit outside the try, so their exceptions reach the caller unwrapped. Later
		// failures are turned into LookupMissException.
		if (started_caller_side_as < 1)
		{
			throw new InvalidArgumentException();
		}

		if (started_caller_side_by < 1)
		{
			throw new InvalidArgumentException();
		}

		if (started_caller_side_ye == null)
		{
			throw new InvalidArgumentException();
		}

		try
		{
			// Computed inside the try so that an arithmetic failure is also wrapped.
			imax = started_caller_side_as * started_caller_side_by;

			if (ok_java == null)
			{
				// The byte count imax*4 is rounded up to a multiple of 4096. For 1000 pixels, 4000
				// bytes gives 4000/4096*4096 = 0, which differs from 4000, so 4096 bytes are
				// requested. For 1024 pixels, exactly 4096 is requested.
				usa = BlockAllocator.AllocateStandardBytes((imax*4)/(4096)*(4096) == (imax*4) ? (imax*4) : ((imax*4)/(4096)*(4096)) + 4096, false);
				if (usa == null)
				{
					// Thrown inside the try, so the caller sees it wrapped in LookupMissException.
					throw new AbortException();
				}

				protoStarted_V_Java = (uint*)usa.baseAddress;
				
			}
			else
			{
				// The caller's buffer is written in place. The result stays there unless
				// copyBackToSource asks for a copy to the source.
				protoStarted_V_Java = ok_java;
			}

			pptrByteDataBuffUintVal = (byte*)&dataBuffUintVal;

			// The interior exists only when both dimensions are at least 3. It covers rows 1 to
			// by-2 and columns 1 to as-2.
			if (started_caller_side_as >= 3 & started_caller_side_by >= 3)
			{
				// Index as+1 is row 1, column 1: the first pixel whose whole 3x3 window lies
				// inside the image.
				ptrSketchImageUint = (uint*)(protoStarted_V_Java + started_caller_side_as + 1);

				// With a width of 5, _22 starts at byte 0 (row 0, column 0), _12 at byte 20 (row
				// 1) and _32 at byte 40 (row 2). These are the three rows around the first output
				// pixel.
				ptrLineUintY_22 = (byte*)(started_caller_side_ye);
				ptrLineUintY_12 = ptrLineUintY_22 + (started_caller_side_as * 4);
				ptrLineUintY_32 = ptrLineUintY_12 + (started_caller_side_as * 4);

				// Each row gets pointers 4 and 8 bytes further on, so the window for output (1,1)
				// spans columns 0 to 2 of rows 0 to 2.
				ptrLineUintY_21 = (byte*)(ptrLineUintY_22 + 4);
				ptrLineUintY_11 = (byte*)(ptrLineUintY_12 + 4);
				ptrLineUintY_31 = (byte*)(ptrLineUintY_32 + 4);
				ptrLineUintY_23 = (byte*)(ptrLineUintY_21 + 4);
				ptrLineUintY_13 = (byte*)(ptrLineUintY_11 + 4);
				ptrLineUintY_33 = (byte*)(ptrLineUintY_31 + 4);

				for (loop_by=0;loop_by<(started_caller_side_by-2);loop_by++)
				{
					for (int loop_as=0; loop_as < (started_caller_side_as-2); loop_as++)
					{
						// The sum of nine bytes is at most 9*255 = 2295, and this value indexes
						// Step9Table. The table byte is copied to offsets 0 to 2 and offset 3 is
						// set to 255 before the pixel is stored.
						dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);

						*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
						*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+3) = (byte)(255);

						*(ptrSketchImageUint) = dataBuffUintVal;

						// Slides the window and the output cursor one pixel to the right.
						ptrSketchImageUint++;
						ptrLineUintY_22 += 4;
						ptrLineUintY_12 += 4;
						ptrLineUintY_32 += 4;
						ptrLineUintY_21 += 4;
						ptrLineUintY_11 += 4;
						ptrLineUintY_31 += 4;
						ptrLineUintY_23 += 4;
						ptrLineUintY_13 += 4;
						ptrLineUintY_33 += 4;
					} // for (int loop_as=0; loop_as < (started_caller_side_as-2) ; loop_as++)

					// Skips two pixels: the last column of this row and the first column of the
					// next. Each row therefore advances (as-2)+2 = as pixels. With a width of 5,
					// the cursor goes from 6 to 9 within row 1, then jumps to 11, which is row 2,
					// column 1.
					ptrSketchImageUint += 2;
					ptrLineUintY_22 += 8;
					ptrLineUintY_12 += 8;
					ptrLineUintY_32 += 8;
					ptrLineUintY_21 += 8;
					ptrLineUintY_11 += 8;
					ptrLineUintY_31 += 8;
					ptrLineUintY_23 += 8;
					ptrLineUintY_13 += 8;
					ptrLineUintY_33 += 8;
				} // for (loop_by=0;loop_by<(started_caller_side_by-2);loop_by++)
			} // if (started_caller_side_as >= 3 & started_caller_side_by >= 3)

			// The left and right columns, rows 1 to by-2, need at least three rows. A
			// single-column image takes the else branch.
			if (started_caller_side_by >= 3)
			{
				if (started_caller_side_as >= 2)
				{
					// Index as is row 1, column 0.
					ptrSketchImageUint = protoStarted_V_Java + started_caller_side_as;

					ptrLineUintY_21 = (byte*)(started_caller_side_ye);
					ptrLineUintY_11 = ptrLineUintY_21 + (started_caller_side_as * 4);
					ptrLineUintY_31 = ptrLineUintY_11 + (started_caller_side_as * 4);

					// Pointing the _2x pointers at the same pixels as the _1x ones counts column 0
					// twice in place of the missing column -1, with column 1 counted once. A flat
					// area of value v therefore still sums to 9v at the edge.
					ptrLineUintY_22 = ptrLineUintY_21;
					ptrLineUintY_12 = ptrLineUintY_11;
					ptrLineUintY_32 = ptrLineUintY_31;
					ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
					ptrLineUintY_13 = (byte*)(ptrLineUintY_12 + 4);
					ptrLineUintY_33 = (byte*)(ptrLineUintY_32 + 4);

					for (loop_by = 0; loop_by < (started_caller_side_by-2); loop_by++)
					{
						dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);

						*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
						*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+3) = (byte)(255);

						*(ptrSketchImageUint) = dataBuffUintVal;

						// Moves down one row. The window pointers advance by a full row of bytes
						// and are then rebuilt from the three row anchors.
						ptrSketchImageUint += started_caller_side_as;

						ptrLineUintY_21 += (started_caller_side_as*4);
						ptrLineUintY_11 += (started_caller_side_as*4);
						ptrLineUintY_31 += (started_caller_side_as*4);

						ptrLineUintY_22 = ptrLineUintY_21;
						ptrLineUintY_12 = ptrLineUintY_11;
						ptrLineUintY_32 = ptrLineUintY_31;
						ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
						ptrLineUintY_13 = (byte*)(ptrLineUintY_12 + 4);
						ptrLineUintY_33 = (byte*)(ptrLineUintY_32 + 4);
					} // for (loop_by = 0; loop_by < (started_caller_side_by-2); loop_by++)

					// Index 2*as-1 is row 1, last column.
					ptrSketchImageUint = protoStarted_V_Java + (started_caller_side_as * 2) - 1;

					// The offset as-1 is added to the uint pointer before the cast, so it lands on
					// pixel as-1. The later offsets are counted in bytes.
					ptrLineUintY_23 = (byte*)(started_caller_side_ye
						+ started_caller_side_as - 1);
					ptrLineUintY_13 = ptrLineUintY_23 + (started_caller_side_as * 4);
					ptrLineUintY_33 = ptrLineUintY_13 + (started_caller_side_as * 4);

					ptrLineUintY_22 = ptrLineUintY_23;
					ptrLineUintY_12 = ptrLineUintY_13;
					ptrLineUintY_32 = ptrLineUintY_33;
					// Stepping back 4 bytes reaches column as-2, so the last column counts twice
					// and its inner neighbor once.
					ptrLineUintY_21 = (byte*)(ptrLineUintY_22 - 4);
					ptrLineUintY_11 = (byte*)(ptrLineUintY_12 - 4);
					ptrLineUintY_31 = (byte*)(ptrLineUintY_32 - 4);

					for (loop_by = 0; loop_by < (started_caller_side_by-2); loop_by++)
					{
						dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);

						*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
						*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+3) = (byte)(255);

						*(ptrSketchImageUint) = dataBuffUintVal;

						ptrSketchImageUint += started_caller_side_as;

						ptrLineUintY_23 += (started_caller_side_as*4);
						ptrLineUintY_13 += (started_caller_side_as*4);
						ptrLineUintY_33 += (started_caller_side_as*4);

						ptrLineUintY_22 = ptrLineUintY_23;
						ptrLineUintY_12 = ptrLineUintY_13;
						ptrLineUintY_32 = ptrLineUintY_33;
						ptrLineUintY_21 = (byte*)(ptrLineUintY_22 - 4);
						ptrLineUintY_11 = (byte*)(ptrLineUintY_12 - 4);
						ptrLineUintY_31 = (byte*)(ptrLineUintY_32 - 4);
					} // for (loop_by = 0; loop_by < (started_caller_side_by-2); loop_by++)
				}
				else
				{
					// Single-column image: with one pixel per row, index 1 is row 1, and rows 0, 1
					// and 2 lie 4 bytes apart.
					ptrSketchImageUint = (uint*)(protoStarted_V_Java + 1);

					ptrLineUintY_21 = (byte*)(started_caller_side_ye);
					ptrLineUintY_11 = (byte*)(ptrLineUintY_21 + 4);
					ptrLineUintY_31 = (byte*)(ptrLineUintY_11 + 4);

					ptrLineUintY_22 = ptrLineUintY_21;
					ptrLineUintY_12 = ptrLineUintY_11;
					ptrLineUintY_32 = ptrLineUintY_31;
					// All three pointers of each row point at the same pixel, so each of the three
					// rows counts three times.
					ptrLineUintY_23 = ptrLineUintY_22;
					ptrLineUintY_13 = ptrLineUintY_12;
					ptrLineUintY_33 = ptrLineUintY_32;

					for (loop_by = 0; loop_by < (started_caller_side_by-2); loop_by++)
					{
						dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);

						*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
						*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+3) = (byte)(255);

						*(ptrSketchImageUint) = dataBuffUintVal;

						// A 4-byte step is one whole row here because each row holds only one
						// pixel.
						ptrSketchImageUint++;
						ptrLineUintY_21 += 4;
						ptrLineUintY_11 += 4;
						ptrLineUintY_31 += 4;
						ptrLineUintY_22 = ptrLineUintY_21;
						ptrLineUintY_12 = ptrLineUintY_11;
						ptrLineUintY_32 = ptrLineUintY_31;
						ptrLineUintY_23 = ptrLineUintY_22;
						ptrLineUintY_13 = ptrLineUintY_12;
						ptrLineUintY_33 = ptrLineUintY_32;
					} // for (loop_by = 0; loop_by < (started_caller_side_by-2); loop_by++)
				}
			} // if (started_caller_side_by >= 3)

			// The top and bottom rows, columns 1 to as-2, need at least three columns. A
			// single-row image takes the else branch.
			if (started_caller_side_as >= 3)
			{
				if (started_caller_side_by >= 2)
				{
					// Index 1 is row 0, column 1. The _1x pointers repeat the row 0 pointers, so
					// row 0 counts twice in place of row -1, and row 1 counts once.
					ptrSketchImageUint = (uint*)(protoStarted_V_Java + 1);

					ptrLineUintY_22 = (byte*)(started_caller_side_ye);
					ptrLineUintY_12 = ptrLineUintY_22;
					ptrLineUintY_32 = ptrLineUintY_22 + (started_caller_side_as * 4);
					ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
					ptrLineUintY_13 = ptrLineUintY_23;
					ptrLineUintY_33 = (byte*)(ptrLineUintY_32 + 4);
					// _21 is two pixels to the right of _22, so columns 0, 1 and 2 around output
					// column 1 are covered.
					ptrLineUintY_21 = (byte*)(ptrLineUintY_23 + 4);
					ptrLineUintY_11 = ptrLineUintY_21;
					ptrLineUintY_31 = (byte*)(ptrLineUintY_33 + 4);

					for (loop_by = 0; loop_by < (started_caller_side_as-2); loop_by++)
					{
						dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);

						*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
						*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+3) = (byte)(255);

						*(ptrSketchImageUint) = dataBuffUintVal;

						ptrSketchImageUint++;
						ptrLineUintY_22 += 4;
						ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
						ptrLineUintY_32 += 4;
						ptrLineUintY_33 = (byte*)(ptrLineUintY_32 + 4);
						ptrLineUintY_21 = (byte*)(ptrLineUintY_23 + 4);
						ptrLineUintY_11 = ptrLineUintY_21;
						ptrLineUintY_12 = ptrLineUintY_22;
						ptrLineUintY_13 = ptrLineUintY_23;
						ptrLineUintY_31 = (byte*)(ptrLineUintY_33 + 4);
					} // for (loop_by = 0; loop_by < (started_caller_side_as-2); loop_by++)

					// Index as*by - as + 1 is the last row, column 1. For a 5x4 image that is 20 -
					// 5 + 1 = 16.
					ptrSketchImageUint = (uint*)(protoStarted_V_Java + 1 + (started_caller_side_as*started_caller_side_by) - started_caller_side_as);

					// as*by - 2*as pixels from the start is row by-2, column 0; for 5x4 that is
					// pixel 10. _32 is one row further, on the last row.
					ptrLineUintY_22 = (byte*)(started_caller_side_ye + (started_caller_side_as*started_caller_side_by) - (started_caller_side_as*2));
					ptrLineUintY_32 = ptrLineUintY_22 + (started_caller_side_as * 4);
					// The _1x pointers repeat the last-row pointers, so the last row counts twice
					// in place of the row below it.
					ptrLineUintY_12 = ptrLineUintY_32;
					ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
					ptrLineUintY_13 = (byte*)(ptrLineUintY_12 + 4);
					ptrLineUintY_33 = ptrLineUintY_13;
					ptrLineUintY_21 = (byte*)(ptrLineUintY_23 + 4);
					ptrLineUintY_11 = (byte*)(ptrLineUintY_13 + 4);
					ptrLineUintY_31 = ptrLineUintY_11;

					for (loop_by = 0; loop_by < (started_caller_side_as-2); loop_by++)
					{
						dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);

						*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
						*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+3) = (byte)(255);

						*(ptrSketchImageUint) = dataBuffUintVal;

						ptrSketchImageUint++;
						ptrLineUintY_22 += 4;
						ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
						ptrLineUintY_32 += 4;
						ptrLineUintY_33 = (byte*)(ptrLineUintY_32 + 4);
						ptrLineUintY_21 = (byte*)(ptrLineUintY_23 + 4);
						ptrLineUintY_11 = (byte*)(ptrLineUintY_33 + 4);
						ptrLineUintY_12 = ptrLineUintY_32;
						ptrLineUintY_13 = ptrLineUintY_33;
						ptrLineUintY_31 = ptrLineUintY_11;
					} // for (loop_by = 0; loop_by < (started_caller_side_as-2); loop_by++)
				}
				else
				{
					// Single row: every row pointer is the same, so each of the three columns
					// around the output counts three times.
					ptrSketchImageUint = (uint*)(protoStarted_V_Java + 1);

					ptrLineUintY_22 = (byte*)(started_caller_side_ye);
					ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
					ptrLineUintY_21 = (byte*)(ptrLineUintY_23 + 4);
					ptrLineUintY_12 = ptrLineUintY_22;
					ptrLineUintY_13 = ptrLineUintY_23;
					ptrLineUintY_11 = ptrLineUintY_21;
					ptrLineUintY_32 = ptrLineUintY_22;
					ptrLineUintY_33 = ptrLineUintY_23;
					ptrLineUintY_31 = ptrLineUintY_21;

					for (loop_by = 0; loop_by < (started_caller_side_as-2); loop_by++)
					{
						dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);

						*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
						*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
						*(pptrByteDataBuffUintVal+3) = (byte)(255);

						*(ptrSketchImageUint) = dataBuffUintVal;

						ptrSketchImageUint++;
						ptrLineUintY_22 += 4;
						ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
						ptrLineUintY_21 = (byte*)(ptrLineUintY_23 + 4);
						ptrLineUintY_12 = ptrLineUintY_22;
						ptrLineUintY_13 = ptrLineUintY_23;
						ptrLineUintY_11 = ptrLineUintY_21;
						ptrLineUintY_32 = ptrLineUintY_22;
						ptrLineUintY_33 = ptrLineUintY_23;
						ptrLineUintY_31 = ptrLineUintY_21;
					} // for (loop_by = 0; loop_by < (started_caller_side_as-2); loop_by++)
				}
			} // if (started_caller_side_as >= 3)

			// Corners. Each corner pixel counts four times, its horizontal and vertical neighbors
			// twice each, and its diagonal neighbor once, which makes 4+2+2+1 = 9 terms. Together
			// with the passes above, every output pixel is written exactly once for any size.
			if ((started_caller_side_as >= 2) & (started_caller_side_by >= 2))
			{
				ptrSketchImageUint = (uint*)(protoStarted_V_Java);

				ptrLineUintY_22 = (byte*)(started_caller_side_ye);
				ptrLineUintY_12 = ptrLineUintY_22;
				ptrLineUintY_32 = ptrLineUintY_12 + (started_caller_side_as * 4);
				ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
				ptrLineUintY_13 = ptrLineUintY_23;
				ptrLineUintY_33 = (byte*)(ptrLineUintY_32 + 4);
				ptrLineUintY_21 = ptrLineUintY_22;
				ptrLineUintY_11 = ptrLineUintY_12;
				ptrLineUintY_31 = ptrLineUintY_32;
	
				dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);
				*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
				*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+3) = (byte)(255);
				*ptrSketchImageUint = dataBuffUintVal;

				// Top-right corner: index as-1 on row 0. _21, _11 and _31 step back 4 bytes to
				// column as-2.
				ptrSketchImageUint = (uint*)(protoStarted_V_Java + started_caller_side_as - 1);

				ptrLineUintY_22 = (byte*)(started_caller_side_ye + started_caller_side_as - 1);
				ptrLineUintY_12 = ptrLineUintY_22;
				ptrLineUintY_32 = ptrLineUintY_12 + (started_caller_side_as * 4);
				ptrLineUintY_23 = ptrLineUintY_22;
				ptrLineUintY_13 = ptrLineUintY_23;
				ptrLineUintY_33 = ptrLineUintY_13 + (started_caller_side_as * 4);
				ptrLineUintY_21 = (byte*)(ptrLineUintY_22 - 4);
				ptrLineUintY_11 = (byte*)(ptrLineUintY_12 - 4);
				ptrLineUintY_31 = (byte*)(ptrLineUintY_32 - 4);
	
				dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);
				*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
				*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+3) = (byte)(255);
				*ptrSketchImageUint = dataBuffUintVal;

				// Bottom-left corner: index as*by - as is column 0 of the last row.
				ptrSketchImageUint = protoStarted_V_Java + (started_caller_side_as*started_caller_side_by) - started_caller_side_as;

				ptrLineUintY_22 = (byte*)(started_caller_side_ye + (started_caller_side_as*started_caller_side_by) - (started_caller_side_as*2));
				ptrLineUintY_32 = ptrLineUintY_22 + (started_caller_side_as * 4);
				ptrLineUintY_12 = ptrLineUintY_32;
				ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
				ptrLineUintY_13 = (byte*)(ptrLineUintY_12 + 4);
				ptrLineUintY_33 = ptrLineUintY_13;
				ptrLineUintY_21 = ptrLineUintY_22;
				ptrLineUintY_11 = ptrLineUintY_12;
				ptrLineUintY_31 = ptrLineUintY_32;
	
				dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);
				*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
				*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+3) = (byte)(255);
				*ptrSketchImageUint = dataBuffUintVal;

				// Bottom-right corner: the last pixel, as*by - 1. _23 starts on row by-2, column
				// as-1.
				ptrSketchImageUint = protoStarted_V_Java + (started_caller_side_as*started_caller_side_by) - 1;

				ptrLineUintY_23 = (byte*)(started_caller_side_ye + (started_caller_side_as*started_caller_side_by) - started_caller_side_as - 1);
				ptrLineUintY_13 = ptrLineUintY_23 + (started_caller_side_as * 4);
				ptrLineUintY_33 = ptrLineUintY_13;
				ptrLineUintY_22 = ptrLineUintY_23;
				ptrLineUintY_12 = ptrLineUintY_13;
				ptrLineUintY_32 = ptrLineUintY_33;
				ptrLineUintY_21 = (byte*)(ptrLineUintY_22 - 4);
				ptrLineUintY_11 = (byte*)(ptrLineUintY_13 - 4);
				ptrLineUintY_31 = ptrLineUintY_11;
	
				dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);
				*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
				*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+3) = (byte)(255);
				*ptrSketchImageUint = dataBuffUintVal;
			} // if ((started_caller_side_as >= 2) & (started_caller_side_by >= 2))
			else if ((started_caller_side_as == 1) && (started_caller_side_by == 1))
			{
				// One-pixel image: all nine pointers read the same pixel, so the sum is nine times
				// its first byte.
				ptrSketchImageUint = (uint*)(protoStarted_V_Java);

				ptrLineUintY_22 = (byte*)(started_caller_side_ye);
				ptrLineUintY_12 = ptrLineUintY_22;
				ptrLineUintY_32 = ptrLineUintY_22;
				ptrLineUintY_23 = ptrLineUintY_22;
				ptrLineUintY_13 = ptrLineUintY_22;
				ptrLineUintY_33 = ptrLineUintY_22;
				ptrLineUintY_21 = ptrLineUintY_22;
				ptrLineUintY_11 = ptrLineUintY_22;
				ptrLineUintY_31 = ptrLineUintY_22;
	
				dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);
				*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
				*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+3) = (byte)(255);
				*ptrSketchImageUint = dataBuffUintVal;
			} // else if ((started_caller_side_as == 1) && (started_caller_side_by == 1))
			else if (started_caller_side_as == 1)
			{
				// Single column with at least two rows. The rows in between were handled by the
				// single-column branch above. For the top pixel, row 0 counts six times and row 1
				// three times.
				ptrSketchImageUint = (uint*)(protoStarted_V_Java);

				ptrLineUintY_22 = (byte*)(started_caller_side_ye);
				ptrLineUintY_12 = ptrLineUintY_22;
				ptrLineUintY_32 = ptrLineUintY_22 + (started_caller_side_as * 4);
				ptrLineUintY_23 = ptrLineUintY_22;
				ptrLineUintY_13 = ptrLineUintY_23;
				ptrLineUintY_33 = ptrLineUintY_32;
				ptrLineUintY_21 = ptrLineUintY_23;
				ptrLineUintY_11 = ptrLineUintY_13;
				ptrLineUintY_31 = ptrLineUintY_33;
	
				dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);
				*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
				*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+3) = (byte)(255);
				*ptrSketchImageUint = dataBuffUintVal;

				// Bottom pixel, index by-1. Row by-1 counts six times and row by-2 three times.
				ptrSketchImageUint = protoStarted_V_Java + (started_caller_side_as*started_caller_side_by) - started_caller_side_as;

				ptrLineUintY_22 = (byte*)(started_caller_side_ye + (started_caller_side_as*started_caller_side_by) - (started_caller_side_as*2));
				ptrLineUintY_32 = ptrLineUintY_22 + (started_caller_side_as * 4);
				ptrLineUintY_12 = ptrLineUintY_32;
				ptrLineUintY_23 = ptrLineUintY_22;
				ptrLineUintY_13 = ptrLineUintY_12;
				ptrLineUintY_33 = ptrLineUintY_13;
				ptrLineUintY_21 = ptrLineUintY_23;
				ptrLineUintY_11 = ptrLineUintY_13;
				ptrLineUintY_31 = ptrLineUintY_33;
	
				dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);
				*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
				*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+3) = (byte)(255);
				*ptrSketchImageUint = dataBuffUintVal;
			} // else if (started_caller_side_as == 1)
			else
			{
				// Single row with at least two columns. The end pixel counts six times and its one
				// neighbor three times.
				ptrSketchImageUint = (uint*)(protoStarted_V_Java);

				ptrLineUintY_22 = (byte*)(started_caller_side_ye);
				ptrLineUintY_12 = ptrLineUintY_22;
				ptrLineUintY_32 = ptrLineUintY_22;
				ptrLineUintY_23 = (byte*)(ptrLineUintY_22 + 4);
				ptrLineUintY_13 = ptrLineUintY_23;
				ptrLineUintY_33 = ptrLineUintY_23;
				ptrLineUintY_21 = ptrLineUintY_22;
				ptrLineUintY_11 = ptrLineUintY_12;
				ptrLineUintY_31 = ptrLineUintY_32;
	
				dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);
				*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
				*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+3) = (byte)(255);
				*ptrSketchImageUint = dataBuffUintVal;

				// Right end of the single row. Column as-1 counts six times and column as-2, 4
				// bytes back, three times.
				ptrSketchImageUint = (uint*)(protoStarted_V_Java + started_caller_side_as - 1);

				ptrLineUintY_22 = (byte*)(started_caller_side_ye + started_caller_side_as - 1);
				ptrLineUintY_12 = ptrLineUintY_22;
				ptrLineUintY_32 = ptrLineUintY_22;
				ptrLineUintY_23 = ptrLineUintY_22;
				ptrLineUintY_13 = ptrLineUintY_23;
				ptrLineUintY_33 = ptrLineUintY_23;
				ptrLineUintY_21 = (byte*)(ptrLineUintY_22 - 4);
				ptrLineUintY_11 = (byte*)(ptrLineUintY_12 - 4);
				ptrLineUintY_31 = (byte*)(ptrLineUintY_32 - 4);
	
				dataBuffUintVal = (uint)(*ptrLineUintY_22 + *ptrLineUintY_21 + *ptrLineUintY_23 + *ptrLineUintY_12 + *ptrLineUintY_11 + *ptrLineUintY_13 + *ptrLineUintY_32 + *ptrLineUintY_31 + *ptrLineUintY_33);
				*pptrByteDataBuffUintVal = global::ImageLookupTables.Step9Table[dataBuffUintVal];
				*(pptrByteDataBuffUintVal+1) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+2) = *pptrByteDataBuffUintVal;
				*(pptrByteDataBuffUintVal+3) = (byte)(255);
				*ptrSketchImageUint = dataBuffUintVal;
			} // else

			// Copying is forced when the pooled block was used, because that block is released
			// next and would otherwise take the result with it.
			if ((copyBackToSource == true) | (usa != null))
			{
				for (int loopImage=0; loopImage<imax; loopImage++)
				{
					started_caller_side_ye[loopImage] = protoStarted_V_Java[loopImage];
				} // for (int loopImage=0; loopImage<imax; loopImage++)
			}

			// Setting usa to null after Dispose keeps the catch from releasing the block a second
			// time.
			if (usa != null) {usa.Dispose(); usa = null;}
		} // try
		catch	(System.Exception ex)
		{
			// Every exception raised inside the try, including AbortException, is rethrown wrapped
			// in LookupMissException after the pooled block is released.
			if (usa != null) {usa.Dispose(); usa = null;}
			throw new LookupMissException(ex);
		} // catch
		return ;
	} // unsafe private static void ApplyNeighborhoodFilter
} // internal sealed partial class EdgeFilter
