internal sealed partial class EdgeFilter
{
    /// <summary>
    /// Runs a 3x3 kernel over a width-by-height image of 32-bit pixels. Each output channel is 11
    /// times the centre byte minus the eight neighbour bytes. The result is clamped to 0..765,
    /// mapped through ImageLookupTables.Step3Table, and the fourth byte is set to 255. Results go
    /// to a separate target so that later neighbour reads still see the original input. At the
    /// borders, missing neighbours are filled from the nearest real row or column by pointing
    /// several kernel pointers at the same pixel. Regions run in turn: interior, left and right
    /// columns, top and bottom rows, then corners or the ends of a single row or column.
    /// </summary>
    private unsafe static void ApplyFilter(int width, int height, uint* pixels, uint* buffer, bool copyBack)
    {
        // Computed once inside the try and reused for the allocation size and the final copy loop.
        var pixelCount = 0;
        // Scratch pixel. Its four bytes are filled channel by channel through packedBytes, then
        // written to the target with one 32-bit store, so every store carries all four freshly set
        // bytes.
        var packed = uint.MinValue;
        byte* packedBytes = default(byte*), dest = default(byte*);
        var mask = 0;
        // Nine byte pointers into the source that form the 3x3 window around the current output
        // pixel. At borders several of them hold the same address, so an edge pixel stands in for
        // the one outside the image.
        byte* center = default(byte*), top = default(byte*), bottom = default(byte*), left = default(byte*), topLeft = default(byte*), bottomLeft = default(byte*), right = default(byte*), topRight = default(byte*), bottomRight = default(byte*);
        // Raw kernel sums for bytes 0, 1 and 2. They range from -8*255 = -2040 to 11*255 = 2805,
        // so int arithmetic cannot overflow here.
        var blue = 0;
        var green = 0;
        var red = 0;
        // Set only when the caller passes no buffer. A non-null value means this method owns a
        // pooled scratch area and must dispose it on every path.
        PooledBlock block = default(PooledBlock);
        uint* target = default(uint*);
        // These checks sit outside the try, so they throw InvalidArgumentException directly rather
        // than being wrapped like the failures below. Width and height must each be at least 1.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        else
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        else
        if ((nuint)(nint)pixels == 0U)
        {
            // A null source pointer is rejected; a null buffer is allowed and handled below.
            throw new InvalidArgumentException();
        }
        else
        {
            try
            {
                // Number of pixels in the image; at 4 bytes each, the image takes pixelCount << 2
                // bytes.
                pixelCount = width * height;
                // With no caller buffer, a scratch area comes from BlockAllocator. Otherwise
                // results are written straight into buffer, which must hold at least pixelCount
                // pixels laid out like the source.
                if ((nuint)(nint)buffer == 0U)
                {
                    // The byte size is rounded up to a multiple of 4096: clearing the low 12 bits
                    // and comparing shows whether it already is one. Example: 10x10 is 400 bytes,
                    // and 400>>12<<12 is 0, so 4096 is requested. 32x32 is exactly 4096 bytes and
                    // is requested as is.
                    block = BlockAllocator.AllocateStandardBytes((((pixelCount << 2 >> 12 << 12) == (pixelCount << 2)) ? pixelCount << 2 : ((pixelCount << 2 >> 12 << 12) + 4096)), false);
                    // A null block means no memory was obtained. The AbortException is caught
                    // below, there is nothing to dispose, and the caller receives a
                    // LookupMissException.
                    if (block == null)
                    {
                        throw new AbortException();
                    }
                    // Outputs start at the beginning of the block and use the same row stride of
                    // width pixels as the source.
                    target = (uint*)block.baseAddress;
                }
                else
                {
                    target = buffer;
                }
                // Byte view of packed. Bytes 0, 1 and 2 receive the three channel results and byte
                // 3 the constant 255.
                packedBytes = (byte*)&packed;
                // Interior pass covers rows 1..height-2 and columns 1..width-2, the pixels with
                // eight real neighbours. It is skipped when the image is narrower or shorter than
                // 3, because then every pixel lies on a border.
                if (width >= 3 && height >= 3)
                {
                    // The first interior output is row 1, column 1, so the output pointer starts
                    // one row plus one pixel in.
                    dest = (byte*)((uint*)target + width + 1);
                    // The window's top-left starts at source pixel (0,0). The three row starts are
                    // width*4 bytes apart, and the middle and right columns sit 4 and 8 bytes
                    // further on.
                    topLeft = (byte*)pixels;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    top = topLeft + 4;
                    center = left + 4;
                    bottom = bottomLeft + 4;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = bottom + 4;
                    // Produces height-2 output rows, each with width-2 outputs.
                    for (var y = 0; y < height - 2; y++)
                    {
                        for (var x = 0; x < width - 2; x++)
                        {
                            // Kernel for byte 0: (c<<4) - c - (c<<2) is 16c - c - 4c = 11c, minus
                            // each neighbour byte. On a flat area where every byte is c, the sum
                            // is 3c, so 100 gives 300. A flat 255 area gives exactly 765, the
                            // upper clamp.
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            // Branch-free lower clamp. For a negative sum, >>31 gives -1, its
                            // complement is 0, and the AND yields 0. A non-negative sum is ANDed
                            // with all ones and kept. Example: centre 0 with neighbours of 50
                            // gives -400, which becomes 0.
                            blue = ~(blue >> 31) & blue;
                            // Subtraction binds tighter than the shift, so this is (765 - sum) >>
                            // 31. It is -1 exactly when the sum exceeds 765, and 0 otherwise.
                            mask = 765 - blue >> 31;
                            // Chooses 765 where the mask is all ones and keeps the sum otherwise,
                            // so the table index always lies in 0..765. Example: centre 200 with
                            // neighbours of 10 gives 2200 - 80 = 2120, which becomes 765.
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            // Same kernel and clamp for byte 1, with every pointer offset by one
                            // byte.
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            // Same for byte 2. Byte 3 of the source is never read; the output's
                            // byte 3 is always 255.
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                            // Slides the output pointer and all nine window pointers one pixel to
                            // the right.
                            dest = dest + 4;
                            topLeft = topLeft + 4;
                            left = left + 4;
                            bottomLeft = bottomLeft + 4;
                            top = top + 4;
                            center = center + 4;
                            bottom = bottom + 4;
                            topRight = topRight + 4;
                            right = right + 4;
                            bottomRight = bottomRight + 4;
                        }
                        // After width-2 steps, the window's left edge is at column width-2. Two
                        // more pixels (8 bytes) bring it to column 0 of the next row, and the
                        // output moves from column width-1 to column 1 of the next row.
                        dest = dest + 8;
                        topLeft = topLeft + 8;
                        left = left + 8;
                        bottomLeft = bottomLeft + 8;
                        top = top + 8;
                        center = center + 8;
                        bottom = bottom + 8;
                        topRight = topRight + 8;
                        right = right + 8;
                        bottomRight = bottomRight + 8;
                    }
                }
                // Left and right edge columns for rows 1..height-2; they need at least three rows.
                // Corners are handled later.
                if (height >= 3)
                {
                    // With two or more columns, each edge column has a real neighbour column. A
                    // single column is handled in the else branch.
                    if (width >= 2)
                    {
                        // The left column's first output is row 1, column 0.
                        dest = (byte*)(target + width);
                        topLeft = (byte*)pixels;
                        left = topLeft + (width << 2);
                        bottomLeft = left + (width << 2);
                        // No column exists left of column 0, so the middle-column pointers alias
                        // the left ones.
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = top + 4;
                        right = center + 4;
                        bottomRight = bottom + 4;
                        // One output per row. Every step moves the window down one full row
                        // (width*4 bytes), and the aliased pointers are rebuilt from the
                        // left-column ones.
                        for (var row = 0; row < height - 2; row++)
                        {
                            // With this aliasing the sum is 10c - 2*above - 2*below - the three
                            // column-1 pixels; a flat area still gives 3c.
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            blue = ~(blue >> 31) & blue;
                            mask = 765 - blue >> 31;
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                            dest = dest + width * 4;
                            topLeft = topLeft + width * 4;
                            left = left + width * 4;
                            bottomLeft = bottomLeft + width * 4;
                            top = topLeft;
                            center = left;
                            bottom = bottomLeft;
                            topRight = top + 4;
                            right = center + 4;
                            bottomRight = bottom + 4;
                        }
                        // The right column starts at row 1, column width-1, which is two rows in
                        // minus one pixel.
                        dest = (byte*)((uint*)(target + (width << 1)) - 1);
                        // pixels is a uint pointer, so pixels + width is the start of row 1, and
                        // -1 steps back one whole pixel to the end of row 0.
                        topRight = (byte*)((uint*)(pixels + width) - 1);
                        right = topRight + (width << 2);
                        bottomRight = right + (width << 2);
                        // Mirror of the left column: the middle column aliases column width-1, and
                        // the left column sits 4 bytes before it. With width 2 those left pointers
                        // land on column 0.
                        top = topRight;
                        center = right;
                        bottom = bottomRight;
                        topLeft = top - 4;
                        left = center - 4;
                        bottomLeft = bottom - 4;
                        for (var row = 0; row < height - 2; row++)
                        {
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            blue = ~(blue >> 31) & blue;
                            mask = 765 - blue >> 31;
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                            // Moves down one row and rebuilds the window from the right-column
                            // pointers.
                            dest = dest + width * 4;
                            topRight = topRight + width * 4;
                            right = right + width * 4;
                            bottomRight = bottomRight + width * 4;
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
                        // Single-column image: with width 1 each row is one pixel, so row 1 starts
                        // one pixel in.
                        dest = (byte*)((uint*)target + 1);
                        // The three rows are consecutive pixels 4 bytes apart, and all three
                        // columns of each row point at one pixel. The sum becomes 11c - 2c -
                        // 3*above - 3*below.
                        topLeft = (byte*)pixels;
                        left = topLeft + 4;
                        bottomLeft = left + 4;
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = top;
                        right = center;
                        bottomRight = bottom;
                        // Each 4-byte step is a whole row here, giving height-2 outputs.
                        for (var row = 0; row < height - 2; row++)
                        {
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            blue = ~(blue >> 31) & blue;
                            mask = 765 - blue >> 31;
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                            dest = dest + 4;
                            topLeft = topLeft + 4;
                            left = left + 4;
                            bottomLeft = bottomLeft + 4;
                            top = topLeft;
                            center = left;
                            bottom = bottomLeft;
                            topRight = top;
                            right = center;
                            bottomRight = bottom;
                        }
                    }
                }
                // Top and bottom edge rows for columns 1..width-2; they need at least three
                // columns.
                if (width >= 3)
                {
                    // With two or more rows, each edge row has a real neighbour row. A single row
                    // is handled in the else branch.
                    if (height >= 2)
                    {
                        // The top row's output starts at row 0, column 1.
                        dest = (byte*)((uint*)target + 1);
                        topLeft = (byte*)pixels;
                        // Row -1 does not exist, so in each column the top pointer equals the
                        // middle one. The sum is 10c - 2*left - 2*right - the three row-1 pixels.
                        left = topLeft;
                        bottomLeft = left + (width << 2);
                        top = topLeft + 4;
                        center = top;
                        bottom = bottomLeft + 4;
                        topRight = top + 4;
                        right = topRight;
                        bottomRight = bottom + 4;
                        // Moves right one pixel per step and re-derives the aliases so the top and
                        // middle rows stay at the same address.
                        for (var column = 0; column < width - 2; column++)
                        {
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            blue = ~(blue >> 31) & blue;
                            mask = 765 - blue >> 31;
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                            dest = dest + 4;
                            topLeft = topLeft + 4;
                            left = topLeft;
                            bottomLeft = bottomLeft + 4;
                            top = topLeft + 4;
                            center = top;
                            bottom = bottomLeft + 4;
                            topRight = top + 4;
                            right = topRight;
                            bottomRight = bottom + 4;
                        }
                        // The bottom row starts at row height-1, column 1, which is w*h - w pixels
                        // in plus one.
                        dest = (byte*)((uint*)(target + width * height - width) + 1);
                        // The window's top row is row height-2. The middle row is one row further
                        // on, and the bottom pointers alias it because row height does not exist.
                        topLeft = (byte*)(pixels + (width * height) - (width << 1));
                        left = topLeft + (width << 2);
                        bottomLeft = left;
                        top = topLeft + 4;
                        center = left + 4;
                        bottom = center;
                        topRight = top + 4;
                        right = center + 4;
                        bottomRight = right;
                        // Same stepping as the top row, keeping the bottom pointers equal to the
                        // middle ones in every column.
                        for (var column = 0; column < width - 2; column++)
                        {
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            blue = ~(blue >> 31) & blue;
                            mask = 765 - blue >> 31;
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                            dest = dest + 4;
                            topLeft = topLeft + 4;
                            left = left + 4;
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
                        // Single-row image: output starts at column 1, and all three window rows
                        // point at row 0. The sum becomes 11c - 2c - 3*left - 3*right.
                        dest = (byte*)((uint*)target + 1);
                        topLeft = (byte*)pixels;
                        left = topLeft;
                        bottomLeft = left;
                        top = topLeft + 4;
                        center = top;
                        bottom = center;
                        topRight = top + 4;
                        right = topRight;
                        bottomRight = right;
                        // Produces width-2 outputs, columns 1..width-2; the two ends are done in
                        // the last branch.
                        for (var column = 0; column < width - 2; column++)
                        {
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            blue = ~(blue >> 31) & blue;
                            mask = 765 - blue >> 31;
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                            dest = dest + 4;
                            topLeft = topLeft + 4;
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
                // The four corners each have one real neighbour row and one real neighbour column,
                // so they need at least 2x2. For a 2x2 image these four pixels are the whole
                // output.
                if (width >= 2 && height >= 2)
                {
                    // The top-left corner's output is pixel 0.
                    dest = (byte*)target;
                    // The missing row and column are both filled from the corner's own row and
                    // column, so the corner pixel occupies four window slots, including the
                    // centre.
                    topLeft = (byte*)pixels;
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = topLeft;
                    center = top;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = bottom + 4;
                    // With this aliasing the sum is 8c - 2*right - 2*below - the diagonal pixel; a
                    // flat area still gives 3c.
                    blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                    blue = ~(blue >> 31) & blue;
                    mask = 765 - blue >> 31;
                    blue = ~mask & blue | mask & 765;
                    *packedBytes = ImageLookupTables.Step3Table[blue];
                    green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                    green = ~(green >> 31) & green;
                    mask = 765 - green >> 31;
                    green = ~mask & green | mask & 765;
                    *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                    red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                    red = ~(red >> 31) & red;
                    mask = 765 - red >> 31;
                    red = ~mask & red | mask & 765;
                    *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                    *(packedBytes + 3) = 255;
                    *(uint*)dest = packed;
                    // The top-right corner's output is the last pixel of row 0.
                    dest = (byte*)((uint*)(target + width) - 1);
                    // The right column and top row alias the corner pixel and its lower neighbour;
                    // the left column is one pixel back. The sum is 8c - 2*left - 2*below - the
                    // diagonal.
                    topRight = (byte*)((uint*)(pixels + width) - 1);
                    right = topRight;
                    bottomRight = right + (width << 2);
                    top = topRight;
                    center = top;
                    bottom = bottomRight;
                    topLeft = top - 4;
                    left = topLeft;
                    bottomLeft = bottom - 4;
                    blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                    blue = ~(blue >> 31) & blue;
                    mask = 765 - blue >> 31;
                    blue = ~mask & blue | mask & 765;
                    *packedBytes = ImageLookupTables.Step3Table[blue];
                    green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                    green = ~(green >> 31) & green;
                    mask = 765 - green >> 31;
                    green = ~mask & green | mask & 765;
                    *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                    red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                    red = ~(red >> 31) & red;
                    mask = 765 - red >> 31;
                    red = ~mask & red | mask & 765;
                    *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                    *(packedBytes + 3) = 255;
                    *(uint*)dest = packed;
                    // The bottom-left corner's output is at the start of the last row. The
                    // window's top row is height-2, and the bottom row aliases the middle one.
                    dest = (byte*)(target + width * height - width);
                    topLeft = (byte*)(pixels + (width * height) - (width << 1));
                    left = topLeft + (width << 2);
                    bottomLeft = left;
                    top = topLeft;
                    center = left;
                    bottom = center;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = right;
                    // The sum here is 8c - 2*above - 2*right - the diagonal pixel above-right.
                    blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                    blue = ~(blue >> 31) & blue;
                    mask = 765 - blue >> 31;
                    blue = ~mask & blue | mask & 765;
                    *packedBytes = ImageLookupTables.Step3Table[blue];
                    green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                    green = ~(green >> 31) & green;
                    mask = 765 - green >> 31;
                    green = ~mask & green | mask & 765;
                    *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                    red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                    red = ~(red >> 31) & red;
                    mask = 765 - red >> 31;
                    red = ~mask & red | mask & 765;
                    *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                    *(packedBytes + 3) = 255;
                    *(uint*)dest = packed;
                    // The bottom-right corner's output is the very last pixel, w*h - 1.
                    dest = (byte*)((uint*)(target + width * height) - 1);
                    // The start of the last row minus one pixel is the end of row height-2, which
                    // is the window's top-right.
                    topRight = (byte*)((uint*)(pixels + (width * height) - width) - 1);
                    right = topRight + (width << 2);
                    bottomRight = right;
                    top = topRight;
                    center = right;
                    bottom = center;
                    topLeft = top - 4;
                    left = center - 4;
                    bottomLeft = left;
                    // The sum here is 8c - 2*above - 2*left - the diagonal pixel above-left.
                    blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                    blue = ~(blue >> 31) & blue;
                    mask = 765 - blue >> 31;
                    blue = ~mask & blue | mask & 765;
                    *packedBytes = ImageLookupTables.Step3Table[blue];
                    green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                    green = ~(green >> 31) & green;
                    mask = 765 - green >> 31;
                    green = ~mask & green | mask & 765;
                    *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                    red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                    red = ~(red >> 31) & red;
                    mask = 765 - red >> 31;
                    red = ~mask & red | mask & 765;
                    *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                    *(packedBytes + 3) = 255;
                    *(uint*)dest = packed;
                }
                else
                {
                    // Reached only when width or height is 1.
                    if (width == 1 && height == 1)
                    {
                        // 1x1 image: all nine pointers address the single pixel, so each channel
                        // becomes 11c - 8c = 3c before the clamp. For example, 80 becomes index
                        // 240.
                        dest = (byte*)target;
                        topLeft = (byte*)pixels;
                        left = topLeft;
                        bottomLeft = left;
                        top = topLeft;
                        center = top;
                        bottom = center;
                        topRight = top;
                        right = topRight;
                        bottomRight = right;
                        // The same clamp-and-lookup sequence as in every region, applied once.
                        blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        blue = ~(blue >> 31) & blue;
                        mask = 765 - blue >> 31;
                        blue = ~mask & blue | mask & 765;
                        *packedBytes = ImageLookupTables.Step3Table[blue];
                        green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                        green = ~(green >> 31) & green;
                        mask = 765 - green >> 31;
                        green = ~mask & green | mask & 765;
                        *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                        red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                        red = ~(red >> 31) & red;
                        mask = 765 - red >> 31;
                        red = ~mask & red | mask & 765;
                        *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                        *(packedBytes + 3) = 255;
                        *(uint*)dest = packed;
                    }
                    else
                    {
                        // Single column of at least two rows: only the two end pixels remain. When
                        // height is at least 3, the middle ones were written by the single-column
                        // pass above.
                        if (width == 1)
                        {
                            // Top end: row 0 stands in for the missing row above and for both
                            // missing columns, and row 1 is 4 bytes on.
                            dest = (byte*)target;
                            topLeft = (byte*)pixels;
                            left = topLeft;
                            bottomLeft = left + 4;
                            top = topLeft;
                            center = top;
                            bottom = bottomLeft;
                            topRight = top;
                            right = topRight;
                            bottomRight = bottom;
                            // With this aliasing the sum is 6c - 3*below; a flat area gives 3c.
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            blue = ~(blue >> 31) & blue;
                            mask = 765 - blue >> 31;
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                            // With width 1, w*h - w equals height-1, the last pixel.
                            dest = (byte*)(target + width * height - width);
                            // The window's top is the previous pixel, height-2. Middle and bottom
                            // both alias the last pixel, giving 6c - 3*above.
                            topLeft = (byte*)(pixels + (width * height) - (width << 1));
                            left = topLeft + 4;
                            bottomLeft = left;
                            top = topLeft;
                            center = left;
                            bottom = center;
                            topRight = top;
                            right = center;
                            bottomRight = right;
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            blue = ~(blue >> 31) & blue;
                            mask = 765 - blue >> 31;
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                        }
                        else
                        {
                            // Single row of at least two pixels, left end: all rows alias row 0,
                            // and the left column aliases column 0.
                            dest = (byte*)target;
                            topLeft = (byte*)pixels;
                            left = topLeft;
                            bottomLeft = left;
                            top = topLeft;
                            center = top;
                            bottom = center;
                            topRight = top + 4;
                            right = topRight;
                            bottomRight = right;
                            // The sum here is 6c - 3*right, using the pixel in column 1.
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            blue = ~(blue >> 31) & blue;
                            mask = 765 - blue >> 31;
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                            // Right end: column width-1, with column width-2 as its only real
                            // neighbour.
                            dest = (byte*)((uint*)(target + width) - 1);
                            // One pixel before the start of row 1 is the last pixel of the single
                            // row.
                            topRight = (byte*)((uint*)(pixels + width) - 1);
                            right = topRight;
                            bottomRight = right;
                            top = topRight;
                            center = top;
                            bottom = center;
                            topLeft = top - 4;
                            left = topLeft;
                            bottomLeft = left;
                            // The sum here is 6c - 3*left.
                            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                            blue = ~(blue >> 31) & blue;
                            mask = 765 - blue >> 31;
                            blue = ~mask & blue | mask & 765;
                            *packedBytes = ImageLookupTables.Step3Table[blue];
                            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1) - (*(center + 1) << 2)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
                            green = ~(green >> 31) & green;
                            mask = 765 - green >> 31;
                            green = ~mask & green | mask & 765;
                            *(packedBytes + 1) = ImageLookupTables.Step3Table[green];
                            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2) - (*(center + 2) << 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
                            red = ~(red >> 31) & red;
                            mask = 765 - red >> 31;
                            red = ~mask & red | mask & 765;
                            *(packedBytes + 2) = ImageLookupTables.Step3Table[red];
                            *(packedBytes + 3) = 255;
                            *(uint*)dest = packed;
                        }
                    }
                }
                // Results are copied into pixels when the caller asks. They are always copied when
                // they went to a pooled block, since that block is released next. With a caller
                // buffer and copyBack false, the result stays only in buffer.
                if (copyBack || (object)block != null)
                {
                    // A plain copy of all pixelCount values. Every output has already been
                    // computed, so overwriting the source no longer affects any neighbour read.
                    for (var i = 0; i < pixelCount; i++)
                    {
                        pixels[i] = target[i];
                    }
                }
                // The (object) casts compare the reference itself rather than going through any
                // equality operator PooledBlock may define.
                if ((object)block != null)
                {
                    block.Dispose();
                    // Cleared once released, so no later check sees a block that has already been
                    // returned.
                    block = null;
                }
            }
            catch (global::System.Exception ex)
            {
                // Releases a block still held, so a failure anywhere in the filter does not keep
                // the pooled area.
                if ((object)block != null)
                {
                    block.Dispose();
                    block = null;
                }
                // Every failure inside the try, including the AbortException from allocation,
                // reaches the caller as a LookupMissException constructed from the original
                // exception.
                throw new LookupMissException(ex);
            }
        }
    }
}
