/*
 * Sharpens a packed 32-bit image with a 3x3 kernel that weights the center by 13 and each of the
 * eight neighbours by -1, reading only the first byte of each source pixel. ApplyEdgeFilter2 fills
 * the interior first, then the edge columns, the edge rows and the corners. A missing neighbour is
 * replaced by the nearest pixel inside the image, and each output pixel is written by exactly one
 * section. DispatchFilter3 chooses between this routine and ApplyEdgeFilter by mode.
 */
using System;

internal sealed partial class EdgeFilter{
/// <summary>
/// The size and null checks throw InvalidArgumentException before the try block, so those
/// exceptions are not wrapped. When no buffer is given, a block of width*height*4 bytes rounded up
/// to a multiple of 4096 is used: a 10x10 image needs 400 bytes and gets 4096, and a 32x32 image
/// needs exactly 4096. pixel is scratch space that is filled byte by byte through pixelBytes before
/// it is stored.
/// </summary>
private static unsafe void ApplyEdgeFilter2(int width,int height,uint*
source,uint*buffer,bool
copyBack){int pixelCount=0;uint pixel=0u;byte*pixelBytes=null;uint*target=null;int
overMask=0;byte*center=null;byte*top=null;byte*bottom=null;byte*left=null
;byte*topLeft=null;byte*bottomLeft=null;byte*right=null;byte*topRight=null;byte*
bottomRight=null;int sum=0;PooledBlock block=null;uint*output=null;if(width<1){throw
new InvalidArgumentException();}if(height<1){throw new InvalidArgumentException();}if(source==null){throw new InvalidArgumentException(
);}try{pixelCount=width*height;if(buffer==null){block=BlockAllocator.AllocateStandardBytes(pixelCount*sizeof(uint)>>12
<< 12==pixelCount*sizeof(uint)?pixelCount*sizeof(uint):(pixelCount*sizeof(uint)>>12
<<12)+4096,false);if(block==null){throw new AbortException();}output=(uint*)block.baseAddress;}
else{output=buffer;}pixelBytes=(byte*)&pixel;if(width>=3&&height>=3){target=output+width+1;topLeft=(
byte*)source;left=topLeft+width*sizeof(uint);bottomLeft=left+width*4;top=topLeft+4;center=
left+4;bottom=bottomLeft+4;topRight=top+4;right=center+4;bottomRight=bottom+4;for(int row=0;row
<height-2;row++){for(int col=0;col<width-2;col++){sum=-*topLeft+-*top+-*
topRight+-*left+((*center<<4)-*center-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;
// Branch-free clamp to 0..1275. A negative sum has sign mask -1, which clears it to 0, and
// overMask is -1 only above 1275, which selects 1275. For example, -40 becomes 0, 1400 becomes
// 1275 and 600 stays 600. In a flat area of value 100 the sum is 13*100-8*100 = 500. The table
// byte fills the first three bytes and the fourth is set to 0xFF.
sum=~(sum>>31)&sum;overMask=(1275-sum)>>31;sum=(~overMask&sum)|(overMask&
1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=
-1;*target=pixel;target++;topLeft+=4;left+=4;bottomLeft+=4;top+=4;center+=4;bottom+=4;topRight
+=4;right+=4;bottomRight+=4;}target+=2;topLeft+=8;left+=8;bottomLeft+=8;top+=8;center+=8;
// Each row's window ends two pixels short, so target and all nine pointers skip 8 bytes to reach
// column 1 of the next row. The left column then starts at row 1, column 0, with the left-hand
// pointers aliased to the center column in place of the missing one.
bottom+=8;topRight+=8;right+=8;bottomRight+=8;}}if(height>=3){if(width>=2){target=output+width
;topLeft=(byte*)source;left=topLeft+width*sizeof(uint);bottomLeft=left+width*4;top=topLeft;
// Each row step moves the pointers by width*4 bytes and re-aliases them. The right column that
// follows mirrors this, with the right-hand pointers on the last column.
center=left;bottom=bottomLeft;topRight=top+4;right=center+4;bottomRight=bottom+4;for(int row=0;row
<height-2;row++){sum=-*topLeft+-*top+-*topRight+-*left+((*center<<4)-*center-(*center<<1
))+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(sum>>31)&sum;overMask=(1275-sum)>>
31;sum=(~overMask&sum)|(overMask&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;*(pixelBytes+2)
=*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target=pixel;target+=width;topLeft+=width*4;left+=width
*4;bottomLeft+=width*4;top=topLeft;center=left;bottom=bottomLeft;topRight=top+4;right=center+4;bottomRight=
bottom+4;}target=output+(width<<1)-1;topRight=(byte*)(source+width-1);right=topRight+width*4;bottomRight=right+
width*4;top=topRight;center=right;bottom=bottomRight;topLeft=top-4;left=center-4;bottomLeft=bottom-4;for
(int row=0;row<height-2;row++){sum=-*topLeft+-*top+-*topRight+-*left+((*center<<4)
-*center-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(sum>>31)&sum;overMask
=(1275-sum)>>31;sum=(~overMask&sum)|(overMask&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)
=*pixelBytes;*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target=pixel;target+=width;topRight
+=width*4;right+=width*4;bottomRight+=width*4;top=topRight;center=right;bottom=bottomRight;topLeft=top-4;
// In a one-pixel-wide image, consecutive pixels are consecutive rows, so the vertical neighbours
// sit 4 bytes apart and each horizontal neighbour aliases its own row. Target starts at output+1,
// the second row.
left=center-4;bottomLeft=bottom-4;}}else{target=output+1;topLeft=(byte*)source;left=topLeft+4;
bottomLeft=left+4;top=topLeft;center=left;bottom=bottomLeft;topRight=top;right=center;bottomRight=bottom;for(
int row=0;row<height-2;row++){sum=-*topLeft+-*top+-*topRight+-*left+((*center<<4)-
*center-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(sum>>31)&sum;overMask
=(1275-sum)>>31;sum=(~overMask&sum)|(overMask&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+
1)=*pixelBytes;*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target=pixel;target++;topLeft+=
4;left+=4;bottomLeft+=4;top=topLeft;center=left;bottom=bottomLeft;topRight=top;right=center;bottomRight=bottom
;}}}if(width>=3){if(height>=2){target=output+1;topLeft=(byte*)source;left=topLeft;bottomLeft=
left+width*sizeof(uint);top=topLeft+4;center=top;bottom=bottomLeft+4;topRight=top+4;right
=topRight;bottomRight=bottom+4;for(int col=0;col<width-2;col++){sum=-*topLeft+-*top+-*
topRight+-*left+((*center<<4)-*center-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;
// In the top row the upper neighbours alias the middle row, as if row 0 were repeated above
// itself. Columns 1..width-2 are filled starting at output+1.
sum=~(sum>>31)&sum;overMask=(1275-sum)>>31;sum=(~overMask&sum)|(overMask&
1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=
-1;*target=pixel;target++;topLeft+=4;left=topLeft;bottomLeft+=4;top=topLeft+4;center=top;bottom=
bottomLeft+4;topRight=top+4;right=topRight;bottomRight=bottom+4;}target=output+width*height-width+1;topLeft=
(byte*)(source+width*height-(width<<1));left=topLeft+width*sizeof(uint);bottomLeft=left;
// The bottom-row window starts at row height-2, and the lower neighbours alias the last row.
// Target begins at column 1 of the last row.
top=topLeft+4;center=left+4;bottom=center;topRight=top+4;right=center+4;bottomRight=right;for(int
col=0;col<width-2;col++){sum=-*topLeft+-*top+-*topRight+-*left+((*center<<4)-*
center-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(sum>>31)&sum;overMask=
(1275-sum)>>31;sum=(~overMask&sum)|(overMask&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=
*pixelBytes;*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target=pixel;target++;topLeft+=4;
left+=4;bottomLeft=left;top=topLeft+4;center=left+4;bottom=center;topRight=top+4;right=center+4;
// In a single row every vertical neighbour aliases its own column, so only the left and right
// pixels differ from the center.
bottomRight=right;}}else{target=output+1;topLeft=(byte*)source;left=topLeft;bottomLeft=left;top=
topLeft+4;center=top;bottom=center;topRight=top+4;right=topRight;bottomRight=right;for(int col=0;
col<width-2;col++){sum=-*topLeft+-*top+-*topRight+-*left+((*center<<4)-*center-(*
center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(sum>>31)&sum;overMask=(1275
-sum)>>31;sum=(~overMask&sum)|(overMask&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;
*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target=pixel;target++;topLeft+=4;left=
topLeft;bottomLeft=left;top=topLeft+4;center=top;bottom=center;topRight=top+4;right=topRight;bottomRight=right;
}}}if(width>=2&&height>=2){target=output;topLeft=(byte*)source;left=topLeft;bottomLeft=left+width
*sizeof(uint);top=topLeft;center=top;bottom=bottomLeft;topRight=top+4;right=topRight;bottomRight=bottom
+4;sum=-*topLeft+-*top+-*topRight+-*left+((*center<<4)-*center-(*center<<1))+-*right
+-*bottomLeft+-*bottom+-*bottomRight;sum=~(sum>>31)&sum;overMask=(1275-sum)>>31;sum=(
~overMask&sum)|(overMask&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;*(pixelBytes+2)=*pixelBytes;
*((sbyte*)pixelBytes+3)=-1;*target=pixel;target=(output+width)-1;topRight=(byte*)((source+width)-1);
// At the top-right corner the upper and right neighbours collapse onto the corner itself, leaving
// the left, lower-left and lower pixels as distinct neighbours.
right=topRight;bottomRight=right+width*4;top=topRight;center=top;bottom=bottomRight;topLeft=top-4;left=topLeft;
bottomLeft=bottom-4;sum=-*topLeft+-*top+-*topRight+-*left+((*center<<4)-*center-(*center<<1))
+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(sum>>31)&sum;overMask=(1275-sum)>>31
;sum=(~overMask&sum)|(overMask&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;*(pixelBytes+2)=
*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target=pixel;target=output+width*height-width;topLeft=(byte*)
(source+width*height-(width<<1));left=topLeft+width*sizeof(uint);bottomLeft=left;top=topLeft;
center=left;bottom=center;topRight=top+4;right=center+4;bottomRight=right;sum=-*topLeft+-*top+-*
topRight+-*left+((*center<<4)-*center-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;
// The bottom-right corner comes next and mirrors the bottom-left one, with topRight set to the
// last pixel of the row above.
sum=~(sum>>31)&sum;overMask=(1275-sum)>>31;sum=(~overMask&sum)|(overMask&
1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=
-1;*target=pixel;target=(output+width*height)-1;topRight=(byte*)((source+width*height-width)-1)
;right=topRight+width*4;bottomRight=right;top=topRight;center=right;bottom=center;topLeft=top-4;left=center
-4;bottomLeft=left;sum=-*topLeft+-*top+-*topRight+-*left+((*center<<4)-*center-(*center<<1
))+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(sum>>31)&sum;overMask=(1275-sum)>>
31;sum=(~overMask&sum)|(overMask&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;*(pixelBytes+
2)=*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target=pixel;}else if(width==1&&height==1){target
=output;topLeft=(byte*)source;left=topLeft;bottomLeft=left;top=topLeft;center=top;bottom=center;topRight=
top;right=topRight;bottomRight=right;sum=-*topLeft+-*top+-*topRight+-*left+((*center<<4)-*center
-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(sum>>31)&sum;overMask=(1275
-sum)>>31;sum=(~overMask&sum)|(overMask&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;
*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target=pixel;}else if(width==1){target
=output;topLeft=(byte*)source;left=topLeft;bottomLeft=left+4;top=topLeft;center=top;bottom=bottomLeft;
// For a single column's top end, five neighbour reads alias the center c and three read the pixel
// b below, giving 8c-3b. For example, c=b=100 gives 500.
topRight=top;right=topRight;bottomRight=bottom;sum=-*topLeft+-*top+-*topRight+-*left+((*center<<4)-*
center-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(sum>>31)&sum;overMask=
(1275-sum)>>31;sum=(~overMask&sum)|(overMask&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=
*pixelBytes;*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target=pixel;target=output+width*height-
width;topLeft=(byte*)(source+width*height-(width<<1));left=topLeft+4;bottomLeft=left;top=topLeft
;center=left;bottom=center;topRight=top;right=center;bottomRight=right;sum=-*topLeft+-*top+-*topRight+
-*left+((*center<<4)-*center-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(
sum>>31)&sum;overMask=(1275-sum)>>31;sum=(~overMask&sum)|(overMask&1275);*
pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target
=pixel;}else{target=output;topLeft=(byte*)source;left=topLeft;bottomLeft=left;top=topLeft;center=
top;bottom=center;topRight=top+4;right=topRight;bottomRight=right;sum=-*topLeft+-*top+-*topRight+-*
left+((*center<<4)-*center-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*bottomRight;sum=~(
sum>>31)&sum;overMask=(1275-sum)>>31;sum=(~overMask&sum)|(overMask&1275);*
pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=-1;*target
=pixel;target=(output+width)-1;topRight=(byte*)((source+width)-1);right=topRight;bottomRight=right;
// After this last end pixel, the output is copied into source when copyBack is set or when a
// pooled block was used, because the block is disposed right afterwards.
top=topRight;center=top;bottom=center;topLeft=top-4;left=topLeft;bottomLeft=left;sum=-*topLeft+-*
top+-*topRight+-*left+((*center<<4)-*center-(*center<<1))+-*right+-*bottomLeft+-*bottom+-*
bottomRight;sum=~(sum>>31)&sum;overMask=(1275-sum)>>31;sum=(~overMask&sum)|(overMask
&1275);*pixelBytes=ImageLookupTables.Step5Table[sum];*(pixelBytes+1)=*pixelBytes;*(pixelBytes+2)=*pixelBytes;*((sbyte*)pixelBytes+3)=
-1;*target=pixel;}if(copyBack||block!=null){for(int i=0;i<pixelCount;i++){source
[i]=output[i];}}if(block!=null){block.Dispose();block=null;}}catch(
System.Exception ex){if(block!=null){block.Dispose();block=null;}
// Any exception inside the try block, including AbortException from allocation, disposes the block
// and is rethrown as LookupMissException. DispatchFilter3 accepts modes 0 to 2, where 0 and 1 both
// run ApplyEdgeFilter and 2 runs ApplyEdgeFilter2. Other modes throw InvalidArgumentException, so
// the default case cannot be reached.
throw new LookupMissException(ex);}}private static unsafe void DispatchFilter3(int mode,int width
,int height,uint*source,uint*buffer,bool copyBack){if(mode<0||mode>2){throw new
InvalidArgumentException();}int selected=mode;switch(selected){case 0:{ApplyEdgeFilter(width,height,source,buffer,copyBack);return
;}case 1:{ApplyEdgeFilter(width,height,source,buffer,copyBack);return;}case 2:{ApplyEdgeFilter2(width,height,source,buffer
,copyBack);return;}default:{throw new InvalidStateException();}}}}
