/*
 * Runs a 3x3 convolution over a 32-bit-per-pixel image. The kernel weights the centre by 18 and
 * each of the eight neighbours by -1. It reads only the first byte in memory of each pixel and
 * writes an opaque grey pixel built from a lookup table. ApplyEdgeFilter4 checks its arguments and
 * picks an output area, either the caller's buffer or a pooled block rounded up to 4096 bytes. It
 * then fills the interior, the edges and the corners in separate passes, each arranging nine
 * neighbour pointers so that missing neighbours repeat the nearest existing pixel. DispatchFilter6
 * maps a kind from 0 to 2 onto ApplySobelFilter or ApplyEdgeFilter4.
 */
using System;
using System.Drawing.Text;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

internal sealed partial class EdgeFilter
{
    /// <summary>
    /// Reads from pixels and writes to a separate target, so no filtered value feeds a later
    /// neighbour read; the source is overwritten only by the final copy. width and height must be
    /// at least 1 and pixels non-null, or InvalidArgumentException is thrown before any allocation.
    /// pixels must hold width*height entries, and a non-null buffer must hold as many.
    /// </summary>
    unsafe static void ApplyEdgeFilter4(int width, int height, uint* pixels, uint* buffer, bool copyBack)
    {
        int pixelCount=0;
        uint outPixel=0U;
        byte* outBytes=null;
        uint* dest=null;
        // clampMask holds -1 or 0 and chooses between the running sum and 2550 without a branch.
        int clampMask=0;
        byte* center=null;
        byte* top=null;
        byte* bottom=null;
        byte* left=null;
        byte* topLeft=null;
        byte* bottomLeft=null;
        byte* right=null;
        byte* topRight=null;
        byte* bottomRight=null;
        int sum=0;
        PooledBlock block=null;
        uint* target=null;
        if (width<1) {
            throw new InvalidArgumentException();
        }
        if (height<1) {
            throw new InvalidArgumentException();
        }
        if (pixels==null) {
            throw new InvalidArgumentException();
        }
        // Everything after the argument checks runs inside the try. Any failure, including the
        // AbortException for a failed allocation, therefore disposes the pooled block and reaches
        // the caller wrapped in LookupMissException.
        try {
            pixelCount=width*height;
            if (buffer==null) {
                // Requests pixelCount*4 bytes rounded up to a multiple of 4096. For 1000 pixels,
                // 4000 bytes truncates to 0 through the shifts, which differs from 4000, so 4096
                // is requested. For 1024 pixels, 4096 is already a multiple and is used as is.
                block=BlockAllocator.AllocateStandardBytes(((pixelCount<<2)>>12<<12)==(pixelCount<<2)?pixelCount<<2:((pixelCount<<2)>>12<<12)+4096,false);
                if (block==null) {
                    throw new AbortException();
                }
                target=(uint*)block.baseAddress;
            }
            else {
                target=buffer;
            }
            // outBytes aliases the local outPixel, so the four byte writes in each step assemble
            // the 32-bit pixel in memory order before it is stored whole.
            outBytes=(byte*)&outPixel;
            // Interior pass covers only pixels that have all eight neighbours, rows 1..height-2
            // and columns 1..width-2; the edges and corners are filled by the later passes.
            if (width>=3&&height>=3) {
                // dest starts at row 1, column 1. The nine pointers are byte addresses covering
                // rows 0-2 and columns 0-2, each a multiple of 4 apart, so each one reads the
                // first byte of its neighbour pixel.
                dest=target+width+1;
                topLeft=(byte*)pixels;
                left=topLeft+(width<<2);
                bottomLeft=left+(width<<2);
                top=topLeft+4;
                center=left+4;
                bottom=bottomLeft+4;
                topRight=top+4;
                right=center+4;
                bottomRight=bottom+4;
                for (int row=0;row<height - 2;row++) {
                    for (int col=0;col<width - 2;col++) {
                        // Centre weight is 16+2 = 18 and each neighbour counts -1, so the weights
                        // total 10. A flat area of value v gives 10*v, and 255 gives 2550, the top
                        // of the clamp below. The raw sum ranges from -2040 to 4590.
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        // sum>>31 is -1 for a negative sum and 0 otherwise, so this turns
                        // negatives into 0 without a branch.
                        sum=~(sum>>31)&sum;
                        // Subtraction binds tighter than the shift, so this is (2550-sum)>>31,
                        // which is -1 only when sum exceeds 2550. A sum of 3000 gives -450>>31 =
                        // -1, so the next line yields 2550; a sum of 700 gives 0 and keeps 700.
                        clampMask=2550 - sum>>31;
                        // Mask -1 gives 2550 and mask 0 the unchanged sum, so the index into
                        // Step10Table always lies between 0 and 2550.
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        // Bytes 1 and 2 repeat the table byte and byte 3 is fixed at 255, so the
                        // stored pixel has three equal bytes and a fourth of 255.
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                        dest++;
                        topLeft+=4;
                        left+=4;
                        bottomLeft+=4;
                        top+=4;
                        center+=4;
                        bottom+=4;
                        topRight+=4;
                        right+=4;
                        bottomRight+=4;
                    }
                    // When the inner loop ends, the centre sits on column width-1. Skipping two
                    // pixels (8 bytes for each source pointer) lands it on column 1 of the next
                    // row, and dest takes the same two-pixel step.
                    dest+=2;
                    topLeft+=8;
                    left+=8;
                    bottomLeft+=8;
                    top+=8;
                    center+=8;
                    bottom+=8;
                    topRight+=8;
                    right+=8;
                    bottomRight+=8;
                }
            }
            // Left and right columns for rows 1..height-2; this needs at least three rows so that
            // the column has a middle part.
            if (height>=3) {
                if (width>=2) {
                    // Left edge: dest is row 1, column 0. The missing left column is replaced by
                    // the centre column itself, so those three samples are counted twice.
                    dest=target+width;
                    topLeft=(byte*)pixels;
                    left=topLeft+(width<<2);
                    bottomLeft=left+(width<<2);
                    top=topLeft;
                    center=left;
                    bottom=bottomLeft;
                    topRight=top+4;
                    right=center+4;
                    bottomRight=bottom+4;
                    for (int row=0;row<height - 2;row++) {
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum=~(sum>>31)&sum;
                        clampMask=2550 - sum>>31;
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                        // Moving down one row means width pixels for dest and width*4 bytes for
                        // the source pointers; the duplicated-column pointers are then rebuilt
                        // from the moved ones.
                        dest+=width;
                        topLeft+=width<<2;
                        left+=width<<2;
                        bottomLeft+=width<<2;
                        top=topLeft;
                        center=left;
                        bottom=bottomLeft;
                        topRight=top+4;
                        right=center+4;
                        bottomRight=bottom+4;
                    }
                    // Right edge: dest is row 1, column width-1, reached as target+2*width-1. Here
                    // the missing right column repeats the centre column.
                    dest=target+(width<<1)-1;
                    topRight=(byte*)(pixels+width-1);
                    right=topRight+(width<<2);
                    bottomRight=right+(width<<2);
                    top=topRight;
                    center=right;
                    bottom=bottomRight;
                    topLeft=top-4;
                    left=center-4;
                    bottomLeft=bottom-4;
                    for (int row=0;row<height - 2;row++) {
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum=~(sum>>31)&sum;
                        clampMask=2550 - sum>>31;
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                        dest+=width;
                        topRight+=width<<2;
                        right+=width<<2;
                        bottomRight+=width<<2;
                        top=topRight;
                        center=right;
                        bottom=bottomRight;
                        topLeft=top-4;
                        left=center-4;
                        bottomLeft=bottom-4;
                    }
                }
                else {
                    // Single-column image (width 1): the row stride is one pixel, so the three
                    // window rows are 4 bytes apart, and every left and right neighbour is the
                    // pixel in the same row. A flat column of v still gives -3v+16v-3v = 10v.
                    dest=target+1;
                    topLeft=(byte*)pixels;
                    left=topLeft+4;
                    bottomLeft=left+4;
                    top=topLeft;
                    center=left;
                    bottom=bottomLeft;
                    topRight=top;
                    right=center;
                    bottomRight=bottom;
                    for (int row=0;row<height - 2;row++) {
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum=~(sum>>31)&sum;
                        clampMask=2550 - sum>>31;
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                        dest++;
                        topLeft+=4;
                        left+=4;
                        bottomLeft+=4;
                        top=topLeft;
                        center=left;
                        bottom=bottomLeft;
                        topRight=top;
                        right=center;
                        bottomRight=bottom;
                    }
                }
            }
            // Top and bottom rows for columns 1..width-2; this needs at least three columns.
            if (width>=3) {
                if (height>=2) {
                    // Top edge: dest is row 0, column 1. The missing row above is replaced by row
                    // 0 itself, so the top and centre rows share pointers.
                    dest=target+1;
                    topLeft=(byte*)pixels;
                    left=topLeft;
                    bottomLeft=left+(width<<2);
                    top=topLeft+4;
                    center=top;
                    bottom=bottomLeft+4;
                    topRight=top+4;
                    right=topRight;
                    bottomRight=bottom+4;
                    // Each step shifts the window one pixel right and rebuilds the shared pointers
                    // from topLeft and bottomLeft.
                    for (int col=0;col<width - 2;col++) {
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum=~(sum>>31)&sum;
                        clampMask=2550 - sum>>31;
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                        dest++;
                        topLeft+=4;
                        left=topLeft;
                        bottomLeft+=4;
                        top=topLeft+4;
                        center=top;
                        bottom=bottomLeft+4;
                        topRight=top+4;
                        right=topRight;
                        bottomRight=bottom+4;
                    }
                    // Bottom edge: dest is the last row, column 1. The source rows are height-2
                    // and height-1, and the missing row below repeats row height-1.
                    dest=target+width*height-width+1;
                    topLeft=(byte*)(pixels+width*height-(width<<1));
                    left=topLeft+(width<<2);
                    bottomLeft=left;
                    top=topLeft+4;
                    center=left+4;
                    bottom=center;
                    topRight=top+4;
                    right=center+4;
                    bottomRight=right;
                    for (int col=0;col<width - 2;col++) {
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum=~(sum>>31)&sum;
                        clampMask=2550 - sum>>31;
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                        dest++;
                        topLeft+=4;
                        left+=4;
                        bottomLeft=left;
                        top=topLeft+4;
                        center=left+4;
                        bottom=center;
                        topRight=top+4;
                        right=center+4;
                        bottomRight=right;
                    }
                }
                else {
                    // Single-row image (height 1): all three window rows are row 0, so each
                    // column's value is counted three times.
                    dest=target+1;
                    topLeft=(byte*)pixels;
                    left=topLeft;
                    bottomLeft=left;
                    top=topLeft+4;
                    center=top;
                    bottom=center;
                    topRight=top+4;
                    right=topRight;
                    bottomRight=right;
                    for (int col=0;col<width - 2;col++) {
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum=~(sum>>31)&sum;
                        clampMask=2550 - sum>>31;
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                        dest++;
                        topLeft+=4;
                        left=topLeft;
                        bottomLeft=left;
                        top=topLeft+4;
                        center=top;
                        bottom=center;
                        topRight=top+4;
                        right=topRight;
                        bottomRight=right;
                    }
                }
            }
            // Corners, when there are at least two columns and two rows. For the top-left corner
            // the pixel itself fills four slots (weight 18-3 = 15), its right and lower neighbours
            // two slots each, and the diagonal one slot, so the weights still total 10.
            if (width>=2&&height>=2) {
                dest=target;
                topLeft=(byte*)pixels;
                left=topLeft;
                bottomLeft=left+(width<<2);
                top=topLeft;
                center=top;
                bottom=bottomLeft;
                topRight=top+4;
                right=topRight;
                bottomRight=bottom+4;
                sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum=~(sum>>31)&sum;
                clampMask=2550 - sum>>31;
                sum=~clampMask&sum|clampMask&2550;
                *outBytes=ImageLookupTables.Step10Table[sum];
                outBytes[1]=*outBytes;
                outBytes[2]=*outBytes;
                outBytes[3]=255;
                *dest=outPixel;
                // Top-right corner: the missing right column and the missing row above both fold
                // onto the corner pixel, mirroring the top-left layout.
                dest=target+width-1;
                topRight=(byte*)(pixels+width-1);
                right=topRight;
                bottomRight=right+(width<<2);
                top=topRight;
                center=top;
                bottom=bottomRight;
                topLeft=top-4;
                left=topLeft;
                bottomLeft=bottom-4;
                sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum=~(sum>>31)&sum;
                clampMask=2550 - sum>>31;
                sum=~clampMask&sum|clampMask&2550;
                *outBytes=ImageLookupTables.Step10Table[sum];
                outBytes[1]=*outBytes;
                outBytes[2]=*outBytes;
                outBytes[3]=255;
                *dest=outPixel;
                // Bottom-left corner: dest is the first pixel of the last row. The window uses
                // rows height-2 and height-1, and the missing row below repeats the last row.
                dest=target+width*height-width;
                topLeft=(byte*)(pixels+width*height-(width<<1));
                left=topLeft+(width<<2);
                bottomLeft=left;
                top=topLeft;
                center=left;
                bottom=center;
                topRight=top+4;
                right=center+4;
                bottomRight=right;
                sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum=~(sum>>31)&sum;
                clampMask=2550 - sum>>31;
                sum=~clampMask&sum|clampMask&2550;
                *outBytes=ImageLookupTables.Step10Table[sum];
                outBytes[1]=*outBytes;
                outBytes[2]=*outBytes;
                outBytes[3]=255;
                *dest=outPixel;
                // Bottom-right corner: the last pixel, using rows height-2 and height-1 and
                // columns width-2 and width-1.
                dest=target+width*height-1;
                topRight=(byte*)(pixels+width*height-width-1);
                right=topRight+(width<<2);
                bottomRight=right;
                top=topRight;
                center=right;
                bottom=center;
                topLeft=top-4;
                left=center-4;
                bottomLeft=left;
                sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum=~(sum>>31)&sum;
                clampMask=2550 - sum>>31;
                sum=~clampMask&sum|clampMask&2550;
                *outBytes=ImageLookupTables.Step10Table[sum];
                outBytes[1]=*outBytes;
                outBytes[2]=*outBytes;
                outBytes[3]=255;
                *dest=outPixel;
            }
            else {
                // 1x1 image: all nine pointers address the single pixel, so the sum is 18v-8v =
                // 10v, which for v = 255 reaches exactly 2550, the clamp limit.
                if (width==1&&height==1) {
                    dest=target;
                    topLeft=(byte*)pixels;
                    left=topLeft;
                    bottomLeft=left;
                    top=topLeft;
                    center=top;
                    bottom=center;
                    topRight=top;
                    right=topRight;
                    bottomRight=right;
                    sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                    sum=~(sum>>31)&sum;
                    clampMask=2550 - sum>>31;
                    sum=~clampMask&sum|clampMask&2550;
                    *outBytes=ImageLookupTables.Step10Table[sum];
                    outBytes[1]=*outBytes;
                    outBytes[2]=*outBytes;
                    outBytes[3]=255;
                    *dest=outPixel;
                }
                else {
                    // One column of two or more rows: only the first and last pixels are filled
                    // here, because the middle rows came from the single-column pass above.
                    if (width==1) {
                        dest=target;
                        topLeft=(byte*)pixels;
                        left=topLeft;
                        bottomLeft=left+4;
                        top=topLeft;
                        center=top;
                        bottom=bottomLeft;
                        topRight=top;
                        right=topRight;
                        bottomRight=bottom;
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum=~(sum>>31)&sum;
                        clampMask=2550 - sum>>31;
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                        dest=target+width*height-width;
                        // With width 1 this points at pixel height-2, and left, 4 bytes further
                        // on, is the last pixel.
                        topLeft=(byte*)(pixels+width*height-(width<<1));
                        left=topLeft+4;
                        bottomLeft=left;
                        top=topLeft;
                        center=left;
                        bottom=center;
                        topRight=top;
                        right=center;
                        bottomRight=right;
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum=~(sum>>31)&sum;
                        clampMask=2550 - sum>>31;
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                    }
                    else {
                        // One row of two or more columns: only the two end pixels are filled here,
                        // because the columns in between came from the single-row pass.
                        dest=target;
                        topLeft=(byte*)pixels;
                        left=topLeft;
                        bottomLeft=left;
                        top=topLeft;
                        center=top;
                        bottom=center;
                        topRight=top+4;
                        right=topRight;
                        bottomRight=right;
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum=~(sum>>31)&sum;
                        clampMask=2550 - sum>>31;
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                        dest=target+width-1;
                        topRight=(byte*)(pixels+width-1);
                        right=topRight;
                        bottomRight=right;
                        top=topRight;
                        center=top;
                        bottom=center;
                        topLeft=top-4;
                        left=topLeft;
                        bottomLeft=left;
                        sum=-*topLeft + -*top + -*topRight + -*left + ((*center<<4) + (*center<<1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum=~(sum>>31)&sum;
                        clampMask=2550 - sum>>31;
                        sum=~clampMask&sum|clampMask&2550;
                        *outBytes=ImageLookupTables.Step10Table[sum];
                        outBytes[1]=*outBytes;
                        outBytes[2]=*outBytes;
                        outBytes[3]=255;
                        *dest=outPixel;
                    }
                }
            }
            // The result is copied into pixels when copyBack is set, and also whenever a pooled
            // block was used, because that block is released next and the output would otherwise
            // be lost. With a caller buffer and copyBack false, the result stays in buffer and
            // pixels is left unchanged.
            if (copyBack||block!=null) {
                for (int index=0;index<pixelCount;index++) {
                    pixels[index]=target[index];
                }
            }
            // The pooled block is released only after the copy has finished reading from it.
            if (block!=null) {
                block.Dispose();
                block=null;
            }
        }
        catch (Exception ex) {
            if (block!=null) {
                block.Dispose();
                block=null;
            }
            // Any failure inside the try is rethrown as LookupMissException carrying the original
            // exception, so callers see one exception type. The argument checks above the try are
            // not wrapped.
            throw new LookupMissException(ex);
        }
    }
    /// <summary>
    /// Selects a filter by kind: 0 and 1 both call ApplySobelFilter with identical arguments, and 2
    /// calls ApplyEdgeFilter4. Any other kind throws InvalidArgumentException before the switch.
    /// The width, height, pixel and buffer rules are those of the called filter.
    /// </summary>
    unsafe static void DispatchFilter6(int filterKind, int width, int height, uint* pixels, uint* buffer, bool copyBack)
    {
        if (filterKind<0||filterKind>2) {
            throw new InvalidArgumentException();
        }
        int selected=filterKind;
        switch (selected) {
        case 0:
            ApplySobelFilter(width,height,pixels,buffer,copyBack);
            return;
        case 1:
            ApplySobelFilter(width,height,pixels,buffer,copyBack);
            return;
        case 2:
            ApplyEdgeFilter4(width,height,pixels,buffer,copyBack);
            return;
        // The range check above leaves no value that can reach this branch.
        default:
            throw new InvalidStateException();
        }
    }
}
