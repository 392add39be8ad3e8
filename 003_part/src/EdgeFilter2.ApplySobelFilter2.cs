internal sealed partial class EdgeFilter2 {
  // 半径1のエッジ検出
  // 8bit
	private static unsafe void ApplySobelFilter2(int width, int height, uint* source, uint* destination) {
		// The uint* output moves one pixel per step. The nine byte pointers address a 3x3 window
		// one byte at a time, so one pixel is +4 and one row is +width*4. The passes below reuse
		// them for every region of the image. Where a neighbour would lie outside the image, its
		// pointer is set to the nearest in-image pixel, so the edge pixel is repeated.
		uint* output = null;
    byte* topLeft = null;
    byte* topCenter = null;
    byte* topRight = null;
    byte* middleLeft = null;
    byte* middleCenter = null;
    byte* middleRight = null;
    byte* bottomLeft = null;
    byte* bottomCenter = null;
    byte* bottomRight = null;
	  // Zero or negative sizes and null buffers are rejected before any pointer is formed.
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
	  // 内側
	  if (width >= 3 && height >= 3) {
		  // The interior starts at pixel (1,1), index width+1. The window's top-left is pixel
		  // (0,0).
		  output = destination + width + 1;
		  topLeft = (byte*) source;
		  middleLeft = topLeft + width * 4;
		  bottomLeft = middleLeft + width * 4;
		  topCenter = topLeft + 4;
		  middleCenter = middleLeft + 4;
		  bottomCenter = bottomLeft + 4;
		  topRight = topCenter + 4;
		  middleRight = middleCenter + 4;
		  bottomRight = bottomCenter + 4;
		  // Each pass writes width-2 pixels per row for height-2 rows. A 5x4 image gives 3 x 2 = 6
		  // interior pixels.
		  for (int row = 0; row < height - 2; row++) {
		    for (int column = 0; column < width - 2; column++) {
	        *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
	        output++;
			    topLeft += 4;
			    topCenter += 4;
			    topRight += 4;
			    middleLeft += 4;
			    middleCenter += 4;
			    middleRight += 4;
			    bottomLeft += 4;
			    bottomCenter += 4;
			    bottomRight += 4;
		    }
	      // After a row, output sits on column width-1. Adding 2 skips that edge column and column
	      // 0 of the next row, landing on column 1. The window pointers skip the same two pixels,
	      // which is 8 bytes.
	      output += 2;
			  topLeft += 2 * 4;
			  topCenter += 2 * 4;
			  topRight += 2 * 4;
			  middleLeft += 2 * 4;
			  middleCenter += 2 * 4;
			  middleRight += 2 * 4;
			  bottomLeft += 2 * 4;
			  bottomCenter += 2 * 4;
			  bottomRight += 2 * 4;
		  }
	  }
	  // 左端・右端の列
	  if (height >= 3) {
      if (width >= 2) {
		    // Left column, from pixel (0,1) downwards. Column -1 does not exist, so the left
		    // pointers double as the centre pointers.
		    output = destination + width;
		    topLeft = (byte*) source;
		    middleLeft = topLeft + width * 4;
		    bottomLeft = middleLeft + width * 4;
		    topCenter = topLeft;
		    middleCenter = middleLeft;
		    bottomCenter = bottomLeft;
		    topRight = topCenter + 4;
		    middleRight = middleCenter + 4;
		    bottomRight = bottomCenter + 4;
		    for (int row = 0; row < height - 2; row++) {
	        *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
	        // Moving down one row adds width to output and width*4 bytes to the window. The centre
	        // and right pointers are then rebuilt from the left ones so the aliasing holds.
	        output += width;
			    topLeft += width * 4;
			    middleLeft += width * 4;
			    bottomLeft += width * 4;
			    topCenter = topLeft;
			    middleCenter = middleLeft;
			    bottomCenter = bottomLeft;
			    topRight = topCenter + 4;
			    middleRight = middleCenter + 4;
			    bottomRight = bottomCenter + 4;
		    }

		    // The right column mirrors the left: the right pointers double as the centre ones.
		    // source + width - 1 is pixel arithmetic on uint*, done before the byte cast.
		    output = destination + width * 2 - 1;
		    topRight = (byte*) (source + width - 1);
		    middleRight = topRight + width * 4;
		    bottomRight = middleRight + width * 4;
		    topCenter = topRight;
		    middleCenter = middleRight;
		    bottomCenter = bottomRight;
		    topLeft = topCenter - 4;
		    middleLeft = middleCenter - 4;
		    bottomLeft = bottomCenter - 4;
		    for (int row = 0; row < height - 2; row++) {
	        *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
	        output += width;
			    topRight += width * 4;
			    middleRight += width * 4;
			    bottomRight += width * 4;
			    topCenter = topRight;
			    middleCenter = middleRight;
			    bottomCenter = bottomRight;
			    topLeft = topCenter - 4;
			    middleLeft = middleCenter - 4;
			    bottomLeft = bottomCenter - 4;
		    }
      } else {
		    // Only width 1 reaches this branch, so consecutive rows are 4 bytes apart. Left,
		    // centre and right all alias one pixel, which makes the horizontal gradient zero.
		    output = destination + 1;
		    topLeft = (byte*) source;
		    middleLeft = topLeft + 4;
		    bottomLeft = middleLeft + 4;
		    topCenter = topLeft;
		    middleCenter = middleLeft;
		    bottomCenter = bottomLeft;
		    topRight = topCenter;
		    middleRight = middleCenter;
		    bottomRight = bottomCenter;
		    for (int row = 0; row < height - 2; row++) {
	        *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
	        output++;
			    topLeft += 4;
			    middleLeft += 4;
			    bottomLeft += 4;
			    topCenter = topLeft;
			    middleCenter = middleLeft;
			    bottomCenter = bottomLeft;
			    topRight = topCenter;
			    middleRight = middleCenter;
			    bottomRight = bottomCenter;
		    }
      }
	  }
	  // 上端・下端の行
	  if (width >= 3) {
      // The top row, columns 1 to width-2, has no row above it. The top pointers therefore double
      // as the middle ones.
      if (height >= 2) {
		    output = destination + 1;
		    topLeft = (byte*) source;
		    middleLeft = topLeft;
		    bottomLeft = middleLeft + width * 4;
		    topCenter = topLeft + 4;
		    middleCenter = topCenter;
		    bottomCenter = bottomLeft + 4;
		    topRight = topCenter + 4;
		    middleRight = topRight;
		    bottomRight = bottomCenter + 4;
		    for (int column = 0; column < width - 2; column++) {
	        *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
	        output++;
			    topLeft += 4;
			    middleLeft = topLeft;
			    bottomLeft += 4;
			    topCenter = topLeft + 4;
			    middleCenter = topCenter;
			    bottomCenter = bottomLeft + 4;
			    topRight = topCenter + 4;
			    middleRight = topRight;
			    bottomRight = bottomCenter + 4;
		    }

		    // The bottom row begins at pixel (1,height-1). The window's top row is height-2, and
		    // the bottom pointers alias the middle row.
		    output = destination + width * height - width + 1;
		    topLeft = (byte*) (source + width * height - width * 2);
		    middleLeft = topLeft + width * 4;
		    bottomLeft = middleLeft;
		    topCenter = topLeft + 4;
		    middleCenter = middleLeft + 4;
		    bottomCenter = middleCenter;
		    topRight = topCenter + 4;
		    middleRight = middleCenter + 4;
		    bottomRight = middleRight;
		    for (int column = 0; column < width - 2; column++) {
	        *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
	        output++;
			    topLeft += 4;
			    middleLeft += 4;
			    bottomLeft = middleLeft;
			    topCenter = topLeft + 4;
			    middleCenter = middleLeft + 4;
			    bottomCenter = middleCenter;
			    topRight = topCenter + 4;
			    middleRight = middleCenter + 4;
			    bottomRight = middleRight;
		    }
      } else {
		    // With height 1, all three window rows are the same row, so the vertical gradient is
		    // zero.
		    output = destination + 1;
		    topLeft = (byte*) source;
		    middleLeft = topLeft;
		    bottomLeft = middleLeft;
		    topCenter = topLeft + 4;
		    middleCenter = topCenter;
		    bottomCenter = middleCenter;
		    topRight = topCenter + 4;
		    middleRight = topRight;
		    bottomRight = middleRight;
		    for (int column = 0; column < width - 2; column++) {
	        *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
	        output++;
			    topLeft += 4;
			    middleLeft = topLeft;
			    bottomLeft = middleLeft;
			    topCenter = topLeft + 4;
			    middleCenter = topCenter;
			    bottomCenter = middleCenter;
			    topRight = topCenter + 4;
			    middleRight = topRight;
			    bottomRight = middleRight;
		    }
      }
	  }
	  // 四隅
	  if (width >= 2 && height >= 2) {
		  // Each corner repeats both its row and its column. For (0,0), top and middle share row
		  // 0, and left and centre share column 0.
		  output = destination;
		  topLeft = (byte*) source;
		  middleLeft = topLeft;
		  bottomLeft = middleLeft + width * 4;
		  topCenter = topLeft;
		  middleCenter = topCenter;
		  bottomCenter = bottomLeft;
		  topRight = topCenter + 4;
		  middleRight = topRight;
		  bottomRight = bottomCenter + 4;
	    *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);

		  output = destination + width - 1;
		  topRight = (byte*) (source + width - 1);
		  middleRight = topRight;
		  bottomRight = middleRight + width * 4;
		  topCenter = topRight;
		  middleCenter = topCenter;
		  bottomCenter = bottomRight;
		  topLeft = topCenter - 4;
		  middleLeft = topLeft;
		  bottomLeft = bottomCenter - 4;
	    *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);

		  output = destination + width * height - width;
		  topLeft = (byte*) (source + width * height - width * 2);
		  middleLeft = topLeft + width * 4;
		  bottomLeft = middleLeft;
		  topCenter = topLeft;
		  middleCenter = middleLeft;
		  bottomCenter = middleCenter;
		  topRight = topCenter + 4;
		  middleRight = middleCenter + 4;
		  bottomRight = middleRight;
	    *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);

		  output = destination + width * height - 1;
		  topRight = (byte*) (source + width * height - width - 1);
		  middleRight = topRight + width * 4;
		  bottomRight = middleRight;
		  topCenter = topRight;
		  middleCenter = middleRight;
		  bottomCenter = middleCenter;
		  topLeft = topCenter - 4;
		  middleLeft = middleCenter - 4;
		  bottomLeft = middleLeft;
	    *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
      // Images of at least 2x2 are now fully written. The code below handles only 1xN, Nx1 and 1x1
      // images.
      return;
	  }
	  // With a single pixel, all nine pointers coincide. The weights of each gradient sum to zero,
	  // so both gradients are 0.
	  if (width == 1 && height == 1) {
		  output = destination;
		  topLeft = (byte*) source;
		  middleLeft = topLeft;
		  bottomLeft = middleLeft;
		  topCenter = topLeft;
		  middleCenter = topCenter;
		  bottomCenter = middleCenter;
		  topRight = topCenter;
		  middleRight = topRight;
		  bottomRight = middleRight;
	    *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
      return;
	  }
	  // Width 1 with height of at least 2 needs only its two end pixels here. For height 3 or
	  // more, the rows between were written by the single-column branch. For height 2, these two
	  // pixels are the whole image.
	  if (width == 1) {
		  output = destination;
		  topLeft = (byte*) source;
		  middleLeft = topLeft;
		  bottomLeft = middleLeft + 4;
		  topCenter = topLeft;
		  middleCenter = topCenter;
		  bottomCenter = bottomLeft;
		  topRight = topCenter;
		  middleRight = topRight;
		  bottomRight = bottomCenter;
	    *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);

		  // With width 1, width*height - width equals height-1, so the window's top row is pixel
		  // height-2.
		  output = destination + width * height - width;
		  topLeft = (byte*) (source + width * height - width * 2);
		  middleLeft = topLeft + 4;
		  bottomLeft = middleLeft;
		  topCenter = topLeft;
		  middleCenter = middleLeft;
		  bottomCenter = middleCenter;
		  topRight = topCenter;
		  middleRight = middleCenter;
		  bottomRight = middleRight;
	    *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
      return;
	  }
	  // 高さ 1 の両端
	  output = destination;
    // Only height 1 with width of at least 2 reaches this point. For width 3 or more, the row's
    // inner pixels were written by the height-1 branch above.
    topLeft = (byte*) source;
	  middleLeft = topLeft;
	  bottomLeft = middleLeft;
	  topCenter = topLeft;
	  middleCenter = topCenter;
	  bottomCenter = middleCenter;
	  topRight = topCenter + 4;
	  middleRight = topRight;
	  bottomRight = middleRight;
	  *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);

	  // The right end of the single row repeats itself as the centre and right neighbours. The
	  // left neighbour is the pixel before it.
	  output = destination + width - 1;
	  topRight = (byte*) (source + width - 1);
	  middleRight = topRight;
	  bottomRight = middleRight;
	  topCenter = topRight;
	  middleCenter = topCenter;
	  bottomCenter = middleCenter;
	  topLeft = topCenter - 4;
	  middleLeft = topLeft;
	  bottomLeft = middleLeft;
	  *output = ComputeFilter2Pixel(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
  }

  // 3x3 近傍から 1 ピクセル分 (4 チャンネル) のエッジ強度を算出する
  private static unsafe uint ComputeFilter2Pixel(
      byte* topLeft, byte* topCenter, byte* topRight,
      byte* middleLeft, byte* middleRight,
      byte* bottomLeft, byte* bottomCenter, byte* bottomRight) {
    // The result is built byte by byte through pixelBytes. Channel n lands in the n-th byte of the
    // uint in memory order, so the output keeps the input's byte layout.
    uint pixel = 0;
    byte* pixelBytes = (byte*) &pixel;
    int mask = 0;
    uint sum = 0;
    // All four bytes are filtered alike, including any alpha byte. The 3-10-3 weights are those of
    // the Scharr kernel, and the centre pixel is not read. Each gradient lies in -4080..4080, that
    // is ±16*255. For example, a dark left column against a 255 right column gives a horizontal
    // gradient of -(3+10+3)*255 = -4080 and a vertical one of 0.
    for (int channel = 0; channel < 4; channel++) {
      // y方向 微分値
      int verticalGradient
        = topLeft[channel] * -3
        + topCenter[channel] * -10
        + topRight[channel] * -3
        + bottomLeft[channel] * 3
        + bottomCenter[channel] * 10
        + bottomRight[channel] * 3
      ;
      // x方向 微分値
      int horizontalGradient
        = topLeft[channel] * 3
        + topRight[channel] * -3
        + middleLeft[channel] * 10
        + middleRight[channel] * -10
        + bottomLeft[channel] * 3
        + bottomRight[channel] * -3
      ;
      // 絶対値を取る。
      mask = verticalGradient >> 31;
      // mask is -1 for a negative value and 0 otherwise, so the expression picks -x or x. For
      // -4080, mask = -1 and the result is 4080. The value stays within 0..4080, which is the
      // largest index used with SquareTable.
      verticalGradient = mask & -verticalGradient | ~mask & verticalGradient;
      mask = horizontalGradient >> 31;
      horizontalGradient = mask & -horizontalGradient | ~mask & horizontalGradient;

      // 二乗和が 65535 を上回る場合は 65535 に制限する。
      sum = (uint) (ImageLookupTables.SquareTable[verticalGradient] + ImageLookupTables.SquareTable[horizontalGradient]);
      // The sum of the two squares can reach 2*4080² = 33,292,800, which still fits an int. mask
      // is -1 when sum < 65535 and 0 otherwise. For 70000, mask = 0 and the sum becomes 65535. For
      // 100, mask = -1 and the sum stays 100. This keeps the sum within 0..65535, the index range
      // used with SqrtByteTable.
      mask = ((int) sum - 65535) >> 31;
      sum = (uint) (~mask & 65535) | (uint) mask & sum;
      // 算出ピクセルの輝度値を設定
      pixelBytes[channel] = ImageLookupTables.SqrtByteTable[(int) sum];
    }
    // The caller stores this uint directly into the destination pixel.
    return pixel;
  }
}
