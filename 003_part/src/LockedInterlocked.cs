#pragma warning disable 0105
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;



#pragma warning restore 0105
#pragma warning disable 0219, 1573, 1570, 1584, 1591, 1658

internal sealed class LockedInterlocked
{

#pragma warning restore 1591

    /// <summary>
    /// Each lock is static and shared by every location of its type. Callers on unrelated values
    /// still wait on one another.
    /// </summary>
    private static CriticalLock LongLock;
    private static CriticalLock PointerLock;
#pragma warning disable 1591
    static LockedInterlocked()
    {
        LongLock = new CriticalLock();
        PointerLock = new CriticalLock();
    }


    /// <summary>
    /// Retries the compare-exchange until no other thread has changed the value in between. It
    /// returns the new sum. The backoff object is created only after the first lost race.
    /// </summary>
    public static int InterlockedAdd(ref int location, int value)
    {
        SpinLimiter backoff = null;
        int original = 0;
        int result = 0;
        while (true)
        {
            original = location;
            result = original + value;
            if (System.Threading.Interlocked.CompareExchange(ref location, result, original) == original)
            {
                return result;
            }
            if (backoff == null)
            {
                backoff = new SpinLimiter();
            }
            backoff.Spin();
        }
    }


    /// <summary>
    /// 64-bit reads and writes all go through the one LongLock, so a reader never sees half of an
    /// update made by these methods. Plain access from elsewhere is not covered.
    /// </summary>
    public static long ExchangeLong(ref long location, long value)
    {
        int lockToken = 0;
        long original = 0L;
        try
        {
            LongLock.Enter(ref lockToken);
            original = location;
            location = value;
        }
        finally
        {
            LongLock.Exit(lockToken);
        }
        return original;
    }


    /// <summary>
    /// Returns the value seen before the compare. The store happens only when that value equals
    /// comparand.
    /// </summary>
    public static long CompareExchangeLong(ref long location, long value, long comparand)
    {
        int lockToken = 0;
        long original = 0L;
        try
        {
            LongLock.Enter(ref lockToken);
            original = location;
            if (location == comparand)
            {
                location = value;
            }
        }
        finally
        {
            LongLock.Exit(lockToken);
        }
        return original;
    }


    public static long IncrementLong(ref long location)
    {
        int lockToken = 0;
        try
        {
            LongLock.Enter(ref lockToken);
            location++;
        }
        finally
        {
            LongLock.Exit(lockToken);
        }
        return location;
    }


    public static long DecrementLong(ref long location)
    {
        int lockToken = 0;
        try
        {
            LongLock.Enter(ref lockToken);
            location--;
        }
        finally
        {
            LongLock.Exit(lockToken);
        }
        return location;
    }


    public static long AddLong(ref long location, long value)
    {
        int lockToken = 0;
        try
        {
            LongLock.Enter(ref lockToken);
            location += value;
        }
        finally
        {
            LongLock.Exit(lockToken);
        }
        return location;
    }


    /// <summary>
    /// The read also goes through the lock so that it is whole with respect to the writers above.
    /// </summary>
    public static long ReadLong(ref long location)
    {
        int lockToken = 0;
        long result = 0L;
        try
        {
            LongLock.Enter(ref lockToken);
            result = location;
        }
        finally
        {
            LongLock.Exit(lockToken);
        }
        return result;
    }


    /// <summary>
    /// These use a separate PointerLock, so pointer operations never wait on the long ones.
    /// </summary>
    public static nint ExchangeIntPtr(ref nint location, nint value)
    {
        int lockToken = 0;
        nint original = System.IntPtr.Zero;
        try
        {
            PointerLock.Enter(ref lockToken);
            original = location;
            location = value;
        }
        finally
        {
            PointerLock.Exit(lockToken);
        }
        return original;
    }


    public static nint CompareExchangeIntPtr(ref nint location, nint value, System.IntPtr comparand)
    {
        int lockToken = 0;
        nint original = System.IntPtr.Zero;
        try
        {
            PointerLock.Enter(ref lockToken);
            original = location;
            if (location == comparand)
            {
                location = value;
            }
        }
        finally
        {
            PointerLock.Exit(lockToken);
        }
        return original;
    }


    public static nint IncrementIntPtr(ref nint location)
    {
        int lockToken = 0;
        try
        {
            PointerLock.Enter(ref lockToken);
            location = (System.IntPtr)((int)location + 1);
        }
        finally
        {
            PointerLock.Exit(lockToken);
        }
        return location;
    }


    public static nint DecrementIntPtr(ref nint location)
    {
        int lockToken = 0;
        try
        {
            PointerLock.Enter(ref lockToken);
            location = (System.IntPtr)((int)location - 1);
        }
        finally
        {
            PointerLock.Exit(lockToken);
        }
        return location;
    }


    public static nint AddIntPtr(ref nint location, nint value)
    {
        int lockToken = 0;
        try
        {
            PointerLock.Enter(ref lockToken);
            location = (System.IntPtr)((int)location + (int)value);
        }
        finally
        {
            PointerLock.Exit(lockToken);
        }
        return location;
    }


    public static nint ReadIntPtr(ref nint location)
    {
        int lockToken = 0;
        nint result = System.IntPtr.Zero;
        try
        {
            PointerLock.Enter(ref lockToken);
            result = location;
        }
        finally
        {
            PointerLock.Exit(lockToken);
        }
        return result;
    }
#pragma warning disable 1591
    public sealed override string ToString()
    {
        return string.Empty;
    }
}
