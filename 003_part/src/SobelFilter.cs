internal sealed partial class SobelFilter
{
	static SobelFilter()
	{
	}

	/// <summary>
	/// Checks its arguments in a fixed order, then passes the same width, height and pointers to
	/// one of three routines chosen by mode. The first failed check decides which exception
	/// escapes. Flag is written only after the chosen routine returns, so if anything throws, the
	/// caller's flag keeps its old value.
	/// </summary>
	internal unsafe static void EncodeByMode(int width, int height, uint* source, uint* destination, int mode, ref bool flag)
	{
		// Dimensions are only required to be positive and pointers only non-null. Nothing here
		// compares the buffers' lengths with width times height.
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
		// The range check admits 0 through 4, but only 0, 1 and 2 have cases. Mode 3 or 4 passes
		// this test, reaches default and throws InvalidStateException instead of
		// InvalidArgumentException.
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		switch (mode)
		{
		// Mode 0 is the only branch that sets flag to true. Modes 1 and 2 set it to false, so
		// afterwards flag tells the caller whether mode 0 ran.
		case 0:
			ApplySobelFilter4(width, height, source, destination);
			flag = true;
			return;
		case 1:
			ApplySobel4(width, height, source, destination);
			flag = false;
			return;
		case 2:
			ApplyCombinedSobelEdges(width, height, source, destination);
			flag = false;
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Uses the same check sequence and flag rule as EncodeByMode, but dispatches to its own three
	/// routines.
	/// </summary>
	internal unsafe static void DecodeByMode(int width, int height, uint* source, uint* destination, int mode, ref bool flag)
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
		// For example, mode 5 fails here with InvalidArgumentException, while mode 4 passes and
		// ends in the default branch.
		if (mode < 0 || mode > 4)
		{
			throw new InvalidArgumentException();
		}
		switch (mode)
		{
		// Mode 0 sets flag to true and the other handled modes set it to false, matching the other
		// dispatchers.
		case 0:
			ComputeSobelEdges(width, height, source, destination);
			flag = true;
			return;
		case 1:
			ApplySobelLookup(width, height, source, destination);
			flag = false;
			return;
		case 2:
			ApplyEdgeFilter4(width, height, source, destination);
			flag = false;
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Follows the shared pattern: validate, dispatch on mode, then record whether mode 0 was
	/// taken.
	/// </summary>
	internal unsafe static void TransformByMode(int width, int height, uint* source, uint* destination, int mode, ref bool flag)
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
		// The source and destination pointers go to the routine unchanged, so any bounds the
		// routine needs rest on the caller.
		switch (mode)
		{
		case 0:
			ComputeSobelMagnitude(width, height, source, destination);
			flag = true;
			return;
		case 1:
			ApplyEdgeFilter3(width, height, source, destination);
			flag = false;
			return;
		case 2:
			ApplySobel7(width, height, source, destination);
			flag = false;
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Same shape as the other dispatchers. Only the three routines for modes 0 to 2 differ.
	/// </summary>
	internal unsafe static void FilterByMode(int width, int height, uint* source, uint* destination, int mode, ref bool flag)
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
		// A negative mode never reaches this switch, because the range check above has already
		// thrown.
		switch (mode)
		{
		case 0:
			ApplySobel6(width, height, source, destination);
			flag = true;
			return;
		case 1:
			ApplySobelFilter5(width, height, source, destination);
			flag = false;
			return;
		case 2:
			ApplySobelEdges3(width, height, source, destination);
			flag = false;
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Validates as the others do. Mode 0 ends with flag true, modes 1 and 2 with flag false.
	/// </summary>
	internal unsafe static void ReduceByMode(int width, int height, uint* source, uint* destination, int mode, ref bool flag)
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
		// A mode of 3 or 4 falls through to default here as well.
		switch (mode)
		{
		case 0:
			ApplySobel5(width, height, source, destination);
			flag = true;
			return;
		case 1:
			ApplySobelFilter(width, height, source, destination);
			flag = false;
			return;
		case 2:
			ApplySobel3(width, height, source, destination);
			flag = false;
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Dispatches like the other methods and leaves flag untouched on any exception.
	/// </summary>
	internal unsafe static void ScaleByMode(int width, int height, uint* source, uint* destination, int mode, ref bool flag)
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
		// Each case returns right after setting flag, so no case falls into the next.
		switch (mode)
		{
		case 0:
			ApplySobelFilter6(width, height, source, destination);
			flag = true;
			return;
		case 1:
			ApplySobel2(width, height, source, destination);
			flag = false;
			return;
		case 2:
			ApplySobelEdges(width, height, source, destination);
			flag = false;
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Same validation and flag rule. The routines for modes 0 to 2 are specific to this method.
	/// </summary>
	internal unsafe static void MeasureByMode(int width, int height, uint* source, uint* destination, int mode, ref bool flag)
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
		// With width 1, height 1, non-null pointers and mode 2, this calls ApplyEdgeFilter2 and
		// sets flag to false.
		switch (mode)
		{
		case 0:
			ApplyEdgeFilter(width, height, source, destination);
			flag = true;
			return;
		case 1:
			ApplySobelFilter2(width, height, source, destination);
			flag = false;
			return;
		case 2:
			ApplyEdgeFilter2(width, height, source, destination);
			flag = false;
			return;
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// The last dispatcher, built the same way as the others.
	/// </summary>
	internal unsafe static void SampleByMode(int width, int height, uint* source, uint* destination, int mode, ref bool flag)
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
		// Mode 0 calls ApplySobel and sets flag to true. Modes 3 and 4 reach default and throw
		// InvalidStateException.
		switch (mode)
		{
		case 0:
			ApplySobel(width, height, source, destination);
			flag = true;
			return;
		case 1:
			ApplySobelFilter3(width, height, source, destination);
			flag = false;
			return;
		case 2:
			ApplySobelEdges2(width, height, source, destination);
			flag = false;
			return;
		default:
			throw new InvalidStateException();
		}
	}
}
