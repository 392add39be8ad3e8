internal sealed partial class SobelEdgeFilter
{
	static SobelEdgeFilter()
	{
	}

	/// <summary>
	/// Checks the arguments, then passes the same four arguments to one of three routines chosen by
	/// operation. The ref flag tells the caller whether the case-0 routine ran. On any exception,
	/// primaryApplied keeps whatever value the caller passed in, because every throw comes before
	/// an assignment.
	/// </summary>
	internal unsafe static void DispatchOperationSet1(int width, int height, uint* sourcePixels, uint* targetPixels, int operation, ref bool primaryApplied)
	{
		checked
		{
			// Width and height must each be at least 1, so a zero or negative size throws before
			// either pointer is looked at or any routine is called.
			if (width < 1)
			{
				throw new InvalidArgumentException();
			}
			if (height < 1)
			{
				throw new InvalidArgumentException();
			}
			// Only a null pointer is rejected here; a non-null pointer goes straight to the chosen
			// routine.
			if ((void*)sourcePixels == null)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)targetPixels == null)
			{
				throw new InvalidArgumentException();
			}
			// The accepted range is 0 to 4, but the switch below has cases only for 0, 1 and 2.
			// For example, operation 3 or 4 passes this check, reaches default and throws
			// InvalidStateException rather than InvalidArgumentException.
			if (operation < 0 || operation > 4)
			{
				throw new InvalidArgumentException();
			}
			int num = operation;
			switch (num)
			{
			// Case 0 is the only branch that sets primaryApplied to true; cases 1 and 2 clear it.
			// For example, operation 0 runs ApplySobel4 and leaves the flag true, while operation
			// 2 runs FilterEdges and leaves it false.
			case 0:
				ApplySobel4(width, height, sourcePixels, targetPixels);
				primaryApplied = true;
				return;
			case 1:
				DetectEdges(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			case 2:
				FilterEdges(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			// This branch is reached for operation values 3 and 4, which passed the range check
			// above.
			default:
				throw new InvalidStateException();
			}
		}
	}

	/// <summary>
	/// Applies the same checks, the same 0 to 4 range and the same flag rule as
	/// DispatchOperationSet1. Only the routines differ: 0 runs ApplySobel6 and sets the flag, 1
	/// runs ApplyEdgeFilter4 and 2 runs ApplySobel2.
	/// </summary>
	internal unsafe static void DispatchOperationSet2(int width, int height, uint* sourcePixels, uint* targetPixels, int operation, ref bool primaryApplied)
	{
		checked
		{
			if (width < 1)
			{
				throw new InvalidArgumentException();
			}
			if (height < 1)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)sourcePixels == null)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)targetPixels == null)
			{
				throw new InvalidArgumentException();
			}
			// Values 3 and 4 pass here and throw at default, as in the first dispatcher.
			if (operation < 0 || operation > 4)
			{
				throw new InvalidArgumentException();
			}
			int num = operation;
			switch (num)
			{
			case 0:
				ApplySobel6(width, height, sourcePixels, targetPixels);
				primaryApplied = true;
				return;
			case 1:
				ApplyEdgeFilter4(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			case 2:
				ApplySobel2(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			default:
				throw new InvalidStateException();
			}
		}
	}

	/// <summary>
	/// Follows the same validation and flag rule. Operation 0 runs ApplySobel5 and sets
	/// primaryApplied; 1 runs ProcessEdges2 and 2 runs ProcessEdges, and both clear the flag.
	/// </summary>
	internal unsafe static void DispatchOperationSet3(int width, int height, uint* sourcePixels, uint* targetPixels, int operation, ref bool primaryApplied)
	{
		checked
		{
			if (width < 1)
			{
				throw new InvalidArgumentException();
			}
			if (height < 1)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)sourcePixels == null)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)targetPixels == null)
			{
				throw new InvalidArgumentException();
			}
			if (operation < 0 || operation > 4)
			{
				throw new InvalidArgumentException();
			}
			int num = operation;
			switch (num)
			{
			// The true flag marks only this branch, so callers can tell the case-0 routine apart
			// from the other two.
			case 0:
				ApplySobel5(width, height, sourcePixels, targetPixels);
				primaryApplied = true;
				return;
			case 1:
				ProcessEdges2(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			case 2:
				ProcessEdges(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			default:
				throw new InvalidStateException();
			}
		}
	}

	/// <summary>
	/// Follows the same validation and flag rule. Operation 0 runs ApplySobel3 and sets the flag; 1
	/// runs ApplyEdgeFilter and 2 runs ApplyEdgeFilter3, and both clear it.
	/// </summary>
	internal unsafe static void DispatchOperationSet4(int width, int height, uint* sourcePixels, uint* targetPixels, int operation, ref bool primaryApplied)
	{
		checked
		{
			if (width < 1)
			{
				throw new InvalidArgumentException();
			}
			if (height < 1)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)sourcePixels == null)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)targetPixels == null)
			{
				throw new InvalidArgumentException();
			}
			if (operation < 0 || operation > 4)
			{
				throw new InvalidArgumentException();
			}
			int num = operation;
			switch (num)
			{
			case 0:
				ApplySobel3(width, height, sourcePixels, targetPixels);
				primaryApplied = true;
				return;
			case 1:
				ApplyEdgeFilter(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			case 2:
				ApplyEdgeFilter3(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			default:
				throw new InvalidStateException();
			}
		}
	}

	/// <summary>
	/// Follows the same validation and flag rule. Operation 0 runs ApplySobelEdges and sets the
	/// flag; 1 runs ApplySobelFilter and 2 runs ApplySobel, and both clear it.
	/// </summary>
	internal unsafe static void DispatchOperationSet5(int width, int height, uint* sourcePixels, uint* targetPixels, int operation, ref bool primaryApplied)
	{
		checked
		{
			if (width < 1)
			{
				throw new InvalidArgumentException();
			}
			if (height < 1)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)sourcePixels == null)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)targetPixels == null)
			{
				throw new InvalidArgumentException();
			}
			if (operation < 0 || operation > 4)
			{
				throw new InvalidArgumentException();
			}
			int num = operation;
			switch (num)
			{
			case 0:
				ApplySobelEdges(width, height, sourcePixels, targetPixels);
				primaryApplied = true;
				return;
			case 1:
				ApplySobelFilter(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			case 2:
				ApplySobel(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			default:
				throw new InvalidStateException();
			}
		}
	}

	/// <summary>
	/// Follows the same validation and flag rule. Operation 0 runs ApplySobel7 and sets the flag; 1
	/// runs ApplySobelFilter2 and 2 runs ApplyEdgeFilter5, and both clear it.
	/// </summary>
	internal unsafe static void DispatchOperationSet6(int width, int height, uint* sourcePixels, uint* targetPixels, int operation, ref bool primaryApplied)
	{
		checked
		{
			if (width < 1)
			{
				throw new InvalidArgumentException();
			}
			if (height < 1)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)sourcePixels == null)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)targetPixels == null)
			{
				throw new InvalidArgumentException();
			}
			if (operation < 0 || operation > 4)
			{
				throw new InvalidArgumentException();
			}
			int num = operation;
			switch (num)
			{
			case 0:
				ApplySobel7(width, height, sourcePixels, targetPixels);
				primaryApplied = true;
				return;
			case 1:
				ApplySobelFilter2(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			case 2:
				ApplyEdgeFilter5(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			default:
				throw new InvalidStateException();
			}
		}
	}

	/// <summary>
	/// Follows the same validation and flag rule. Operation 0 runs ApplySobel8 and sets the flag; 1
	/// runs DetectEdges2 and 2 runs ApplyEdgeFilter6, and both clear it.
	/// </summary>
	internal unsafe static void DispatchOperationSet7(int width, int height, uint* sourcePixels, uint* targetPixels, int operation, ref bool primaryApplied)
	{
		checked
		{
			if (width < 1)
			{
				throw new InvalidArgumentException();
			}
			if (height < 1)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)sourcePixels == null)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)targetPixels == null)
			{
				throw new InvalidArgumentException();
			}
			if (operation < 0 || operation > 4)
			{
				throw new InvalidArgumentException();
			}
			int num = operation;
			switch (num)
			{
			case 0:
				ApplySobel8(width, height, sourcePixels, targetPixels);
				primaryApplied = true;
				return;
			case 1:
				DetectEdges2(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			case 2:
				ApplyEdgeFilter6(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			default:
				throw new InvalidStateException();
			}
		}
	}

	/// <summary>
	/// Follows the same validation and flag rule. Operation 0 runs ApplySobel9 and sets the flag; 1
	/// runs ApplySobelFilter3 and 2 runs ApplySobel11, and both clear it.
	/// </summary>
	internal unsafe static void DispatchOperationSet8(int width, int height, uint* sourcePixels, uint* targetPixels, int operation, ref bool primaryApplied)
	{
		checked
		{
			if (width < 1)
			{
				throw new InvalidArgumentException();
			}
			if (height < 1)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)sourcePixels == null)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)targetPixels == null)
			{
				throw new InvalidArgumentException();
			}
			if (operation < 0 || operation > 4)
			{
				throw new InvalidArgumentException();
			}
			int num = operation;
			switch (num)
			{
			case 0:
				ApplySobel9(width, height, sourcePixels, targetPixels);
				primaryApplied = true;
				return;
			case 1:
				ApplySobelFilter3(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			case 2:
				ApplySobel11(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			default:
				throw new InvalidStateException();
			}
		}
	}

	/// <summary>
	/// Follows the same validation and flag rule. Operation 0 runs ApplyEdgeFilter2 and sets the
	/// flag; 1 runs ApplySobel10 and 2 runs ApplySobelEdges2, and both clear it.
	/// </summary>
	internal unsafe static void DispatchOperationSet9(int width, int height, uint* sourcePixels, uint* targetPixels, int operation, ref bool primaryApplied)
	{
		checked
		{
			if (width < 1)
			{
				throw new InvalidArgumentException();
			}
			if (height < 1)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)sourcePixels == null)
			{
				throw new InvalidArgumentException();
			}
			if ((void*)targetPixels == null)
			{
				throw new InvalidArgumentException();
			}
			if (operation < 0 || operation > 4)
			{
				throw new InvalidArgumentException();
			}
			int num = operation;
			switch (num)
			{
			// The flag follows the case number, not the routine's name, so it is set here even
			// though this routine is not one of the ApplySobel-numbered ones.
			case 0:
				ApplyEdgeFilter2(width, height, sourcePixels, targetPixels);
				primaryApplied = true;
				return;
			case 1:
				ApplySobel10(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			case 2:
				ApplySobelEdges2(width, height, sourcePixels, targetPixels);
				primaryApplied = false;
				return;
			// Operation 3 or 4 ends here with InvalidStateException and leaves primaryApplied
			// unchanged, just as in the other eight dispatchers.
			default:
				throw new InvalidStateException();
			}
		}
	}
}
