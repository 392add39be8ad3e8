internal sealed partial class SobelFilter
{
    private static unsafe void ApplySobel4(int width, int height, uint* source, uint* destination)
    {
        // These nine byte pointers address the 3x3 neighbourhood of the pixel being computed. Each
        // branch below repositions them. At the image border, a neighbour that would fall outside
        // the image is pointed at the nearest edge pixel instead.
        uint* output = null;
        byte* topLeft = null;
        byte* top = null;
        byte* topRight = null;
        byte* left = null;
        byte* center = null;
        byte* right = null;
        byte* bottomLeft = null;
        byte* bottom = null;
        byte* bottomRight = null;
        // Zero or negative sizes and null buffers are rejected before any pointer arithmetic. Both
        // buffers must hold width*height 4-byte pixels.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (destination == null)
        {
            throw new InvalidArgumentException();
        }
        // Row length in bytes, because the neighbour pointers are byte pointers. For example,
        // width 5 gives 20.
        int stride = width << 2;
        // Interior pass: every pixel with all eight neighbours inside the image. Edges and corners
        // are filled by the later branches.
        if (width >= 3 && height >= 3)
        {
            // Output starts at row 1, column 1. The window's top-left neighbour is source pixel
            // (0,0).
            output = destination + width + 1;
            topLeft = (byte*)source;
            left = topLeft + stride;
            bottomLeft = left + stride;
            top = topLeft + 4;
            center = left + 4;
            bottom = bottomLeft + 4;
            topRight = top + 4;
            right = center + 4;
            bottomRight = bottom + 4;
            // The pointers slide right one pixel per inner iteration. The output reads only the
            // source, so if the two buffers overlapped, pixels already written would be read back
            // as neighbours of later ones.
            for (int y = 0; y < height - 2; y++)
            {
                for (int x = 0; x < width - 2; x++)
                {
                    *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
                    left += 4;
                    topLeft += 4;
                    bottomLeft += 4;
                    center += 4;
                    top += 4;
                    bottom += 4;
                    right += 4;
                    topRight += 4;
                    bottomRight += 4;
                }
                // After a row, output sits on column width-1. Skipping two pixels passes that edge
                // pixel and column 0 of the next row. For example, with width 5, output goes from
                // index 9 to 11, which is row 2, column 1.
                output += 2;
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
        // Left and right columns, excluding the corners.
        if (height >= 3)
        {
            if (width >= 2)
            {
                output = destination + width;
                topLeft = (byte*)source;
                left = topLeft + stride;
                bottomLeft = left + stride;
                // For column 0, the missing column -1 is replaced by column 0 itself, so the left
                // and middle neighbour columns share pointers.
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = top + 4;
                right = center + 4;
                bottomRight = bottom + 4;
                for (int y = 0; y < height - 2; y++)
                {
                    *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    // Each step moves the whole window down one row.
                    output += width;
                    topLeft += stride;
                    left += stride;
                    bottomLeft += stride;
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = bottom + 4;
                }
                // Index 2*width-1 is the last pixel of row 1.
                output = destination + (width << 1) - 1;
                // source+width is the start of row 1. Stepping back 4 bytes lands on the last
                // pixel of row 0.
                topRight = (byte*)(source + width) - 4;
                right = topRight + stride;
                bottomRight = right + stride;
                // The missing column to the right is replaced by the last column.
                top = topRight;
                center = right;
                bottom = bottomRight;
                topLeft = top - 4;
                left = center - 4;
                bottomLeft = bottom - 4;
                for (int y = 0; y < height - 2; y++)
                {
                    *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output += width;
                    topRight += stride;
                    right += stride;
                    bottomRight += stride;
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    topLeft = top - 4;
                    left = center - 4;
                    bottomLeft = bottom - 4;
                }
            }
            else
            {
                // With width 1, each row is one pixel, so 4-byte steps move down a row. All three
                // neighbour columns collapse to the same pixel, which makes the
                // horizontal-difference sum in ComputeSobelPixel zero.
                output = destination + 1;
                topLeft = (byte*)source;
                left = topLeft + 4;
                bottomLeft = left + 4;
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = top;
                right = center;
                bottomRight = bottom;
                for (int y = 0; y < height - 2; y++)
                {
                    *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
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
        // Top and bottom rows, excluding the corners.
        if (width >= 3)
        {
            if (height >= 2)
            {
                output = destination + 1;
                topLeft = (byte*)source;
                // The missing row above row 0 is replaced by row 0, so the top and middle
                // neighbour rows share pointers.
                left = topLeft;
                bottomLeft = left + stride;
                top = topLeft + 4;
                center = top;
                bottom = bottomLeft + 4;
                topRight = top + 4;
                right = topRight;
                bottomRight = bottom + 4;
                for (int x = 0; x < width - 2; x++)
                {
                    *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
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
                // Index w*h-w+1 is the last row, column 1. For example, w=4 and h=3 give 9.
                output = destination + width * height - width + 1;
                // The window starts at row h-2, column 0. Its bottom row, which would be row h, is
                // replaced by row h-1.
                topLeft = (byte*)(source + width * height - (width << 1));
                left = topLeft + stride;
                bottomLeft = left;
                top = topLeft + 4;
                center = left + 4;
                bottom = center;
                topRight = top + 4;
                right = center + 4;
                bottomRight = right;
                for (int x = 0; x < width - 2; x++)
                {
                    *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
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
            }
            else
            {
                // With height 1, all three neighbour rows are the same row, so the
                // vertical-difference sum in ComputeSobelPixel is zero.
                output = destination + 1;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft + 4;
                center = top;
                bottom = center;
                topRight = top + 4;
                right = topRight;
                bottomRight = right;
                for (int x = 0; x < width - 2; x++)
                {
                    *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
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
        // These are the four corners of an image at least 2x2. Each corner clamps both its missing
        // row and its missing column to the edge. After this, every pixel has been written, so the
        // method returns.
        if (width >= 2 && height >= 2)
        {
            output = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left + stride;
            top = topLeft;
            center = top;
            bottom = bottomLeft;
            topRight = top + 4;
            right = topRight;
            bottomRight = bottom + 4;
            *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            output = destination + width - 1;
            // Top-right corner: the last pixel of row 0, with the missing column to its right
            // replaced by itself.
            topRight = (byte*)(source + width) - 4;
            right = topRight;
            bottomRight = right + stride;
            top = topRight;
            center = top;
            bottom = bottomRight;
            topLeft = top - 4;
            left = topLeft;
            bottomLeft = bottom - 4;
            *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            output = destination + width * height - width;
            // Bottom-left corner: the window starts at row h-2, and the missing row below the last
            // row is replaced by that last row.
            topLeft = (byte*)(source + width * height - (width << 1));
            left = topLeft + stride;
            bottomLeft = left;
            top = topLeft;
            center = left;
            bottom = center;
            topRight = top + 4;
            right = center + 4;
            bottomRight = right;
            *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            output = destination + width * height - 1;
            // source+w*h-w is the start of the last row. Stepping back 4 bytes gives the last
            // pixel of row h-2.
            topRight = (byte*)(source + width * height - width) - 4;
            right = topRight + stride;
            bottomRight = right;
            top = topRight;
            center = right;
            bottom = center;
            topLeft = top - 4;
            left = center - 4;
            bottomLeft = left;
            *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            return;
        }
        // A single pixel: every neighbour is that pixel, so both gradients are zero.
        if (width == 1 && height == 1)
        {
            output = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left;
            top = topLeft;
            center = top;
            bottom = center;
            topRight = top;
            right = topRight;
            bottomRight = right;
            *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            return;
        }
        // One-pixel-wide column with height at least 2: only the top and bottom pixels are left.
        // The rows between them came from the width-1 branch above when height is at least 3.
        if (width == 1)
        {
            output = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left + 4;
            top = topLeft;
            center = top;
            bottom = bottomLeft;
            topRight = top;
            right = topRight;
            bottomRight = bottom;
            *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            output = destination + width * height - width;
            // Row h-2. With width 1, adding 4 bytes reaches row h-1.
            topLeft = (byte*)(source + width * height - (width << 1));
            left = topLeft + 4;
            bottomLeft = left;
            top = topLeft;
            center = left;
            bottom = center;
            topRight = top;
            right = center;
            bottomRight = right;
            *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            return;
        }
        // The only case left is height 1 with width at least 2. This writes the two end pixels;
        // any pixels between them came from the height-1 branch above.
        output = destination;
        topLeft = (byte*)source;
        left = topLeft;
        bottomLeft = left;
        top = topLeft;
        center = top;
        bottom = center;
        topRight = top + 4;
        right = topRight;
        bottomRight = right;
        *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

        output = destination + width - 1;
        topRight = (byte*)(source + width) - 4;
        right = topRight;
        bottomRight = right;
        top = topRight;
        center = top;
        bottom = center;
        topLeft = top - 4;
        left = topLeft;
        bottomLeft = left;
        *output = ComputeSobelPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
    }

    /// <summary>
    /// Each of the four bytes of the result is computed independently from byte c of the neighbour
    /// pixels.
    /// </summary>
    private static unsafe uint ComputeSobelPixel(byte* topLeft, byte* top, byte* topRight, byte* left, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight)
    {
        uint pixel = 0u;
        // Writing through this byte view fills the result in the same memory byte order used to
        // read the inputs. Output byte c therefore always comes from input byte c, whatever the
        // platform's byte order.
        byte* channels = (byte*)&pixel;
        for (int c = 0; c < 4; c++)
        {
            // Shifts build the weights: (v<<1)+v is 3v and (v<<3)-(v<<1) is 6v. This sum is
            // 3*(bottomLeft+bottomRight-topLeft-topRight)+6*(bottom-top), which lies in
            // -3060..3060. For example, a top row of 0 and a bottom row of 255 give 12*255 = 3060.
            int gradientX = -((topLeft[c] << 1) + topLeft[c]) + -((top[c] << 3) - (top[c] << 1)) + -((topRight[c] << 1) + topRight[c]) + ((bottomLeft[c] << 1) + bottomLeft[c]) + ((bottom[c] << 3) - (bottom[c] << 1)) + ((bottomRight[c] << 1) + bottomRight[c]);
            // This is the same weighting applied across columns:
            // 3*(topLeft+bottomLeft-topRight-bottomRight)+6*(left-right). It uses the same
            // -3060..3060 range.
            int gradientY = (topLeft[c] << 1) + topLeft[c] + -((topRight[c] << 1) + topRight[c]) + ((left[c] << 3) - (left[c] << 1)) + -((right[c] << 3) - (right[c] << 1)) + ((bottomLeft[c] << 1) + bottomLeft[c]) + -((bottomRight[c] << 1) + bottomRight[c]);
            // Branch-free absolute value. The arithmetic shift yields -1 for a negative value and
            // 0 otherwise. For example, -5 gives mask -1 and selects -(-5) = 5, while 7 gives mask
            // 0 and keeps 7.
            int sign = gradientX >> 31;
            gradientX = sign & -gradientX | ~sign & gradientX;
            sign = gradientY >> 31;
            gradientY = sign & -gradientY | ~sign & gradientY;
            // Both absolute gradients, each 0..3060, index SquareTable, and the two entries are
            // added.
            uint magnitude = ImageLookupTables.SquareTable[gradientX] + ImageLookupTables.SquareTable[gradientY];
            // Subtraction binds before the shift, so the mask is -1 only when magnitude is below
            // 65535. For example, 70000 gives mask 0 and becomes 65535, while 100 gives mask -1
            // and stays 100. This keeps the SqrtByteTable index within 0..65535.
            sign = (int)magnitude - 65535 >> 31;
            magnitude = (uint)(~sign & 65535) | (uint)sign & magnitude;
            channels[c] = ImageLookupTables.SqrtByteTable[(int)magnitude];
        }
        return pixel;
    }
}
