internal sealed unsafe partial class SobelEdgeFilter {

    /// <summary>
    /// Fills every target pixel from the source, both width*height uint pixels in row-major order.
    /// A neighbour outside the image is replaced by the nearest pixel in that row or column, so
    /// separate passes handle the interior, the side columns, the top and bottom rows and the
    /// corners. Checked case by case, each target pixel is written exactly once, and reads go only
    /// through source.
    /// </summary>
    private static void ApplySobelFilter(
        int width, int height,
        uint* source, uint* target
        ) {
        // The eight neighbour pointers are byte pointers into source, stepped 4 bytes per pixel,
        // so ComputePixel can add a channel offset to each; the centre pixel is never passed
        // because neither gradient weights it.
        uint* output = null;
        byte* topLeft = null;
        byte* top = null;
        byte* topRight = null;
        byte* left = null;
        byte* right = null;
        byte* bottomLeft = null;
        byte* bottom = null;
        byte* bottomRight = null;

        // These checks reject empty sizes and null buffers, so every later branch may assume at
        // least one pixel exists.
        if (width < 1) {throw new InvalidArgumentException();}
        if (height < 1) {throw new InvalidArgumentException();}
        if (source == null) {throw new InvalidArgumentException();}
        if (target == null) {throw new InvalidArgumentException();}

        // The interior pass needs at least 3x3 pixels so that all eight neighbours are real
        // pixels.
        if ((width >= 3) && (height >= 3))
        {
            // Output starts at row 1, column 1; for width 5 that is target+6, with neighbours at
            // source pixels 0, 1, 2 (above), 5 and 7 (beside) and 10, 11, 12 (below).
            output = target + width + 1;

            topLeft = (byte*) source;
            left = topLeft + (width * 4);
            bottomLeft = left + (width * 4);

            top = topLeft + 4;
            bottom = bottomLeft + 4;

            topRight = top + 4;
            right = left + 8;
            bottomRight = bottom + 4;

            for (int row = 0; row < height - 2; row++)
            {
                for (int column = 0; column < width - 2; column++)
                {
                    *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    output++;
                    topLeft += 4;
                    left += 4;
                    bottomLeft += 4;
                    top += 4;
                    bottom += 4;
                    topRight += 4;
                    right += 4;
                    bottomRight += 4;
                }

                // After width-2 columns each pointer is two pixels short of the next row's column
                // 1, so skipping 8 bytes wraps them; with width 5, output moves from 9 to 11, row
                // 2 column 1.
                output += 2;
                topLeft += 8;
                left += 8;
                bottomLeft += 8;
                top += 8;
                bottom += 8;
                topRight += 8;
                right += 8;
                bottomRight += 8;
            }
        }

        if (height >= 3)
        {
            if (width >= 2)
            {
                // Column 0 at rows 1 to height-2: the missing column -1 is replaced by column 0,
                // so top and bottom alias topLeft and bottomLeft, and each step moves every
                // pointer down one row of width pixels.
                output = target + width;

                topLeft = (byte*) source;
                left = topLeft + (width * 4);
                bottomLeft = left + (width * 4);

                top = topLeft;
                bottom = bottomLeft;

                topRight = top + 4;
                right = left + 4;
                bottomRight = bottom + 4;

                for (int row = 0; row < height - 2; row++)
                {
                    *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    output += width;
                    topLeft += width * 4;
                    left += width * 4;
                    bottomLeft += width * 4;

                    top = topLeft;
                    bottom = bottomLeft;

                    topRight = top + 4;
                    right = left + 4;
                    bottomRight = bottom + 4;
                }

                // The right column starts at row 1, column width-1; for width 4, output is
                // target+7 and topRight is source pixel 3, the last of row 0, and top and bottom
                // alias the right-hand pointers in place of the missing column.
                output = target + (width * 2) - 1;

                topRight = (byte*) (source + width) - 4;
                right = topRight + (width * 4);
                bottomRight = right + (width * 4);

                top = topRight;
                bottom = bottomRight;

                topLeft = top - 4;
                left = right - 4;
                bottomLeft = bottom - 4;

                for (int row = 0; row < height - 2; row++)
                {
                    *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    output += width;
                    topRight += width * 4;
                    right += width * 4;
                    bottomRight += width * 4;

                    top = topRight;
                    bottom = bottomRight;

                    topLeft = top - 4;
                    left = right - 4;
                    bottomLeft = bottom - 4;
                }
            }
            else
            {
                // A single column: left and right neighbours collapse onto the same pixels, so the
                // horizontal gradient sums to zero; consecutive rows are consecutive pixels, hence
                // the 4-byte steps.
                output = target + 1;

                topLeft = (byte*) source;
                left = topLeft + 4;
                bottomLeft = left + 4;

                top = topLeft;
                bottom = bottomLeft;

                topRight = top;
                right = left;
                bottomRight = bottom;

                for (int row = 0; row < height - 2; row++)
                {
                    *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    output++;
                    topLeft += 4;
                    left += 4;
                    bottomLeft += 4;

                    top = topLeft;
                    bottom = bottomLeft;

                    topRight = top;
                    right = left;
                    bottomRight = bottom;
                }
            }
        }

        // Top and bottom rows, columns 1 to width-2, only when there are at least three columns.
        if (width >= 3)
        {
            if (height >= 2)
            {
                // Row 0: the missing row -1 is replaced by row 0, so left and right alias topLeft
                // and topRight while the bottom pointers read row 1.
                output = target + 1;

                topLeft = (byte*) source;
                left = topLeft;
                bottomLeft = left + (width * 4);

                top = topLeft + 4;
                bottom = bottomLeft + 4;

                topRight = top + 4;
                right = topRight;
                bottomRight = bottom + 4;

                for (int column = 0; column < width - 2; column++)
                {
                    *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    output++;
                    topLeft += 4;
                    left = topLeft;
                    bottomLeft += 4;

                    top = topLeft + 4;
                    bottom = bottomLeft + 4;

                    topRight = top + 4;
                    right = topRight;
                    bottomRight = bottom + 4;
                }

                // The bottom row starts at row height-1, column 1; for width 4 and height 3,
                // output is target+9 and topLeft is source pixel 4 (row 1, column 0), and
                // bottomLeft and bottomRight alias left and right in place of the missing row.
                output = target + (width * height) - width + 1;

                topLeft = (byte*) (source + (width * height) - (width * 2));
                left = topLeft + (width * 4);
                bottomLeft = left;

                top = topLeft + 4;
                bottom = left + 4;

                topRight = top + 4;
                right = bottom + 4;
                bottomRight = right;

                for (int column = 0; column < width - 2; column++)
                {
                    *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    output++;
                    topLeft += 4;
                    left += 4;
                    bottomLeft = left;

                    top = topLeft + 4;
                    bottom = left + 4;

                    topRight = top + 4;
                    right = bottom + 4;
                    bottomRight = right;
                }
            }
            else
            {
                // A single row: the row above, the middle and the row below are all row 0, so the
                // vertical gradient sums to zero.
                output = target + 1;

                topLeft = (byte*) source;
                left = topLeft;
                bottomLeft = topLeft;

                top = topLeft + 4;
                bottom = top;

                topRight = top + 4;
                right = topRight;
                bottomRight = topRight;

                for (int column = 0; column < width - 2; column++)
                {
                    *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    output++;
                    topLeft += 4;
                    left = topLeft;
                    bottomLeft = topLeft;

                    top = topLeft + 4;
                    bottom = top;

                    topRight = top + 4;
                    right = topRight;
                    bottomRight = topRight;
                }
            }
        }

        // The four corners clamp both coordinates; this branch needs at least two rows and two
        // columns so that each corner is a distinct pixel.
        if ((width >= 2) && (height >= 2))
        {
            output = target;

            topLeft = (byte*) source;
            left = topLeft;
            bottomLeft = left + (width * 4);

            top = topLeft;
            bottom = bottomLeft;

            topRight = top + 4;
            right = topRight;
            bottomRight = bottom + 4;

            *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // The top-right corner reads columns width-2 and width-1 of rows 0 and 1, with row 0
            // standing in for the missing row above.
            output = target + width - 1;

            topRight = (byte*) (source + width) - 4;
            right = topRight;
            bottomRight = right + (width * 4);

            top = topRight;
            bottom = bottomRight;

            topLeft = top - 4;
            left = topLeft;
            bottomLeft = bottom - 4;

            *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // The bottom-left corner is pixel (height-1)*width; topLeft starts one row above it,
            // and column 0 stands in for the missing column on the left.
            output = target + (width * height) - width;

            topLeft = (byte*) (source + (width * height) - (width * 2));
            left = topLeft + (width * 4);
            bottomLeft = left;

            top = topLeft;
            bottom = left;

            topRight = top + 4;
            right = left + 4;
            bottomRight = right;

            *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // The bottom-right corner is the last pixel; topRight is the last pixel of the row
            // above.
            output = target + (width * height) - 1;

            topRight = (byte*) (source + (width * height) - width) - 4;
            right = topRight + (width * 4);
            bottomRight = right;

            top = topRight;
            bottom = right;

            topLeft = top - 4;
            left = right - 4;
            bottomLeft = left;

            *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
        }
        else if ((width == 1) && (height == 1))
        {
            // A lone pixel is its own eight neighbours, so both gradients are zero.
            output = target;

            topLeft = (byte*) source;
            left = topLeft;
            bottomLeft = topLeft;
            top = topLeft;
            bottom = topLeft;
            topRight = topLeft;
            right = topLeft;
            bottomRight = topLeft;

            *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
        }
        else if (width == 1)
        {
            // A single column of at least two rows: only the first and last pixels are written
            // here, and the single-column pass covered the middle ones when height is at least 3.
            output = target;

            topLeft = (byte*) source;
            left = topLeft;
            bottomLeft = left + 4;

            top = topLeft;
            bottom = bottomLeft;

            topRight = top;
            right = top;
            bottomRight = bottom;

            *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // With width 1 this is target+height-1, and topLeft is the next-to-last pixel.
            output = target + (width * height) - width;

            topLeft = (byte*) (source + (width * height) - (width * 2));
            left = topLeft + 4;
            bottomLeft = left;

            top = topLeft;
            bottom = left;

            topRight = topLeft;
            right = left;
            bottomRight = left;

            *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
        }
        else
        {
            // The remaining case is height 1 with width at least 2: only the two end pixels are
            // written here, and the single-row pass covered the middle ones.
            output = target;

            topLeft = (byte*) source;
            left = topLeft;
            bottomLeft = topLeft;

            top = topLeft;
            bottom = topLeft;

            topRight = topLeft + 4;
            right = topRight;
            bottomRight = topRight;

            *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            output = target + width - 1;

            topRight = (byte*) (source + width) - 4;
            right = topRight;
            bottomRight = topRight;

            top = topRight;
            bottom = topRight;

            topLeft = top - 4;
            left = topLeft;
            bottomLeft = topLeft;

            *output = ComputePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
        }
    }

