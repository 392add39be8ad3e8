internal sealed partial class TransformDispatcher
{
	/// <summary>
	/// Checks the arguments that every pass shares, then picks one filter by algorithmNum: 0 and 1
	/// both run FirstPassBaseFilter, and 2 runs AranuvierSkeletonFilter. Each Dispatch method below
	/// has this same shape and differs only in which filters its cases name.
	/// </summary>
	internal static unsafe void DispatchFirstPass(int width, int height, uint* pdwImage, uint* pdwResult, int algorithmNum)
	{
		// Each dimension must be at least 1, so a zero or negative size throws IndexFault before
		// either pointer is checked.
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		// Null buffers are rejected here, so the filters always receive non-null source and
		// destination pointers.
		if (pdwImage == null)
		{
			throw new IndexFault();
		}
		if (pdwResult == null)
		{
			throw new IndexFault();
		}
		// The accepted range is 0 through 4, which is wider than the three cases the switch
		// handles.
		if (algorithmNum < 0 || algorithmNum > 4)
		{
			throw new IndexFault();
		}
		// Example: algorithmNum 1 selects the same filter as 0, while 3 or 4 pass the check above,
		// fall to default and throw LimitFault rather than IndexFault.
		switch (algorithmNum)
		{
		case 0:
			// The dispatcher only forwards both pointers and the dimensions; reading and writing
			// pixel data happens inside the filter.
			FirstPassBaseFilter(width, height, pdwImage, pdwResult);
			break;
		case 1:
			FirstPassBaseFilter(width, height, pdwImage, pdwResult);
			break;
		case 2:
			AranuvierSkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Applies the same checks as DispatchFirstPass. Cases 0 and 1 run SecondPassBaseFilter, and
	/// case 2 runs LambertEtAlSkeletalFilter.
	/// </summary>
	internal static unsafe void DispatchSecondPass(int width, int height, uint* pdwImage, uint* pdwResult, int algorithmNum)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (pdwImage == null)
		{
			throw new IndexFault();
		}
		if (pdwResult == null)
		{
			throw new IndexFault();
		}
		// Values outside 0..4, such as -1 or 5, throw IndexFault here, so only values from 0 to 4
		// reach the switch.
		if (algorithmNum < 0 || algorithmNum > 4)
		{
			throw new IndexFault();
		}
		switch (algorithmNum)
		{
		case 0:
			SecondPassBaseFilter(width, height, pdwImage, pdwResult);
			break;
		case 1:
			SecondPassBaseFilter(width, height, pdwImage, pdwResult);
			break;
		case 2:
			LambertEtAlSkeletalFilter(width, height, pdwImage, pdwResult);
			break;
		// Only 3 or 4 reach this branch, because the range check above has already removed every
		// other value.
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Third pass: cases 0 and 1 run ZhangSuenSkeletonFilter, and case 2 runs
	/// ThirdPassAlternateFilter. The checks match the earlier passes.
	/// </summary>
	internal static unsafe void DispatchThirdPass(int width, int height, uint* pdwImage, uint* pdwResult, int algorithmNum)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (pdwImage == null)
		{
			throw new IndexFault();
		}
		if (pdwResult == null)
		{
			throw new IndexFault();
		}
		if (algorithmNum < 0 || algorithmNum > 4)
		{
			throw new IndexFault();
		}
		switch (algorithmNum)
		{
		case 0:
			ZhangSuenSkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		case 1:
			ZhangSuenSkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		case 2:
			ThirdPassAlternateFilter(width, height, pdwImage, pdwResult);
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Fourth pass: cases 0 and 1 run ChenZhangParallelFilter, and case 2 runs
	/// HilditchSkeletonFilter.
	/// </summary>
	internal static unsafe void DispatchFourthPass(int width, int height, uint* pdwImage, uint* pdwResult, int algorithmNum)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (pdwImage == null)
		{
			throw new IndexFault();
		}
		if (pdwResult == null)
		{
			throw new IndexFault();
		}
		if (algorithmNum < 0 || algorithmNum > 4)
		{
			throw new IndexFault();
		}
		switch (algorithmNum)
		{
		case 0:
			ChenZhangParallelFilter(width, height, pdwImage, pdwResult);
			break;
		case 1:
			ChenZhangParallelFilter(width, height, pdwImage, pdwResult);
			break;
		case 2:
			HilditchSkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Fifth pass: cases 0 and 1 run GuoHallPart2SkeletonFilter, and case 2 runs
	/// FifthPassAlternateFilter.
	/// </summary>
	internal static unsafe void DispatchFifthPass(int width, int height, uint* pdwImage, uint* pdwResult, int algorithmNum)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (pdwImage == null)
		{
			throw new IndexFault();
		}
		if (pdwResult == null)
		{
			throw new IndexFault();
		}
		if (algorithmNum < 0 || algorithmNum > 4)
		{
			throw new IndexFault();
		}
		switch (algorithmNum)
		{
		case 0:
			GuoHallPart2SkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		case 1:
			GuoHallPart2SkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		case 2:
			FifthPassAlternateFilter(width, height, pdwImage, pdwResult);
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Sixth pass: cases 0 and 1 run GuoHallPart1SkeletonFilter, and case 2 runs
	/// SixthPassAlternateFilter. The Part2 filter is dispatched one pass earlier, in the fifth
	/// pass.
	/// </summary>
	internal static unsafe void DispatchSixthPass(int width, int height, uint* pdwImage, uint* pdwResult, int algorithmNum)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (pdwImage == null)
		{
			throw new IndexFault();
		}
		if (pdwResult == null)
		{
			throw new IndexFault();
		}
		if (algorithmNum < 0 || algorithmNum > 4)
		{
			throw new IndexFault();
		}
		switch (algorithmNum)
		{
		case 0:
			GuoHallPart1SkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		case 1:
			GuoHallPart1SkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		case 2:
			SixthPassAlternateFilter(width, height, pdwImage, pdwResult);
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Seventh pass: cases 0 and 1 run ThinPlusPlusSkeletonFilter, and case 2 runs
	/// SeventhPassAlternateFilter.
	/// </summary>
	internal static unsafe void DispatchSeventhPass(int width, int height, uint* pdwImage, uint* pdwResult, int algorithmNum)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (pdwImage == null)
		{
			throw new IndexFault();
		}
		if (pdwResult == null)
		{
			throw new IndexFault();
		}
		if (algorithmNum < 0 || algorithmNum > 4)
		{
			throw new IndexFault();
		}
		switch (algorithmNum)
		{
		case 0:
			ThinPlusPlusSkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		case 1:
			ThinPlusPlusSkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		case 2:
			SeventhPassAlternateFilter(width, height, pdwImage, pdwResult);
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Eighth pass: cases 0 and 1 run ThinFastSkeletonFilter, and case 2 runs
	/// EighthPassAlternateFilter.
	/// </summary>
	internal static unsafe void DispatchEighthPass(int width, int height, uint* pdwImage, uint* pdwResult, int algorithmNum)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (pdwImage == null)
		{
			throw new IndexFault();
		}
		if (pdwResult == null)
		{
			throw new IndexFault();
		}
		if (algorithmNum < 0 || algorithmNum > 4)
		{
			throw new IndexFault();
		}
		switch (algorithmNum)
		{
		case 0:
			ThinFastSkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		case 1:
			ThinFastSkeletonFilter(width, height, pdwImage, pdwResult);
			break;
		case 2:
			EighthPassAlternateFilter(width, height, pdwImage, pdwResult);
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// An explicit static constructor, even an empty one, keeps the type from being marked
	/// beforefieldinit, so type initialization follows the runtime's first-access rules.
	/// </summary>
	static TransformDispatcher()
	{
	}
}
