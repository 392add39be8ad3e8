internal sealed partial class EdgeDetector
{
	static EdgeDetector()
	{
	}

	/// <summary>
	/// Checks the size, both buffer pointers and mode, then passes the same four arguments to one
	/// of two routines picked by mode. The checks never look at how long either buffer is.
	/// </summary>
	internal unsafe static void RunTransformStage(int width, int height, uint* source, uint* destination, int mode)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destination == null)
		{
			throw new InvalidArgumentException();
		}
		// The range check lets 0 to 4 through, but the switch below handles only 0, 1 and 2. For
		// example, mode 3 passes here, falls to the default branch and throws
		// InvalidStateException rather than InvalidArgumentException.
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int selector = mode;
		switch (selector)
		{
		// Modes 0 and 1 share one path, so the routine cannot tell them apart.
		case 0:
		case 1:
			ComputeEdges(width, height, source, destination);
			break;
		case 2:
			DetectEdges(width, height, source, destination);
			break;
		// Reached only by modes 3 and 4, because every other value was rejected by the range check
		// above.
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Uses the same checks and the same dispatch shape as RunTransformStage, with its own pair of
	/// routines.
	/// </summary>
	internal unsafe static void RunInverseTransformStage(int width, int height, uint* source, uint* destination, int mode)
	{
		// The checks run in a fixed order, and each one throws the same exception type. With width
		// 0 and a null source, the width check fires first.
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destination == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int selector = mode;
		switch (selector)
		{
		case 0:
		case 1:
			ComputeEdges2(width, height, source, destination);
			break;
		case 2:
			Apply(width, height, source, destination);
			break;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Same checks as the other stages. Modes 0 and 1 go to ApplySobel and mode 2 goes to
	/// ConvolveImage.
	/// </summary>
	internal unsafe static void RunQuantizeStage(int width, int height, uint* source, uint* destination, int mode)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destination == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		// The switch runs on a copy of mode. Modes 3 and 4 reach the default branch.
		int selector = mode;
		switch (selector)
		{
		case 0:
		case 1:
			ApplySobel(width, height, source, destination);
			break;
		case 2:
			ConvolveImage(width, height, source, destination);
			break;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Same checks as the other stages, with ApplyEdgeFilter for modes 0 and 1 and ProcessEdges for
	/// mode 2.
	/// </summary>
	internal unsafe static void RunDequantizeStage(int width, int height, uint* source, uint* destination, int mode)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destination == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int selector = mode;
		switch (selector)
		{
		case 0:
		case 1:
			ApplyEdgeFilter(width, height, source, destination);
			break;
		case 2:
			ProcessEdges(width, height, source, destination);
			break;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Same validation and two-way dispatch, routing to ApplySobel2 or ComputeEdgeMap.
	/// </summary>
	internal unsafe static void RunShiftStage(int width, int height, uint* source, uint* destination, int mode)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destination == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int selector = mode;
		switch (selector)
		{
		case 0:
		case 1:
			ApplySobel2(width, height, source, destination);
			break;
		case 2:
			ComputeEdgeMap(width, height, source, destination);
			break;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Same validation and two-way dispatch, routing to ApplyScharrFilter or ApplySobelEdgeFilter.
	/// </summary>
	internal unsafe static void RunScaleStage(int width, int height, uint* source, uint* destination, int mode)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destination == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int selector = mode;
		switch (selector)
		{
		case 0:
		case 1:
			ApplyScharrFilter(width, height, source, destination);
			break;
		case 2:
			ApplySobelEdgeFilter(width, height, source, destination);
			break;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Same validation and two-way dispatch, routing to ApplySobel3 or ComputeSobelEdges.
	/// </summary>
	internal unsafe static void RunPackStage(int width, int height, uint* source, uint* destination, int mode)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destination == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int selector = mode;
		switch (selector)
		{
		case 0:
		case 1:
			ApplySobel3(width, height, source, destination);
			break;
		case 2:
			ComputeSobelEdges(width, height, source, destination);
			break;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Same validation and two-way dispatch, routing to ApplySobelFilter or ApplySobel4.
	/// </summary>
	internal unsafe static void RunUnpackStage(int width, int height, uint* source, uint* destination, int mode)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destination == null)
		{
			throw new InvalidArgumentException();
		}
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		int selector = mode;
		switch (selector)
		{
		case 0:
		case 1:
			ApplySobelFilter(width, height, source, destination);
			break;
		case 2:
			ApplySobel4(width, height, source, destination);
			break;
		// As in every stage here, modes 3 and 4 end in InvalidStateException, so a caller sees a
		// different exception type than for mode 5 or a negative mode.
		default:
			throw new InvalidStateException();
		}
	}
}
