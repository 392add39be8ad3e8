internal sealed unsafe partial class SobelFilter {
    /// <summary>
    /// Writes one output pixel into dp for each input pixel, using the same xsize*ysize row-major
    /// layout. The image is split into interior, edge columns, edge rows and corners. Each region
    /// passes EdgePixel three row pointers and two column offsets. Where a neighbour would fall
    /// outside the image, the centre row pointer or a zero offset is reused, so border pixels see
    /// their nearest pixel repeated.
    /// </summary>
    private static unsafe void ApplySobelEdges2(int xsize, int ysize, uint* sp, uint* dp) {
        int iScrY, iScrX;
        uint* sp0;
        uint* sp1;
        uint* sp2;

        if( xsize<1 ) { throw new InvalidArgumentException();}
        if( ysize<1 ) { throw new InvalidArgumentException();}
        if( dp ==null){ throw new InvalidArgumentException();}
        if( sp ==null){ throw new InvalidArgumentException();}

        // Only images at least 3 wide and 3 high have pixels with a full 3x3 neighbourhood.
        if(xsize>=3&&ysize>=3) {
            //内側
            for (iScrY=1;iScrY<ysize-1;iScrY++){
                sp0=sp+(iScrY-1)*xsize;   //上
                sp1=sp0+xsize;            //中央
                sp2=sp1+xsize;            //下
                for (iScrX=1;iScrX<xsize-1;iScrX++){
                    dp[iScrY*xsize+iScrX]=EdgePixel(sp0+iScrX,sp1+iScrX,sp2+iScrX,-1,1);
                }
            }
        }
        // These loops cover rows 1..ysize-2 of the outer columns. An offset of 0 replaces the
        // missing side neighbour with the centre column. When xsize is 2, these two loops cover
        // every pixel of those rows.
        if(ysize>=3){
            if(xsize>=2) {
                //-----------------------------左端の列（左側が足りない処理）--------------
                for(iScrY=1;iScrY<ysize-1;iScrY++) {
                    sp0=sp+(iScrY-1)*xsize;   //上
                    sp1=sp0+xsize;            //中央
                    sp2=sp1+xsize;            //下
                    dp[iScrY*xsize]=EdgePixel(sp0,sp1,sp2,0,1);
                }

                //-----------------------------右端の列（右側が足りない処理）--------------
                for(iScrY=1;iScrY<ysize-1;iScrY++) {
                    sp0=sp+(iScrY-1)*xsize+(xsize-1);   //上
                    sp1=sp0+xsize;                      //中央
                    sp2=sp1+xsize;                      //下
                    dp[iScrY*xsize+(xsize-1)]=EdgePixel(sp0,sp1,sp2,-1,0);
                }
            } else {
                //-----------------------------幅が１の場合--------------
                for(iScrY=1;iScrY<ysize-1;iScrY++) {
                    // With xsize 1, consecutive pixels are consecutive rows, so the three row
                    // pointers step by 1 and both offsets are 0.
                    sp0=sp+(iScrY-1);   //上
                    sp1=sp0+1;          //中央
                    sp2=sp1+1;          //下
                    dp[iScrY]=EdgePixel(sp0,sp1,sp2,0,0);
                }
            }
        }
        if(xsize>=3) {
            if(ysize>=2) {
                //-----------------------------上端の行（上側が足りない処理）--------------
                sp0=sp;          //上
                // The top row has no row above, so the up pointer is the centre row itself.
                sp1=sp;          //中央
                sp2=sp+xsize;    //下
                for (iScrX=1;iScrX<xsize-1;iScrX++){
                    dp[iScrX]=EdgePixel(sp0+iScrX,sp1+iScrX,sp2+iScrX,-1,1);
                }

                //-----------------------------下端の行（下側が足りない処理）--------------
                sp1=sp+xsize*(ysize-1);   //中央
                sp0=sp1-xsize;            //上
                // The bottom row has no row below, so the down pointer is the centre row itself.
                sp2=sp1;                  //下
                for (iScrX=1;iScrX<xsize-1;iScrX++){
                    dp[xsize*(ysize-1)+iScrX]=EdgePixel(sp0+iScrX,sp1+iScrX,sp2+iScrX,-1,1);
                }
            } else {
                //-----------------------------高さが１の場合--------------
                for (iScrX=1;iScrX<xsize-1;iScrX++){
                    // With a single row all three pointers are equal, so the up and down terms
                    // cancel in the first gradient of the vertical/horizontal pair.
                    dp[iScrX]=EdgePixel(sp+iScrX,sp+iScrX,sp+iScrX,-1,1);
                }
            }
        }
        // Once both sides are at least 2, the four corners are the last pixels not yet written.
        // For example, a 2x2 image runs none of the loops above and is filled entirely here.
        if(xsize>=2&&ysize>=2){
            //左上
            sp0=sp;          //上
            sp1=sp;          //中央
            sp2=sp+xsize;    //下
            dp[0]=EdgePixel(sp0,sp1,sp2,0,1);

            //右上
            dp[xsize-1]=EdgePixel(sp0+(xsize-1),sp1+(xsize-1),sp2+(xsize-1),-1,0);

            //左下
            sp1=sp+xsize*(ysize-1);   //中央
            sp0=sp1-xsize;            //上
            sp2=sp1;                  //下
            dp[xsize*(ysize-1)]=EdgePixel(sp0,sp1,sp2,0,1);

            //右下
            dp[xsize*ysize-1]=EdgePixel(sp0+(xsize-1),sp1+(xsize-1),sp2+(xsize-1),-1,0);
            return;
        }
        // Past this point at least one side equals 1.
        if(xsize==1&&ysize==1){
            dp[0]=EdgePixel(sp,sp,sp,0,0);
            return;
        }
        // A single column writes its two end pixels here. Otherwise ysize is 1 and xsize is at
        // least 2, and the code after this block writes the first and last pixel of that row.
        if(xsize==1){
            //上端
            dp[0]=EdgePixel(sp,sp,sp+1,0,0);
            //下端
            dp[ysize-1]=EdgePixel(sp+(ysize-2),sp+(ysize-1),sp+(ysize-1),0,0);
            return;
        }
        //左端
        dp[0]=EdgePixel(sp,sp,sp,0,1);
        //右端
        dp[xsize-1]=EdgePixel(sp+(xsize-1),sp+(xsize-1),sp+(xsize-1),-1,0);
    }

    private static unsafe uint EdgePixel(uint* up, uint* mid, uint* down, int left, int right) {
        // Each uint is read as four bytes, so every byte channel is filtered on its own and
        // written back to the same byte position of the result.
        byte* tl=(byte*)(up+left);
        byte* tc=(byte*)up;
        byte* tr=(byte*)(up+right);
        byte* ml=(byte*)(mid+left);
        byte* mr=(byte*)(mid+right);
        byte* bl=(byte*)(down+left);
        byte* bc=(byte*)down;
        byte* br=(byte*)(down+right);
        uint uintwork=0u;
        byte* bp=(byte*)&uintwork;
        int index;
        byte edge1, edge2;

        // The weights are 3,14,3. edge1 pairs the bottom-minus-top and left-minus-right gradients,
        // and edge2 pairs the two diagonal gradients. Each gradient lies within ±20*255 = ±5100.
        for(index=0;index<4;index++){
            //縦方向と横方向
            edge1=EdgeMagnitude(
                -tl[index]*3 -tc[index]*14 -tr[index]*3
                +bl[index]*3 +bc[index]*14 +br[index]*3,
                 tl[index]*3 +ml[index]*14 +bl[index]*3
                -tr[index]*3 -mr[index]*14 -br[index]*3);
            //斜め方向
            edge2=EdgeMagnitude(
                -tl[index]*14 -tc[index]*3 -ml[index]*3
                +mr[index]*3  +bc[index]*3 +br[index]*14,
                -tc[index]*3  -tr[index]*14 -mr[index]*3
                +ml[index]*3  +bl[index]*14 +bc[index]*3);
            // Keeps the stronger of the two orientations for this channel.
            bp[index]=edge1>edge2?edge1:edge2;
        }
        return uintwork;
    }

    private static byte EdgeMagnitude(int gradient1, int gradient2) {
        uint uiGyx;

        // Negating makes the value usable as a table index. Inputs from EdgePixel therefore index
        // SquareTable at up to 5100.
        if(0>gradient1) gradient1= 0-gradient1;
        if(0>gradient2) gradient2= 0-gradient2;
        uiGyx=ImageLookupTables.SquareTable[gradient1]+ImageLookupTables.SquareTable[gradient2];
        // Capping keeps the SqrtByteTable index at most 65535 however large the two looked-up
        // values are.
        if(65535<uiGyx) uiGyx= 65535;
        return ImageLookupTables.SqrtByteTable[uiGyx];
    }
}
