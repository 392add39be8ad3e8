internal sealed partial class BandInterleaver
{
    /// <summary>
    /// Copies a width-by-height block from source at (sourceX, sourceY) into destination at (destX,
    /// destY), where both buffers are row-major with one uint per pixel and rows sourceWidth and
    /// destWidth pixels long.
    /// </summary>
    internal unsafe static void CopyRegion(uint* destination, int destWidth, int destHeight, int destX, int destY, uint* source, int sourceWidth, int sourceHeight, int width, int height, int sourceX, int sourceY)
    {
        int destSkip = 0;
        int sourceSkip = 0;
        uint* src = null;
        uint* dst = null;

        if (destination == null)
        {
            throw (new InvalidArgumentException());
        }

        if (source == null)
        {
            throw (new InvalidArgumentException());
        }

        if (destWidth <= 0)
        {
            throw (new InvalidArgumentException());
        }

        if (destHeight <= 0)
        {
            throw (new InvalidArgumentException());
        }

        if (destX < 0)
        {
            throw (new InvalidArgumentException());
        }

        if (destY < 0)
        {
            throw (new InvalidArgumentException());
        }

        if (sourceWidth <= 0)
        {
            throw (new InvalidArgumentException());
        }

        if (sourceHeight <= 0)
        {
            throw (new InvalidArgumentException());
        }

        if (width <= 0)
        {
            throw (new InvalidArgumentException());
        }

        if (height <= 0)
        {
            throw (new InvalidArgumentException());
        }

        if (sourceX < 0)
        {
            throw (new InvalidArgumentException());
        }

        if (sourceY < 0)
        {
            throw (new InvalidArgumentException());
        }

        // These four checks ensure the block fits inside both buffers, so the copy loop never
        // leaves the source or destination rows it was given.
        if ((sourceX + width) > sourceWidth)
        {
            throw (new InvalidArgumentException());
        }

        if ((sourceY + height) > sourceHeight)
        {
            throw (new InvalidArgumentException());
        }

        if ((width + destX) > destWidth)
        {
            throw (new InvalidArgumentException());
        }

        if ((height + destY) > destHeight)
        {
            throw (new InvalidArgumentException());
        }

        // The skips are the pixels to the right of the block on each row.
        destSkip = destWidth - (width + destX);
        sourceSkip = sourceWidth - (width + sourceX);

        src = source + sourceX + (sourceY * sourceWidth);
        dst = destination + destX + (destY * destWidth);

        for (int row = 0; row < height; row++)
        {
            for (int column = 0; column < width; column++)
            {
                *dst = *src;
                src++;
                dst++;
            }

            // Adding the right-hand skip plus the left offset moves the pointer by stride minus
            // width. With sourceWidth 10, sourceX 2 and width 5, the skip is 3, so after 5 copied
            // pixels it advances 3 + 2 = 5 more, landing on the same column of the next row.
            src += sourceSkip + sourceX;
            dst += destSkip + destX;
        }
    }

    /// <summary>
    /// Writes one packed cornerWidth-by-cornerHeight block from source into all four corners of a
    /// width-by-height destination. The top-left copy is as-is, the top-right is mirrored
    /// horizontally, the bottom-left vertically, and the bottom-right both ways.
    /// </summary>
    internal unsafe static void ExtendBorders(int width, int height, uint* destination, uint* source, bool clear, uint fillColor, int cornerWidth, int cornerHeight)
    {
        uint* topLeft = null;
        uint* topRight = null;
        uint* bottomRight = null;
        uint* bottomLeft = null;
        uint* sourcePixel = null;
        uint* fill = null;
        int topLeftX = 0;
        int topLeftY = 0;
        int topRightX = 0;
        int topRightY = 0;
        int bottomRightX = 0;
        int bottomRightY = 0;
        int bottomLeftX = 0;
        int bottomLeftY = 0;
        int leftInset = 0;
        int rightInset = 0;
        int topInset = 0;
        int bottomInset = 0;
        int rowSkip = 0;
        int remaining = 0;
        int third = 0;
        uint pixel = 0U;
        int pixelCount = 0;

        if (destination == null)
        {
            throw (new InvalidArgumentException());
        }

        if (source == null)
        {
            throw (new InvalidArgumentException());
        }

        if (width < 1)
        {
            throw (new InvalidArgumentException());
        }

        if (height < 1)
        {
            throw (new InvalidArgumentException());
        }

        if (cornerWidth < 1)
        {
            throw (new InvalidArgumentException());
        }

        if (cornerWidth > (width >> 1))
        {
            throw (new InvalidArgumentException());
        }

        // The halving limits keep the left and right corners, and the top and bottom corners, from
        // overlapping.
        if (cornerHeight > (height >> 1))
        {
            throw (new InvalidArgumentException());
        }

        // When at least 3 pixels are left over, each corner is pulled in by a third of them. With
        // width 20 and cornerWidth 4, 12 are left, so the inset is 4, and the corners cover
        // columns 4–7 and 12–15. With width 9, only 1 is left, so the corners sit flush against
        // the edges.
        if ((width - (cornerWidth << 1)) >= 3)
        {
            remaining = width - (cornerWidth << 1);
            third = remaining / 3;
            leftInset = third;
            rightInset = third;
        }
        else
        {
            leftInset = 0;
            rightInset = 0;
        }

        if ((height - (cornerHeight << 1)) >= 3)
        {
            remaining = height - (cornerHeight << 1);
            third = remaining / 3;
            topInset = third;
            bottomInset = third;
        }
        else
        {
            topInset = 0;
            bottomInset = 0;
        }

        topLeftX = leftInset;
        topLeftY = topInset;
        topRightX = width - (rightInset + cornerWidth);
        topRightY = topLeftY;
        bottomRightX = topRightX;
        bottomRightY = height - (bottomInset + cornerHeight);
        bottomLeftX = topLeftX;
        bottomLeftY = bottomRightY;
        rowSkip = width - (leftInset + cornerWidth);
        sourcePixel = source;

        // Without clearing, pixels outside the four corner blocks keep whatever the destination
        // already held.
        if (clear)
        {
            pixelCount = width * height;
            fill = destination;

            for (int i = 0; i < pixelCount; i++)
            {
                *fill = fillColor;
                fill++;
            }
        }

        topLeft = destination + (width * topLeftY) + topLeftX;
        // The mirrored copies start at the far column and, for the bottom pair, the last row of
        // their block, then walk backwards.
        topRight = destination + (width * topRightY) + topRightX + (cornerWidth - 1);
        bottomRight = destination + (width * bottomRightY) + bottomRightX + (width * (cornerHeight - 1)) + (cornerWidth - 1);
        bottomLeft = destination + (width * bottomLeftY) + bottomLeftX + (width * (cornerHeight - 1));

        for (int row = 0; row < cornerHeight; row++)
        {
            for (int column = 0; column < cornerWidth; column++)
            {
                // The source is read strictly in sequence, so it must hold exactly cornerWidth *
                // cornerHeight pixels, row after row.
                pixel = *sourcePixel;

                *topLeft = pixel;
                *topRight = pixel;
                *bottomRight = pixel;
                *bottomLeft = pixel;

                topLeft++;
                topRight--;
                bottomRight--;
                bottomLeft++;

                sourcePixel++;
            }

            // Each pointer has moved cornerWidth along its row. topLeft's adjustment adds width
            // minus cornerWidth, for a net step of one row down. topRight undoes its cornerWidth
            // decrement and adds one row. bottomRight undoes its decrement and goes one row up.
            // bottomLeft's terms net to minus width, so it also goes one row up, back to its left
            // column.
            topLeft += rowSkip + topLeftX;
            topRight += cornerWidth + width;
            bottomRight += cornerWidth - width;
            bottomLeft += rowSkip + bottomLeftX - (width << 1);
        }
    }
}
