/*
 * Computes an edge-strength image from the byte at offset 3 of each 32-bit source pixel and writes
 * one 32-bit result per pixel into destination. Both buffers are read as width*height pixels
 * stored row after row with no padding, so a row is width*4 bytes. The work runs as an interior
 * pass, then passes for the left and right columns, the top and bottom rows, and finally the
 * corners or the one-pixel-wide shapes; between them each destination pixel is written exactly
 * once. At a border, a missing neighbour row or column is replaced by the nearest edge row or
 * column. Every window goes through the same gradient, absolute value, clamp and ImageLookupTables
 * lookup steps.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;

internal sealed partial class SobelEdgeFilter2
{
    /// <summary>
    /// Reads 3x3 windows of source and writes the centre result to destination. Results are written
    /// while source is still being read, so the two buffers must be separate for each result to
    /// depend only on input pixels. Both must hold at least width*height pixels.
    /// </summary>
    private static unsafe void ApplySobel2(int width, int height, uint* source, uint* destination)
    {
        // Scratch output pixel: bytes 0 to 2 stay zero for the whole call because only byte 3 is
        // ever rewritten, so every written pixel carries just the magnitude at offset 3.
        uint pixel = 0U;
        // Byte view of pixel, so the magnitude can be placed at byte offset 3, the same offset
        // read from each source pixel.
        byte* ubyte_per_channel = null;
        uint* output = null;
        // magnitude_x is the bottom window row minus the top row, and magnitude_y is the left
        // window column minus the right column, each term weighted 1. Both range from -765 to 765
        // before the absolute value is taken.
        int magnitude_x = 0;
        int magnitude_y = 0;
        byte magnitude = (byte)0;
        // For window row N, rowN points at the left pixel, rowN_short at the middle pixel and
        // rowN_long at the right pixel, all as bytes; [3] reads the fourth byte of that pixel. The
        // middle pixel of the middle row never enters either sum.
        byte* row0 = null;
        byte* row0_short = null;
        byte* row0_long = null;
        byte* row1 = null;
        byte* row1_short = null;
        byte* row1_long = null;
        byte* row2 = null;
        byte* row2_short = null;
        byte* row2_long = null;
	// Scratch integer reused for the sign mask in the absolute value and for the clamp test.
	int mag_x_temp;
	uint temp;
        // Any non-positive size or null buffer throws before anything is written.
        if (width < 1) {
            throw new InvalidArgumentException();
        }
        if (height < 1) {
            throw new InvalidArgumentException();
        }
        if (source == null) {
            throw new InvalidArgumentException();
        }
        if (destination == null) {
            throw new InvalidArgumentException();
        }
        // From here on, writing ubyte_per_channel[3] changes pixel, which is then stored whole.
        ubyte_per_channel = (byte*) (&pixel);
        // Interior pass: only pixels with all eight neighbours inside the image, which needs at
        // least three rows and three columns.
        if (width >= 3 && height >= 3)
          {
            // The first window has its top-left corner at source pixel (0,0), so its result
            // belongs at (1,1), which is index width+1.
            output = destination + width + 1;
            row0 = (byte*) source;
            // width << 2 is one row in bytes, so row1 and row2 start at rows 1 and 2.
            row1 = row0 + (width << 2);
            row2 = row1 + (width << 2);
            row0_short = row0 + 4;
            row1_short = row1 + 4;
            row2_short = row2 + 4;
            row0_long = row0_short + 4;
            row1_long = row1_short + 4;
            row2_long = row2_short + 4;
            // Each pass of y fills output row y+1, from column 1 to column width-2.
            for (int y = 0; y < height - 2; y++)
	      {
                for (int x = 0; x < width - 2; x++)
		  {
                    // Vertical gradient: sum of the bottom row's three bytes minus the top row's
                    // three.
                    magnitude_x = -row0[3] - row0_short[3] - row0_long[3]
                                + row2[3] + row2_short[3] + row2_long[3];
                    // Horizontal gradient: left column minus right column over all three rows.
                    magnitude_y = row0[3] - row0_long[3] + row1[3]
                                - row1_long[3] + row2[3] - row2_long[3];
		    mag_x_temp = magnitude_x;
                    // Branchless absolute value: mag_x_temp >> 31 is -1 for a negative value and 0
                    // otherwise, choosing -m or m. For -7, (-1 & 7) | (0 & -7) gives 7; for 7, (0
                    // & -7) | (-1 & 7) gives 7. The result, 0 to 765, indexes SquareTable.
                    magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    mag_x_temp = magnitude_y;
                    magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    // Sum of squares, up to 2*765*765 = 1,170,450, which still fits in int for the clamp
		    // test below.
		    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
		    // Clamps temp to at most 65535 so it can index SqrtByteTable. The difference is
		    // negative only when temp < 65535, making the mask -1 and keeping temp; otherwise
		    // 65535 is chosen. For example 100 gives -65435 and stays 100, while 70000 gives 4465
		    // and becomes 65535.
		    mag_x_temp = (int)temp - 65535;
		    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
		    
                    // Square root of the clamped sum, read as one byte from the table.
                    magnitude = ImageLookupTables.SqrtByteTable[temp];
                    ubyte_per_channel[3] = magnitude;
                    // Stores the whole pixel, so the zero low bytes are written too.
                    output[0] = pixel;
                    output++;
                    // All nine pointers move one pixel (4 bytes) right, sliding the window one
                    // column.
                    row1 += 4;
                    row0 += 4;
                    row2 += 4;
                    row1_short += 4;
                    row0_short += 4;
                    row2_short += 4;
                    row1_long += 4;
                    row0_long += 4;
                    row2_long += 4;
                }
                // After width-2 steps the window and output still sit two pixels short of the next
                // row. For width 5, output runs from index 6 to 9 and +2 lands on 11, which is
                // (1,2); row0 runs from 0 to 3 and +8 bytes lands on pixel 5, the start of row 1.
                output += 2;
                row0 += 8;
                row1 += 8;
                row2 += 8;
                row0_short += 8;
                row1_short += 8;
                row2_short += 8;
                row0_long += 8;
                row1_long += 8;
                row2_long += 8;
            }
        }
        // Left and right columns, excluding the corner rows, which need at least three rows.
        if (height >= 3)
        {
            if (width >= 2)
            {
                // Index width is (0,1), the first left-column pixel below the corner.
                output = destination + width;
                row0 = (byte*) source;
                row1 = row0 + (width << 2);
                row2 = row1 + (width << 2);
                // The middle pointers equal the left ones, so column 0 stands in for the missing
                // column to its left; the window reads columns 0, 0 and 1.
                row0_short = row0;
                row1_short = row1;
                row2_short = row2;
                row0_long = row0_short + 4;
                row1_long = row1_short + 4;
                row2_long = row2_short + 4;
                for (int y = 0; y < height - 2; y++)
                  {
                    magnitude_x = -row0[3] - row0_short[3] - row0_long[3]
                                + row2[3] + row2_short[3] + row2_long[3];
                    magnitude_y = row0[3] - row0_long[3] + row1[3]
                                - row1_long[3] + row2[3] - row2_long[3];
		    mag_x_temp = magnitude_x;
                    magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    mag_x_temp = magnitude_y;
                    magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
		    mag_x_temp = (int)temp - 65535;
		    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
		    magnitude = ImageLookupTables.SqrtByteTable[temp];
                    ubyte_per_channel[3] = magnitude;
                    output[0] = pixel;
                    // Steps down one row; the window pointers are rebuilt from the row starts each
                    // time.
                    output += width;
                    row1 += width << 2;
                    row0 += width << 2;
                    row2 += width << 2;
                    row1_short = row1;
                    row0_short = row0;
                    row2_short = row2;
                    row1_long = row1_short + 4;
                    row0_long = row0_short + 4;
                    row2_long = row2_short + 4;
                  }
                // Index 2*width-1 is (width-1, 1), the first right-column pixel below the corner.
                output = destination + (width << 1) - 1;
                // source + width is the start of row 1, so stepping back 4 bytes gives the last
                // pixel of row 0.
                row0_long = (byte*) (source + width) - 4;
                row1_long = row0_long + (width << 2);
                row2_long = row1_long + (width << 2);
                row0_short = row0_long;
                row1_short = row1_long;
                row2_short = row2_long;
                // The window reads columns width-2, width-1 and width-1, repeating the last column
                // for the missing right neighbour.
                row0 = row0_short - 4;
                row1 = row1_short - 4;
                row2 = row2_short - 4;
                for (int y = 0; y < height - 2; y++)
                  {
                    magnitude_x = -row0[3] - row0_short[3] - row0_long[3]
                                + row2[3] + row2_short[3] + row2_long[3];
                    magnitude_y = row0[3] - row0_long[3] + row1[3]
                                - row1_long[3] + row2[3] - row2_long[3];
		    mag_x_temp = magnitude_x;
                    magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    mag_x_temp = magnitude_y;
                    magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
		    mag_x_temp = (int)temp - 65535;
		    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
		    magnitude = ImageLookupTables.SqrtByteTable[temp];
                    ubyte_per_channel[3] = magnitude;
                    output[0] = pixel;
                    output += width;
                    row0_long += width << 2;
                    row1_long += width << 2;
                    row2_long += width << 2;
                    row0_short = row0_long;
                    row1_short = row1_long;
                    row2_short = row2_long;
                    row0 = row0_short - 4;
                    row1 = row1_short - 4;
                    row2 = row2_short - 4;
                  }
            }
            else
            {
                // Width of 1: each row is one pixel, so index 1 is (0,1), and all three column
                // pointers of a row coincide, which makes magnitude_y always zero.
                output = destination + 1;
                row0 = (byte*) source;
                // Adding 4 bytes moves one row down here because a row is a single pixel.
                row1 = row0 + 4;
                row2 = row1 + 4;
                row0_short = row0;
                row1_short = row1;
                row2_short = row2;
                row0_long = row0_short;
                row1_long = row1_short;
                row2_long = row2_short;
                for (int y = 0; y < height - 2; y++)
                  {
                    magnitude_x = -row0[3] - row0_short[3] - row0_long[3]
                                + row2[3] + row2_short[3] + row2_long[3];
                    magnitude_y = row0[3] - row0_long[3] + row1[3]
                                - row1_long[3] + row2[3] - row2_long[3];
		    mag_x_temp = magnitude_x;
                    magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    mag_x_temp = magnitude_y;
                    magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
		    mag_x_temp = (int)temp - 65535;
		    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
		    magnitude = ImageLookupTables.SqrtByteTable[temp];
                    ubyte_per_channel[3] = magnitude;
                    output[0] = pixel;
                    // Moving one pixel is also moving one row when width is 1.
                    output++;
                    row0 += 4;
                    row1 += 4;
                    row2 += 4;
                    row0_short = row0;
                    row1_short = row1;
                    row2_short = row2;
                    row0_long = row0_short;
                    row1_long = row1_short;
                    row2_long = row2_short;
                  }
            }
        }
        // Top and bottom rows, excluding the corner columns, which need at least three columns.
        if (width >= 3)
        {
            if (height >= 2)
            {
                // Index 1 is (1,0), the first top-row pixel after the corner.
                output = destination + 1;
                row0 = (byte*) source;
                // row1 equals row0, so row 0 stands in for the missing row above it; the window
                // reads rows 0, 0 and 1.
                row1 = row0;
                row2 = row1 + (width << 2);
                row0_short = row0 + 4;
                row1_short = row0_short;
                row2_short = row2 + 4;
                row0_long = row0_short + 4;
                row1_long = row0_long;
                row2_long = row2_short + 4;
                for (int x = 0; x < width - 2; x++)
                  {
                    magnitude_x = -row0[3] - row0_short[3] - row0_long[3]
                                + row2[3] + row2_short[3] + row2_long[3];
                    magnitude_y = row0[3] - row0_long[3] + row1[3]
                                - row1_long[3] + row2[3] - row2_long[3];
		    mag_x_temp = magnitude_x;
                    magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    mag_x_temp = magnitude_y;
                    magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
		    mag_x_temp = (int)temp - 65535;
		    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
		    magnitude = ImageLookupTables.SqrtByteTable[temp];
                    ubyte_per_channel[3] = magnitude;
                    output[0] = pixel;
                    output++;
                    row0 += 4;
                    // row1 and the middle and right pointers are rebuilt from row0 and row2 after
                    // each step, keeping the duplicated row in line.
                    row1 = row0;
                    row2 += 4;
                    row0_short = row0 + 4;
                    row1_short = row0_short;
                    row2_short = row2 + 4;
                    row0_long = row0_short + 4;
                    row1_long = row0_long;
                    row2_long = row2_short + 4;
                  }
                // Index width*height-width+1 is (1, height-1). For width 4 and height 3 that is 9,
                // and row0 below starts at pixel 4, the start of row 1.
                output = destination + width * height - width + 1;
                row0 = (byte*) (source + width * height - (width << 1));
                row1 = row0 + (width << 2);
                // row2 equals row1, so the last row stands in for the missing row below; the
                // window reads rows height-2, height-1 and height-1.
                row2 = row1;
                row0_short = row0 + 4;
                row1_short = row1 + 4;
                row2_short = row1_short;
                row0_long = row0_short + 4;
                row1_long = row1_short + 4;
                row2_long = row1_long;
                for (int x = 0; x < width - 2; x++)
                  {
                    magnitude_x = -row0[3] - row0_short[3] - row0_long[3]
                                + row2[3] + row2_short[3] + row2_long[3];
                    magnitude_y = row0[3] - row0_long[3] + row1[3]
                                - row1_long[3] + row2[3] - row2_long[3];
		    mag_x_temp = magnitude_x;
                    magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    mag_x_temp = magnitude_y;
                    magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
		    mag_x_temp = (int)temp - 65535;
		    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
		    magnitude = ImageLookupTables.SqrtByteTable[temp];
                    ubyte_per_channel[3] = magnitude;
                    output[0] = pixel;
                    output++;
                    row0 += 4;
                    row1 += 4;
                    row2 = row1;
                    row0_short = row0 + 4;
                    row1_short = row1 + 4;
                    row2_short = row1_short;
                    row0_long = row0_short + 4;
                    row1_long = row1_short + 4;
                    row2_long = row1_long;
                  }
            }
            else
            {
                // Height of 1: all three window rows are row 0, so magnitude_x is always zero and
                // only the column difference counts.
                output = destination + 1;
                row0 = (byte*) source;
                row1 = row0;
                row2 = row1;
                row0_short = row0 + 4;
                row1_short = row0_short;
                row2_short = row1_short;
                row0_long = row0_short + 4;
                row1_long = row0_long;
                row2_long = row1_long;
                for (int x = 0; x < width - 2; x++)
                  {
                    magnitude_x = -row0[3] - row0_short[3] - row0_long[3]
                                + row2[3] + row2_short[3] + row2_long[3];
                    magnitude_y = row0[3] - row0_long[3] + row1[3]
                                - row1_long[3] + row2[3] - row2_long[3];
		    mag_x_temp = magnitude_x;
                    magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    mag_x_temp = magnitude_y;
                    magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
		    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
		    mag_x_temp = (int)temp - 65535;
		    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
		    magnitude = ImageLookupTables.SqrtByteTable[temp];
                    ubyte_per_channel[3] = magnitude;
                    output[0] = pixel;
                    output++;
                    row0 += 4;
                    row1 = row0;
                    row2 = row1;
                    row0_short = row0 + 4;
                    row1_short = row0_short;
                    row2_short = row1_short;
                    row0_long = row0_short + 4;
                    row1_long = row0_long;
                    row2_long = row1_long;
                  }
            }
        }
        // Corners, each handled once, with both the missing row and the missing column replaced by
        // the nearest edge.
        if (width >= 2 && height >= 2)
          {
            // Top-left: rows 0, 0, 1 and columns 0, 0, 1.
            output = destination;
            row0 = (byte*) source;
            row1 = row0;
            row2 = row1 + (width << 2);
            row0_short = row0;
            row1_short = row0_short;
            row2_short = row2;
            row0_long = row0_short + 4;
            row1_long = row1_short + 4;
            row2_long = row2_short + 4;
            magnitude_x = -row0[3] - row0_short[3] - row0_long[3] + row2[3]
                        + row2_short[3] + row2_long[3];
            magnitude_y = row0[3] - row0_long[3] + row1[3] - row1_long[3]
                        + row2[3] - row2_long[3];
	    mag_x_temp = magnitude_x;
            magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    mag_x_temp = magnitude_y;
            magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
	    mag_x_temp = (int)temp - 65535;
	    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
            magnitude = ImageLookupTables.SqrtByteTable[temp];
            ubyte_per_channel[3] = magnitude;
            output[0] = pixel;
            // Top-right at index width-1: rows 0, 0, 1 and columns width-2, width-1, width-1.
            output = destination + width - 1;
            row0_long = (byte*) (source + width) - 4;
            row1_long = row0_long;
            row2_long = row1_long + (width << 2);
            row0_short = row0_long;
            row1_short = row0_short;
            row2_short = row2_long;
            row0 = row0_short - 4;
            row1 = row0;
            row2 = row2_short - 4;
            magnitude_x = -row0[3] - row0_short[3] - row0_long[3] + row2[3]
                        + row2_short[3] + row2_long[3];
            magnitude_y = row0[3] - row0_long[3] + row1[3] - row1_long[3]
                        + row2[3] - row2_long[3];
	    mag_x_temp = magnitude_x;
            magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    mag_x_temp = magnitude_y;
            magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
	    mag_x_temp = (int)temp - 65535;
	    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
            magnitude = ImageLookupTables.SqrtByteTable[temp];
            ubyte_per_channel[3] = magnitude;
            output[0] = pixel;
            // Bottom-left at index width*height-width: rows height-2, height-1, height-1 and
            // columns 0, 0, 1.
            output = destination + width * height - width;
            row0 = (byte*) (source + width * height - (width << 1));
            row1 = row0 + (width << 2);
            row2 = row1;
            row0_short = row0;
            row1_short = row1;
            row2_short = row2;
            row0_long = row0_short + 4;
            row1_long = row1_short + 4;
            row2_long = row2_short + 4;
            magnitude_x = -row0[3] - row0_short[3] - row0_long[3] + row2[3]
                        + row2_short[3] + row2_long[3];
            magnitude_y = row0[3] - row0_long[3] + row1[3] - row1_long[3]
                        + row2[3] - row2_long[3];
	    mag_x_temp = magnitude_x;
            magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    mag_x_temp = magnitude_y;
            magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
	    mag_x_temp = (int)temp - 65535;
	    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
            magnitude = ImageLookupTables.SqrtByteTable[temp];
            ubyte_per_channel[3] = magnitude;
            output[0] = pixel;
            // Bottom-right, the last pixel; output is first set one past the end and moved back at
            // the step below.
            output = destination + width * height;
            // One row before the last row's start, minus 4 bytes, is the last pixel of row
            // height-2. For width 4 and height 3 that is pixel 7, and row1_long below is pixel 11.
            row0_long = (byte*) (source + width * height - width) - 4;
            row1_long = row0_long + (width << 2);
            row2_long = row1_long;
            row0_short = row0_long;
            row1_short = row1_long;
            row2_short = row1_short;
            row0 = row0_short - 4;
            row1 = row1_short - 4;
            row2 = row1;
            output = output - 1;
            magnitude_x = -row0[3] - row0_short[3] - row0_long[3] + row2[3]
                        + row2_short[3] + row2_long[3];
            magnitude_y = row0[3] - row0_long[3] + row1[3] - row1_long[3]
                        + row2[3] - row2_long[3];
	    mag_x_temp = magnitude_x;
            magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    mag_x_temp = magnitude_y;
            magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
	    mag_x_temp = (int)temp - 65535;
	    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
            magnitude = ImageLookupTables.SqrtByteTable[temp];
            ubyte_per_channel[3] = magnitude;
            output[0] = pixel;
            // With both sizes at least 2, the passes above have covered every pixel, so the
            // one-pixel-wide cases below are skipped.
            return;
          }
        // Single pixel: every pointer is the same pixel, so both gradients are zero and the result
        // is SqrtByteTable at SquareTable[0] doubled, after the clamp.
        if (width == 1 && height == 1) {
            output = destination;
            row0 = (byte*) source;
            row1 = row0;
            row2 = row1;
            row0_short = row0;
            row1_short = row0_short;
            row2_short = row1_short;
            row0_long = row0_short;
            row1_long = row1_short;
            row2_long = row2_short;
            magnitude_x = -row0[3] - row0_short[3] - row0_long[3] + row2[3]
                        + row2_short[3] + row2_long[3];
            magnitude_y = row0[3] - row0_long[3] + row1[3] - row1_long[3]
                        + row2[3] - row2_long[3];
	    mag_x_temp = magnitude_x;
            magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    mag_x_temp = magnitude_y;
            magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
	    mag_x_temp = (int)temp - 65535;
	    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
            magnitude = ImageLookupTables.SqrtByteTable[temp];
            ubyte_per_channel[3] = magnitude;
            output[0] = pixel;
            return;
          }
        // Reached only with width 1 and height at least 2; this writes the top and bottom pixels,
        // and the column pass above filled any rows between them.
        if (width == 1)
          {
            output = destination;
            row0 = (byte*) source;
            row1 = row0;
            // row2 is pixel 1, which is row 1 because the width is 1; the window reads rows 0, 0
            // and 1.
            row2 = row1 + 4;
            row0_short = row0;
            row1_short = row0_short;
            row2_short = row2;
            row0_long = row0_short;
            row1_long = row1_short;
            row2_long = row2_short;
            magnitude_x = -row0[3] - row0_short[3] - row0_long[3] + row2[3]
                        + row2_short[3] + row2_long[3];
            magnitude_y = row0[3] - row0_long[3] + row1[3] - row1_long[3]
                        + row2[3] - row2_long[3];
	    mag_x_temp = magnitude_x;
            magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    mag_x_temp = magnitude_y;
            magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
	    mag_x_temp = (int)temp - 65535;
	    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
            magnitude = ImageLookupTables.SqrtByteTable[temp];
            ubyte_per_channel[3] = magnitude;
            output[0] = pixel;
            // Bottom pixel at index height-1. For height 4, output is 3, row0 is pixel 2 and row1
            // is pixel 3, so the window reads rows 2, 3 and 3.
            output = destination + width * height - width;
            row0 = (byte*) (source + width * height - (width << 1));
            row1 = row0 + 4;
            row2 = row1;
            row0_short = row0;
            row1_short = row1;
            row2_short = row2;
            row0_long = row0_short;
            row1_long = row1_short;
            row2_long = row2_short;
            magnitude_x = -row0[3] - row0_short[3] - row0_long[3] + row2[3]
                        + row2_short[3] + row2_long[3];
            magnitude_y = row0[3] - row0_long[3] + row1[3] - row1_long[3]
                        + row2[3] - row2_long[3];
	    mag_x_temp = magnitude_x;
            magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    mag_x_temp = magnitude_y;
            magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
	    mag_x_temp = (int)temp - 65535;
	    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
            magnitude = ImageLookupTables.SqrtByteTable[temp];
            ubyte_per_channel[3] = magnitude;
            output[0] = pixel;
            return;
          }
        // Only width at least 2 with height 1 gets here; this writes the two end pixels, and the
        // row pass above filled any pixels between them.
        output = destination;
        row0 = (byte*) source;
        row1 = row0;
        row2 = row1;
        row0_short = row0;
        row1_short = row0_short;
        row2_short = row1_short;
        // The window reads columns 0, 0 and 1 of the single row, so magnitude_x is zero.
        row0_long = row0_short + 4;
        row1_long = row0_long;
        row2_long = row1_long;
        magnitude_x = -row0[3] - row0_short[3] - row0_long[3] + row2[3]
                    + row2_short[3] + row2_long[3];
        magnitude_y = row0[3] - row0_long[3] + row1[3] - row1_long[3] + row2[3]
                    - row2_long[3];
	    mag_x_temp = magnitude_x;
            magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    mag_x_temp = magnitude_y;
            magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
	    mag_x_temp = (int)temp - 65535;
	    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
        magnitude = ImageLookupTables.SqrtByteTable[temp];
        ubyte_per_channel[3] = magnitude;
        output[0] = pixel;
        // Right end at index width-1: columns width-2, width-1 and width-1 of the single row.
        output = destination + width - 1;
        row0_long = (byte*) (source + width) - 4;
        row1_long = row0_long;
        row2_long = row1_long;
        row0_short = row0_long;
        row1_short = row0_short;
        row2_short = row1_short;
        row0 = row0_short - 4;
        row1 = row0;
        row2 = row1;
        magnitude_x = -row0[3] - row0_short[3] - row0_long[3] + row2[3]
                    + row2_short[3] + row2_long[3];
        magnitude_y = row0[3] - row0_long[3] + row1[3] - row1_long[3] + row2[3]
                    - row2_long[3];
	    mag_x_temp = magnitude_x;
            magnitude_x = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    mag_x_temp = magnitude_y;
            magnitude_y = mag_x_temp >> 31 & -mag_x_temp | ~(mag_x_temp >> 31) & mag_x_temp;
	    temp = (ImageLookupTables.SquareTable[magnitude_x] + ImageLookupTables.SquareTable[magnitude_y]);
	    mag_x_temp = (int)temp - 65535;
	    temp = (uint)((~(mag_x_temp >> 31)) & 65535) | (uint)(mag_x_temp >> 31) & temp;
        magnitude = ImageLookupTables.SqrtByteTable[temp];
        ubyte_per_channel[3] = magnitude;
        output[0] = pixel;
    }
}
