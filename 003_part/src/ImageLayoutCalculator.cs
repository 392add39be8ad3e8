/*
 * Computes integer sizes and positions for placing images, and resamples 32-bit pixel buffers. It
 * covers aspect-preserving fits of a source into bounds, two-image splits of a span with padding,
 * mapping of crop rectangles and scroll offsets between scales, bicubic resizing, and fixed tile
 * layouts of one image repeated in an area. Every method is static and returns its results through
 * ref parameters. Bad input raises InvalidArgumentException, and a branch that should be
 * unreachable raises InvalidStateException. The contain-fit in FitInsideBounds, its flag-reporting
 * twin and the capped versions that never enlarge are the base for the rest: Fit and FitWithFlags
 * pick between them, the split methods run one split per axis and SelectSplit keeps the better,
 * and the layout methods fit a tile to a fraction of the area and share the leftover pixels
 * through EdgeForTwo and the SplitTwo to SplitFive helpers. No state is kept between calls.
 */
using System.Drawing.Imaging;

sealed class ImageLayoutCalculator
{
    /// <summary>
    /// Common signature of the span splitters, so SelectSplit can take one splitter for each axis
    /// and compare what they produce. The first image's size and result come first, then the span
    /// and gap, then the second image and the three spacing outputs.
    /// </summary>
    private delegate void SpanSplitter(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt);

