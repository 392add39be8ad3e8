/*
 * Computes an edge image from a buffer of packed 32-bit pixels, indexed row-major as
 * row*width+col, writing each output pixel from the 3x3 neighbourhood of the same source pixel.
 * ApplySobel handles the interior first, then the edge rows and columns, then the corners and the
 * one-pixel-wide cases. In each of these it passes row and column indices to ApplySobelPixel,
 * replacing any out-of-range neighbour with the nearest in-range row or column. ApplySobelPixel
 * works on each of the four bytes separately, and ApplySobelMagnitude turns every gradient pair
 * into a byte through two lookup tables.
 */
using System;

internal sealed unsafe partial class SobelEdgeFilter {
  private static unsafe void ApplySobel(int width, int height, uint* source, uint* destination) {
   if(width < 1){
    throw new InvalidArgumentException();
   }
   if(height < 1){
    throw new InvalidArgumentException();
   }
   if(source == null){
    throw new InvalidArgumentException();
   }
   if(destination == null){
    throw new InvalidArgumentException();
   }
   // Interior pixels have a real neighbour on every side, so no index needs clamping.
   if(width >= 3 && height >= 3){
    for(int row = 1; row < height-1; row++){
     for(int col = 1; col < width-1; col++){
      destination[row*width+col] = ApplySobelPixel(source, width, row-1, row, row+1, col-1, col, col+1);
     }
    }
   }
   if(height >= 3){
    if(width >= 2){
     for(int row = 1; row < height-1; row++){
      // On the left column the left index is clamped to 0, so row 1 reads columns 0, 0, 1.
      destination[row*width] = ApplySobelPixel(source, width, row-1, row, row+1, 0, 0, 1);
     }
     for(int row = 1; row < height-1; row++){
      destination[row*width+width-1] = ApplySobelPixel(source, width, row-1, row, row+1, width-2, width-1, width-1);
     }
    }else{
     // With width 1, all three column indices are 0, so the differences between columns cancel to
     // zero.
     for(int row = 1; row < height-1; row++){
      destination[row*width] = ApplySobelPixel(source, width, row-1, row, row+1, 0, 0, 0);
     }
    }
   }
   if(width >= 3){
    if(height >= 2){
     for(int col = 1; col < width-1; col++){
      destination[col] = ApplySobelPixel(source, width, 0, 0, 1, col-1, col, col+1);
     }
     int lastRow = height-1;
     for(int col = 1; col < width-1; col++){
      // The bottom index repeats lastRow because there is no row below.
      destination[lastRow*width+col] = ApplySobelPixel(source, width, lastRow-1, lastRow, lastRow, col-1, col, col+1);
     }
    }else{
     for(int col = 1; col < width-1; col++){
      destination[col] = ApplySobelPixel(source, width, 0, 0, 0, col-1, col, col+1);
     }
    }
   }
   // The method returns after the corners, so the later branches run only when width or height is
   // 1.
   if(width >= 2 && height >= 2){
    int lastRow = height-1;
    int lastCol = width-1;
    destination[0] = ApplySobelPixel(source, width, 0, 0, 1, 0, 0, 1);
    destination[lastCol] = ApplySobelPixel(source, width, 0, 0, 1, lastCol-1, lastCol, lastCol);
    destination[lastRow*width] = ApplySobelPixel(source, width, lastRow-1, lastRow, lastRow, 0, 0, 1);
    destination[lastRow*width+lastCol] = ApplySobelPixel(source, width, lastRow-1, lastRow, lastRow, lastCol-1, lastCol, lastCol);
    return;
   }
   if(width == 1 && height == 1){
    destination[0] = ApplySobelPixel(source, width, 0, 0, 0, 0, 0, 0);
    return;
   }
   // Height is at least 2 here, and the middle rows were already written by the width-1 loop
   // above.
   if(width == 1){
    destination[0] = ApplySobelPixel(source, width, 0, 0, 1, 0, 0, 0);
    destination[(height-1)*width] = ApplySobelPixel(source, width, height-2, height-1, height-1, 0, 0, 0);
    return;
   }
   // Only height 1 with width of at least 2 reaches here; the middle columns came from the
   // height-1 loop.
   destination[0] = ApplySobelPixel(source, width, 0, 0, 0, 0, 0, 1);
   destination[width-1] = ApplySobelPixel(source, width, 0, 0, 0, width-2, width-1, width-1);
  }

  private static unsafe uint ApplySobelPixel(uint* source, int width, int top, int middle, int bottom, int left, int center, int right) {
   byte* topLeft = (byte*)(source+top*width+left);
   byte* topCenter = (byte*)(source+top*width+center);
   byte* topRight = (byte*)(source+top*width+right);
   byte* middleLeft = (byte*)(source+middle*width+left);
   byte* middleRight = (byte*)(source+middle*width+right);
   byte* bottomLeft = (byte*)(source+bottom*width+left);
   byte* bottomCenter = (byte*)(source+bottom*width+center);
   byte* bottomRight = (byte*)(source+bottom*width+right);
   uint result = 0;
   // Writing through this byte pointer puts each channel back at the same byte offset it was read
   // from.
   byte* channels = (byte*)(&result);
   for(int channel = 0; channel < 4; channel++){
    // The first pair weights 3, 10, 3 and subtracts the top row from the bottom row, and the right
    // column from the left column.
    int gradientX = -(topLeft[channel]*3)-topCenter[channel]*10-topRight[channel]*3+bottomLeft[channel]*3+bottomCenter[channel]*10+bottomRight[channel]*3;
    int gradientY = topLeft[channel]*3-topRight[channel]*3+middleLeft[channel]*10-middleRight[channel]*10+bottomLeft[channel]*3-bottomRight[channel]*3;
    byte straight = ApplySobelMagnitude(gradientX, gradientY);
    // The second pair is rotated by 45 degrees and puts weight 10 on the diagonal corners.
    gradientX = -(topLeft[channel]*10)-topCenter[channel]*3-middleLeft[channel]*3+middleRight[channel]*3+bottomCenter[channel]*3+bottomRight[channel]*10;
    gradientY = -(topCenter[channel]*3)-topRight[channel]*10+middleLeft[channel]*3-middleRight[channel]*3+bottomLeft[channel]*10+bottomCenter[channel]*3;
    byte diagonal = ApplySobelMagnitude(gradientX, gradientY);
    channels[channel] = Math.Max(straight, diagonal);
   }
   return result;
  }

  private static byte ApplySobelMagnitude(int gradientX, int gradientY) {
   // Each absolute gradient is at most 16*255 = 4080, for example with a top row of 0 and a bottom
   // row of 255.
   uint sum = ImageLookupTables.SquareTable[Math.Abs(gradientX)]+ImageLookupTables.SquareTable[Math.Abs(gradientY)];
   // The clamp keeps the SqrtByteTable index at or below 65535.
   if(sum > 65535){
    sum = 65535;
   }
   return ImageLookupTables.SqrtByteTable[(int)sum];
  }
 }