    /// <summary>
    /// Filters the pixel's 4 bytes one by one with ComputeChannel, so every channel, the fourth
    /// included, is treated as an independent 8-bit plane.
    /// </summary>
    private static uint ComputePixel(
        byte* topLeft, byte* top, byte* topRight,
        byte* left, byte* right,
        byte* bottomLeft, byte* bottom, byte* bottomRight
        ) {
        uint result = 0;
        // Channel bytes are written straight into result, so channel index 0 is the first byte in
        // memory of the uint, following the platform's byte order.
        byte* channels = (byte*) &result;

        for (int channel = 0; channel < 4; channel++)
        {
            channels[channel] = ComputeChannel(
                topLeft + channel, top + channel, topRight + channel,
                left + channel, right + channel,
                bottomLeft + channel, bottom + channel, bottomRight + channel);
        }

        return result;
    }

    private static byte ComputeChannel(
        byte* topLeft, byte* top, byte* topRight,
        byte* left, byte* right,
        byte* bottomLeft, byte* bottom, byte* bottomRight
        ) {
        // Vertical gradient is the row below minus the row above, with weights 3, 10, 3 written as
        // shifts ((x<<1)+x is 3x, (x<<3)+(x<<1) is 10x); with bytes of 0 to 255 it lies between
        // -4080 and 4080.
        int vertical = -((*topLeft << 1) + *topLeft) - ((*top << 3) + (*top << 1))
            - ((*topRight << 1) + *topRight) + ((*bottomLeft << 1) + *bottomLeft)
            + ((*bottom << 3) + (*bottom << 1)) + ((*bottomRight << 1) + *bottomRight);

        // Horizontal gradient is the left column minus the right column with the same 3, 10, 3
        // weights, positive when the left side is brighter.
        int horizontal = (*topLeft << 1) + *topLeft - ((*topRight << 1) + *topRight)
            + ((*left << 3) + (*left << 1))
            - ((*right << 3) + (*right << 1))
            + ((*bottomLeft << 1) + *bottomLeft) - ((*bottomRight << 1) + *bottomRight);

        //Absolute values.
        int sign = vertical >> 31;
        // Because >> on an int is arithmetic, sign is -1 for a negative value and 0 otherwise; -5
        // becomes 5 and 7 stays 7, so both indices into SquareTable lie in 0 to 4080.
        vertical = (sign & -vertical) | (~sign & vertical);

        sign = horizontal >> 31;
        horizontal = (sign & -horizontal) | (~sign & horizontal);

        // The two squared gradients are added and then held to at most 65535 before the root
        // lookup, so SqrtByteTable only needs 65536 entries; for example vertical 300 and horizontal 0
        // would index with whatever SquareTable holds for 300, clamped if larger.
        uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
        // The shift yields -1 when magnitude is below 65535, which keeps magnitude, and 0
        // otherwise, which selects 65535.
        sign = ((int) magnitude - 65535) >> 31;
        magnitude = (uint) (~sign & 65535) | ((uint) sign & magnitude);
        // The channel value is taken from SqrtByteTable at the clamped sum of squares.
        return ImageLookupTables.SqrtByteTable[(int) magnitude];
    }
}