    /// <summary>
    /// Sizes the source to cover a box rather than fit inside it. The bound is scaled by ratio
    /// percent; then one side of the result equals the scaled bound and the other follows the
    /// source aspect, so it meets or exceeds the bound. For 200x100 into 100x100 at ratio 100 the
    /// result is 200x100, not 100x50.
    /// </summary>
    internal static void FitWithinBoundsScaled (int sourceWidth, int sourceHeight, int boundWidth, int boundHeight, int ratio, ref int target_width, ref int target_height)
    {
        int rem = 0;
        int width = 0,height=0;

        // Ratios below 100 are rejected, so the scaled box is never smaller than the bound.
        if (ratio < 100)
        {
            throw new InvalidArgumentException();
        }

        if (sourceWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (sourceHeight <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (boundWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (boundHeight <= 0)
        {
            throw new InvalidArgumentException();
        }

        // At exactly 100 the bound is used as is, skipping the floating-point round trip.
        if (ratio == 100)
        {
            width = boundWidth;
            height = boundHeight;
        }
        else
        {
            // Scales and rounds half up: a bound of 333 at ratio 150 gives 499.5 + 0.5, which
            // truncates to 500.
            width = (int)((double)boundWidth * ratio / 100.0 + 0.5);
            height = (int)((double)boundHeight * ratio / 100.0 + 0.5);
        }
        // A source that already equals the scaled box is returned unchanged.
        if (sourceWidth == width && sourceHeight == height)
        {
            target_width = sourceWidth;
            target_height = sourceHeight;
            return;
        }



        // The two-sided test is true only when the aspect ratios differ. Equal ratios skip to the
        // end, where the scaled box itself is the answer.
        if ((double)sourceWidth / (double)sourceHeight > (double)width / (double)height ||
                (double)sourceWidth / (double)sourceHeight < (double)width / (double)height)
        {
            if ((double)sourceWidth / (double)sourceHeight > (double)width / (double)height)
            {
                // Source relatively wider: the height is pinned to the box and the width follows
                // the source aspect. The integer division truncates, and the result is at least
                // the box width.
                rem = height * sourceWidth / sourceHeight;

                // Keeps a degenerate result from reaching zero width.
                rem = rem == 0 ? 1 : rem;

                target_width = rem;
                target_height = height;
                return;
            }
            else if ((double)sourceWidth / (double)sourceHeight < (double)width / (double)height)
            {
                // Source relatively taller: the width is pinned to the box and the height follows
                // the aspect, truncated.
                rem = width * sourceHeight / sourceWidth;

                rem = rem == 0 ? 1 : rem;

                target_width = width;
                target_height = rem;
                return;
            }
            else
            {
                // The outer test already guaranteed one of the two inequalities, so this branch
                // cannot be reached with positive inputs.
                throw new InvalidStateException();
            }
        }

        // Same aspect as the scaled box: the box size is returned, which may enlarge or shrink the
        // source.
        target_width = width;
        target_height = height;

    }



    /// <summary>
    /// Contain-fit: returns the largest size with the source aspect that fits inside maxWidth by
    /// maxHeight and touches the bound on at least one axis. Smaller sources are enlarged, so
    /// 400x200 into 100x100 gives 100x50, and so does 10x5 into 100x100. Fit, the capped variant
    /// and the two-stage fits all build on this.
    /// </summary>
    internal static void FitInsideBounds(int width, int height, int maxWidth, int maxHeight, ref int newWidth, ref int newHeight)
    {

        int out_height;

        if (maxWidth <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (maxHeight <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }


        // An exact match short-circuits before any floating-point work.
        if (width == maxWidth && height == maxHeight)
        {
            newWidth = maxWidth;
            newHeight = maxHeight;
            return;
        }


        // True only when the aspects differ. The else branch handles equal aspects by returning
        // the bound itself.
        if ((double)width / (double)height > (double)maxWidth / (double)maxHeight ||
            (double)width / (double)height < (double)maxWidth / (double)maxHeight)
        {


            if ((double)width / (double)height > (double)maxWidth / (double)maxHeight)
            {
                // Wider than the bound: the width takes maxWidth and the height is scaled by the
                // source aspect, truncated toward zero.
                out_height = (int)((double)maxWidth * ((double)height / (double)width));
                // A very wide source can truncate to 0 rows, so at least one row is kept; the next
                // line keeps the height within the bound.
                out_height = out_height == 0 ? 1 : out_height;
                out_height = out_height > maxHeight ? maxHeight : out_height;

                newWidth = maxWidth;
                newHeight = out_height;
            }
            else if ((double)width / (double)height < (double)maxWidth / (double)maxHeight)
            {
                // Taller than the bound: out_height here holds the fitted width, which is
                // maxHeight scaled by the source aspect. For example, 200x400 into 100x100 gives a
                // width of 50.
                out_height = (int)((double)maxHeight * ((double)width / (double)height));
                out_height = out_height == 0 ? 1 : out_height;
                out_height = out_height > maxWidth ? maxWidth : out_height;

                newWidth = out_height;
                newHeight = maxHeight;

            }
            else
            {
                // Unreachable: the enclosing test ensured one of the two inequalities.
                throw new InvalidStateException();
            }

        }
        else
        {
            // Equal aspect: the bound is the exact scaled size.
            newWidth = maxWidth;
            newHeight = maxHeight;
        }
    }



    /// <summary>
    /// Like FitInsideBounds but never enlarges: each bound is first capped at the image's own size
    /// on that axis. For 50x20 into 100x100 the bounds become 50x20 and the result is 50x20. For
    /// 300x100 into 100x200 the bounds become 100x100 and the result is 100x33.
    /// </summary>
    internal static void FitInsideClampedBounds(int width, int height, int maxWidth, int maxHeight, ref int newWidth, ref int newHeight)
    {

        int tinywidth, tinyheight;

        if (maxWidth <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (maxHeight <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }

        // Capping each axis separately can change the bound's aspect, so the capped bound still
        // goes through a full aspect fit instead of being returned directly.
        tinywidth = maxWidth > width ? width : maxWidth;
        tinyheight = maxHeight > height ? height : maxHeight;

        FitInsideBounds(width, height, tinywidth, tinyheight, ref newWidth, ref newHeight);

    }




    /// <summary>
    /// Two-stage fit. First, width by height is contain-fitted into maxWidth by maxHeight to get a
    /// box; then cwidt by cheigh is contain-fitted into that box with integer arithmetic. With
    /// width/height 400x300 and max 200x200 the box is 200x150, and cwidt/cheigh of 100x100 then
    /// becomes 150x150. Only the box inputs are validated here, so callers must pass positive cwidt
    /// and cheigh.
    /// </summary>
    internal static void FitWithinScaledBounds(int cwidt, int cheigh, int maxWidth, int maxHeight,int width, int height, ref int newWidth, ref int newHeight)
    {

        int out_height;

        int cw = 0;
        int ch = 0;
        int ctmpw = 0;
        int ctmph = 0;

        int cutmpw = 0;
        int cutmph = 0;
       

        if (maxWidth <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (maxHeight <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }


        FitInsideBounds(width, height, maxWidth, maxHeight, ref cw, ref ch);

        // ctmpw/ctmph and cutmpw/cutmph are plain copies of the fitted box, and all later
        // comparisons use these copies.
        ctmpw = cw;
        ctmph = ch;



        cutmpw = ctmpw;
        cutmph = ctmph;


        // An inner size that already equals the box is returned unchanged.
        if (cwidt == ctmpw && cheigh == ctmph)
        {
            newWidth = cwidt;
            newHeight = cheigh;
            return;
        }

        if ((double)cwidt / (double)cheigh > (double)cutmpw / (double)cutmph ||
                (double)cwidt / (double)cheigh < (double)cutmpw / (double)cutmph)
        {

            if ((double)cwidt / (double)cheigh > (double)cutmpw / (double)cutmph)
            {
                // Inner size relatively wider: the width takes the box width and the height is
                // scaled with integer division, which truncates.
                out_height = cutmpw * cheigh/ cwidt;

                newWidth = cutmpw;
                // The height is raised to at least 1 and then capped at the box height. The zero
                // test is written twice so that both the comparison and the chosen value use the
                // raised height.
                newHeight = (out_height == 0 ? 1 : out_height) > cutmph ? cutmph : (out_height == 0 ? 1 : out_height);
                
            }
            else if ((double)cwidt / (double)cheigh < (double)cutmpw / (double)cutmph)
            {
                // Inner size relatively taller: out_height holds the scaled width, which is the
                // box height times the inner aspect, truncated.
                out_height = cutmph * cwidt/ cheigh;

                // The width is raised to at least 1 and capped at the box width.
                newWidth = (out_height == 0 ? 1 : out_height) > cutmpw ? cutmpw : (out_height == 0 ? 1 : out_height);
                newHeight = cutmph;

            }
            else
            {
                throw new InvalidStateException();
            }


        }
        else
        {
            // Equal aspect: the inner size becomes the whole box, which may enlarge it.
            newWidth = cutmpw;
            newHeight = cutmph;
        }
    }


    /// <summary>
    /// Same two-stage fit as FitWithinScaledBounds, except that the box comes from
    /// FitInsideClampedBounds and so is never larger than width by height. The inner size can still
    /// be enlarged to fill that box: with width/height 80x60 and max 200x200 the box stays 80x60,
    /// and a 40x40 inner size becomes 60x60.
    /// </summary>
    internal static void FitWithinClampedBounds(int cwidt, int cheigh, int maxWidth, int maxHeight, int width, int height, ref int newWidth, ref int newHeight)
    {

        int out_height;

        int cw = 0;
        int ch = 0;
        int ctmpw = 0;
        int ctmph = 0;

        int cutmpw = 0;
        int cutmph = 0;


        if (maxWidth <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (maxHeight <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }


        // The capped box bounds the result; the steps after this are the same as in
        // FitWithinScaledBounds.
        FitInsideClampedBounds(width, height, maxWidth, maxHeight, ref cw, ref ch);

        ctmpw = cw;
        ctmph = ch;



        cutmpw = ctmpw;
        cutmph = ctmph;


        if (cwidt == ctmpw && cheigh == ctmph)
        {
            newWidth = cwidt;
            newHeight = cheigh;
            return;
        }

        if ((double)cwidt / (double)cheigh > (double)cutmpw / (double)cutmph ||
                (double)cwidt / (double)cheigh < (double)cutmpw / (double)cutmph)
        {

            if ((double)cwidt / (double)cheigh > (double)cutmpw / (double)cutmph)
            {
                // Integer division truncates. For a box 80 wide and an inner size of 30x20 the
                // height is 80 * 20 / 30 = 53.
                out_height = cutmpw * cheigh / cwidt;

                newWidth = cutmpw; ;
                newHeight = (out_height == 0 ? 1 : out_height) > cutmph ? cutmph : (out_height == 0 ? 1 : out_height);

            }
            else if ((double)cwidt / (double)cheigh < (double)cutmpw / (double)cutmph)
            {
                // Taller inner size: the box height times cwidt / cheigh. For a box of 80x60 and
                // an inner size of 20x30 the width is 60 * 20 / 30 = 40.
                out_height = cutmph * cwidt / cheigh;

                newWidth = (out_height == 0 ? 1 : out_height) > cutmpw ? cutmpw : (out_height == 0 ? 1 : out_height);
                newHeight = cutmph;

            }
            else
            {
                throw new InvalidStateException();
            }


        }
        else
        {
            newWidth = cutmpw;
            newHeight = cutmph;
        }
    }



    
    /// <summary>
    /// Same contain-fit as FitInsideBounds, but it also reports which bound was reached: ncanx when
    /// the width equals maxWidth, ncany when the height equals maxHeight. Both flags are set on an
    /// exact match or equal aspects; otherwise exactly one is set. The split methods read these
    /// flags to decide whether a fitted image fills its slot along the split axis.
    /// </summary>
    static void FitInsideBoundsWithFlags(int width, int height, int maxWidth, int maxHeight, ref int newWidth, ref int newHeight, ref bool ncanx, ref bool ncany)
    {

        int out_height;

        if (maxWidth <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (maxHeight <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }


        // Exact match: both bounds are reached.
        if (width == maxWidth && height == maxHeight)
        {
            ncanx = true;
            ncany = true;
            newWidth = width;
            newHeight = height;
            return;
        }


        if ((double)width / (double)height > (double)maxWidth / (double)maxHeight ||
            (double)width / (double)height < (double)maxWidth / (double)maxHeight)
        {


            if ((double)width / (double)height > (double)maxWidth / (double)maxHeight)
            {
                // Wider than the bound: the fit is width-limited, so ncanx is true. The height is
                // truncated and kept between 1 and maxHeight, and may leave room vertically.
                out_height = (int)((double)maxWidth * ((double)height / (double)width));

                out_height = out_height == 0 ? 1 : out_height;
                out_height = out_height > maxHeight ? maxHeight : out_height;

                newWidth = maxWidth;
                newHeight = out_height;

                ncanx = true;
                ncany = false;
            }
            else if ((double)width / (double)height < (double)maxWidth / (double)maxHeight)
            {
                // Taller than the bound: out_height holds the fitted width, which is maxHeight
                // times the source aspect, and only ncany is set.
                out_height = (int)((double)maxHeight * ((double)width / (double)height));


                out_height = out_height == 0 ? 1 : out_height;



                newWidth = out_height;

                out_height = out_height > maxWidth ? maxWidth : out_height;

                newHeight = maxHeight;

                ncanx = false;
                ncany = true;

            }
            else
            {
                throw new InvalidStateException();
            }


        }
        else
        {
            // Equal aspect: both bounds are reached.
            newWidth = maxWidth;
            newHeight = maxHeight;

            ncanx = true;
            ncany = true;
        }
    }


    /// <summary>
    /// Flag-reporting version of FitInsideClampedBounds. The bounds are capped at the image size
    /// before fitting, so the flags report reaching the capped bound. A 50x20 image in a 100x100
    /// slot is fitted to 50x20 with both flags set, even though it fills neither side of the slot.
    /// Callers in clamped mode therefore also compare the result with the slot size.
    /// </summary>
    static void FitInsideClampedBoundsWithFlags(int width, int height, int maxWidth, int maxHeight, ref int newWidth, ref int newHeight, ref bool ncanx, ref bool ncany)
    {

        int tinywidth, tinyheight;

        if (maxWidth <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (maxHeight <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }

        tinywidth = maxWidth > width ? width : maxWidth;
        tinyheight = maxHeight > height ? height : maxHeight;

        FitInsideBoundsWithFlags(width, height, tinywidth, tinyheight, ref newWidth, ref newHeight, ref ncanx, ref ncany);

    }

    /// <summary>
    /// Uses the non-enlarging fit when clamped is true and the plain contain-fit otherwise. The
    /// tile layouts and the fitted splits size everything through this.
    /// </summary>
    static void Fit(bool clamped, int width, int height, int maxWidth, int maxHeight, ref int newWidth, ref int newHeight)
    {
        if (clamped)
        {
            FitInsideClampedBounds(width, height, maxWidth, maxHeight, ref newWidth, ref newHeight);
        }
        else
        {
            FitInsideBounds(width, height, maxWidth, maxHeight, ref newWidth, ref newHeight);
        }
    }

    /// <summary>
    /// Flag-reporting counterpart of Fit, used by SplitAcross and SplitDown.
    /// </summary>
    static void FitWithFlags(bool clamped, int width, int height, int maxWidth, int maxHeight, ref int newWidth, ref int newHeight, ref bool ncanx, ref bool ncany)
    {
        if (clamped)
        {
            FitInsideClampedBoundsWithFlags(width, height, maxWidth, maxHeight, ref newWidth, ref newHeight, ref ncanx, ref ncany);
        }
        else
        {
            FitInsideBoundsWithFlags(width, height, maxWidth, maxHeight, ref newWidth, ref newHeight, ref ncanx, ref ncany);
        }
    }

    /// <summary>
    /// Both images fill their halves, so no outer padding is added and the middle space is just the
    /// gap.
    /// </summary>
    static void SetNoPadding(int gap, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        miniwidth = 0;
        miniheigt = 0;
        zhongya = gap;
    }

    /// <summary>
    /// Shares the leftover, span - used, between lead, middle and trail. Lead and trail each get a
    /// third, rounded down, and the middle gets the gap plus whatever remains, so lead + images +
    /// middle + trail always equals span. The value of used must already include the gap. With span
    /// 100 and used 70 (gap 10) the result is 10, 20, 10; with used 69 it is 10, 21, 10.
    /// </summary>
    static void SpreadPadding(int span, int used, int gap, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        miniwidth = (span - used) / 3;
        miniheigt = miniwidth;
        zhongya = gap + (span - used - (miniwidth + miniheigt));
    }



    /// <summary>
    /// Places two images side by side in a txtwidth by txtheigt span. The width minus the gap is
    /// halved; the first image (width by height) is fitted into the left half and the second
    /// (tinywidth by tinyheight) into the right, both at full height. Which bound each fit reached
    /// decides the spacing: both width-limited means no padding, both height-limited means the
    /// leftover is spread, and a mixed pair refits the width-limited image into the width the other
    /// left free. The two sizes go to youya/youyb and zuoya/zuoyb, and the lead, middle and trail
    /// spacing to miniwidth, zhongya and miniheigt.
    /// </summary>
    internal static void SplitSpanAlongFirstAxis(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {

        int txyw = 0;
        int txyh = 0;

        int yyw = 0;
        int yyh = 0;

        bool narrowable = false, tnarrowable = false;
        bool heightable = false, niarrowable = false;


        if (gap_size < 0)
        {
            throw new InvalidArgumentException();
        }



        // Each half needs at least one pixel once the gap is removed, so the span must be at least
        // gap + 2.
        if (txtwidth < 2 + gap_size)
        {
            throw new InvalidArgumentException();
        }

        if (txtheigt <= 0)
        {
            throw new InvalidArgumentException();
        }


        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }


        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }


        if (tinywidth <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (tinyheight <= 0)
        {
            throw new InvalidArgumentException();
        }



        // The left half takes the floor and the right half gets the odd pixel: a span of 101 with
        // a gap of 10 gives halves of 45 and 46.
        txyw = (txtwidth - gap_size) / 2;

        yyw = txtwidth - gap_size - txyw;

        // Both halves get the full span height.
        txyh = txtheigt;
        yyh = txtheigt;

        // narrowable and heightable report which bound the first image reached; tnarrowable and
        // niarrowable report the same for the second.
        FitInsideBoundsWithFlags(width, height, txyw, txyh, ref youya, ref youyb, ref narrowable, ref heightable);
        FitInsideBoundsWithFlags(tinywidth, tinyheight, yyw, yyh, ref zuoya, ref zuoyb, ref tnarrowable, ref niarrowable);


        // Both images reach their half widths, so the row is full and only the gap separates them.
        if (narrowable)
        {

            if (tnarrowable)
            {
                miniwidth = 0;
                miniheigt = 0;
                zhongya = gap_size;

                return;

            }

        }


        // Both images are height-limited and narrower than their halves. The unused width is
        // spread with the same thirds rule as SpreadPadding.
        if (heightable)
        {

            if (niarrowable)
            {
                miniwidth = (txtwidth - (youya + zuoya + gap_size)) / 3;
                miniheigt = miniwidth;
                zhongya = gap_size + ( txtwidth - (youya + zuoya + gap_size) - ( miniwidth + miniheigt));

                return;

            }

        }

        // The first image fills its half width, but the second is height-limited and leaves width
        // free. The first is refitted into the span minus the gap and minus the second image's
        // actual width.
        if (narrowable)
        {
            if (niarrowable)
            {

                txyw = txtwidth - gap_size - zuoya;
                FitInsideBoundsWithFlags(width, height, txyw, txyh, ref youya, ref youyb, ref narrowable, ref heightable);

                // If the refit still reaches its wider slot, the row is full. Otherwise the first
                // image became height-limited there, and the remaining width is spread.
                if (narrowable)
                {
                    miniwidth = 0;
                    miniheigt = 0;
                    zhongya = gap_size;

                    return;

                }

                miniwidth = (txtwidth - (youya + zuoya + gap_size)) / 3;
                miniheigt = miniwidth;
                zhongya = gap_size + (txtwidth - (youya + zuoya + gap_size) - ( miniwidth + miniheigt));

                return;
            }
        }

        // Mirror case: the second image is refitted into the width that the height-limited first
        // image left free.
        if (heightable)
        {
            if (tnarrowable)
            {
                yyw = txtwidth - gap_size - youya;
                FitInsideBoundsWithFlags(tinywidth, tinyheight, yyw, yyh, ref zuoya, ref zuoyb, ref tnarrowable, ref niarrowable);

                if (tnarrowable)
                {
                    miniwidth = 0;
                    miniheigt = 0;
                    zhongya = gap_size;

                    return;

                }

                miniwidth = (txtwidth - (youya + zuoya + gap_size)) / 3;
                miniheigt = miniwidth;
                zhongya = gap_size + (txtwidth - (youya + zuoya + gap_size) - ( miniwidth + miniheigt));

                return;
            }
        }


        // Each fit sets at least one flag, so one of the four pairings above always matches; this
        // throw is only a guard.
        throw new InvalidStateException();



    }


    /// <summary>
    /// Same scheme as SplitSpanAlongFirstAxis, turned on its side. txtheigt minus the gap is
    /// halved, the first image goes in the top half and the second in the bottom, both at full span
    /// width, and the spacing in miniwidth, zhongya and miniheigt runs along the height. The checks
    /// run in the same pattern, with the roles of the width and height flags swapped.
    /// </summary>
    internal static void SplitSpanAlongSecondAxis(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {

        int txyw = 0;
        int txyh = 0;

        int yyw = 0;
        int yyh = 0;

        bool narrowable = false, tnarrowable = false;
        bool heightable = false, niarrowable = false;



        if (gap_size < 0)
        {
            throw new InvalidArgumentException();
        }



        // Each half needs at least one row once the gap is removed, so the height must be at least
        // gap + 2.
        if (txtheigt < 2 + gap_size)
        {
            throw new InvalidArgumentException();
        }

        if (txtwidth <= 0)
        {
            throw new InvalidArgumentException();
        }


        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }


        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }


        if (tinywidth <= 0)
        {
            throw new InvalidArgumentException();
        }

        if (tinyheight <= 0)
        {
            throw new InvalidArgumentException();
        }

        // The top half takes the floor and the bottom half gets the odd row.
        txyh = (txtheigt - gap_size) / 2;

        yyh = txtheigt - gap_size - txyh;

        txyw = txtwidth;
        yyw = txtwidth;

        FitInsideBoundsWithFlags( width,  height,  txyw,  txyh,  ref  youya,  ref  youyb,  ref  narrowable,  ref  heightable);
        FitInsideBoundsWithFlags(tinywidth,  tinyheight,  yyw,  yyh,  ref  zuoya,  ref  zuoyb,  ref  tnarrowable,  ref  niarrowable);


        // Both images reach their half heights, so the column is full and only the gap separates
        // them.
        if (heightable)
        {

            if (niarrowable)
            {
                miniwidth = 0;
                miniheigt = 0;
                zhongya = gap_size;

                return;

            }

        }


        // Both images are width-limited and shorter than their halves. The unused height is spread
        // in thirds, using the fitted heights youyb and zuoyb.
        if (narrowable)
        {

            if (tnarrowable)
            {
                miniwidth = (txtheigt - (youyb + zuoyb + gap_size)) / 3;
                miniheigt = miniwidth;
                zhongya = gap_size + (txtheigt - (youyb + zuoyb + gap_size) - (miniwidth + miniheigt ));

                return;

            }

        }

        // The first image is width-limited while the second fills its height. The second is
        // refitted into the height the first left free.
        if (narrowable)
        {

            if (niarrowable)
            {
                yyh = txtheigt - gap_size - youyb;
                FitInsideBoundsWithFlags(tinywidth, tinyheight, yyw, yyh, ref zuoya, ref zuoyb, ref tnarrowable, ref niarrowable);
                if (niarrowable)
                {
                    miniwidth = 0;
                    miniheigt = 0;
                    zhongya = gap_size;

                    return;

                }

                miniwidth = (txtheigt - (youyb + zuoyb + gap_size)) / 3;
                miniheigt = miniwidth;
                zhongya = gap_size + (txtheigt - (youyb + zuoyb + gap_size) - (miniwidth + miniheigt ));

                return;

            }

        }

        // Mirror case: the first image is refitted into the height left by the second.
        if (heightable)
        {

            if (tnarrowable)
            {
                txyh = txtheigt - gap_size - zuoyb;
                FitInsideBoundsWithFlags(width, height, txyw, txyh, ref youya, ref youyb, ref narrowable, ref heightable);
                if (heightable)
                {
                    miniwidth = 0;
                    miniheigt = 0;
                    zhongya = gap_size;

                    return;

                }

                miniwidth = (txtheigt - (youyb + zuoyb + gap_size)) / 3;
                miniheigt = miniwidth;
                zhongya = gap_size + (txtheigt - (youyb + zuoyb + gap_size) - ( miniwidth + miniheigt));

                return;


            }

        }

        // Guard only: each fit sets a flag, so one of the four pairings always matches.
        throw new InvalidStateException();



    }


    /// <summary>
    /// Tries the side-by-side and the stacked split and keeps the better one. gap_size is the gap
    /// for the side-by-side split and vertical_gap the gap for the stacked one; horizoria comes
    /// back true when side by side wins.
    /// </summary>
    internal static void SelectBestSpanSplit(int width, int height, ref int youya, ref int youyb,
        int txtwidth, int txtheigt, int gap_size, int vertical_gap, int tinywidth, int tinyheight,
        ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt, ref bool horizoria)
    {
        SelectSplit(SplitSpanAlongFirstAxis, SplitSpanAlongSecondAxis, width, height, ref youya, ref youyb, txtwidth, txtheigt,
            gap_size, vertical_gap, tinywidth, tinyheight, ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt, ref horizoria);
    }

    /// <summary>
    /// Runs both splitters into local results and compares the areas of the first and second image.
    /// A split that is at least as good for both images wins. If neither split is better for both,
    /// the larger total area wins, and a tie goes across. The ref outputs are written only after
    /// both splitters have returned, so if either throws they are left as they were.
    /// </summary>
    static void SelectSplit(SpanSplitter across, SpanSplitter down, int width, int height, ref int youya, ref int youyb,
        int txtwidth, int txtheigt, int gap_size, int vertical_gap, int tinywidth, int tinyheight,
        ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt, ref bool horizoria)
    {
        int acrossFirstWidth = 0, acrossFirstHeight = 0, acrossSecondWidth = 0, acrossSecondHeight = 0;
        int acrossLead = 0, acrossMiddle = 0, acrossTrail = 0;
        int downFirstWidth = 0, downFirstHeight = 0, downSecondWidth = 0, downSecondHeight = 0;
        int downLead = 0, downMiddle = 0, downTrail = 0;

        across(width, height, ref acrossFirstWidth, ref acrossFirstHeight, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref acrossSecondWidth, ref acrossSecondHeight, ref acrossLead, ref acrossMiddle, ref acrossTrail);
        // Areas are plain int products of the fitted sizes.
        int acrossFirstArea = acrossFirstWidth * acrossFirstHeight;
        int acrossSecondArea = acrossSecondWidth * acrossSecondHeight;

        down(width, height, ref downFirstWidth, ref downFirstHeight, txtwidth, txtheigt, vertical_gap, tinywidth, tinyheight,
            ref downSecondWidth, ref downSecondHeight, ref downLead, ref downMiddle, ref downTrail);
        int downFirstArea = downFirstWidth * downFirstHeight;
        int downSecondArea = downSecondWidth * downSecondHeight;

        bool chooseAcross;

        // Identical areas for both images: across is chosen when the span is at least as wide as
        // it is tall, so a square span goes across.
        if (acrossFirstArea == downFirstArea && acrossSecondArea == downSecondArea)
        {
            chooseAcross = txtwidth >= txtheigt;
        }
        else if (acrossFirstArea >= downFirstArea && acrossSecondArea >= downSecondArea)
        {
            chooseAcross = true;
        }
        else if (downFirstArea >= acrossFirstArea && downSecondArea >= acrossSecondArea)
        {
            chooseAcross = false;
        }
        else
        {
            // Neither split is better for both images, so the totals decide. With across areas of
            // 5000 and 3000 and down areas of 4000 and 4500, the totals 8000 and 8500 pick down.
            chooseAcross = acrossFirstArea + acrossSecondArea >= downFirstArea + downSecondArea;
        }

        // horizoria records the winning direction, because the size and spacing outputs have the
        // same shape for both splits.
        if (chooseAcross)
        {
            youya = acrossFirstWidth;
            youyb = acrossFirstHeight;
            zuoya = acrossSecondWidth;
            zuoyb = acrossSecondHeight;
            miniwidth = acrossLead;
            zhongya = acrossMiddle;
            miniheigt = acrossTrail;
            horizoria = true;
        }
        else
        {
            youya = downFirstWidth;
            youyb = downFirstHeight;
            zuoya = downSecondWidth;
            zuoyb = downSecondHeight;
            miniwidth = downLead;
            zhongya = downMiddle;
            miniheigt = downTrail;
            horizoria = false;
        }
    }


    /// <summary>
    /// Generalised side-by-side split behind SplitSpanPrimary, SplitSpanEvenPadding and
    /// SplitSpanEvenPaddingAlt. minGap is the smallest gap accepted; evenGap removes one pixel from
    /// the gap when needed so both halves are equal; clamped switches to fits that never enlarge.
    /// The flag logic follows SplitSpanAlongFirstAxis, except that in clamped mode a width-limited
    /// image counts as filling its half only when its width actually equals the half.
    /// </summary>
    static void SplitAcross(int minGap, bool evenGap, bool clamped, int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        bool narrowable = false, tnarrowable = false;
        bool heightable = false, niarrowable = false;

        if (gap_size < minGap)
        {
            throw new InvalidArgumentException();
        }
        if (txtwidth < 2 + gap_size)
        {
            throw new InvalidArgumentException();
        }
        if (txtheigt <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (tinywidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (tinyheight <= 0)
        {
            throw new InvalidArgumentException();
        }

        // When the width left after the gap is odd, the gap shrinks by one so the halves match. A
        // span of 101 with a gap of 10 leaves 91, so the gap becomes 9 and the halves are 46 and
        // 46. Every caller that passes evenGap also passes minGap 1, so the shrunken gap is never
        // negative.
        int gap = evenGap && ((txtwidth - gap_size) & 1) != 0 ? gap_size - 1 : gap_size;

        // Same halving as the first-axis split, done with a shift. Without evenGap the right half
        // gets any odd pixel.
        int txyw = (txtwidth - gap) >> 1;
        int yyw = txtwidth - gap - txyw;
        int txyh = txtheigt;
        int yyh = txtheigt;

        FitWithFlags(clamped, width, height, txyw, txyh, ref youya, ref youyb, ref narrowable, ref heightable);
        FitWithFlags(clamped, tinywidth, tinyheight, yyw, yyh, ref zuoya, ref zuoyb, ref tnarrowable, ref niarrowable);

        // Both images reached their width bounds. In clamped mode a small image reaches its own
        // width instead, so the sizes are compared with the halves before the row is treated as
        // full.
        if (narrowable && tnarrowable)
        {
            if (!clamped || (txyw == youya && yyw == zuoya))
            {
                SetNoPadding(gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            else
            {
                SpreadPadding(txtwidth, youya + zuoya + gap, gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            return;
        }

        // Both images are height-limited: spread the unused width.
        if (heightable && niarrowable)
        {
            SpreadPadding(txtwidth, youya + zuoya + gap, gap, ref miniwidth, ref zhongya, ref miniheigt);
            return;
        }

        // First image width-limited, second height-limited: refit the first into the width the
        // second left free, then test for a full row as above.
        if (narrowable && niarrowable)
        {
            txyw = txtwidth - gap - zuoya;
            FitWithFlags(clamped, width, height, txyw, txyh, ref youya, ref youyb, ref narrowable, ref heightable);

            // yyw still holds the original right half here, so in clamped mode the second image
            // must also fill that half for the row to count as full.
            if (narrowable && (!clamped || (txyw == youya && yyw == zuoya)))
            {
                SetNoPadding(gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            else
            {
                SpreadPadding(txtwidth, youya + zuoya + gap, gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            return;
        }

        // Mirror case: refit the second image into the width the first left free.
        if (heightable && tnarrowable)
        {
            yyw = txtwidth - gap - youya;
            FitWithFlags(clamped, tinywidth, tinyheight, yyw, yyh, ref zuoya, ref zuoyb, ref tnarrowable, ref niarrowable);

            if (tnarrowable && (!clamped || (txyw == youya && yyw == zuoya)))
            {
                SetNoPadding(gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            else
            {
                SpreadPadding(txtwidth, youya + zuoya + gap, gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            return;
        }

        // Guard only: each fit sets at least one flag, so one of the pairings always matched.
        throw new InvalidStateException();
    }


    /// <summary>
    /// Stacked counterpart of SplitAcross, splitting txtheigt into top and bottom halves. The
    /// checks run in the same order as in SplitSpanAlongSecondAxis. In clamped mode a
    /// height-limited image counts as filling its half only when its height equals the half.
    /// </summary>
    static void SplitDown(int minGap, bool evenGap, bool clamped, int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        bool narrowable = false, tnarrowable = false;
        bool heightable = false, niarrowable = false;

        if (gap_size < minGap)
        {
            throw new InvalidArgumentException();
        }
        if (txtheigt < 2 + gap_size)
        {
            throw new InvalidArgumentException();
        }
        if (txtwidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (tinywidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (tinyheight <= 0)
        {
            throw new InvalidArgumentException();
        }

        // Shrinks the gap by one when the height left after it is odd, giving equal halves. A
        // height of 80 with a gap of 5 leaves 75, so the gap becomes 4 and the halves are 38 and
        // 38.
        int gap = evenGap && ((txtheigt - gap_size) & 1) != 0 ? gap_size - 1 : gap_size;

        int txyh = (txtheigt - gap) >> 1;
        int yyh = txtheigt - gap - txyh;
        int txyw = txtwidth;
        int yyw = txtwidth;

        FitWithFlags(clamped, width, height, txyw, txyh, ref youya, ref youyb, ref narrowable, ref heightable);
        FitWithFlags(clamped, tinywidth, tinyheight, yyw, yyh, ref zuoya, ref zuoyb, ref tnarrowable, ref niarrowable);

        // Both images reached their half heights. In clamped mode their heights are also compared
        // with the halves.
        if (heightable && niarrowable)
        {
            if (!clamped || (txyh == youyb && yyh == zuoyb))
            {
                SetNoPadding(gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            else
            {
                SpreadPadding(txtheigt, youyb + zuoyb + gap, gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            return;
        }

        // Both images are width-limited: spread the unused height.
        if (narrowable && tnarrowable)
        {
            SpreadPadding(txtheigt, youyb + zuoyb + gap, gap, ref miniwidth, ref zhongya, ref miniheigt);
            return;
        }

        // First image width-limited, second filling its height: refit the second into the height
        // the first left free.
        if (narrowable && niarrowable)
        {
            yyh = txtheigt - gap - youyb;
            FitWithFlags(clamped, tinywidth, tinyheight, yyw, yyh, ref zuoya, ref zuoyb, ref tnarrowable, ref niarrowable);

            if (niarrowable && (!clamped || (txyh == youyb && yyh == zuoyb)))
            {
                SetNoPadding(gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            else
            {
                SpreadPadding(txtheigt, youyb + zuoyb + gap, gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            return;
        }

        // Mirror case: refit the first image into the height the second left free.
        if (heightable && tnarrowable)
        {
            txyh = txtheigt - gap - zuoyb;
            FitWithFlags(clamped, width, height, txyw, txyh, ref youya, ref youyb, ref narrowable, ref heightable);

            if (heightable && (!clamped || (txyh == youyb && yyh == zuoyb)))
            {
                SetNoPadding(gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            else
            {
                SpreadPadding(txtheigt, youyb + zuoyb + gap, gap, ref miniwidth, ref zhongya, ref miniheigt);
            }
            return;
        }

        throw new InvalidStateException();
    }


    /// <summary>
    /// Side-by-side split with no flag logic. The gap is always adjusted so the halves are equal,
    /// each image is fitted into its half, and the leftover width is always spread by
    /// SpreadPadding, even when it is zero. With a span of 100 and a gap of 4 the halves are 48 and
    /// 48; two images that fill them leave 0, giving lead 0, middle 4 and trail 0.
    /// </summary>
    static void SplitAcrossFitted(bool clamped, int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        if (gap_size < 1)
        {
            throw new InvalidArgumentException();
        }
        if (txtwidth < 2 + gap_size)
        {
            throw new InvalidArgumentException();
        }
        if (txtheigt <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (tinywidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (tinyheight <= 0)
        {
            throw new InvalidArgumentException();
        }

        // Removes one pixel from the gap when the remaining width is odd. Because gap_size must be
        // at least 1, the result is never negative.
        int gap = ((txtwidth - gap_size) & 1) == 0 ? gap_size : gap_size - 1;
        int txyw = (txtwidth - gap) >> 1;
        int yyw = txtwidth - gap - txyw;

        // Both images get the full span height. These fits report no flags, so the spacing is
        // spread whatever the outcome.
        Fit(clamped, width, height, txyw, txtheigt, ref youya, ref youyb);
        Fit(clamped, tinywidth, tinyheight, yyw, txtheigt, ref zuoya, ref zuoyb);

        // used counts both fitted widths plus the gap.
        SpreadPadding(txtwidth, youya + zuoya + gap, gap, ref miniwidth, ref zhongya, ref miniheigt);
    }


    /// <summary>
    /// Stacked version of SplitAcrossFitted: the height is halved around the gap and the leftover
    /// height is spread.
    /// </summary>
    static void SplitDownFitted(bool clamped, int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        if (gap_size < 1)
        {
            throw new InvalidArgumentException();
        }
        if (txtheigt < 2 + gap_size)
        {
            throw new InvalidArgumentException();
        }
        if (txtwidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (tinywidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (tinyheight <= 0)
        {
            throw new InvalidArgumentException();
        }

        int gap = ((txtheigt - gap_size) & 1) == 0 ? gap_size : gap_size - 1;
        int txyh = (txtheigt - gap) >> 1;
        int yyh = txtheigt - gap - txyh;

        // Both images get the full span width, and only the halves of the height differ.
        Fit(clamped, width, height, txtwidth, txyh, ref youya, ref youyb);
        Fit(clamped, tinywidth, tinyheight, txtwidth, yyh, ref zuoya, ref zuoyb);

        SpreadPadding(txtheigt, youyb + zuoyb + gap, gap, ref miniwidth, ref zhongya, ref miniheigt);
    }


    /// <summary>
    /// Side-by-side split that accepts a zero gap, keeps the gap as given and never enlarges either
    /// image.
    /// </summary>
    internal static void SplitSpanPrimary(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        SplitAcross(0, false, true, width, height, ref youya, ref youyb, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt);
    }

    /// <summary>
    /// Stacked counterpart of SplitSpanPrimary.
    /// </summary>
    internal static void SplitSpanSecondary(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        SplitDown(0, false, true, width, height, ref youya, ref youyb, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt);
    }

    /// <summary>
    /// Chooses between SplitSpanPrimary and SplitSpanSecondary using the area rules of SelectSplit.
    /// </summary>
    internal static void SelectBestSpanSplitFromCandidates(int width, int height, ref int youya, ref int youyb,
        int txtwidth, int txtheigt, int gap_size, int vertical_gap, int tinywidth, int tinyheight,
        ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt, ref bool horizoria)
    {
        SelectSplit(SplitSpanPrimary, SplitSpanSecondary, width, height, ref youya, ref youyb, txtwidth, txtheigt,
            gap_size, vertical_gap, tinywidth, tinyheight, ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt, ref horizoria);
    }


    /// <summary>
    /// Maps a crop rectangle from source pixels onto a target of another size, scaling each value
    /// by target / source and truncating. For a 400x300 source, a 200x150 target and a crop at
    /// 100,60 of size 200x90, the result is 50,30 with size 100x45. left and top must lie from 1 up
    /// to the source size, and the crop must end inside the source.
    /// </summary>
    internal static void ComputeCropOffsets(int sourceWidth, int sourceHeight, int targetWidth, int targetHeight, int left, int top,
        int cropWidth, int cropHeight, ref int scaledLeft, ref int scaledTop, ref int scaledWidth, ref int scaledHeight)
    {
        if (sourceWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (sourceHeight <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (targetWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (targetHeight <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (left <= 0 || left > sourceWidth)
        {
            throw new InvalidArgumentException();
        }
        if (top <= 0 || top > sourceHeight)
        {
            throw new InvalidArgumentException();
        }
        if (cropWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (cropHeight <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (left + cropWidth > sourceWidth)
        {
            throw new InvalidArgumentException();
        }
        if (top + cropHeight > sourceHeight)
        {
            throw new InvalidArgumentException();
        }

        // The scaled offset is raised to at least 1 and capped at the target size.
        scaledLeft = (int)((double)(targetWidth * left) / (double)sourceWidth);
        scaledLeft = scaledLeft == 0 ? 1 : scaledLeft;
        scaledLeft = scaledLeft > targetWidth ? targetWidth : scaledLeft;

        scaledTop = (int)((double)(targetHeight * top) / (double)sourceHeight);
        scaledTop = scaledTop == 0 ? 1 : scaledTop;
        scaledTop = scaledTop > targetHeight ? targetHeight : scaledTop;

        // The scaled width is not raised to 1, so a crop narrower than source/target pixels maps
        // to 0; with a 400-wide source, a 200-wide target and a crop 1 pixel wide, the width
        // becomes 0. It is only cut so that the rectangle ends inside the target.
        scaledWidth = (int)((double)(targetWidth * cropWidth) / (double)sourceWidth);
        scaledWidth = scaledWidth + scaledLeft > targetWidth ? targetWidth - scaledLeft : scaledWidth;

        // Same scaling and cut for the height.
        scaledHeight = (int)((double)(targetHeight * cropHeight) / (double)sourceHeight);
        scaledHeight = scaledHeight + scaledTop > targetHeight ? targetHeight - scaledTop : scaledHeight;
    }


    /// <summary>
    /// Side-by-side split with an even gap of at least 1 and plain fits that may enlarge.
    /// </summary>
    internal static void SplitSpanEvenPadding(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        SplitAcross(1, true, false, width, height, ref youya, ref youyb, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt);
    }

    /// <summary>
    /// Stacked form of SplitSpanEvenPadding.
    /// </summary>
    internal static void SplitSpanEvenPaddingSwapped(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        SplitDown(1, true, false, width, height, ref youya, ref youyb, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt);
    }

    /// <summary>
    /// Side-by-side split with an even gap and fits that never enlarge.
    /// </summary>
    internal static void SplitSpanEvenPaddingAlt(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        SplitAcross(1, true, true, width, height, ref youya, ref youyb, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt);
    }

    /// <summary>
    /// Stacked form of SplitSpanEvenPaddingAlt.
    /// </summary>
    internal static void SplitSpanEvenPaddingAltSwapped(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        SplitDown(1, true, true, width, height, ref youya, ref youyb, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt);
    }

    /// <summary>
    /// Chooses between the non-enlarging even-gap splits using SelectSplit's area rules.
    /// </summary>
    internal static void SelectBestEvenSplitFlagged(int width, int height, ref int youya, ref int youyb,
        int txtwidth, int txtheigt, int gap_size, int vertical_gap, int tinywidth, int tinyheight,
        ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt, ref bool horizoria)
    {
        SelectSplit(SplitSpanEvenPaddingAlt, SplitSpanEvenPaddingAltSwapped, width, height, ref youya, ref youyb, txtwidth, txtheigt,
            gap_size, vertical_gap, tinywidth, tinyheight, ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt, ref horizoria);
    }

    /// <summary>
    /// Chooses between the enlarging even-gap splits using the same rules.
    /// </summary>
    internal static void SelectBestEvenSplit(int width, int height, ref int youya, ref int youyb,
        int txtwidth, int txtheigt, int gap_size, int vertical_gap, int tinywidth, int tinyheight,
        ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt, ref bool horizoria)
    {
        SelectSplit(SplitSpanEvenPadding, SplitSpanEvenPaddingSwapped, width, height, ref youya, ref youyb, txtwidth, txtheigt,
            gap_size, vertical_gap, tinywidth, tinyheight, ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt, ref horizoria);
    }

    /// <summary>
    /// Side-by-side split that always spreads the leftover width, with fits that may enlarge.
    /// </summary>
    internal static void SplitSpanEvenWithFit(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        SplitAcrossFitted(false, width, height, ref youya, ref youyb, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt);
    }

    /// <summary>
    /// Stacked form of SplitSpanEvenWithFit.
    /// </summary>
    internal static void SplitSpanEvenWithFitSwapped(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        SplitDownFitted(false, width, height, ref youya, ref youyb, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt);
    }

    /// <summary>
    /// Side-by-side split that always spreads the leftover width, with fits that never enlarge.
    /// </summary>
    internal static void SplitSpanEvenWithClamp(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        SplitAcrossFitted(true, width, height, ref youya, ref youyb, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt);
    }

    /// <summary>
    /// Stacked form of SplitSpanEvenWithClamp.
    /// </summary>
    internal static void SplitSpanEvenWithClampSwapped(int width, int height, ref int youya, ref int youyb, int txtwidth, int txtheigt,
        int gap_size, int tinywidth, int tinyheight, ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt)
    {
        SplitDownFitted(true, width, height, ref youya, ref youyb, txtwidth, txtheigt, gap_size, tinywidth, tinyheight,
            ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt);
    }

    /// <summary>
    /// Chooses between the always-spreading non-enlarging splits.
    /// </summary>
    internal static void SelectBestEvenSplitClamped(int width, int height, ref int youya, ref int youyb,
        int txtwidth, int txtheigt, int gap_size, int vertical_gap, int tinywidth, int tinyheight,
        ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt, ref bool horizoria)
    {
        SelectSplit(SplitSpanEvenWithClamp, SplitSpanEvenWithClampSwapped, width, height, ref youya, ref youyb, txtwidth, txtheigt,
            gap_size, vertical_gap, tinywidth, tinyheight, ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt, ref horizoria);
    }

    /// <summary>
    /// Chooses between the always-spreading enlarging splits.
    /// </summary>
    internal static void SelectBestEvenSplitFit(int width, int height, ref int youya, ref int youyb,
        int txtwidth, int txtheigt, int gap_size, int vertical_gap, int tinywidth, int tinyheight,
        ref int zuoya, ref int zuoyb, ref int miniwidth, ref int zhongya, ref int miniheigt, ref bool horizoria)
    {
        SelectSplit(SplitSpanEvenWithFit, SplitSpanEvenWithFitSwapped, width, height, ref youya, ref youyb, txtwidth, txtheigt,
            gap_size, vertical_gap, tinywidth, tinyheight, ref zuoya, ref zuoyb, ref miniwidth, ref zhongya, ref miniheigt, ref horizoria);
    }


    /// <summary>
    /// Recomputes the scroll offset when the zoom changes, so the image point under the middle of
    /// the view stays there. PixelBuffer.TryComputeIntRefPairDirect supplies an extent for each
    /// zoom. The old centre is scaled by new extent / old extent, and the new offset is kept inside
    /// the new extent. With a view 200 wide, an old offset of 100, an old extent of 1000 and a new
    /// extent of 2000, the centre moves from 200 to 400 and the new offset is 300.
    /// </summary>
    internal static void ComputeCenteredOffsets(int imageWidth, int imageHeight, int viewWidth, int viewHeight, int oldZoom, int newZoom,
        int oldLeft, int oldTop, ref int newLeft, ref int newTop)
    {
        int oldScaledWidth = 0;
        int oldScaledHeight = 0;
        int newScaledWidth = 0;
        int newScaledHeight = 0;

        if (imageWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (imageHeight <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (viewWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (viewHeight <= 0)
        {
            throw new InvalidArgumentException();
        }
        // Zoom values are percentages of at least 100.
        if (oldZoom < 100)
        {
            throw new InvalidArgumentException();
        }
        if (newZoom < 100)
        {
            throw new InvalidArgumentException();
        }
        if (oldLeft < 0)
        {
            throw new InvalidArgumentException();
        }
        if (oldTop < 0)
        {
            throw new InvalidArgumentException();
        }

        // A false return raises InvalidStateException. The filled pair then serves as the extent
        // the view scrolls over.
        if (!PixelBuffer.TryComputeIntRefPairDirect(imageWidth, imageHeight, viewWidth, viewHeight, oldZoom, ref oldScaledWidth, ref oldScaledHeight))
        {
            throw new InvalidStateException();
        }
        // The old view must lie inside the old extent.
        if (oldLeft + viewWidth > oldScaledWidth)
        {
            throw new InvalidArgumentException();
        }
        if (oldTop + viewHeight > oldScaledHeight)
        {
            throw new InvalidArgumentException();
        }

        // An unchanged zoom keeps the offset and avoids the rounding of a rescale.
        if (oldZoom == newZoom)
        {
            newLeft = oldLeft;
            newTop = oldTop;
            return;
        }

        // The centre is half the view, rounded down, past the offset.
        int centerX = (viewWidth >> 1) + oldLeft;
        int centerY = (viewHeight >> 1) + oldTop;

        if (!PixelBuffer.TryComputeIntRefPairDirect(imageWidth, imageHeight, viewWidth, viewHeight, newZoom, ref newScaledWidth, ref newScaledHeight))
        {
            throw new InvalidStateException();
        }

        // Scales the centre by the ratio of the extents, truncating.
        int newCenterX = (int)((double)(newScaledWidth * centerX) / (double)oldScaledWidth);
        // Left edge of the centred view, kept at 0 or more.
        newLeft = newCenterX - (viewWidth >> 1) < 0 ? 0 : newCenterX - (viewWidth >> 1);
        // If the view's right edge would pass the extent, the view is pulled back to end exactly
        // at the extent. This test runs second, so it wins when both limits apply.
        newLeft = newCenterX + (viewWidth - (viewWidth >> 1)) > newScaledWidth ? newScaledWidth - viewWidth : newLeft;

        // Same steps for the vertical offset.
        int newCenterY = (int)((double)(newScaledHeight * centerY) / (double)oldScaledHeight);
        newTop = newCenterY - (viewHeight >> 1) < 0 ? 0 : newCenterY - (viewHeight >> 1);
        newTop = newCenterY + (viewHeight - (viewHeight >> 1)) > newScaledHeight ? newScaledHeight - viewHeight : newTop;
    }


    /// <summary>
    /// Same centring as ComputeCenteredOffsets, but here the zoom is fixed and the view size
    /// changes from the old size to the new one. The old centre uses the old view size, and the new
    /// offset uses the new one.
    /// </summary>
    internal static void ComputeCenteredOffsetsAlt(int imageWidth, int imageHeight, int oldViewWidth, int oldViewHeight, int newViewWidth, int newViewHeight,
        int zoom, int oldLeft, int oldTop, ref int newLeft, ref int newTop)
    {
        int oldScaledWidth = 0;
        int oldScaledHeight = 0;
        int newScaledWidth = 0;
        int newScaledHeight = 0;

        if (imageWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (imageHeight <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (oldViewWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (oldViewHeight <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (zoom < 100)
        {
            throw new InvalidArgumentException();
        }
        if (oldLeft < 0)
        {
            throw new InvalidArgumentException();
        }
        if (oldTop < 0)
        {
            throw new InvalidArgumentException();
        }

        if (!PixelBuffer.TryComputeIntRefPairDirect(imageWidth, imageHeight, oldViewWidth, oldViewHeight, zoom, ref oldScaledWidth, ref oldScaledHeight))
        {
            throw new InvalidStateException();
        }
        if (oldLeft + oldViewWidth > oldScaledWidth)
        {
            throw new InvalidArgumentException();
        }
        if (oldTop + oldViewHeight > oldScaledHeight)
        {
            throw new InvalidArgumentException();
        }

        // An unchanged view size keeps the offset.
        if (oldViewWidth == newViewWidth && oldViewHeight == newViewHeight)
        {
            newLeft = oldLeft;
            newTop = oldTop;
            return;
        }

        int centerX = (oldViewWidth >> 1) + oldLeft;
        int centerY = (oldViewHeight >> 1) + oldTop;

        // The extent is computed again for the new view size, because the view size is one of that
        // call's inputs.
        if (!PixelBuffer.TryComputeIntRefPairDirect(imageWidth, imageHeight, newViewWidth, newViewHeight, zoom, ref newScaledWidth, ref newScaledHeight))
        {
            throw new InvalidStateException();
        }

        // The centre is scaled by new extent / old extent, and half the new view width then sets
        // the left edge.
        int newCenterX = (int)((double)(newScaledWidth * centerX) / (double)oldScaledWidth);
        newLeft = newCenterX - (newViewWidth >> 1) < 0 ? 0 : newCenterX - (newViewWidth >> 1);
        newLeft = newCenterX + (newViewWidth - (newViewWidth >> 1)) > newScaledWidth ? newScaledWidth - newViewWidth : newLeft;

        int newCenterY = (int)((double)(newScaledHeight * centerY) / (double)oldScaledHeight);
        newTop = newCenterY - (newViewHeight >> 1) < 0 ? 0 : newCenterY - (newViewHeight >> 1);
        newTop = newCenterY + (newViewHeight - (newViewHeight >> 1)) > newScaledHeight ? newScaledHeight - newViewHeight : newTop;
    }


    /// <summary>
    /// Shared argument check for the aspect queries: all four sizes must be positive.
    /// </summary>
    static void CheckFitArguments(int width, int height, int maxWidth, int maxHeight)
    {
        if (maxWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (maxHeight <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (width <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (height <= 0)
        {
            throw new InvalidArgumentException();
        }
    }

    /// <summary>
    /// result is true only when the aspect ratios differ. A size that differs from the bound but
    /// has the same aspect, such as 100x50 against 200x100, reports false, as does an exact match.
    /// </summary>
    internal static void IsScalingRequired(int width, int height, int maxWidth, int maxHeight, ref bool result)
    {
        CheckFitArguments(width, height, maxWidth, maxHeight);

        if (width == maxWidth && height == maxHeight)
        {
            result = false;
            return;
        }

        if ((double)width / (double)height > (double)maxWidth / (double)maxHeight ||
            (double)width / (double)height < (double)maxWidth / (double)maxHeight)
        {
            if ((double)width / (double)height > (double)maxWidth / (double)maxHeight)
            {
                result = true;
                return;
            }
            if ((double)width / (double)height < (double)maxWidth / (double)maxHeight)
            {
                result = true;
                return;
            }
            // Guard: the enclosing test guarantees that one of the two branches has returned.
            throw new InvalidStateException();
        }

        result = false;
    }

    /// <summary>
    /// result is true only when width / height is strictly greater than maxWidth / maxHeight. Equal
    /// aspects and exact matches report false.
    /// </summary>
    internal static void IsAspectWiderThanTarget(int width, int height, int maxWidth, int maxHeight, ref bool result)
    {
        CheckFitArguments(width, height, maxWidth, maxHeight);

        if (width == maxWidth && height == maxHeight)
        {
            result = false;
            return;
        }

        if ((double)width / (double)height > (double)maxWidth / (double)maxHeight ||
            (double)width / (double)height < (double)maxWidth / (double)maxHeight)
        {
            if ((double)width / (double)height > (double)maxWidth / (double)maxHeight)
            {
                result = true;
                return;
            }
            if ((double)width / (double)height < (double)maxWidth / (double)maxHeight)
            {
                result = false;
                return;
            }
            throw new InvalidStateException();
        }

        result = false;
    }

    /// <summary>
    /// result is true only when width / height is strictly less than maxWidth / maxHeight.
    /// </summary>
    internal static void IsAspectTallerThanTarget(int width, int height, int maxWidth, int maxHeight, ref bool result)
    {
        CheckFitArguments(width, height, maxWidth, maxHeight);

        if (width == maxWidth && height == maxHeight)
        {
            result = false;
            return;
        }

        if ((double)width / (double)height > (double)maxWidth / (double)maxHeight ||
            (double)width / (double)height < (double)maxWidth / (double)maxHeight)
        {
            if ((double)width / (double)height > (double)maxWidth / (double)maxHeight)
            {
                result = false;
                return;
            }
            if ((double)width / (double)height < (double)maxWidth / (double)maxHeight)
            {
                result = true;
                return;
            }
            throw new InvalidStateException();
        }

        result = false;
    }


    /// <summary>
    /// Cubic convolution weight with a = -0.5 (Catmull-Rom) for a neighbour at a distance t between
    /// 1 and 2: 2 - 4t + 2.5t^2 - 0.5t^3. At t = 1.5 it gives -0.0625.
    /// </summary>
    static float OuterWeight(float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        return 2f - t - t - t - t + t2 + t2 + 0.5f * (t2 - t3);
    }

    /// <summary>
    /// Weight for a neighbour at a distance t below 1: 1 - 2.5t^2 + 1.5t^3. At t = 0.5 it gives
    /// 0.5625, so a half-pixel offset gets the weights -0.0625, 0.5625, 0.5625 and -0.0625, which
    /// sum to 1.
    /// </summary>
    static float InnerWeight(float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        return 1f + 0.5f * (-t2 + t3) - t2 - t2 + t3;
    }

    /// <summary>
    /// Extracts one 8-bit channel at the given bit shift from each of four packed pixels and
    /// returns their weighted sum. The sum can fall outside 0..255 because the outer weights can be
    /// negative.
    /// </summary>
    static float Blend(uint p0, uint p1, uint p2, uint p3, int shift, float w0, float w1, float w2, float w3)
    {
        return ((p0 >> shift) & 0xFFu) * w0 + ((p1 >> shift) & 0xFFu) * w1 + ((p2 >> shift) & 0xFFu) * w2 + ((p3 >> shift) & 0xFFu) * w3;
    }

    /// <summary>
    /// Four-tap horizontal blend of one channel along a row, reading the four given column indices.
    /// </summary>
    static unsafe float BlendRow(uint* line, int x0, int x1, int x2, int x3, int shift, float w0, float w1, float w2, float w3)
    {
        return Blend(line[x0], line[x1], line[x2], line[x3], shift, w0, w1, w2, w3);
    }

    /// <summary>
    /// Clamps a blended channel into 0..255 and drops the fraction: 260.3 gives 255, -4 gives 0 and
    /// 127.9 gives 127.
    /// </summary>
    static uint ToChannel(float value)
    {
        if (value >= 255f)
        {
            return 255u;
        }
        if (value <= 0f)
        {
            return 0u;
        }
        return (byte)value;
    }

    /// <summary>
    /// Packs red, green and blue into one pixel with a full alpha byte in the top eight bits.
    /// </summary>
    static uint Opaque(float red, float green, float blue)
    {
        return 0xFF000000u | (ToChannel(red) << 16) | (ToChannel(green) << 8) | ToChannel(blue);
    }

    /// <summary>
    /// Resizes a packed 32-bit pixel image with bicubic interpolation. Both buffers are rows of
    /// exactly width pixels with no row padding, and destination must hold targetWidth *
    /// targetHeight pixels. Each target pixel maps to source position t * source / target, so pixel
    /// 0 lines up with pixel 0, and neighbours past an edge repeat the edge row or column. Red,
    /// green and blue are interpolated, and the output alpha byte is 0xFF on every path except the
    /// equal-size copy.
    /// </summary>
    internal static unsafe void ResampleBicubicOpaque(uint* source, uint* destination, int sourceWidth, int sourceHeight, int targetWidth, int targetHeight)
    {
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (sourceHeight < 1)
        {
            throw new InvalidArgumentException();
        }
        if (sourceWidth < 1)
        {
            throw new InvalidArgumentException();
        }
        if (destination == null)
        {
            throw new InvalidArgumentException();
        }
        if (targetHeight < 1)
        {
            throw new InvalidArgumentException();
        }
        if (targetWidth < 1)
        {
            throw new InvalidArgumentException();
        }

        // Same size: a straight copy, alpha byte included.
        if (sourceWidth == targetWidth && sourceHeight == targetHeight)
        {
            int count = sourceWidth * sourceHeight;
            uint* from = source;
            uint* to = destination;
            for (int index = 0; index < count; index++)
            {
                *to = *from;
                to++;
                from++;
            }
            return;
        }

        // Source pixels per target pixel, above 1 when shrinking. Each target pixel still reads
        // only four taps per axis around its sampled position.
        float stepX = (float)sourceWidth / (float)targetWidth;
        float stepY = (float)sourceHeight / (float)targetHeight;
        int lastRow = sourceHeight - 1;
        int nextToLastRow = sourceHeight - 2;
        uint* target = destination;
        // -1 forces the row pointers to be set on the first target row.
        int currentRow = -1;

        uint* above = null;
        uint* row = null;
        uint* below = null;
        uint* below2 = null;

        // The vertical weights carry over between target rows and are recomputed only when fy is
        // non-zero; when fy is zero the branches below do not read them.
        float wy0 = 0f, wy1 = 0f, wy2 = 0f, wy3 = 0f;

        for (int ty = 0; ty < targetHeight; ty++)
        {
            // Source row position: the integer part picks the row and the fraction drives the
            // vertical weights. With a source height of 3 and a target height of 6, ty = 3 gives
            // 1.5, that is row 1 with fy 0.5.
            float sy = ty * stepY;
            int sourceY = (int)sy;
            float fy = sy - sourceY;

            if (fy != 0f)
            {
                // The sample's distances to rows sourceY-1, sourceY, sourceY+1 and sourceY+2 are
                // 1+fy, fy, 1-fy and 2-fy.
                wy0 = OuterWeight(1f + fy);
                wy1 = InnerWeight(fy);
                wy2 = InnerWeight(1f - fy);
                wy3 = OuterWeight(2f - fy);
            }

            // The row pointers change only when the sample moves to a new source row; consecutive
            // target rows that share a source row reuse them.
            if (currentRow != sourceY)
            {
                currentRow = sourceY;
                // First row: the row above is the row itself, and the rows below depend on the
                // remaining height, so a one-row image uses the same row four times.
                if (sourceY == 0)
                {
                    row = source;
                    above = row;
                    // In a two-row image, row 0 is also the next-to-last row, so the second
                    // neighbour below repeats row 1.
                    if (sourceY == nextToLastRow)
                    {
                        below = row + sourceWidth;
                        below2 = below;
                    }
                    else if (sourceY == lastRow)
                    {
                        below = row;
                        below2 = below;
                    }
                    else
                    {
                        below = row + sourceWidth;
                        below2 = below + sourceWidth;
                    }
                }
                else if (sourceY == nextToLastRow)
                {
                    // Next-to-last row: the second row below would be past the end, so it repeats
                    // the last row.
                    row = source + sourceY * sourceWidth;
                    above = row - sourceWidth;
                    below = row + sourceWidth;
                    below2 = below;
                }
                else if (sourceY == lastRow)
                {
                    // Last row: both rows below repeat it.
                    row = source + sourceY * sourceWidth;
                    above = row - sourceWidth;
                    below = row;
                    below2 = below;
                }
                else
                {
                    // Interior row: four consecutive rows.
                    row = source + sourceY * sourceWidth;
                    above = row - sourceWidth;
                    below = row + sourceWidth;
                    below2 = below + sourceWidth;
                }
            }

            for (int tx = 0; tx < targetWidth; tx++)
            {
                // Column position, computed the same way. With a source width of 4 and a target
                // width of 8, tx = 3 gives 1.5, that is column 1 with fx 0.5, reading columns 0,
                // 1, 2 and 3.
                float sx = tx * stepX;
                int sourceX = (int)sx;
                float fx = sx - sourceX;

                int x0, x2, x3;
                // Column indices x0, sourceX, x2 and x3 with edge repetition, in the same pattern
                // as the rows: column 0 stands in for the column to its left, and the last two
                // columns repeat the last column on the right.
                if (sourceX == 0)
                {
                    x0 = 0;
                    if (sourceX == sourceWidth - 2)
                    {
                        x2 = 1;
                        x3 = 1;
                    }
                    else if (sourceX == sourceWidth - 1)
                    {
                        x2 = 0;
                        x3 = 0;
                    }
                    else
                    {
                        x2 = 1;
                        x3 = 2;
                    }
                }
                else if (sourceX == sourceWidth - 2)
                {
                    x0 = sourceX - 1;
                    x2 = sourceX + 1;
                    x3 = x2;
                }
                else if (sourceX == sourceWidth - 1)
                {
                    x0 = sourceX - 1;
                    x2 = sourceX;
                    x3 = x2;
                }
                else
                {
                    x0 = sourceX - 1;
                    x2 = sourceX + 1;
                    x3 = x2 + 1;
                }

                // A whole-pixel horizontal position skips the horizontal taps.
                if (fx == 0f)
                {
                    // The sample lands exactly on a source pixel, which is copied with its alpha
                    // byte set to full.
                    if (fy == 0f)
                    {
                        *target = row[sourceX] | 0xFF000000u;
                    }
                    else
                    {
                        // Vertical-only blend over the four rows in this column.
                        uint p0 = above[sourceX];
                        uint p1 = row[sourceX];
                        uint p2 = below[sourceX];
                        uint p3 = below2[sourceX];
                        *target = Opaque(
                            Blend(p0, p1, p2, p3, 16, wy0, wy1, wy2, wy3),
                            Blend(p0, p1, p2, p3, 8, wy0, wy1, wy2, wy3),
                            Blend(p0, p1, p2, p3, 0, wy0, wy1, wy2, wy3));
                    }
                }
                else
                {
                    // Horizontal weights are recomputed for every target pixel.
                    float wx0 = OuterWeight(1f + fx);
                    float wx1 = InnerWeight(fx);
                    float wx2 = InnerWeight(1f - fx);
                    float wx3 = OuterWeight(2f - fx);

                    // The sample lies exactly on a source row: horizontal blend of that row only.
                    if (fy == 0f)
                    {
                        *target = Opaque(
                            BlendRow(row, x0, sourceX, x2, x3, 16, wx0, wx1, wx2, wx3),
                            BlendRow(row, x0, sourceX, x2, x3, 8, wx0, wx1, wx2, wx3),
                            BlendRow(row, x0, sourceX, x2, x3, 0, wx0, wx1, wx2, wx3));
                    }
                    else
                    {
                        // General case, done separably: each of the four rows is blended
                        // horizontally and the four results are combined with the vertical
                        // weights. This is repeated for every channel, so each target pixel reads
                        // sixteen source pixels three times.
                        float red = BlendRow(above, x0, sourceX, x2, x3, 16, wx0, wx1, wx2, wx3) * wy0
                            + BlendRow(row, x0, sourceX, x2, x3, 16, wx0, wx1, wx2, wx3) * wy1
                            + BlendRow(below, x0, sourceX, x2, x3, 16, wx0, wx1, wx2, wx3) * wy2
                            + BlendRow(below2, x0, sourceX, x2, x3, 16, wx0, wx1, wx2, wx3) * wy3;
                        float green = BlendRow(above, x0, sourceX, x2, x3, 8, wx0, wx1, wx2, wx3) * wy0
                            + BlendRow(row, x0, sourceX, x2, x3, 8, wx0, wx1, wx2, wx3) * wy1
                            + BlendRow(below, x0, sourceX, x2, x3, 8, wx0, wx1, wx2, wx3) * wy2
                            + BlendRow(below2, x0, sourceX, x2, x3, 8, wx0, wx1, wx2, wx3) * wy3;
                        float blue = BlendRow(above, x0, sourceX, x2, x3, 0, wx0, wx1, wx2, wx3) * wy0
                            + BlendRow(row, x0, sourceX, x2, x3, 0, wx0, wx1, wx2, wx3) * wy1
                            + BlendRow(below, x0, sourceX, x2, x3, 0, wx0, wx1, wx2, wx3) * wy2
                            + BlendRow(below2, x0, sourceX, x2, x3, 0, wx0, wx1, wx2, wx3) * wy3;
                        *target = Opaque(red, green, blue);
                    }
                }

                // The destination is written strictly in order, row by row, with no gaps.
                target++;
            }
        }
    }


    /// <summary>
    /// Shared check for the tile layouts: both image sides must be positive and each area side must
    /// be greater than minSpan.
    /// </summary>
    static void CheckLayoutArguments(int areaWidth, int areaHeight, int imageWidth, int imageHeight, int minSpan)
    {
        if (imageWidth <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (imageHeight <= 0)
        {
            throw new InvalidArgumentException();
        }
        if (areaWidth <= minSpan)
        {
            throw new InvalidArgumentException();
        }
        if (areaHeight <= minSpan)
        {
            throw new InvalidArgumentException();
        }
    }

    /// <summary>
    /// Outer margin for two tiles across a span: a third of the leftover when at least 3 pixels
    /// remain, otherwise 0. Callers place the second tile flush with the opposite margin, so the
    /// gap gets the rest. A span of 100 with tiles of 40 leaves 20, giving margins of 6 and a gap
    /// of 8.
    /// </summary>
    static int EdgeForTwo(int span, int size)
    {
        int rest = span - (size << 1);
        return rest >= 3 ? rest / 3 : 0;
    }

    /// <summary>
    /// Margin and gap for two tiles. When rest reaches threshold, each margin is (rest - 1) /
    /// divisor and the gap takes the remainder; otherwise the margins are 0 and the gap is all of
    /// rest. With rest 20, divisor 3 gives margins of 6 and a gap of 8, and divisor 4 gives 4 and
    /// 12.
    /// </summary>
    static void SplitTwo(int rest, int threshold, int divisor, ref int side, ref int gap)
    {
        if (rest >= threshold)
        {
            side = (rest - 1) / divisor;
            gap = rest - (side << 1);
        }
        else
        {
            side = 0;
            gap = rest;
        }
    }

    /// <summary>
    /// Margin and two gaps for three tiles. When rest reaches threshold, each margin is (rest - 2)
    /// / 4; what is left is halved into lower and upper, with upper taking the odd pixel. Rest 23
    /// gives a margin of 5, lower 6 and upper 7.
    /// </summary>
    static void SplitThree(int rest, int threshold, ref int side, ref int lower, ref int upper)
    {
        int inner;
        if (rest >= threshold)
        {
            side = (rest - 2) >> 2;
            inner = rest - (side << 1);
        }
        else
        {
            side = 0;
            inner = rest;
        }
        lower = inner >> 1;
        upper = inner - lower;
    }

    /// <summary>
    /// Margin and three gaps for four tiles. When rest reaches threshold, each margin is (rest - 3)
    /// / 5; two gaps then get a third of the inner space as other, and first keeps the rest. Rest
    /// 30 gives a margin of 5, first 8 and other 6, which totals 30.
    /// </summary>
    static void SplitFour(int rest, int threshold, ref int side, ref int first, ref int other)
    {
        if (rest >= threshold)
        {
            side = (rest - 3) / 5;
            first = rest - (side << 1);
        }
        else
        {
            side = 0;
            first = rest;
        }
        other = first / 3;
        first -= other << 1;
    }

    /// <summary>
    /// Margin and four gaps for five tiles, with margins from 9 free pixels. Each margin is (rest -
    /// 4) / 6, three gaps get a quarter of the inner space as other, and first takes the rest. Rest
    /// 40 gives a margin of 6, first 7 and other 7.
    /// </summary>
    static void SplitFive(int rest, ref int side, ref int first, ref int other)
    {
        if (rest >= 9)
        {
            side = (rest - 4) / 6;
            first = rest - (side << 1);
        }
        else
        {
            side = 0;
            first = rest;
        }
        other = first >> 2;
        first -= (other << 1) + other;
    }


    /// <summary>
    /// Four tiles in a 2x2 arrangement, with a tile size that may enlarge the image.
    /// </summary>
    internal static void ComputePaddedLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4)
    {
        PaddedLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3, ref x4, ref y4);
    }

    /// <summary>
    /// The same 2x2 arrangement without enlarging the image.
    /// </summary>
    internal static void ComputePaddedLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4)
    {
        PaddedLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3, ref x4, ref y4);
    }

    /// <summary>
    /// Fits one tile into half the area on each axis and places four copies: tile 1 top left, 2 top
    /// right, 3 bottom right and 4 bottom left. For an area of 200x100 and a 400x300 image the tile
    /// is 66x50. Horizontally 68 pixels remain, giving x offsets of 22 and 112; vertically none
    /// remain, giving y offsets of 0 and 50.
    /// </summary>
    static void PaddedLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4)
    {
        // Each area side must be at least 4.
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 3);

        Fit(clamped, imageWidth, imageHeight, areaWidth >> 1, areaHeight >> 1, ref tileWidth, ref tileHeight);
        int tw = tileWidth;
        int th = tileHeight;

        int sideX = EdgeForTwo(areaWidth, tw);
        int sideY = EdgeForTwo(areaHeight, th);

        x1 = sideX;
        y1 = sideY;
        // The right column is placed from the right edge, so both side margins are equal and the
        // gap absorbs any rounding.
        x2 = areaWidth - (sideX + tw);
        y2 = y1;
        x3 = x2;
        y3 = areaHeight - (sideY + th);
        x4 = x1;
        y4 = y3;
    }


    internal static void ComputeAsymmetricLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4)
    {
        AsymmetricLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3, ref x4, ref y4);
    }

    internal static void ComputeAsymmetricLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4)
    {
        AsymmetricLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3, ref x4, ref y4);
    }

    /// <summary>
    /// Four tiles in a 2x2 arrangement inside square cells whose side is the tile's larger
    /// dimension. Tiles 1 and 3 keep the tile's orientation. Tiles 2 and 4 are placed as boxes with
    /// width and height swapped, each centred in its cell.
    /// </summary>
    static void AsymmetricLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 3);

        // Square area: a single half-area fit is enough, since the swapped fit would give the same
        // result.
        if (areaWidth == areaHeight)
        {
            Fit(clamped, imageWidth, imageHeight, areaWidth >> 1, areaHeight >> 1, ref tileWidth, ref tileHeight);
        }
        else
        {
            int wideWidth = 0, wideHeight = 0, tallWidth = 0, tallHeight = 0;
            // Non-square area: the image is fitted both to the half area and to the half area with
            // its axes swapped, and the result with the smaller width is kept; on a tie the
            // swapped fit is used.
            Fit(clamped, imageWidth, imageHeight, areaWidth >> 1, areaHeight >> 1, ref wideWidth, ref wideHeight);
            Fit(clamped, imageWidth, imageHeight, areaHeight >> 1, areaWidth >> 1, ref tallWidth, ref tallHeight);
            if (wideWidth < tallWidth)
            {
                tileWidth = wideWidth;
                tileHeight = wideHeight;
            }
            else
            {
                tileWidth = tallWidth;
                tileHeight = tallHeight;
            }
        }

        int tw = tileWidth;
        int th = tileHeight;
        int side;

        // Square tile: a plain 2x2 placement, as in PaddedLayout.
        if (tw == th)
        {
            side = EdgeForTwo(areaWidth, tw);
            x1 = side;
            x2 = areaWidth - (side + tw);
            x3 = x2;
            x4 = x1;
        }
        else if (tw > th)
        {
            // Wide tile in cells of side tw: tiles 1 and 3 sit at the cell's left edge, and tiles
            // 2 and 4 are shifted right by half the difference so that a box th wide is centred.
            // With tw 60 and th 40 the shift is 10.
            side = EdgeForTwo(areaWidth, tw);
            x1 = side;
            x2 = areaWidth - (side + tw) + ((tw - th) >> 1);
            x3 = areaWidth - (side + tw);
            x4 = x1 + ((tw - th) >> 1);
        }
        else
        {
            // Tall tile in cells of side th: tiles 1 and 3 are centred by half the difference, and
            // tiles 2 and 4, which need th across, start at the cell edge.
            side = EdgeForTwo(areaWidth, th);
            x1 = side + ((th - tw) >> 1);
            x2 = areaWidth - (side + th);
            x3 = x2 + ((th - tw) >> 1);
            x4 = side;
        }

        // Rows follow the same rule: the cell side sets the vertical margins, and the shift
        // centres whichever boxes are shorter than the cell.
        if (th == tw)
        {
            side = EdgeForTwo(areaHeight, th);
            y1 = side;
            y2 = y1;
            y3 = areaHeight - (side + th);
            y4 = y3;
            return;
        }

        // Tall tile: tiles 1 and 3 fill the cell height, while tiles 2 and 4, which are tw tall,
        // are moved down by half the difference.
        if (th > tw)
        {
            side = EdgeForTwo(areaHeight, th);
            y1 = side;
            y2 = y1 + ((th - tw) >> 1);
            y3 = areaHeight - (side + th);
            y4 = y3 + ((th - tw) >> 1);
            return;
        }

        // Wide tile: tiles 1 and 3, which are th tall, are moved down by half the difference, and
        // tiles 2 and 4 fill the tw-high cell.
        side = EdgeForTwo(areaHeight, tw);
        y1 = side + ((tw - th) >> 1);
        y2 = side;
        y3 = areaHeight - (side + tw) + ((tw - th) >> 1);
        y4 = areaHeight - (side + tw);
    }


    /// <summary>
    /// Three tiles; mode reports the arrangement chosen.
    /// </summary>
    internal static void ChooseLayoutCandidate(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int mode)
    {
        CandidateLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3, ref mode);
    }

    /// <summary>
    /// Same as ChooseLayoutCandidate, without enlarging the image.
    /// </summary>
    internal static void ChooseLayoutCandidateClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int mode)
    {
        CandidateLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3, ref mode);
    }

    /// <summary>
    /// Three tiles. Three candidate tile sizes are fitted: one for a row of three (a third of the
    /// width less 2 gap pixels, at full height), one for a column of three, and one for a 2x2 cell.
    /// The arrangement then follows the final tile size: mode 2 puts two tiles on top and one
    /// centred below, mode 0 a single centred row, and mode 1 a single centred column.
    /// </summary>
    static void CandidateLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int mode)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 3);

        int rowWidth = 0, rowHeight = 0, columnWidth = 0, columnHeight = 0, gridWidth = 0, gridHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 2) / 3, areaHeight, ref rowWidth, ref rowHeight);
        Fit(clamped, imageWidth, imageHeight, areaWidth, (areaHeight - 2) / 3, ref columnWidth, ref columnHeight);
        Fit(clamped, imageWidth, imageHeight, areaWidth >> 1, areaHeight >> 1, ref gridWidth, ref gridHeight);

        // The 2x2 tile wins if it is at least as large on both axes as either the row tile or the
        // column tile. Otherwise the row tile wins when it is at least as large as the column tile
        // on both axes; failing that, the column tile is used.
        if (gridWidth >= rowWidth && gridHeight >= rowHeight || gridWidth >= columnWidth && gridHeight >= columnHeight)
        {
            tileWidth = gridWidth;
            tileHeight = gridHeight;
        }
        else if (rowWidth >= columnWidth && rowHeight >= columnHeight)
        {
            tileWidth = rowWidth;
            tileHeight = rowHeight;
        }
        else
        {
            tileWidth = columnWidth;
            tileHeight = columnHeight;
        }

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, lower = 0, upper = 0;

        // When neither side is more than three tile lengths, two tiles go on top, spaced as in
        // PaddedLayout, and the third is centred below.
        if (areaWidth <= tw * 3 && areaHeight <= th * 3)
        {
            mode = 2;
            int sideX = EdgeForTwo(areaWidth, tw);
            int sideY = EdgeForTwo(areaHeight, th);
            x1 = sideX;
            y1 = sideY;
            x2 = areaWidth - (sideX + tw);
            y2 = y1;
            x3 = (areaWidth - tw) >> 1;
            y3 = areaHeight - (sideY + th);
            return;
        }

        // Row layout when three tiles plus two gap pixels fit across. A tile fitted for the row
        // always passes this test. SplitThree spreads the leftover from 5 free pixels, and the row
        // is centred vertically.
        if (tw * 3 <= areaWidth - 2)
        {
            mode = 0;
            SplitThree(areaWidth - tw * 3, 5, ref side, ref lower, ref upper);
            x1 = side;
            y1 = (areaHeight - th) >> 1;
            x2 = x1 + tw + lower;
            y2 = y1;
            x3 = x2 + tw + upper;
            y3 = y1;
            return;
        }

        // Otherwise a column of three, centred horizontally, with the height shared out by
        // SplitThree.
        mode = 1;
        SplitThree(areaHeight - th * 3, 5, ref side, ref lower, ref upper);
        x1 = (areaWidth - tw) >> 1;
        y1 = side;
        x2 = x1;
        y2 = y1 + th + lower;
        x3 = x1;
        y3 = y2 + th + upper;
    }


    /// <summary>
    /// Nine tiles; squareGrid reports whether the 3x3 arrangement was used.
    /// </summary>
    internal static void ComputeGridLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4, ref int x5, ref int y5,
        ref int x6, ref int y6, ref int x7, ref int y7, ref int x8, ref int y8, ref int x9, ref int y9, ref bool squareGrid)
    {
        GridLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3,
            ref x4, ref y4, ref x5, ref y5, ref x6, ref y6, ref x7, ref y7, ref x8, ref y8, ref x9, ref y9, ref squareGrid);
    }

    /// <summary>
    /// Same as the nine-tile ComputeGridLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeGridLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4, ref int x5, ref int y5,
        ref int x6, ref int y6, ref int x7, ref int y7, ref int x8, ref int y8, ref int x9, ref int y9, ref bool squareGrid)
    {
        GridLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3,
            ref x4, ref y4, ref x5, ref y5, ref x6, ref y6, ref x7, ref y7, ref x8, ref y8, ref x9, ref y9, ref squareGrid);
    }

    /// <summary>
    /// Nine tiles, either in a 3x3 grid (squareGrid true) or in two columns of four pairs with the
    /// ninth tile centred in a fifth row. The grid candidate reserves 2 gap pixels per axis and the
    /// two-column candidate reserves 4 rows of gap. The grid tile is kept if it is at least as
    /// large on both axes.
    /// </summary>
    static void GridLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4, ref int x5, ref int y5,
        ref int x6, ref int y6, ref int x7, ref int y7, ref int x8, ref int y8, ref int x9, ref int y9, ref bool squareGrid)
    {
        // Each area side must be at least 5.
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int gridWidth = 0, gridHeight = 0, tallWidth = 0, tallHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 2) / 3, (areaHeight - 2) / 3, ref gridWidth, ref gridHeight);
        Fit(clamped, imageWidth, imageHeight, areaWidth >> 1, (areaHeight - 4) / 5, ref tallWidth, ref tallHeight);

        if (gridWidth >= tallWidth && gridHeight >= tallHeight)
        {
            tileWidth = gridWidth;
            tileHeight = gridHeight;
        }
        else
        {
            tileWidth = tallWidth;
            tileHeight = tallHeight;
        }

        int tw = tileWidth;
        int th = tileHeight;

        // A grid-sized tile always passes this test, because it was fitted to a third of each side
        // less 2 pixels. A two-column tile passes only if it also happens to fit three times
        // across and down.
        if (areaWidth >= tw * 3 && areaHeight >= th * 3)
        {
            squareGrid = true;
            int sideX = 0, gapX1 = 0, gapX2 = 0, sideY = 0, gapY1 = 0, gapY2 = 0;
            // Horizontal margins start at 5 free pixels and vertical ones at 7.
            SplitThree(areaWidth - tw * 3, 5, ref sideX, ref gapX1, ref gapX2);
            SplitThree(areaHeight - th * 3, 7, ref sideY, ref gapY1, ref gapY2);

            x1 = sideX;
            y1 = sideY;
            x2 = x1 + tw + gapX1;
            y2 = y1;
            x3 = x2 + tw + gapX2;
            y3 = y1;
            x4 = x1;
            y4 = y1 + th + gapY1;
            x5 = x2;
            y5 = y4;
            x6 = x3;
            y6 = y4;
            x7 = x1;
            y7 = y4 + th + gapY2;
            x8 = x2;
            y8 = y7;
            x9 = x3;
            y9 = y7;
            return;
        }

        squareGrid = false;
        int side = EdgeForTwo(areaWidth, tw);
        // Two-column layout: five tile heights, with the top and bottom margins taking a sixth of
        // the rest each from 9 free pixels, then three equal gaps and a last gap that takes the
        // rounding. Rest 60 gives a top of 10, gaps of 10 and a last gap of 10, leaving 10 at the
        // bottom.
        int rest = areaHeight - th * 5;
        int sixth = rest / 6;
        int top = rest >= 9 ? sixth : 0;
        // When rest is below 9 the top is 0, but two sixths are still held back from the gaps and
        // end up below the last row. Rest 8 gives gaps of 1, a last gap of 3 and 2 pixels at the
        // bottom.
        int gap = (rest - (sixth << 1)) >> 2;
        int lastGap = rest - (sixth << 1) - (gap + (gap << 1));

        x1 = side;
        y1 = top;
        x2 = areaWidth - (side + tw);
        y2 = y1;
        x3 = x1;
        y3 = y1 + th + gap;
        x4 = x2;
        y4 = y3;
        x5 = x1;
        y5 = y3 + th + gap;
        x6 = x2;
        y6 = y5;
        x7 = x1;
        y7 = y5 + th + gap;
        x8 = x2;
        y8 = y7;
        // The ninth tile is centred horizontally.
        x9 = (areaWidth - tw) >> 1;
        y9 = y7 + th + lastGap;
    }


    /// <summary>
    /// Ten tiles; squareGrid reports whether the three-across arrangement was used.
    /// </summary>
    internal static void ComputeGridLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4, ref int x5, ref int y5,
        ref int x6, ref int y6, ref int x7, ref int y7, ref int x8, ref int y8, ref int x9, ref int y9, ref int x10, ref int y10, ref bool squareGrid)
    {
        GridLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3,
            ref x4, ref y4, ref x5, ref y5, ref x6, ref y6, ref x7, ref y7, ref x8, ref y8, ref x9, ref y9, ref x10, ref y10, ref squareGrid);
    }

    /// <summary>
    /// Same as the ten-tile ComputeGridLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeGridLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4, ref int x5, ref int y5,
        ref int x6, ref int y6, ref int x7, ref int y7, ref int x8, ref int y8, ref int x9, ref int y9, ref int x10, ref int y10, ref bool squareGrid)
    {
        GridLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3,
            ref x4, ref y4, ref x5, ref y5, ref x6, ref y6, ref x7, ref y7, ref x8, ref y8, ref x9, ref y9, ref x10, ref y10, ref squareGrid);
    }

    /// <summary>
    /// Ten tiles: the 3 x 3 grid of the nine-tile layout with the tenth centred in a fourth row
    /// (squareGrid true), or two columns of five. The grid tile is kept if it is no smaller than
    /// the two-column tile on both axes. Rows are spaced as in the nine-tile fallback: with at least
    /// 9 free pixels the top and bottom margins take a sixth each, the gaps share the rest and the
    /// last gap takes the rounding leftover.
    /// </summary>
    static void GridLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2, ref int x3, ref int y3, ref int x4, ref int y4, ref int x5, ref int y5,
        ref int x6, ref int y6, ref int x7, ref int y7, ref int x8, ref int y8, ref int x9, ref int y9, ref int x10, ref int y10, ref bool squareGrid)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int gridWidth = 0, gridHeight = 0, tallWidth = 0, tallHeight = 0;
        // The grid candidate is three across and four down, reserving 2 and 3 gap pixels.
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 2) / 3, (areaHeight - 3) / 4, ref gridWidth, ref gridHeight);
        Fit(clamped, imageWidth, imageHeight, areaWidth >> 1, (areaHeight - 4) / 5, ref tallWidth, ref tallHeight);

        // Here the arrangement follows the winning candidate directly, without a separate test of
        // whether three tiles fit.
        squareGrid = gridWidth >= tallWidth && gridHeight >= tallHeight;
        tileWidth = squareGrid ? gridWidth : tallWidth;
        tileHeight = squareGrid ? gridHeight : tallHeight;

        int tw = tileWidth;
        int th = tileHeight;
        int rows = squareGrid ? 4 : 5;
        int rest = areaHeight - th * rows;
        int sixth = rest / 6;
        int top = rest >= 9 ? sixth : 0;
        // The gaps share what the two margins leave, and the last gap takes the rounding. Four
        // rows with rest 50 give a top of 8, gaps of 11 and 11, a last gap of 12 and 8 pixels at
        // the bottom.
        int gap = (rest - (top << 1)) / (rows - 1);
        int lastGap = rest - (top << 1) - gap * (rows - 2);
        int row2 = top + th + gap;
        int row3 = row2 + th + gap;
        // row4 is read only in the grid case, where the fourth row follows the last gap.
        int row4 = row3 + th + (rows == 4 ? lastGap : gap);

        if (squareGrid)
        {
            int sideX = 0, gapX1 = 0, gapX2 = 0;
            // Columns of the three-across part use SplitThree with margins from 5 free pixels.
            SplitThree(areaWidth - tw * 3, 5, ref sideX, ref gapX1, ref gapX2);
            x1 = sideX;
            x2 = x1 + tw + gapX1;
            x3 = x2 + tw + gapX2;
            x4 = x1;
            x5 = x2;
            x6 = x3;
            x7 = x1;
            x8 = x2;
            x9 = x3;
            // The tenth tile is centred horizontally.
            x10 = (areaWidth - tw) >> 1;
            y1 = y2 = y3 = top;
            y4 = y5 = y6 = row2;
            y7 = y8 = y9 = row3;
            y10 = row4;
            return;
        }

        // Two columns with equal side margins, the right column placed from the right edge.
        int side = EdgeForTwo(areaWidth, tw);
        x1 = x3 = x5 = x7 = x9 = side;
        x2 = x4 = x6 = x8 = x10 = areaWidth - (side + tw);
        y1 = y2 = top;
        y3 = y4 = row2;
        y5 = y6 = row3;
        // Two columns of five: three regular gaps, then the last gap before the fifth row.
        y7 = y8 = row3 + th + gap;
        y9 = y10 = y7 + th + lastGap;
    }


    /// <summary>
    /// Nine tiles returned as three column offsets and three row offsets.
    /// </summary>
    internal static void ComputeFourBandLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3)
    {
        FourBandLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref row1, ref row2, ref row3);
    }

    /// <summary>
    /// Same as ComputeFourBandLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeFourBandLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3)
    {
        FourBandLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref row1, ref row2, ref row3);
    }

    /// <summary>
    /// Three columns by three rows of equal tiles, returned as three column offsets and three row
    /// offsets instead of per-tile positions. The tile is fitted to a third of each side less 2 gap
    /// pixels, and SplitThree spreads the leftover from 5 free pixels on both axes.
    /// </summary>
    static void FourBandLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int fittedWidth = 0, fittedHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 2) / 3, (areaHeight - 2) / 3, ref fittedWidth, ref fittedHeight);
        tileWidth = fittedWidth;
        tileHeight = fittedHeight;

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, lower = 0, upper = 0;

        SplitThree(areaWidth - tw * 3, 5, ref side, ref lower, ref upper);
        column1 = side;
        column2 = column1 + tw + lower;
        column3 = column2 + tw + upper;

        SplitThree(areaHeight - th * 3, 5, ref side, ref lower, ref upper);
        row1 = side;
        row2 = row1 + th + lower;
        row3 = row2 + th + upper;
    }


    internal static void ComputeFiveBandLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int row1, ref int row2, ref int row3, ref int row4)
    {
        FiveBandLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref column4,
            ref row1, ref row2, ref row3, ref row4);
    }

    internal static void ComputeFiveBandLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int row1, ref int row2, ref int row3, ref int row4)
    {
        FiveBandLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref column4,
            ref row1, ref row2, ref row3, ref row4);
    }

    /// <summary>
    /// Either four columns by three rows or three columns by four rows. The four-column tile wins
    /// when it is at least as large on both axes, and the direction is then decided by whether four
    /// tiles plus 3 pixels fit across. The offsets of the unused fourth column or row are set to 0.
    /// </summary>
    static void FiveBandLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int row1, ref int row2, ref int row3, ref int row4)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int threeColumnWidth = 0, threeColumnHeight = 0, fourColumnWidth = 0, fourColumnHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 2) / 3, (areaHeight - 3) >> 2, ref threeColumnWidth, ref threeColumnHeight);
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 3) >> 2, (areaHeight - 2) / 3, ref fourColumnWidth, ref fourColumnHeight);

        if (fourColumnWidth >= threeColumnWidth && fourColumnHeight >= threeColumnHeight)
        {
            tileWidth = fourColumnWidth;
            tileHeight = fourColumnHeight;
        }
        else
        {
            tileWidth = threeColumnWidth;
            tileHeight = threeColumnHeight;
        }

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, first = 0, other = 0, lower = 0, upper = 0;

        // A tile fitted for four columns always passes this test, being at most a quarter of the
        // width less 3 pixels. Columns come from SplitFour and rows from SplitThree, both with
        // margins from 7 free pixels.
        if (areaWidth >= tw * 4 + 3)
        {
            SplitFour(areaWidth - tw * 4, 7, ref side, ref first, ref other);
            column1 = side;
            column2 = column1 + tw + first;
            column3 = column2 + tw + other;
            column4 = column3 + tw + other;

            SplitThree(areaHeight - th * 3, 7, ref side, ref lower, ref upper);
            row1 = side;
            row2 = row1 + th + lower;
            row3 = row2 + th + upper;
            row4 = 0;
            return;
        }

        // Otherwise three across, with margins from 5 free pixels, and four down.
        SplitThree(areaWidth - tw * 3, 5, ref side, ref lower, ref upper);
        column1 = side;
        column2 = column1 + tw + lower;
        column3 = column2 + tw + upper;
        column4 = 0;

        SplitFour(areaHeight - th * 4, 7, ref side, ref first, ref other);
        row1 = side;
        row2 = row1 + th + first;
        row3 = row2 + th + other;
        row4 = row3 + th + other;
    }


    /// <summary>
    /// Four tiles returned as two column offsets and two row offsets.
    /// </summary>
    internal static void ComputeThreeBandEvenLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int row1, ref int row2)
    {
        ThreeBandEvenLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref row1, ref row2);
    }

    /// <summary>
    /// Same as ComputeThreeBandEvenLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeThreeBandEvenLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int row1, ref int row2)
    {
        ThreeBandEvenLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref row1, ref row2);
    }

    /// <summary>
    /// Two columns by two rows, with the tile fitted to half of each side less one gap pixel.
    /// Margins come from SplitTwo with divisor 3: horizontally from 3 free pixels, vertically from
    /// 4. A width of 100 with a tile of 40 gives column offsets of 6 and 54.
    /// </summary>
    static void ThreeBandEvenLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int row1, ref int row2)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int fittedWidth = 0, fittedHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 1) >> 1, (areaHeight - 1) >> 1, ref fittedWidth, ref fittedHeight);
        tileWidth = fittedWidth;
        tileHeight = fittedHeight;

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, gap = 0;

        SplitTwo(areaWidth - (tw << 1), 3, 3, ref side, ref gap);
        column1 = side;
        column2 = column1 + tw + gap;

        SplitTwo(areaHeight - (th << 1), 4, 3, ref side, ref gap);
        row1 = side;
        row2 = row1 + th + gap;
    }


    internal static void ComputeFourBandOffsetLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3)
    {
        FourBandOffsetLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref row1, ref row2, ref row3);
    }

    internal static void ComputeFourBandOffsetLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3)
    {
        FourBandOffsetLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref row1, ref row2, ref row3);
    }

    /// <summary>
    /// Three columns by two rows, or two columns by three rows. The three-column tile is kept when
    /// it is at least as large on both axes, and the layout runs three across whenever three tiles
    /// plus 2 pixels fit. Where three tiles are spaced, the larger share comes first: rest 23 gives
    /// a margin of 5, then gaps of 7 and 6.
    /// </summary>
    static void FourBandOffsetLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int twoColumnWidth = 0, twoColumnHeight = 0, threeColumnWidth = 0, threeColumnHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 1) >> 1, (areaHeight - 2) / 3, ref twoColumnWidth, ref twoColumnHeight);
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 2) / 3, (areaHeight - 1) >> 1, ref threeColumnWidth, ref threeColumnHeight);

        if (threeColumnWidth >= twoColumnWidth && threeColumnHeight >= twoColumnHeight)
        {
            tileWidth = threeColumnWidth;
            tileHeight = threeColumnHeight;
        }
        else
        {
            tileWidth = twoColumnWidth;
            tileHeight = twoColumnHeight;
        }

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, gap = 0, lower = 0, upper = 0;

        // A tile fitted for three columns always passes this test.
        if (areaWidth >= tw * 3 + 2)
        {
            SplitThree(areaWidth - tw * 3, 5, ref side, ref lower, ref upper);
            column1 = side;
            column2 = column1 + tw + upper;
            column3 = column2 + tw + lower;

            SplitTwo(areaHeight - (th << 1), 3, 3, ref side, ref gap);
            row1 = side;
            row2 = row1 + th + gap;
            row3 = 0;
            return;
        }

        // Two across, using SplitTwo with divisor 3; the three rows again put the larger gap
        // first.
        SplitTwo(areaWidth - (tw << 1), 3, 3, ref side, ref gap);
        column1 = side;
        column2 = column1 + tw + gap;
        column3 = 0;

        SplitThree(areaHeight - th * 3, 5, ref side, ref lower, ref upper);
        row1 = side;
        row2 = row1 + th + upper;
        row3 = row2 + th + lower;
    }


    /// <summary>
    /// Six-band layout, returned as up to five column and five row offsets.
    /// </summary>
    internal static void ComputeSixBandLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int column5,
        ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        SixBandLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref column4, ref column5,
            ref row1, ref row2, ref row3, ref row4, ref row5);
    }

    /// <summary>
    /// Same as ComputeSixBandLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeSixBandLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int column5,
        ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        SixBandLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref column4, ref column5,
            ref row1, ref row2, ref row3, ref row4, ref row5);
    }

    /// <summary>
    /// Five columns by three rows, or three by five. The five-column tile wins when it is at least
    /// as large on both axes, and five across is used when five tiles plus 3 pixels fit, which a
    /// five-column tile always does. Five across uses SplitFive for the columns and SplitThree with
    /// margins from 7 free pixels for the rows; otherwise the columns use SplitThree from 5 and the
    /// rows use SplitFive. Unused offsets are set to 0.
    /// </summary>
    static void SixBandLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int column5,
        ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int threeColumnWidth = 0, threeColumnHeight = 0, fiveColumnWidth = 0, fiveColumnHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 2) / 3, (areaHeight - 4) / 5, ref threeColumnWidth, ref threeColumnHeight);
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 4) / 5, (areaHeight - 2) / 3, ref fiveColumnWidth, ref fiveColumnHeight);

        if (fiveColumnWidth >= threeColumnWidth && fiveColumnHeight >= threeColumnHeight)
        {
            tileWidth = fiveColumnWidth;
            tileHeight = fiveColumnHeight;
        }
        else
        {
            tileWidth = threeColumnWidth;
            tileHeight = threeColumnHeight;
        }

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, first = 0, other = 0, lower = 0, upper = 0;

        if (areaWidth >= tw * 5 + 3)
        {
            SplitFive(areaWidth - tw * 5, ref side, ref first, ref other);
            column1 = side;
            column2 = column1 + tw + first;
            column3 = column2 + tw + other;
            column4 = column3 + tw + other;
            column5 = column4 + tw + other;

            SplitThree(areaHeight - th * 3, 7, ref side, ref lower, ref upper);
            row1 = side;
            row2 = row1 + th + lower;
            row3 = row2 + th + upper;
            row4 = 0;
            row5 = 0;
            return;
        }

        SplitThree(areaWidth - tw * 3, 5, ref side, ref lower, ref upper);
        column1 = side;
        column2 = column1 + tw + lower;
        column3 = column2 + tw + upper;
        column4 = 0;
        column5 = 0;

        SplitFive(areaHeight - th * 5, ref side, ref first, ref other);
        row1 = side;
        row2 = row1 + th + first;
        row3 = row2 + th + other;
        row4 = row3 + th + other;
        row5 = row4 + th + other;
    }


    /// <summary>
    /// Fifteen tiles returned as three column offsets and five row offsets.
    /// </summary>
    internal static void ComputeFiveBandAltLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        FiveBandAltLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3,
            ref row1, ref row2, ref row3, ref row4, ref row5);
    }

    /// <summary>
    /// Same as ComputeFiveBandAltLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeFiveBandAltLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        FiveBandAltLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3,
            ref row1, ref row2, ref row3, ref row4, ref row5);
    }

    /// <summary>
    /// Three columns by five rows, with the tile fitted to a third of the width and a fifth of the
    /// height, less the gap pixels.
    /// </summary>
    static void FiveBandAltLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int fittedWidth = 0, fittedHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 2) / 3, (areaHeight - 4) / 5, ref fittedWidth, ref fittedHeight);
        tileWidth = fittedWidth;
        tileHeight = fittedHeight;

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, first = 0, other = 0, lower = 0, upper = 0;

        SplitThree(areaWidth - tw * 3, 5, ref side, ref lower, ref upper);
        column1 = side;
        column2 = column1 + tw + lower;
        column3 = column2 + tw + upper;

        SplitFive(areaHeight - th * 5, ref side, ref first, ref other);
        row1 = side;
        row2 = row1 + th + first;
        row3 = row2 + th + other;
        row4 = row3 + th + other;
        row5 = row4 + th + other;
    }


    /// <summary>
    /// Sixteen tiles returned as four column offsets and four row offsets.
    /// </summary>
    internal static void ComputeFiveBandQuarterLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int row1, ref int row2, ref int row3, ref int row4)
    {
        FiveBandQuarterLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref column4,
            ref row1, ref row2, ref row3, ref row4);
    }

    /// <summary>
    /// Same as ComputeFiveBandQuarterLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeFiveBandQuarterLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int row1, ref int row2, ref int row3, ref int row4)
    {
        FiveBandQuarterLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref column4,
            ref row1, ref row2, ref row3, ref row4);
    }

    /// <summary>
    /// Four by four grid with the tile fitted to a quarter of each side less 3 gap pixels.
    /// SplitFour spreads the margins from 7 free pixels on both axes.
    /// </summary>
    static void FiveBandQuarterLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int row1, ref int row2, ref int row3, ref int row4)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int fittedWidth = 0, fittedHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 3) >> 2, (areaHeight - 3) >> 2, ref fittedWidth, ref fittedHeight);
        tileWidth = fittedWidth;
        tileHeight = fittedHeight;

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, first = 0, other = 0;

        SplitFour(areaWidth - tw * 4, 7, ref side, ref first, ref other);
        column1 = side;
        column2 = column1 + tw + first;
        column3 = column2 + tw + other;
        column4 = column3 + tw + other;

        SplitFour(areaHeight - th * 4, 7, ref side, ref first, ref other);
        row1 = side;
        row2 = row1 + th + first;
        row3 = row2 + th + other;
        row4 = row3 + th + other;
    }


    /// <summary>
    /// Two tiles; the positions come back as two corner points.
    /// </summary>
    internal static void ComputeThreeBandOffsetLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2)
    {
        ThreeBandOffsetLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2);
    }

    /// <summary>
    /// Same as ComputeThreeBandOffsetLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeThreeBandOffsetLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2)
    {
        ThreeBandOffsetLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref x1, ref y1, ref x2, ref y2);
    }

    /// <summary>
    /// Two tiles, side by side or stacked. The side-by-side tile, fitted to half the width less a
    /// pixel, wins when it is at least as large on both axes, and the pair is laid across whenever
    /// two tiles plus one pixel fit. SplitTwo with divisor 4 makes the gap wider than the margins:
    /// rest 21 gives margins of 5 and a gap of 11. The pair is centred on the other axis.
    /// </summary>
    static void ThreeBandOffsetLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int x1, ref int y1, ref int x2, ref int y2)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 3);

        int acrossWidth = 0, acrossHeight = 0, downWidth = 0, downHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 1) >> 1, areaHeight, ref acrossWidth, ref acrossHeight);
        Fit(clamped, imageWidth, imageHeight, areaWidth, (areaHeight - 1) >> 1, ref downWidth, ref downHeight);

        if (acrossWidth >= downWidth && acrossHeight >= downHeight)
        {
            tileWidth = acrossWidth;
            tileHeight = acrossHeight;
        }
        else
        {
            tileWidth = downWidth;
            tileHeight = downHeight;
        }

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, gap = 0;

        if ((tw << 1) <= areaWidth - 1)
        {
            SplitTwo(areaWidth - (tw << 1), 3, 4, ref side, ref gap);
            x1 = side;
            y1 = (areaHeight - th) >> 1;
            x2 = x1 + tw + gap;
            y2 = y1;
            return;
        }

        SplitTwo(areaHeight - (th << 1), 3, 4, ref side, ref gap);
        x1 = (areaWidth - tw) >> 1;
        y1 = side;
        x2 = x1;
        y2 = y1 + th + gap;
    }


    /// <summary>
    /// Seven-band layout, returned as up to five column and five row offsets.
    /// </summary>
    internal static void ComputeSevenBandLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int column5,
        ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        SevenBandLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref column4, ref column5,
            ref row1, ref row2, ref row3, ref row4, ref row5);
    }

    /// <summary>
    /// Same as ComputeSevenBandLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeSevenBandLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int column5,
        ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        SevenBandLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref column4, ref column5,
            ref row1, ref row2, ref row3, ref row4, ref row5);
    }

    /// <summary>
    /// Five columns by four rows, or four by five. The five-column tile wins when it is at least as
    /// large on both axes, and five across is used when five tiles plus 4 pixels fit, which a
    /// five-column tile always does. Unused offsets are set to 0.
    /// </summary>
    static void SevenBandLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int column5,
        ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int fourColumnWidth = 0, fourColumnHeight = 0, fiveColumnWidth = 0, fiveColumnHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 3) >> 2, (areaHeight - 4) / 5, ref fourColumnWidth, ref fourColumnHeight);
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 4) / 5, (areaHeight - 3) >> 2, ref fiveColumnWidth, ref fiveColumnHeight);

        if (fiveColumnWidth >= fourColumnWidth && fiveColumnHeight >= fourColumnHeight)
        {
            tileWidth = fiveColumnWidth;
            tileHeight = fiveColumnHeight;
        }
        else
        {
            tileWidth = fourColumnWidth;
            tileHeight = fourColumnHeight;
        }

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, first = 0, other = 0;

        if (areaWidth >= tw * 5 + 4)
        {
            SplitFive(areaWidth - tw * 5, ref side, ref first, ref other);
            column1 = side;
            column2 = column1 + tw + first;
            column3 = column2 + tw + other;
            column4 = column3 + tw + other;
            column5 = column4 + tw + other;

            // With five across, the four rows get margins only from 10 free pixels.
            SplitFour(areaHeight - th * 4, 10, ref side, ref first, ref other);
            row1 = side;
            row2 = row1 + th + first;
            row3 = row2 + th + other;
            row4 = row3 + th + other;
            row5 = 0;
            return;
        }

        // Four across with margins from 7 free pixels, and five rows from SplitFive.
        SplitFour(areaWidth - tw * 4, 7, ref side, ref first, ref other);
        column1 = side;
        column2 = column1 + tw + first;
        column3 = column2 + tw + other;
        column4 = column3 + tw + other;
        column5 = 0;

        SplitFive(areaHeight - th * 5, ref side, ref first, ref other);
        row1 = side;
        row2 = row1 + th + first;
        row3 = row2 + th + other;
        row4 = row3 + th + other;
        row5 = row4 + th + other;
    }


    /// <summary>
    /// Eighteen tiles returned as three column offsets and six row offsets.
    /// </summary>
    internal static void ComputeSixBandWideLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3, ref int row4, ref int row5, ref int row6)
    {
        SixBandWideLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3,
            ref row1, ref row2, ref row3, ref row4, ref row5, ref row6);
    }

    /// <summary>
    /// Same as ComputeSixBandWideLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeSixBandWideLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3, ref int row4, ref int row5, ref int row6)
    {
        SixBandWideLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3,
            ref row1, ref row2, ref row3, ref row4, ref row5, ref row6);
    }

    /// <summary>
    /// Three columns by six rows. The rows use an inline rule for six tiles: from 11 free pixels
    /// each margin is (rest - 5) / 7, four gaps each get a fifth of the inner space, and the first
    /// gap takes the rest. Rest 40 gives a margin of 5, a first gap of 6 and four gaps of 6.
    /// </summary>
    static void SixBandWideLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3, ref int row4, ref int row5, ref int row6)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int fittedWidth = 0, fittedHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 2) / 3, (areaHeight - 5) / 6, ref fittedWidth, ref fittedHeight);
        tileWidth = fittedWidth;
        tileHeight = fittedHeight;

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, lower = 0, upper = 0;

        SplitThree(areaWidth - tw * 3, 5, ref side, ref lower, ref upper);
        column1 = side;
        column2 = column1 + tw + lower;
        column3 = column2 + tw + upper;

        int rest = areaHeight - th * 6;
        int rowSide, rowFirst;
        if (rest >= 11)
        {
            rowSide = (rest - 5) / 7;
            rowFirst = rest - (rowSide << 1);
        }
        else
        {
            rowSide = 0;
            rowFirst = rest;
        }
        // Four gaps of rowOther, with rowFirst keeping the remainder; an inner space of 33 gives 6
        // for each and 9 for the first.
        int rowOther = rowFirst / 5;
        rowFirst -= rowOther << 2;

        row1 = rowSide;
        row2 = row1 + th + rowFirst;
        row3 = row2 + th + rowOther;
        row4 = row3 + th + rowOther;
        row5 = row4 + th + rowOther;
        row6 = row5 + th + rowOther;
    }


    /// <summary>
    /// Twenty-one tiles returned as three column offsets and seven row offsets.
    /// </summary>
    internal static void ComputeSevenBandWideLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3, ref int row4, ref int row5, ref int row6, ref int row7)
    {
        SevenBandWideLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3,
            ref row1, ref row2, ref row3, ref row4, ref row5, ref row6, ref row7);
    }

    /// <summary>
    /// Same as ComputeSevenBandWideLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeSevenBandWideLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3, ref int row4, ref int row5, ref int row6, ref int row7)
    {
        SevenBandWideLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3,
            ref row1, ref row2, ref row3, ref row4, ref row5, ref row6, ref row7);
    }

    /// <summary>
    /// Three columns by seven rows. From 13 free pixels each row margin is (rest - 6) / 8; five
    /// gaps each get a sixth of the inner space, and the first gap keeps the rest. Rest 50 gives a
    /// margin of 5, a first gap of 10 and five gaps of 6.
    /// </summary>
    static void SevenBandWideLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int row1, ref int row2, ref int row3, ref int row4, ref int row5, ref int row6, ref int row7)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int fittedWidth = 0, fittedHeight = 0;
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 2) / 3, (areaHeight - 6) / 7, ref fittedWidth, ref fittedHeight);
        tileWidth = fittedWidth;
        tileHeight = fittedHeight;

        int tw = tileWidth;
        int th = tileHeight;
        int side = 0, lower = 0, upper = 0;

        SplitThree(areaWidth - tw * 3, 5, ref side, ref lower, ref upper);
        column1 = side;
        column2 = column1 + tw + lower;
        column3 = column2 + tw + upper;

        int rest = areaHeight - th * 7;
        int rowSide, rowFirst;
        if (rest >= 13)
        {
            rowSide = (rest - 6) >> 3;
            rowFirst = rest - (rowSide << 1);
        }
        else
        {
            rowSide = 0;
            rowFirst = rest;
        }
        int rowOther = rowFirst / 6;
        rowFirst -= (rowOther << 2) + rowOther;

        row1 = rowSide;
        row2 = row1 + th + rowFirst;
        row3 = row2 + th + rowOther;
        row4 = row3 + th + rowOther;
        row5 = row4 + th + rowOther;
        row6 = row5 + th + rowOther;
        row7 = row6 + th + rowOther;
    }


    /// <summary>
    /// Twenty-five tiles returned as five column offsets and five row offsets.
    /// </summary>
    internal static void ComputeSevenBandAltLayout(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int column5,
        ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        SevenBandAltLayout(false, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref column4, ref column5,
            ref row1, ref row2, ref row3, ref row4, ref row5);
    }

    /// <summary>
    /// Same as ComputeSevenBandAltLayout, without enlarging the image.
    /// </summary>
    internal static void ComputeSevenBandAltLayoutClamped(int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int column5,
        ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        SevenBandAltLayout(true, areaWidth, areaHeight, imageWidth, imageHeight, ref tileWidth, ref tileHeight, ref column1, ref column2, ref column3, ref column4, ref column5,
            ref row1, ref row2, ref row3, ref row4, ref row5);
    }

    /// <summary>
    /// Five by five grid. Rows use SplitFive; columns apply the same margin and gap rule, written
    /// out inline.
    /// </summary>
    static void SevenBandAltLayout(bool clamped, int areaWidth, int areaHeight, int imageWidth, int imageHeight, ref int tileWidth, ref int tileHeight,
        ref int column1, ref int column2, ref int column3, ref int column4, ref int column5,
        ref int row1, ref int row2, ref int row3, ref int row4, ref int row5)
    {
        CheckLayoutArguments(areaWidth, areaHeight, imageWidth, imageHeight, 4);

        int fittedWidth = 0, fittedHeight = 0;
        // The tile is fitted to a fifth of each side less 4 gap pixels.
        Fit(clamped, imageWidth, imageHeight, (areaWidth - 4) / 5, (areaHeight - 4) / 5, ref fittedWidth, ref fittedHeight);
        tileWidth = fittedWidth;
        tileHeight = fittedHeight;

        int tw = tileWidth;
        int th = tileHeight;

        int rest = areaWidth - tw * 5;
        int columnSide, columnFirst;
        // From 9 free pixels each margin is (rest - 4) / 6. Below that the margins are 0, and rest
        // 8 gives four gaps of 2.
        if (rest >= 9)
        {
            columnSide = (rest - 4) / 6;
            columnFirst = rest - (columnSide << 1);
        }
        else
        {
            columnSide = 0;
            columnFirst = rest;
        }
        // Three gaps each get a quarter of the inner space, and the first gap takes the rest; an
        // inner space of 30 gives 7 for each and 9 for the first.
        int columnOther = columnFirst >> 2;
        columnFirst -= (columnOther << 1) + columnOther;

        column1 = columnSide;
        column2 = column1 + tw + columnFirst;
        column3 = column2 + tw + columnOther;
        column4 = column3 + tw + columnOther;
        column5 = column4 + tw + columnOther;

        int side = 0, first = 0, other = 0;
        SplitFive(areaHeight - th * 5, ref side, ref first, ref other);
        row1 = side;
        row2 = row1 + th + first;
        row3 = row2 + th + other;
        row4 = row3 + th + other;
        row5 = row4 + th + other;
    }
}
