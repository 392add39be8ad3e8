/*
 * Computes a single-channel edge image from 32 bit pixel data. Each output pixel is built from the
 * first byte of the pixel and of its eight neighbours, weighted 15 for the center and -1 for each
 * neighbour. The sum is clamped to 0..1785 and mapped through ImageLookupTables.Step7Table to a
 * gray shade, written as one uint with byte 3 set to 255. ApplyEdgeKernel covers the image in
 * separate passes for the interior, the edges without corners, the corners, and the one-row,
 * one-column and one-pixel cases, so each pixel is written exactly once. DispatchFilter2 picks
 * between this kernel and ApplySobelEdges by mode.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// Edge filters for 32 bit per pixel bitmap data.
/// </summary> 
/// <remarks><para>The filters read the first byte of each 4 byte pixel, apply a 3x3 kernel 
/// and write opaque gray pixels whose shade comes from a lookup table.</para>
/// </remarks> 

#region Edge Kernel Filters

internal sealed partial class EdgeFilter {	

	/// <summary>
	/// Applies a 3x3 edge kernel (center weight 15, neighbour weight -1) to 32 bit pixel data.
	/// Border pixels reuse the nearest existing pixels in place of missing neighbours.
	/// </summary>
	/// <param name="width">Pixel width, at least 1.</param>
	/// <param name="height">Pixel height, at least 1.</param>
	/// <param name="source">Source pixel data (not null).</param>
	/// <param name="target">Destination pixel data; when null, a temporary buffer is used and copied back to the source.</param>
	/// <param name="copyBack">If true, the result is copied back to the source.</param>
	private static unsafe void ApplyEdgeKernel(int width,int height, uint *source, uint *target, bool copyBack) {
		// Holds width * height. It is set inside the try, so the copy-back loop only ever sees the
		// real count.
		int pixelCount = 0;
		uint packed;
		// Aliases the bytes of packed, so each pixel is assembled byte by byte and then stored as
		// one uint.
		byte *packedBytes;
		uint *output;
		int mask = 0;
		// Nine byte cursors, one per kernel tap. Each points at byte 0 of its pixel, so only that
		// byte of every pixel is ever read.
		byte *center;
		byte *top;
		byte *bottom;
		byte *left;
		byte *topLeft;
		byte *bottomLeft;
		byte *right = null;
		byte *topRight = null;
		byte *bottomRight = null;
		int sum = 0; // variable for sum
		byte shade;
		// Non-null only while a temporary buffer is owned. Both the normal path and the catch
		// check it before disposing, so the block is released exactly once.
		PooledBlock block = null;
		uint *buffer;

		// These checks run before the try, so they throw InvalidArgumentException directly and are
		// not wrapped in LookupMissException.
		if (width < 1) {
			throw new InvalidArgumentException();
		}

		if (height < 1) {
			throw new InvalidArgumentException();
		}

		if (null == source) {
			throw new InvalidArgumentException();
		}


		// Any failure inside this block, including the AbortException below, reaches the catch,
		// which frees the block and rethrows it wrapped.
		try {
			pixelCount = width * height;
			if (null == target) {
				// Requests pixelCount * 4 bytes rounded up to a multiple of 4096. For example,
				// 1000 pixels need 4000 bytes, and 4000 >> 12 << 12 is 0, not 4000, so 4096 is
				// requested; 2048 pixels need exactly 8192 bytes, so 8192 is requested.
				block = BlockAllocator.AllocateStandardBytes( (((( ((pixelCount << 2) >> 12) << 12 == (pixelCount << 2) ) ? ((pixelCount << 2)) : ( ((pixelCount << 2) >> 12) << 12) + 4096))) ,false );
				if (null == block) {
					throw new AbortException();
				}
				// Reads go to source and writes go to buffer. Source therefore stays unchanged
				// until the final copy, and no result feeds into a later sum.
				buffer = (uint *)(block.baseAddress);
			}
			else {
				buffer = target;
			}
			// Assembles each output uint through a byte pointer, so byte 0 holds the first byte in
			// memory whatever the machine's byte order.
			packedBytes = (byte *)&packed;

			// Interior pass, for rows 1..height-2 and columns 1..width-2, where all eight
			// neighbours exist.
			if (width >= 3 && height >= 3) {
				// Starts output at row 1, column 1. The tap cursors start at the 3x3 block whose
				// top-left is pixel (0,0), with rows width * 4 bytes apart.
				output = buffer + width + 1;
				// interior pixels, center weight 15, neighbours -1
				topLeft = (byte *)source;
				left = topLeft + (width << 2);
				bottomLeft = left + (width << 2);
				top = topLeft + 4;
				center = left + 4;
				bottom = bottomLeft + 4;
				topRight = top + 4;
				right = center + 4;
				bottomRight = bottom + 4;
				for (int row = 0 ; row < (height - 2); row += 1) {
					for (int col = 0 ; col < (width - 2); col += 1) {
						// The center counts 15 times, computed as (center << 4) - center. Weights
						// add up to 7, so a flat area of value v gives 7v. For example, center 200
						// with neighbours 0 gives 3000, while center 0 with neighbours 10 gives
						// -80.
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						// sum >> 31 is -1 for a negative sum and 0 otherwise, so negative sums
						// become 0 without a branch: -80 becomes 0.
						sum = ~(sum >>31) & sum;
						// Subtraction binds tighter than the shift, so mask is -1 only when sum
						// exceeds 1785, and 0 otherwise.
						mask = 1785 - sum >> 31;
						// Replaces sums above 1785 with 1785 (3000 becomes 1785). The table index
						// therefore stays within 0..1785, and the table must hold at least 1786
						// entries.
						sum = (~mask & sum) | (mask & 1785) ;
						// A flat area never hits the upper clamp, since 7 * 255 is 1785. Only
						// sharper contrast saturates.
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						// Byte 3 of every output pixel is 255; bytes 0..2 carry the shade.
						packedBytes[3] = 255;
						*output = packed;
						output++;
						// All nine taps move one pixel (4 bytes) right together, keeping the 3x3
						// window aligned with output.
						topLeft+= 4;
						left+= 4;
						bottomLeft+= 4;
						top+= 4;
						center+= 4;
						bottom+= 4;
						topRight+= 4;
						right+= 4;
						bottomRight+= 4;
					}
					// Skips two pixels, the last column of this row and the first of the next, so
					// both the window and output land on column 1 of the next row.
					output += 2;
					topLeft+= 8;
					left+= 8;
					bottomLeft+= 8;
					top+= 8;
					center+= 8;
					bottom+= 8;
					topRight+= 8;
					right+= 8;
					bottomRight+= 8;
				}
			}

			// Edge-column passes handle rows 1..height-2 only. The corners and the top and bottom
			// rows are written by later passes.
			if (height >= 3) {
				if (width >= 2) {
					output = buffer + width;
					// left column without corners
					topLeft = (byte *)source;
					left = topLeft + (width << 2);
					bottomLeft = left + (width << 2);
					// For column 0, the missing left taps reuse the center column. Pixel (r,0)
					// reads (r-1,0) twice, (r,0) as left and center, and (r+1,0) twice.
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top + 4;
					right = center + 4;
					bottomRight = bottom + 4;
					for (int row = 0 ; row < (height - 2); row += 1) {
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = ~(sum >>31) & sum;
						mask = 1785 - sum >> 31;
						sum = (~mask & sum) | (mask & 1785) ;
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						packedBytes[3] = 255;
						*output = packed;
						// Moves down one row. The window is rebuilt from the three left-column
						// cursors each step.
						output+= width;
						topLeft+= width << 2;
						left+= width << 2;
						bottomLeft+= width << 2;
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = top + 4;
						right = center + 4;
						bottomRight = bottom + 4;
					}

					// Points at row 1, last column (width + width - 1).
					output = buffer + (width << 1) - 1;
					// right column without corners
					topRight = (byte *)(source + width - 1);
					right = topRight + (width << 2);
					bottomRight = right + (width << 2);
					top = topRight;
					center = right;
					bottom = bottomRight;
					// For the last column, the missing right taps reuse the center column,
					// mirroring the left pass.
					topLeft = top - 4;
					left = center - 4;
					bottomLeft = bottom - 4;
					for (int row = 0 ; row < (height - 2); row += 1) {
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = ~(sum >>31) & sum;
						mask = 1785 - sum >> 31;
						sum = (~mask & sum) | (mask & 1785) ;
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						packedBytes[3] = 255;
						*output = packed;
						output+= width;
						topRight += width << 2;
						right += width << 2;
						bottomRight += width << 2;
						top = topRight;
						center = right;
						bottom = bottomRight;
						topLeft = top - 4;
						left = center - 4;
						bottomLeft = bottom - 4;
					}

				}
				else {
					// Width 1 with height at least 3: each row is one pixel, so the next row is 4
					// bytes further on.
					output = buffer + 1;
					// single column without its ends
					topLeft = (byte *)source;
					left = topLeft + 4;
					bottomLeft = left + 4;
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					// Left, center and right all name the same pixel. The sum becomes 15c - 2c -
					// 3t - 3b, with t and b the pixels above and below.
					topRight = top;
					right = center;
					bottomRight = bottom;
					for (int row = 0 ; row < (height - 2); row += 1) {
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = ~(sum >>31) & sum;
						mask = 1785 - sum >> 31;
						sum = (~mask & sum) | (mask & 1785) ;
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						packedBytes[3] = 255;
						*output = packed;
						output+= 1;
						topLeft+= 4;
						left+= 4;
						bottomLeft+= 4;
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = top;
						right = center;
						bottomRight = bottom;
					}
				}
			}
			// Passes for the top and bottom rows, columns 1..width-2. With height 1 the single-row
			// branch is used instead.
			if (width >= 3) {
				if (height >= 2) {
					output = buffer + 1;
					// top row without corners
					topLeft = (byte *)source;
					// The missing row above is replaced by row 0 itself: left equals topLeft,
					// center equals top and right equals topRight.
					left = topLeft;
					bottomLeft = left + (width << 2);
					top = topLeft + 4;
					center = top;
					bottom = bottomLeft + 4;
					topRight = top + 4;
					right = topRight;
					bottomRight = bottom + 4;
					for (int col = 0 ; col < (width - 2); col += 1) {
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = ~(sum >>31) & sum;
						mask = 1785 - sum >> 31;
						sum = (~mask & sum) | (mask & 1785) ;
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						packedBytes[3] = 255;
						*output = packed;
						output++;
						topLeft+= 4;
						left = topLeft;
						bottomLeft+= 4;
						top= topLeft + 4;
						center = top;
						bottom = bottomLeft + 4;
						topRight = top + 4;
						right = topRight;
						bottomRight = bottom + 4;
					}
					// Points at the last row, column 1.
					output = buffer + (width * height) - width + 1;
					// bottom row without corners
					topLeft = (byte *)(source + (width * height) - (width << 1));
					left = topLeft + (width << 2);
					bottomLeft = left;
					top = topLeft + 4;
					center = left + 4;
					bottom = center;
					topRight = top + 4;
					right = center + 4;
					bottomRight = right;
					for (int col = 0 ; col < (width - 2); col += 1) {
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = ~(sum >>31) & sum;
						mask = 1785 - sum >> 31;
						sum = (~mask & sum) | (mask & 1785) ;
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						packedBytes[3] = 255;
						*output = packed;
						output++;
						topLeft+= 4;
						left+= 4;
						bottomLeft = left;
						top= topLeft + 4;
						center = left + 4;
						bottom = center;
						topRight = top + 4;
						right = center + 4;
						bottomRight = right;
					}
				}
				else {
					// Height 1 with width at least 3: the rows above and below both reuse the
					// single row.
					output = buffer + 1;
					// single row without its ends
					topLeft = (byte *)source;
					left = topLeft;
					bottomLeft = left;
					top = topLeft + 4;
					center = top;
					bottom = center;
					topRight = top + 4;
					right = topRight;
					bottomRight = right;
					for (int col = 0 ; col < (width - 2); col += 1) {
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = ~(sum >>31) & sum;
						mask = 1785 - sum >> 31;
						sum = (~mask & sum) | (mask & 1785) ;
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						packedBytes[3] = 255;
						*output = packed;
						output++;
						topLeft+= 4;
						left = topLeft;
						bottomLeft = left;
						top= topLeft + 4;
						center = top;
						bottom = center;
						topRight = top + 4;
						right = topRight;
						bottomRight = right;
					}
				}
			}
			// The four corners are written only when both dimensions are at least 2. The branches
			// below cover the one-row, one-column and one-pixel shapes.
			if (width >= 2 && height >= 2) {
				output = buffer;
				// top left pixel
				topLeft = (byte *)source;
				left = topLeft;
				bottomLeft = left + (width << 2);
				// At the top-left corner, taps above or to the left fall back to the corner pixel
				// or its row and column. The pixel itself therefore enters as center, top, left
				// and topLeft.
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top + 4;
				right = topRight;
				bottomRight = bottom + 4;
				sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = ~(sum >>31) & sum;
				mask = 1785 - sum >> 31;
				sum = (~mask & sum) | (mask & 1785) ;
				shade = ImageLookupTables.Step7Table[sum];
				packedBytes[0] = shade;
				packedBytes[1] = shade;
				packedBytes[2] = shade;
				packedBytes[3] = 255;
				*output = packed;
				// Top-right corner, at index width - 1. Missing taps reuse the corner pixel and
				// the pixel below it.
				output = buffer + width - 1;
				// top right pixel
				topRight = (byte *)(source + width - 1);
				right = topRight;
				bottomRight = right + (width << 2);
				top = topRight;
				center = top;
				bottom = bottomRight;
				topLeft = top - 4;
				left = topLeft;
				bottomLeft = bottom - 4;
				sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = ~(sum >>31) & sum;
				mask = 1785 - sum >> 31;
				sum = (~mask & sum) | (mask & 1785) ;
				shade = ImageLookupTables.Step7Table[sum];
				packedBytes[0] = shade;
				packedBytes[1] = shade;
				packedBytes[2] = shade;
				packedBytes[3] = 255;
				*output = packed;
				// Bottom-left corner, at index width * height - width. The window starts one row
				// up, at width * height - 2 * width.
				output = buffer + width * height - width;
				// bottom left pixel
				topLeft = (byte *)(source + width * height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = top + 4;
				right = center + 4;
				bottomRight = right;
				sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = ~(sum >>31) & sum;
				mask = 1785 - sum >> 31;
				sum = (~mask & sum) | (mask & 1785) ;
				shade = ImageLookupTables.Step7Table[sum];
				packedBytes[0] = shade;
				packedBytes[1] = shade;
				packedBytes[2] = shade;
				packedBytes[3] = 255;
				*output = packed;
				output = buffer + width * height - 1;
				// bottom right pixel
				topRight = (byte *)(source + width * height - width - 1);
				right = topRight + (width << 2);
				bottomRight = right;
				top = topRight;
				center = right;
				bottom = center;
				topLeft = top - 4;
				left = center - 4;
				bottomLeft = left;
				sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = ~(sum >>31) & sum;
				mask = 1785 - sum >> 31;
				sum = (~mask & sum) | (mask & 1785) ;
				shade = ImageLookupTables.Step7Table[sum];
				packedBytes[0] = shade;
				packedBytes[1] = shade;
				packedBytes[2] = shade;
				packedBytes[3] = 255;
				*output = packed;
			}
			else {
				// For a single pixel all nine taps are the same byte, so sum is 7v and the shade
				// is Step7Table[7v].
				if (width == 1 && height == 1) {
					output = buffer;
					// single pixel
					topLeft = (byte *)source;
					left = topLeft;
					bottomLeft = left;
					top = topLeft;
					center = top;
					bottom = center;
					topRight = top;
					right = topRight;
					bottomRight = right;
					sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
					sum = ~(sum >>31) & sum;
					mask = 1785 - sum >> 31;
					sum = (~mask & sum) | (mask & 1785) ;
					shade = ImageLookupTables.Step7Table[sum];
					packedBytes[0] = shade;
					packedBytes[1] = shade;
					packedBytes[2] = shade;
					packedBytes[3] = 255;
					*output = packed;
				}
				else {
					// Width 1 with height 2 or more: the top and bottom pixels of the column are
					// handled here, and any middle rows were handled by the single-column pass.
					if (width == 1) {
						output = buffer;
						// top pixel of a single column
						topLeft = (byte *)source;
						left = topLeft;
						// With width 1 the next row is only 4 bytes on.
						bottomLeft = left + 4;
						top = topLeft;
						center = top;
						bottom = bottomLeft;
						topRight = top;
						right = topRight;
						bottomRight = bottom;
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = ~(sum >>31) & sum;
						mask = 1785 - sum >> 31;
						sum = (~mask & sum) | (mask & 1785) ;
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						packedBytes[3] = 255;
						*output = packed;
						output = buffer + width * height - width;
						// bottom pixel of a single column
						topLeft = (byte *)(source + (width * height) - (width << 1));
						left = topLeft + 4;
						bottomLeft = left;
						top = topLeft;
						center = left;
						bottom = center;
						topRight = top;
						right = center;
						bottomRight = right;
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = ~(sum >>31) & sum;
						mask = 1785 - sum >> 31;
						sum = (~mask & sum) | (mask & 1785) ;
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						packedBytes[3] = 255;
						*output = packed;
					}
					else {
						// Height 1 with width 2 or more: the two ends of the row. The middle
						// columns, when width is at least 3, were written by the single-row pass.
						output = buffer;
						// left pixel of a single row
						topLeft = (byte *)source;
						left = topLeft;
						bottomLeft = left;
						top = topLeft;
						center = top;
						bottom = center;
						topRight = top + 4;
						right = topRight;
						bottomRight = right;
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = ~(sum >>31) & sum;
						mask = 1785 - sum >> 31;
						sum = (~mask & sum) | (mask & 1785) ;
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						packedBytes[3] = 255;
						*output = packed;
						// Right end of the single row. Its missing right taps reuse itself, and
						// the left taps use the pixel before it.
						output = buffer + width - 1;
						// right pixel of a single row
						topRight = (byte *)(source + width - 1);
						right = topRight;
						bottomRight = right;
						top = topRight;
						center = top;
						bottom = center;
						topLeft = top - 4;
						left = topLeft;
						bottomLeft = left;
						sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = ~(sum >>31) & sum;
						mask = 1785 - sum >> 31;
						sum = (~mask & sum) | (mask & 1785) ;
						shade = ImageLookupTables.Step7Table[sum];
						packedBytes[0] = shade;
						packedBytes[1] = shade;
						packedBytes[2] = shade;
						packedBytes[3] = 255;
						*output = packed;
					}
				}
			}
			// A temporary buffer is always copied back, even when copyBack is false. A
			// caller-supplied target is copied only when copyBack is true.
			if (copyBack || (null != block)) {
				for (int i = 0 ; i < pixelCount; i += 1) {
					source[i] = buffer[i];
				}
			}
			// Disposes the block and clears the field, so the catch cannot release it a second
			// time.
			if (null != block) {
				block.Dispose();
				block = null;
			}
		}
		catch (System.Exception ex) {
			// Frees the temporary buffer on any failure before wrapping the error, so a thrown
			// pass does not leave the block allocated.
			if (null != block) {
				block.Dispose();
				block = null;
			}
			// Every exception from the try, including AbortException, surfaces as
			// LookupMissException carrying the original as its argument.
			throw new LookupMissException(ex);
		}
	}


	/// <summary>
	/// Selects the edge filter by mode: 0 and 1 use the Sobel edge filter, 2 uses the 3x3 edge kernel.
	/// </summary>
	/// <param name="mode">Filter mode, 0 to 2.</param>
	/// <param name="width">Pixel width.</param>
	/// <param name="height">Pixel height.</param>
	/// <param name="source">Source pixel data.</param>
	/// <param name="target">Destination pixel data, or null.</param>
	/// <param name="copyBack">If true, the result is copied back to the source.</param>
	private static unsafe void DispatchFilter2(int mode, int width, int height, uint * source, uint * target, bool copyBack) {
		// Rejects modes outside 0..2 with InvalidArgumentException before dispatch.
		if (mode < 0 || mode > 2) {
			throw new InvalidArgumentException();
		}

		int selected = mode;
		switch (selected) {
			case 0 :
				// Modes 0 and 1 both reach ApplySobelEdges with the same arguments.
				ApplySobelEdges(width,height,source,target,copyBack);
				break;
			case 1:
				ApplySobelEdges(width,height,source,target,copyBack);
				break;
			case 2 :
				ApplyEdgeKernel(width,height,source,target,copyBack);
				break;
			default :
				// After the range check, modes 0 to 2 never reach this branch.
				throw new InvalidStateException();
		}
	}

}

#endregion
