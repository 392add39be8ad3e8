internal sealed unsafe partial class EdgeFilter2 {
  /// <summary>
  /// Filters the row-major width×height buffer into target, writing each pixel once, in separate
  /// passes for the inner pixels, side columns, top and bottom rows, and corners. Both buffers must
  /// hold width*height uints.
  /// </summary>
  private unsafe static void ApplyEdgeFilter5(int width, int height, uint* source, uint* target) {
    int x, y;
    if(width<1) throw new InvalidArgumentException();
    if(height<1) throw new InvalidArgumentException();
    if(source==null) throw new InvalidArgumentException();
    if(target==null) throw new InvalidArgumentException();

    // inner pixels
    if(width>=3  &&  height>=3) {
      for(y=1; y<height-1; y++) {
        for(x=1; x<width-1; x++) {
          target[y*width+x]=FilterPixel5(source, width, height, x, y);
        }
      }
    }

    // left and right columns without the corners
    if(height>=3) {
      if(width>=2) {
        for(y=1; y<height-1; y++) {
          target[y*width]=FilterPixel5(source, width, height, 0, y);
        }
        for(y=1; y<height-1; y++) {
          target[y*width+width-1]=FilterPixel5(source, width, height, width-1, y);
        }
      }
      else {
        // With width 1 the left and right columns are the same pixels, and row y starts at index
        // y.
        for(y=1; y<height-1; y++) {
          target[y]=FilterPixel5(source, width, height, 0, y);
        }
      }
    }

    // top and bottom rows without the corners
    if(width>=3) {
      if(height>=2) {
        for(x=1; x<width-1; x++) {
          target[x]=FilterPixel5(source, width, height, x, 0);
        }
        for(x=1; x<width-1; x++) {
          target[(height-1)*width+x]=FilterPixel5(source, width, height, x, height-1);
        }
      }
      else {
        // With height 1 the top and bottom rows are the same row, so it is written only once.
        for(x=1; x<width-1; x++) {
          target[x]=FilterPixel5(source, width, height, x, 0);
        }
      }
    }

    // corners
    if(width>=2  &&  height>=2) {
      target[0]=FilterPixel5(source, width, height, 0, 0);
      target[width-1]=FilterPixel5(source, width, height, width-1, 0);
      target[(height-1)*width]=FilterPixel5(source, width, height, 0, height-1);
      target[(height-1)*width+width-1]=FilterPixel5(source, width, height, width-1, height-1);
      return;
    }
    // A single pixel is its own corner; its neighbours all clamp to itself.
    if(width==1  &&  height==1) {
      target[0]=FilterPixel5(source, width, height, 0, 0);
      return;
    }
    // A single column of height 2 or more has only two corners: index 0 and index height-1.
    if(width==1) {
      target[0]=FilterPixel5(source, width, height, 0, 0);
      target[height-1]=FilterPixel5(source, width, height, 0, height-1);
      return;
    }
    // The only case left is one row of width 2 or more, whose corners are its two ends.
    target[0]=FilterPixel5(source, width, height, 0, 0);
    target[width-1]=FilterPixel5(source, width, height, width-1, 0);
  }

  // Edge strength of one pixel; neighbours outside the image are replaced by the nearest border pixel.
  private unsafe static uint FilterPixel5(uint* source, int width, int height, int x, int y) {
    // Clamping makes an edge pixel's missing neighbour the pixel itself or its row or column
    // neighbour.
    int left=x>0 ? x-1 : 0;
    int right=x<width-1 ? x+1 : width-1;
    int top=y>0 ? y-1 : 0;
    int bottom=y<height-1 ? y+1 : height-1;

    // Each uint is read as four bytes, and each byte channel is filtered on its own.
    byte* topLeft=(byte*)(source+top*width+left);
    byte* topCenter=(byte*)(source+top*width+x);
    byte* topRight=(byte*)(source+top*width+right);
    byte* midLeft=(byte*)(source+y*width+left);
    byte* midRight=(byte*)(source+y*width+right);
    byte* bottomLeft=(byte*)(source+bottom*width+left);
    byte* bottomCenter=(byte*)(source+bottom*width+x);
    byte* bottomRight=(byte*)(source+bottom*width+right);

    uint result=0;
    byte* output=(byte*)(&result);
    int c, tl, t, tr, l, r, bl, b, br, x1, w1;
    byte first, second;
    for(c=0; c<4; c++) {
      tl=topLeft[c]; t=topCenter[c]; tr=topRight[c];
      l=midLeft[c]; r=midRight[c];
      bl=bottomLeft[c]; b=bottomCenter[c]; br=bottomRight[c];

      // (v<<1)+v is 3v and (v<<4)+(v<<2) is 20v. This pair takes bottom minus top and left minus
      // right with weights 3, 20, 3, so each term lies within ±26*255 = ±6630.
      x1=-((tl<<1)+tl) + -((t<<4)+(t<<2)) + -((tr<<1)+tr) + ((bl<<1)+bl) + ((b<<4)+(b<<2)) + ((br<<1)+br);
      w1=(tl<<1)+tl + -((tr<<1)+tr) + ((l<<4)+(l<<2)) + -((r<<4)+(r<<2)) + ((bl<<1)+bl) + -((br<<1)+br);
      first=GradientMagnitude5(x1, w1);

      // The same weights, applied along the two diagonals.
      x1=-((tl<<4)+(tl<<2)) + -((t<<1)+t) + -((l<<1)+l) + ((r<<1)+r) + ((b<<1)+b) + ((br<<4)+(br<<2));
      w1=-((t<<1)+t) + -((tr<<4)+(tr<<2)) + ((l<<1)+l) + -((r<<1)+r) + ((bl<<4)+(bl<<2)) + ((b<<1)+b);
      second=GradientMagnitude5(x1, w1);

      // Each channel keeps the larger of the two results.
      output[c]=first>=second ? first : second;
    }
    return result;
  }

  private static byte GradientMagnitude5(int x1, int w1) {
    int l2;
    uint sum;
    // l2 is -1 for a negative value and 0 otherwise, which selects the negated or unchanged value.
    // For example, -60 becomes 60.
    l2=x1>>31;x1=(l2&-x1)|(~l2&x1); l2=w1>>31;w1=(l2&-w1)|(~l2&w1);
    sum=ImageLookupTables.SquareTable[x1]+ImageLookupTables.SquareTable[w1];
    // If the sum exceeds 65535, l2 is 0 and the sum becomes 65535; otherwise the sum stays as it
    // is.
    l2=(int)sum-65535>>31;sum=(uint)(~l2&65535)|((uint)l2&sum);
    return ImageLookupTables.SqrtByteTable[(int)sum];
  }
}
