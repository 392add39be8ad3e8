internal sealed partial class SobelEdgeFilter3 {
	/// <summary>
	/// Checks both sizes, both pointers and the mode, then passes all four data arguments unchanged
	/// to one helper picked by mode. Modes 0 and 1 call ApplyEdgeFilter2, and mode 2 calls
	/// ApplySobelFilter2. This method never reads or writes through the pointers and does not check
	/// buffer lengths against the sizes, so the caller must make sure both buffers are large enough
	/// for whatever the helper needs.
	/// </summary>
	internal static unsafe void DispatchRowTransform(int dimension1, int dimension2, uint* source_image_fragment, uint* target_slice_of_memory_space, int mode)
	{
		// Both sizes must be at least 1, so zero or negative values throw
		// InvalidArgumentException. The checks run in order, so a call with several bad arguments
		// reports only the first one.
		if (dimension1 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (dimension2 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source_image_fragment == null)
		{
			throw new InvalidArgumentException();
		}
		if (target_slice_of_memory_space == null)
		{
			throw new InvalidArgumentException();
		}
		// This range check accepts 0 through 4, but the switch below handles only 0, 1 and 2. For
		// example, mode 3 passes here and then throws InvalidStateException from the default
		// branch instead of InvalidArgumentException.
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int alpha = mode;
		switch (alpha)
		{
		// Modes 0 and 1 take the same path, so a caller gets the same result from either.
		case 0:
			ApplyEdgeFilter2(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 1:
			ApplyEdgeFilter2(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 2:
			ApplySobelFilter2(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		// Only modes 3 and 4 reach this branch, because the range check has already rejected every
		// other value outside 0 to 2.
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Uses the same argument checks and the same mode-to-branch pattern as DispatchRowTransform,
	/// but calls different helpers: modes 0 and 1 call ApplySobelEdges2, and mode 2 calls
	/// DetectAlphaEdges.
	/// </summary>
	internal static unsafe void DispatchColumnTransform(int dimension1, int dimension2, uint* source_image_fragment, uint* target_slice_of_memory_space, int mode)
	{
		if (dimension1 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (dimension2 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source_image_fragment == null)
		{
			throw new InvalidArgumentException();
		}
		if (target_slice_of_memory_space == null)
		{
			throw new InvalidArgumentException();
		}
		// Modes 3 and 4 pass this check and then fail below with InvalidStateException.
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int alpha = mode;
		switch (alpha)
		{
		case 0:
			ApplySobelEdges2(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 1:
			ApplySobelEdges2(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 2:
			DetectAlphaEdges(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Follows the same pattern: modes 0 and 1 call ApplySobel, mode 2 calls ApplyEdgeFilter, and
	/// modes 3 and 4 end in InvalidStateException. Every check runs before any helper is called, so
	/// a rejected call leaves the target memory untouched.
	/// </summary>
	internal static unsafe void DispatchBlockTransform(int dimension1, int dimension2, uint* source_image_fragment, uint* target_slice_of_memory_space, int mode)
	{
		if (dimension1 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (dimension2 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source_image_fragment == null)
		{
			throw new InvalidArgumentException();
		}
		if (target_slice_of_memory_space == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int alpha = mode;
		switch (alpha)
		{
		case 0:
			ApplySobel(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 1:
			ApplySobel(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 2:
			ApplyEdgeFilter(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Calls ApplySobelFilter for modes 0 and 1 and ApplySobel4 for mode 2, after the same five
	/// checks. A null pointer or a size below 1 throws InvalidArgumentException.
	/// </summary>
	internal static unsafe void DispatchTileTransform(int dimension1, int dimension2, uint* source_image_fragment, uint* target_slice_of_memory_space, int mode)
	{
		if (dimension1 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (dimension2 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source_image_fragment == null)
		{
			throw new InvalidArgumentException();
		}
		if (target_slice_of_memory_space == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int alpha = mode;
		switch (alpha)
		{
		case 0:
			ApplySobelFilter(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 1:
			ApplySobelFilter(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 2:
			ApplySobel4(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		default:
			// Only modes 3 and 4 reach this branch, as in the other dispatch methods.
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Calls ApplySobel2 for modes 0 and 1 and ApplySobel5 for mode 2. The two sizes are passed in
	/// their given order, so swapping them at the call site changes what the helper receives.
	/// </summary>
	internal static unsafe void DispatchStripeTransform(int dimension1, int dimension2, uint* source_image_fragment, uint* target_slice_of_memory_space, int mode)
	{
		if (dimension1 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (dimension2 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source_image_fragment == null)
		{
			throw new InvalidArgumentException();
		}
		if (target_slice_of_memory_space == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int alpha = mode;
		switch (alpha)
		{
		case 0:
			ApplySobel2(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 1:
			ApplySobel2(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 2:
			ApplySobel5(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Calls ApplyEdgeDetection for modes 0 and 1 and ApplySobel6 for mode 2, after the shared
	/// checks.
	/// </summary>
	internal static unsafe void DispatchPlaneTransform(int dimension1, int dimension2, uint* source_image_fragment, uint* target_slice_of_memory_space, int mode)
	{
		if (dimension1 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (dimension2 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source_image_fragment == null)
		{
			throw new InvalidArgumentException();
		}
		if (target_slice_of_memory_space == null)
		{
			throw new InvalidArgumentException();
		}
		// This check accepts five values, but only three of them lead to a helper call.
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int alpha = mode;
		switch (alpha)
		{
		case 0:
			ApplyEdgeDetection(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 1:
			ApplyEdgeDetection(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 2:
			ApplySobel6(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Calls ApplySobelEdges for modes 0 and 1 and ComputeEdgeMap for mode 2. Source and target go
	/// to the helper as given, and nothing here stops them from pointing at the same memory.
	/// </summary>
	internal static unsafe void DispatchWindowTransform(int dimension1, int dimension2, uint* source_image_fragment, uint* target_slice_of_memory_space, int mode)
	{
		if (dimension1 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (dimension2 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source_image_fragment == null)
		{
			throw new InvalidArgumentException();
		}
		if (target_slice_of_memory_space == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int alpha = mode;
		switch (alpha)
		{
		case 0:
			ApplySobelEdges(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 1:
			ApplySobelEdges(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 2:
			ComputeEdgeMap(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Calls ApplySobel3 for modes 0 and 1 and ApplyEdgeFilter3 for mode 2. Any change to the
	/// accepted mode range should be made in the range check and in the switch cases together.
	/// </summary>
	internal static unsafe void DispatchFrameTransform(int dimension1, int dimension2, uint* source_image_fragment, uint* target_slice_of_memory_space, int mode)
	{
		if (dimension1 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (dimension2 < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source_image_fragment == null)
		{
			throw new InvalidArgumentException();
		}
		if (target_slice_of_memory_space == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int alpha = mode;
		switch (alpha)
		{
		case 0:
			ApplySobel3(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 1:
			ApplySobel3(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		case 2:
			ApplyEdgeFilter3(dimension1, dimension2, source_image_fragment, target_slice_of_memory_space);
			return;
		// Reached by modes 3 and 4, which throw InvalidStateException rather than
		// InvalidArgumentException.
		default:
			throw new InvalidStateException();
		}
	}
}
