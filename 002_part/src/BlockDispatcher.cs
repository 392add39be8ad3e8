internal sealed partial class BlockDispatcher
{
	/// <summary>
	/// Each method in this class has the same shape: it checks the arguments, then passes width,
	/// height, source and destination unchanged to one of two helpers chosen by mode. Here that
	/// pair is f and o.
	/// </summary>
	internal static unsafe void TransformVertical(int width, int height, uint* source, uint* destination, int mode)
	{
		// The checks run in a fixed order: width, height, source, destination, mode. The first one
		// that fails throws IndexFault, so width 0 with a null source is caught by the width
		// check. Pointers are only checked for null; buffer lengths are not checked here.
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
		if (destination == null)
		{
			throw new IndexFault();
		}
		// Accepts 0 through 4. Mode -1 or 5 throws IndexFault, while 3 and 4 pass this check and
		// throw LimitFault in the switch below.
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
			// Modes 0 and 1 share a branch, so mode 1 calls f exactly as mode 0 does.
			case 0:
			case 1:
				f(width, height, source, destination);
				return;
			case 2:
				o(width, height, source, destination);
				return;
			// Only modes 3 and 4 can reach this branch, because the range check has already
			// rejected everything outside 0 to 4.
			default:
				throw new LimitFault();
		}
	}

	/// <summary>
	/// Same checks and error order as TransformVertical. Modes 0 and 1 go to h, mode 2 goes to q,
	/// and modes 3 and 4 throw LimitFault.
	/// </summary>
	internal static unsafe void TransformHorizontal(int width, int height, uint* source, uint* destination, int mode)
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
		if (destination == null)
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
			case 1:
				h(width, height, source, destination);
				return;
			case 2:
				q(width, height, source, destination);
				return;
			default:
				throw new LimitFault();
		}
	}

	/// <summary>
	/// Same checks as above. Modes 0 and 1 go to g, mode 2 goes to m, and modes 3 and 4 throw
	/// LimitFault.
	/// </summary>
	internal static unsafe void ScaleBlock(int width, int height, uint* source, uint* destination, int mode)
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
		if (destination == null)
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
			case 1:
				g(width, height, source, destination);
				return;
			case 2:
				m(width, height, source, destination);
				return;
			default:
				throw new LimitFault();
		}
	}

	/// <summary>
	/// Same checks as above. Modes 0 and 1 go to d, mode 2 goes to n, and modes 3 and 4 throw
	/// LimitFault.
	/// </summary>
	internal static unsafe void DiffBlock(int width, int height, uint* source, uint* destination, int mode)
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
		if (destination == null)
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
			case 1:
				d(width, height, source, destination);
				return;
			case 2:
				n(width, height, source, destination);
				return;
			default:
				throw new LimitFault();
		}
	}

	/// <summary>
	/// Same checks as above. Modes 0 and 1 go to e, mode 2 goes to p, and modes 3 and 4 throw
	/// LimitFault.
	/// </summary>
	internal static unsafe void PackBlock(int width, int height, uint* source, uint* destination, int mode)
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
		if (destination == null)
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
			case 1:
				e(width, height, source, destination);
				return;
			case 2:
				p(width, height, source, destination);
				return;
			default:
				throw new LimitFault();
		}
	}

	/// <summary>
	/// Same checks as above. Modes 0 and 1 go to te, mode 2 goes to i, and modes 3 and 4 throw
	/// LimitFault.
	/// </summary>
	internal static unsafe void UnpackBlock(int width, int height, uint* source, uint* destination, int mode)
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
		if (destination == null)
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
			case 1:
				te(width, height, source, destination);
				return;
			case 2:
				i(width, height, source, destination);
				return;
			default:
				throw new LimitFault();
		}
	}

	/// <summary>
	/// Same checks as above. Modes 0 and 1 go to a, mode 2 goes to j, and modes 3 and 4 throw
	/// LimitFault.
	/// </summary>
	internal static unsafe void FilterBlock(int width, int height, uint* source, uint* destination, int mode)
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
		if (destination == null)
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
			case 1:
				a(width, height, source, destination);
				return;
			case 2:
				j(width, height, source, destination);
				return;
			default:
				throw new LimitFault();
		}
	}

	/// <summary>
	/// Same checks as above. Modes 0 and 1 go to b, mode 2 goes to k, and modes 3 and 4 throw
	/// LimitFault.
	/// </summary>
	internal static unsafe void ReduceBlock(int width, int height, uint* source, uint* destination, int mode)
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
		if (destination == null)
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
			case 1:
				b(width, height, source, destination);
				return;
			case 2:
				k(width, height, source, destination);
				return;
			default:
				throw new LimitFault();
		}
	}

	/// <summary>
	/// Same checks as above. Modes 0 and 1 go to c, mode 2 goes to tf, and modes 3 and 4 throw
	/// LimitFault.
	/// </summary>
	internal static unsafe void ComputeBlock(int width, int height, uint* source, uint* destination, int mode)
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
		if (destination == null)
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
			case 1:
				c(width, height, source, destination);
				return;
			case 2:
				tf(width, height, source, destination);
				return;
			default:
				throw new LimitFault();
		}
	}
}
