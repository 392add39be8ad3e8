internal sealed partial class OperationDispatcher
{
	/// <summary>
	/// Checks its inputs and then sends the width, height and both pixel pointers to one of three
	/// helpers chosen by mode. Width and height must each be at least 1 and neither pointer may be
	/// null, or an IndexFault is thrown before any helper runs.
	/// </summary>
	internal static unsafe void DispatchOperationOne(int width, int height, uint* source, uint* target, int mode, ref bool isFirstMode)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		// This range check and the switch below split bad modes between two exceptions: a mode of
		// -1 or 5 throws IndexFault here, while 3 or 4 passes this check but has no case, so it
		// throws LimitFault at the default.
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
		case 0:
			OperationDispatcher.sh(width, height, source, target);
			// The flag is written only after the helper returns, so if the helper throws, the
			// caller's flag keeps its earlier value.
			isFirstMode = true;
			break;
		case 1:
			OperationDispatcher.g(width, height, source, target);
			isFirstMode = false;
			break;
		case 2:
			OperationDispatcher.o(width, height, source, target);
			isFirstMode = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Has the same checks and the same pattern of exceptions and flag values as
	/// DispatchOperationOne, but sends modes 0, 1 and 2 to si, h and p.
	/// </summary>
	internal static unsafe void DispatchOperationTwo(int width, int height, uint* source, uint* target, int mode, ref bool isFirstMode)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		// Modes 3 and 4 get past this check and end in LimitFault at the default case, not
		// IndexFault.
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
		case 0:
			OperationDispatcher.si(width, height, source, target);
			// Only mode 0 sets the flag to true; modes 1 and 2 set it to false.
			isFirstMode = true;
			break;
		case 1:
			OperationDispatcher.h(width, height, source, target);
			isFirstMode = false;
			break;
		case 2:
			OperationDispatcher.p(width, height, source, target);
			isFirstMode = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Follows the same steps as the other dispatchers, with a, i and q as the helpers for modes 0,
	/// 1 and 2.
	/// </summary>
	internal static unsafe void DispatchOperationThree(int width, int height, uint* source, uint* target, int mode, ref bool isFirstMode)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		// Negative modes and modes above 4 throw IndexFault here; 3 and 4 throw LimitFault below.
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
		case 0:
			OperationDispatcher.a(width, height, source, target);
			isFirstMode = true;
			break;
		case 1:
			OperationDispatcher.i(width, height, source, target);
			isFirstMode = false;
			break;
		case 2:
			OperationDispatcher.q(width, height, source, target);
			isFirstMode = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Uses b, sj and r as the helpers for modes 0 to 2; its checks and flag rules match the
	/// dispatchers above.
	/// </summary>
	internal static unsafe void DispatchOperationFour(int width, int height, uint* source, uint* target, int mode, ref bool isFirstMode)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
		case 0:
			OperationDispatcher.b(width, height, source, target);
			isFirstMode = true;
			break;
		case 1:
			OperationDispatcher.sj(width, height, source, target);
			isFirstMode = false;
			break;
		case 2:
			OperationDispatcher.r(width, height, source, target);
			isFirstMode = false;
			break;
		// Reached only for modes 3 and 4, because every other mode that is out of range has
		// already thrown IndexFault.
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Sends modes 0, 1 and 2 to c, k and s after the shared checks on size, pointers and mode
	/// range.
	/// </summary>
	internal static unsafe void DispatchOperationFive(int width, int height, uint* source, uint* target, int mode, ref bool isFirstMode)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
		case 0:
			OperationDispatcher.c(width, height, source, target);
			// True marks that the mode 0 helper ran and returned.
			isFirstMode = true;
			break;
		case 1:
			OperationDispatcher.k(width, height, source, target);
			isFirstMode = false;
			break;
		case 2:
			OperationDispatcher.s(width, height, source, target);
			isFirstMode = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Sends modes 0, 1 and 2 to d, l and t; any mode that fails the checks leaves the flag
	/// unchanged.
	/// </summary>
	internal static unsafe void DispatchOperationSix(int width, int height, uint* source, uint* target, int mode, ref bool isFirstMode)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
		case 0:
			OperationDispatcher.d(width, height, source, target);
			isFirstMode = true;
			break;
		case 1:
			OperationDispatcher.l(width, height, source, target);
			isFirstMode = false;
			break;
		case 2:
			OperationDispatcher.t(width, height, source, target);
			isFirstMode = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Sends modes 0, 1 and 2 to e, m and u after the same checks as the other dispatchers.
	/// </summary>
	internal static unsafe void DispatchOperationSeven(int width, int height, uint* source, uint* target, int mode, ref bool isFirstMode)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
		case 0:
			OperationDispatcher.e(width, height, source, target);
			isFirstMode = true;
			break;
		case 1:
			OperationDispatcher.m(width, height, source, target);
			isFirstMode = false;
			break;
		case 2:
			OperationDispatcher.u(width, height, source, target);
			isFirstMode = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Sends modes 0, 1 and 2 to f, n and v, and sets the flag only for those three modes.
	/// </summary>
	internal static unsafe void DispatchOperationEight(int width, int height, uint* source, uint* target, int mode, ref bool isFirstMode)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
		case 0:
			OperationDispatcher.f(width, height, source, target);
			isFirstMode = true;
			break;
		case 1:
			OperationDispatcher.n(width, height, source, target);
			isFirstMode = false;
			break;
		case 2:
			OperationDispatcher.v(width, height, source, target);
			isFirstMode = false;
			break;
		// Modes 3 and 4 end here with LimitFault, after passing the range check above.
		default:
			throw new LimitFault();
		}
	}
}
