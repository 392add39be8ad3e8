using System;
using System.Runtime.ConstrainedExecution;
using System.Threading;

sealed class NativeMemoryPool : CriticalFinalizerObject, IDisposable
{
    /// <summary>
    /// Number of pages the pool reserves and hands out, so block indexes run from 0 to 8191; the
    /// constructor's 33554432 is this count times a 4096-byte page.
    /// </summary>
    internal const int TotalBlocks = 8192;

    /// <summary>
    /// Win32 VirtualAlloc and VirtualFree allocation-type and page-protection flag values; this
    /// class uses only MemRelease, MemDecommit, MemCommit, MemReserve, MemTopDown, PageExecute and
    /// PageReadWrite.
    /// </summary>
    private const int MemRelease = 32768, MemDecommit = 16384, MemCommit = 4096, MemReserve = 8192, MemTopDown = 1048576,
        PageExecute = 16, PageExecuteRead = 32, PageExecuteReadWrite = 64, PageExecuteWriteCopy = 128,
        PageNoAccess = 1, PageReadOnly = 2, PageReadWrite = 4, PageWriteCopy = 8, PageGuard = 256, PageNoCache = 512;

    private bool disposed;
    /// <summary>
    /// outerLock guards the active range and availableCount, and innerLock guards freeRanges and
    /// largestFree; Allocate takes outer before inner, while Release blocks on inner and then only
    /// tries outer, so neither path waits on outer while holding inner.
    /// </summary>
    private CriticalLock outerLock = new CriticalLock(), innerLock = new CriticalLock();
    /// <summary>
    /// Start of the reserved region; block i lives at baseAddress + i * pageSize.
    /// </summary>
    private unsafe byte* baseAddress = null;
    /// <summary>
    /// Range nodes store a start block index and, in the field named end, a length, so a range
    /// covers start up to start + end; freeRanges is kept sorted by start, largestFree points at
    /// its longest node, and activeRange is the range allocations are cut from.
    /// </summary>
    private RefRangeNode freeRanges, largestFree, activeRange;
    /// <summary>
    /// Set once the whole reservation is gone, whether because reserving failed or because the last
    /// outstanding block came back; every public entry point then short-circuits.
    /// </summary>
    private bool released;
    /// <summary>
    /// Token handed to every block this pool creates; Release compares it by reference to reject
    /// blocks from another pool.
    /// </summary>
    private object owner = new object();
    /// <summary>
    /// Blocks currently handed out; it is updated with Interlocked and read without a lock in the
    /// fast paths.
    /// </summary>
    private volatile int usedCount;
    /// <summary>
    /// Mirrors activeRange.end so Allocate can test for room without a lock; it is -1 after a
    /// failed reservation and 0 once the pool is released.
    /// </summary>
    private volatile int availableCount;
    /// <summary>
    /// 0xAAAAAAAA marks the bits as not yet seeded from the clock; Allocate reseeds if it still
    /// sees this value.
    /// </summary>
    private uint randomBits = 0xAAAAAAAAU;
    /// <summary>
    /// Sum of block counts allocated so far; it selects which bit of randomBits decides the end of
    /// the active range to allocate from.
    /// </summary>
    private int allocationCounter;

    /// <summary>
    /// Only reserves address space; pages are committed per allocation in Allocate and decommitted
    /// in Release.
    /// </summary>
    internal unsafe NativeMemoryPool()
    {
        if (NativeSegment.pageSize == 4096)
        {
            // For 4 KiB pages the size is the literal 33554432, which equals TotalBlocks * 4096;
            // MemTopDown asks for the highest available addresses.
            baseAddress = (byte*)(void*)KernelNative.VirtualAllocWithFallback(IntPtr.Zero, 33554432, MemReserve | MemTopDown, PageReadWrite);
        }
        else
        {
            baseAddress = (byte*)(void*)KernelNative.VirtualAllocWithFallback(IntPtr.Zero, TotalBlocks * NativeSegment.pageSize, MemReserve | MemTopDown, PageReadWrite);
        }

        // On success the entire reservation starts as one active range of 8192 blocks with an
        // empty free list.
        if (baseAddress != null)
        {
            availableCount = TotalBlocks;
            activeRange = new RefRangeNode();
            activeRange.next = null;
            activeRange.start = 0;
            activeRange.end = TotalBlocks;
        }
        else
        {
            // A failed reservation marks the pool released with availableCount -1, so Allocate
            // returns null and the counters report an unusable pool.
            released = true;
            availableCount = -1;
        }

        randomBits = (uint)DateTime.Now.Ticks;
    }

    /// <summary>
    /// The finalizer goes through Dispose(false), which frees the reservation unless the pool was
    /// already disposed or released.
    /// </summary>
    ~NativeMemoryPool()
    {
        Dispose(false);
    }

    /// <summary>
    /// Returns 0 once the pool is disposed, released or has no reservation, otherwise the fixed
    /// 8192.
    /// </summary>
    internal unsafe int Capacity()
    {
        if (disposed || released || baseAddress == null)
        {
            return 0;
        }
        else
        {
            return TotalBlocks;
        }
    }

    /// <summary>
    /// Counts every block not handed out, including those in the free list and in the active range,
    /// not just the blocks Allocate can serve immediately.
    /// </summary>
    internal unsafe int FreeCount()
    {
        if (disposed || released || baseAddress == null)
        {
            return 0;
        }
        else
        {
            return TotalBlocks - usedCount;
        }
    }

    internal unsafe int UsedCount()
    {
        if (disposed || released || baseAddress == null)
        {
            return 0;
        }
        else
        {
            return usedCount;
        }
    }

    /// <summary>
    /// Returns the blocks left in the active range, which is the most a single Allocate can get
    /// without swapping ranges; -1 signals an unusable pool.
    /// </summary>
    internal unsafe int AvailableCount()
    {
        if (disposed || released || baseAddress == null)
        {
            return -1;
        }
        else
        {
            return availableCount;
        }
    }

    /// <summary>
    /// Returns count contiguous pages committed with the protection kind requests, or null on bad
    /// input, contention, lack of room or commit failure; the range bookkeeping happens under the
    /// locks, and the commit runs afterwards without them.
    /// </summary>
    internal unsafe MemoryBlock Allocate(int count, BlockAllocator.PoolKind kind)
    {
        int outerToken = 0, innerToken = 0, available = 0;
        byte* address = null;
        int offset = 0;
        bool fromStart = false, outerTaken = false, innerTaken = false;
        SpinLimiter spinner = null;
        RefRangeNode previous = null, current = null, candidate = null, removed = null;
        MemoryBlock failed = null;

        if (disposed || released)
        {
            return null;
        }

        // Valid requests are 1 to TotalBlocks blocks; zero, negative or oversize counts return
        // null.
        if (count > TotalBlocks)
        {
            return null;
        }
        else if (count <= 0)
        {
            return null;
        }

        try
        {
            for (;;)
            {
                // The unlocked read is only a hint; it is read again after the outer lock is
                // taken.
                available = availableCount;

                if (available == 0)
                {
                    // The active range is empty but some blocks are not in use, so they sit in the
                    // free list and one of those ranges can become the active range.
                    if (usedCount != TotalBlocks)
                    {
                        try
                        {
                            // Contention yields null instead of waiting.
                            outerTaken = outerLock.TryEnter(ref outerToken);

                            if (!outerTaken)
                            {
                                return null;
                            }

                            // Another thread may have refilled the active range between the
                            // unlocked read and taking the lock.
                            available = availableCount;

                            if (available == 0 && usedCount != TotalBlocks)
                            {
                                try
                                {
                                    innerTaken = innerLock.TryEnter(ref innerToken);

                                    if (!innerTaken)
                                    {
                                        return null;
                                    }

                                    // The longest free range becomes the new active range; a
                                    // useCount of 0 means its pages are still awaiting decommit by
                                    // Release, so it cannot be used yet.
                                    candidate = largestFree;
                                    if (candidate.useCount == 0)
                                    {
                                        return null;
                                    }
                                    activeRange = candidate;
                                    availableCount = largestFree.end;
                                    removed = largestFree;
                                    largestFree = null;

                                    // Rebuilds the free list without the node just promoted,
                                    // recomputes largestFree as the longest remaining node, and
                                    // merges neighbours whose start plus length meets the next
                                    // start when both are ready.
                                    previous = null;
                                    current = freeRanges;
                                    if (current == removed)
                                    {
                                        current = current.next;
                                        freeRanges = current;
                                    }
                                    while (current != null)
                                    {
                                        if (largestFree == null) { largestFree = current; }
                                        else if (current.end > largestFree.end) { largestFree = current; }
                                        previous = current;
                                        current = current.next;

                                        if (current == removed)
                                        {
                                            current = current.next;
                                            previous.next = current;
                                        }

                                        // Example: [10, +4) and [14, +6) both ready become [10,
                                        // +10), and the second node drops out of the list.
                                        if (current != null && previous.start + previous.end == current.start && previous.useCount == 1 && current.useCount == 1)
                                        {
                                            previous.end += current.end;
                                            previous.next = current.next;
                                        }
                                    }
                                    // The active range is detached from the free list so later
                                    // walks never see it.
                                    activeRange.next = null;

                                    available = availableCount;
                                }
                                finally
                                {
                                    if (innerTaken) { innerLock.Exit(innerToken); }
                                }
                            }

                            // With a refreshed active range the loop restarts and re-checks the
                            // count against it; a range still too short gives null.
                            if (available < count) { return null; }
                            continue;
                        }
                        finally
                        {
                            if (outerTaken) { outerLock.Exit(outerToken); outerTaken = false; }
                        }
                    }
                }
                else if (available < count)
                {
                    return null;
                }

                // Only here does the method wait: it spins with SpinLimiter until the outer lock
                // is taken.
                outerTaken = outerLock.TryEnter(ref outerToken);

                if (outerTaken)
                {
                    break;
                }

                if (spinner == null)
                {
                    spinner = new SpinLimiter();
                }

                spinner.Spin();
            }

            // The value may have shrunk since the unlocked check, so the room test is repeated
            // under the lock.
            available = availableCount;

            if (available < count) { return null; }
            availableCount = available - count;

            Interlocked.Add(ref usedCount, count);
            // The range loses count blocks from its length first; the branch below then decides
            // whether they come off the low or high end.
            activeRange.end -= count;

            if (randomBits == 0xAAAAAAAAU)
            {
                randomBits = (uint)DateTime.Now.Ticks;
            }

            // C# masks the shift count of a 32-bit value to its low five bits, so the bit used is
            // allocationCounter mod 32; a zero bit allocates from the low end.
            if (((randomBits >> (allocationCounter & 511)) & 1u) == 0u)
            {
                fromStart = true;
            }

            allocationCounter += count;

            // Example: active start 100, length 50, count 4; the length is now 46, so from the
            // start the offset is 100 and start moves to 104, otherwise the offset is 146, the top
            // four blocks.
            if (fromStart)
            {
                offset = activeRange.start;
                activeRange.start += count;
            }
            else
            {
                offset = activeRange.start + activeRange.end;
            }

            // An exhausted active range is replaced right away if the free list has a ready range.
            if (activeRange.end == 0 && usedCount != TotalBlocks)
            {
                try
                {
                    // Only tried while holding the outer lock; if it fails the range stays empty
                    // and a later Allocate handles it in the available == 0 path.
                    innerTaken = innerLock.TryEnter(ref innerToken);

                    if (innerTaken)
                    {
                        candidate = largestFree;
                        // Same promotion and rebuild as the empty-range path above, skipped while
                        // the longest free range is still pending decommit.
                        if (candidate.useCount != 0)
                        {
                            activeRange = candidate;
                            availableCount = largestFree.end;
                            removed = largestFree;
                            largestFree = null;

                            previous = null;
                            current = freeRanges;
                            if (current == removed)
                            {
                                current = current.next;
                                freeRanges = current;
                            }
                            while (current != null)
                            {
                                if (largestFree == null) { largestFree = current; }
                                else if (current.end > largestFree.end) { largestFree = current; }
                                previous = current;
                                current = current.next;

                                if (current == removed)
                                {
                                    current = current.next;
                                    previous.next = current;
                                }

                                if (current != null && previous.start + previous.end == current.start && previous.useCount == 1 && current.useCount == 1)
                                {
                                    previous.end += current.end;
                                    previous.next = current.next;
                                }
                            }
                            activeRange.next = null;
                        }
                    }
                }
                finally
                {
                    if (innerTaken) { innerLock.Exit(innerToken); }
                }
            }
        }
        finally
        {
            if (outerTaken) { outerLock.Exit(outerToken); }
        }

        // The chosen blocks are already accounted as used, so committing can happen outside both
        // locks.
        try
        {
            // With 4096-byte pages a block index converts to a byte offset by shifting left 12.
            if (NativeSegment.pageSize == 4096)
            {
                if (kind == BlockAllocator.PoolKind.Executable)
                {
                    // Executable blocks get PageExecute protection directly on commit.
                    address = (byte*)(void*)KernelNative.VirtualAllocWithFallback((IntPtr)(baseAddress + (offset << 12)), count << 12, MemCommit, PageExecute);
                    // On commit failure an uncommitted MemoryBlock over the same blocks is
                    // disposed, which returns them to the free list through Release without a
                    // decommit.
                    if (address == null) { failed = new MemoryBlock(this, owner, baseAddress + (offset << 12), count, false); failed.Dispose(); return null; }
                    return new MemoryBlock(this, owner, address, count, true);
                }

                if (kind == BlockAllocator.PoolKind.Locked)
                {
                    address = (byte*)(void*)KernelNative.VirtualAllocWithFallback((IntPtr)(baseAddress + (offset << 12)), count << 12, MemCommit, PageReadWrite);
                    if (address == null) { failed = new MemoryBlock(this, owner, baseAddress + (offset << 12), count, false); failed.Dispose(); return null; }
                    // Locked blocks are committed read/write and then each page is locked with its
                    // own VirtualLock call of one page size.
                    if (count == 1)
                    {
                        KernelNative.VirtualLockWithFallback((IntPtr)address, NativeSegment.pageSize);
                    }
                    else
                    {
                        int lockOffset = 0;
                        for (int page = 0; page < count; page++)
                        {
                            KernelNative.VirtualLockWithFallback((IntPtr)(address + lockOffset), NativeSegment.pageSize);
                            lockOffset += NativeSegment.pageSize;
                        }
                    }
                    return new MemoryBlock(this, owner, address, count, true);
                }

                // Any other kind is committed as plain read/write memory.
                address = (byte*)(void*)KernelNative.VirtualAllocWithFallback((IntPtr)(baseAddress + (offset << 12)), count << 12, MemCommit, PageReadWrite);
                if (address == null) { failed = new MemoryBlock(this, owner, baseAddress + (offset << 12), count, false); failed.Dispose(); return null; }
                return new MemoryBlock(this, owner, address, count, true);
            }

            // Same three cases for other page sizes, with multiplication in place of the shift.
            if (kind == BlockAllocator.PoolKind.Executable)
            {
                address = (byte*)(void*)KernelNative.VirtualAllocWithFallback((IntPtr)(baseAddress + offset * NativeSegment.pageSize), count * NativeSegment.pageSize, MemCommit, PageExecute);
                if (address == null) { failed = new MemoryBlock(this, owner, baseAddress + offset * NativeSegment.pageSize, count, false); failed.Dispose(); return null; }
                return new MemoryBlock(this, owner, address, count, true);
            }

            if (kind == BlockAllocator.PoolKind.Locked)
            {
                address = (byte*)(void*)KernelNative.VirtualAllocWithFallback((IntPtr)(baseAddress + offset * NativeSegment.pageSize), count * NativeSegment.pageSize, MemCommit, PageReadWrite);
                if (address == null) { failed = new MemoryBlock(this, owner, baseAddress + offset * NativeSegment.pageSize, count, false); failed.Dispose(); return null; }
                if (count == 1)
                {
                    KernelNative.VirtualLockWithFallback((IntPtr)address, NativeSegment.pageSize);
                }
                else
                {
                    int lockOffset = 0;
                    for (int page = 0; page < count; page++)
                    {
                        KernelNative.VirtualLockWithFallback((IntPtr)(address + lockOffset), NativeSegment.pageSize);
                        lockOffset += NativeSegment.pageSize;
                    }
                }
                return new MemoryBlock(this, owner, address, count, true);
            }

            address = (byte*)(void*)KernelNative.VirtualAllocWithFallback((IntPtr)(baseAddress + offset * NativeSegment.pageSize), count * NativeSegment.pageSize, MemCommit, PageReadWrite);
            if (address == null) { failed = new MemoryBlock(this, owner, baseAddress + offset * NativeSegment.pageSize, count, false); failed.Dispose(); return null; }
            return new MemoryBlock(this, owner, address, count, true);
        }
        catch (Exception)
        {
            // Any exception during commit or locking yields null.
            return null;
        }
    }

    /// <summary>
    /// Returns a block's pages to the free list and, for committed blocks, decommits them after the
    /// locks are released; when the returning block is the last one out, the entire reservation is
    /// freed instead.
    /// </summary>
    internal unsafe void Release(MemoryBlock block, object blockOwner, bool committed)
    {
        int innerToken = 0, outerToken = 0, start = 0, count = 0, available = 0;
        bool outerTaken = false, reinserting = false, releaseAll = false;
        IntPtr blockAddress = IntPtr.Zero, freeAddress = IntPtr.Zero;
        int blockSize = 0, freeSize = 0;
        RefRangeNode previous = null, current = null, removed = null, created = null, displaced = null;
        RefRangeNode pending = null;

        if (disposed || released)
        {
            return;
        }

        // Only blocks created by this pool, carrying its owner token, may be released here.
        if (blockOwner == null) { throw new InvalidArgumentException(); }
        if (block == null) { throw new InvalidArgumentException(); }
        if (blockOwner != owner) { throw new InvalidArgumentException(); }

        blockAddress = (IntPtr)block.address;
        freeAddress = blockAddress;

        if (NativeSegment.pageSize == 4096)
        {
            // The block index is the byte distance from the base divided by the page size;
            // example: base + 0x5000 with 4 KiB pages gives start 5.
            start = (int)(((uint)block.address - (uint)baseAddress) >> 12);
            count = block.blockCount;
            blockSize = count << 12;
        }
        else
        {
            start = (int)((long)(ulong)((uint)block.address - (uint)baseAddress) / NativeSegment.pageSize);
            count = block.blockCount;
            blockSize = count * NativeSegment.pageSize;
        }

        freeSize = blockSize;

        try
        {
            // Unlike Allocate, this waits for the inner lock.
            innerLock.Enter(ref innerToken);

            for (;;)
            {
                // An empty free list means every block not in use lies in the active range.
                if (freeRanges == null)
                {
                    // A block covering all 8192 blocks means the pool is empty once it returns.
                    if (count == TotalBlocks)
                    {
                        released = true;
                        releaseAll = true;
                        break;
                    }

                    // If this block is the only one still out, the whole pool is marked released
                    // under the outer lock with availableCount set to 0, so Allocate stops handing
                    // out blocks before the reservation is freed.
                    if (!reinserting && count == usedCount)
                    {
                        try
                        {
                            outerTaken = outerLock.TryEnter(ref outerToken);

                            if (outerTaken && count == usedCount)
                            {
                                availableCount = 0;
                                released = true;
                            }
                        }
                        finally
                        {
                            if (outerTaken) { outerLock.Exit(outerToken); }
                        }

                        if (released)
                        {
                            releaseAll = true;
                            break;
                        }

                        // Otherwise the block becomes the sole free range.
                        created = new RefRangeNode();
                        created.end = count;
                        created.start = start;

                        if (!reinserting)
                        {
                            Interlocked.Add(ref usedCount, -count);
                            pending = created;
                            // A committed block's node starts with useCount 0 so it is neither
                            // merged nor promoted until its pages are decommitted; pending
                            // remembers the node to flip to 1 afterwards.
                            if (committed) { created.useCount = 0; } else { created.useCount = 1; }
                        }
                        else { created.useCount = 1; }

                        freeRanges = created;
                        largestFree = created;
                    }
                    else
                    {
                        created = new RefRangeNode();
                        created.end = count;
                        created.start = start;

                        if (!reinserting)
                        {
                            Interlocked.Add(ref usedCount, -count);
                            pending = created;
                            if (committed) { created.useCount = 0; } else { created.useCount = 1; }
                        }
                        else { created.useCount = 1; }

                        freeRanges = created;
                        largestFree = created;
                    }
                }
                else
                {
                    // Same last-block check as above when the free list already has nodes.
                    if (!reinserting && count == usedCount)
                    {
                        try
                        {
                            outerTaken = outerLock.TryEnter(ref outerToken);

                            if (outerTaken && count == usedCount)
                            {
                                availableCount = 0;
                                released = true;
                            }
                        }
                        finally
                        {
                            if (outerTaken) { outerLock.Exit(outerToken); }
                        }

                        if (released)
                        {
                            releaseAll = true;
                            break;
                        }
                    }

                    previous = null;
                    current = freeRanges;

                    // Finds the first node starting after the block, leaving previous as the last
                    // node starting before it.
                    while (current != null)
                    {
                        if (current.start > start) { break; }
                        previous = current;
                        current = current.next;
                    }

                    // With previous null, current is the head and must start after the block.
                    if (previous == null)
                    {
                        // A ready head that starts where the block ends grows downward to absorb
                        // it; example: block [8, +2) and head [10, +5) give [8, +7).
                        if (start + count == current.start && current.useCount == 1)
                        {
                            current.end += count;
                            current.start -= count;

                            if (!reinserting)
                            {
                                Interlocked.Add(ref usedCount, -count);
                                pending = current;
                                if (committed) { current.useCount = 0; } else { current.useCount = 1; }
                            }
                            else { current.useCount = 1; }

                            if (current.end > largestFree.end) { largestFree = current; }
                        }
                        else
                        {
                            created = new RefRangeNode();
                            created.end = count;
                            created.start = start;
                            created.next = current;

                            if (!reinserting)
                            {
                                Interlocked.Add(ref usedCount, -count);
                                pending = created;
                                if (committed) { created.useCount = 0; } else { created.useCount = 1; }
                            }
                            else { created.useCount = 1; }

                            freeRanges = created;

                            if (created.end > largestFree.end) { largestFree = created; }
                        }
                    }
                    else if (current == null)
                    {
                        if (start == previous.start + previous.end && previous.useCount == 1)
                        {
                            previous.end += count;

                            if (!reinserting)
                            {
                                Interlocked.Add(ref usedCount, -count);
                                pending = previous;
                                if (committed) { previous.useCount = 0; } else { previous.useCount = 1; }
                            }
                            else { previous.useCount = 1; }

                            if (previous.end > largestFree.end) { largestFree = previous; }
                        }
                        else
                        {
                            created = new RefRangeNode();
                            created.end = count;
                            created.start = start;

                            if (!reinserting)
                            {
                                Interlocked.Add(ref usedCount, -count);
                                pending = created;
                                if (committed) { created.useCount = 0; } else { created.useCount = 1; }
                            }
                            else { created.useCount = 1; }

                            previous.next = created;

                            if (created.end > largestFree.end) { largestFree = created; }
                        }
                    }
                    else if (start == previous.start + previous.end && previous.useCount == 1)
                    {
                        previous.end += count;

                        if (previous.start + previous.end == current.start && current.useCount == 1)
                        {
                            previous.end += current.end;
                            previous.next = current.next;
                        }

                        if (!reinserting)
                        {
                            Interlocked.Add(ref usedCount, -count);
                            pending = previous;
                            if (committed) { previous.useCount = 0; } else { previous.useCount = 1; }
                        }
                        else { previous.useCount = 1; }

                        if (previous.end > largestFree.end) { largestFree = previous; }
                    }
                    else if (start + count == current.start && current.useCount == 1)
                    {
                        current.end += count;
                        current.start -= count;

                        if (!reinserting)
                        {
                            Interlocked.Add(ref usedCount, -count);
                            pending = current;
                            if (committed) { current.useCount = 0; } else { current.useCount = 1; }
                        }
                        else { current.useCount = 1; }

                        if (current.end > largestFree.end) { largestFree = current; }
                    }
                    else
                    {
                        created = new RefRangeNode();
                        created.end = count;
                        created.start = start;
                        created.next = previous.next;

                        if (!reinserting)
                        {
                            Interlocked.Add(ref usedCount, -count);
                            pending = created;
                            if (committed) { created.useCount = 0; } else { created.useCount = 1; }
                        }
                        else { created.useCount = 1; }

                        previous.next = created;

                        if (created.end > largestFree.end) { largestFree = created; }
                    }
                }

                // The active range is swapped only if the longest free range is longer than it and
                // already decommitted.
                available = availableCount;
                if (largestFree.end <= available || largestFree.useCount == 0) { break; }

                try
                {
                    // Only tried, since this thread holds the inner lock; on failure the free list
                    // keeps the range.
                    outerTaken = outerLock.TryEnter(ref outerToken);

                    if (outerTaken)
                    {
                        displaced = activeRange;

                        // A free range that begins where the active range ends is appended to it.
                        if (displaced.end + displaced.start == largestFree.start)
                        {
                            displaced.end += largestFree.end;
                            availableCount = displaced.end;
                            displaced = null;
                        }
                        else if (largestFree.end + largestFree.start == displaced.start)
                        {
                            displaced.end += largestFree.end;
                            displaced.start -= largestFree.end;
                            availableCount = displaced.end;
                            displaced = null;
                        }
                        else
                        {
                            // Otherwise the longest free range becomes active, and a non-empty old
                            // active range must go back into the free list.
                            activeRange = largestFree;
                            availableCount = largestFree.end;

                            if (displaced.end == 0) { displaced = null; }
                        }
                    }
                }
                finally
                {
                    if (outerTaken) { outerLock.Exit(outerToken); }
                }

                // When the outer lock was not taken nothing was promoted, so the free list is left
                // as it is.
                if (!outerTaken) { break; }

                // Removes the absorbed or promoted node from the free list with the same rebuild
                // and merge as in Allocate.
                removed = largestFree;
                largestFree = null;
                previous = null;
                current = freeRanges;

                if (current == removed)
                {
                    current = current.next;
                    freeRanges = current;
                }

                while (current != null)
                {
                    if (largestFree == null) { largestFree = current; }
                    else if (current.end > largestFree.end) { largestFree = current; }
                    previous = current;
                    current = current.next;

                    if (current == removed)
                    {
                        current = current.next;
                        previous.next = current;
                    }

                    if (current != null && previous.start + previous.end == current.start && previous.useCount == 1 && current.useCount == 1)
                    {
                        previous.end += current.end;
                        previous.next = current.next;
                    }
                }

                activeRange.next = null;

                // A displaced active range is inserted on the next pass as a ready range, without
                // touching usedCount or pending.
                if (displaced == null) { break; }

                start = displaced.start;
                count = displaced.end;
                reinserting = true;
            }
        }
        finally
        {
            innerLock.Exit(innerToken);
        }

        // The reservation is freed outside the locks; the pool stays released from here on.
        if (releaseAll)
        {
            KernelNative.VirtualFreeWithFallback((IntPtr)baseAddress, 0, MemRelease);
            return;
        }

        // Committed pages are unlocked and decommitted, and then their node is marked ready so it
        // can merge or become the active range.
        if (committed)
        {
            KernelNative.VirtualUnlockWithFallback(freeAddress, freeSize);
            KernelNative.VirtualFreeWithFallback(freeAddress, freeSize, MemDecommit);
            Interlocked.Exchange(ref pending.useCount, 1);
        }
    }

    /// <summary>
    /// Returns an empty string in every state.
    /// </summary>
    public sealed override string ToString()
    {
        if (disposed || released)
        {
            return String.Empty;
        }

        return String.Empty;
    }

    /// <summary>
    /// Frees the reservation only if neither flag is set, then clears baseAddress so the counters
    /// report zero.
    /// </summary>
    private unsafe void Dispose(bool disposing)
    {
        if (disposed || released) { return; }
        disposed = true;
        if (baseAddress != null)
        {
            KernelNative.VirtualFreeWithFallback((IntPtr)baseAddress, 0, MemRelease);

            baseAddress = null;
        }
    }

    /// <summary>
    /// Only acts once the pool is released, when it suppresses finalization; otherwise cleanup is
    /// left to the finalizer.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        if (released)
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

/// <summary>
/// Owns a run of contiguous pages from a NativeMemoryPool and returns them to it when disposed.
/// </summary>
sealed class MemoryBlock : CriticalFinalizerObject, IDisposable
{
    /// <summary>
    /// address is the first page and blockCount the number of pages; committed records whether
    /// Release must decommit them.
    /// </summary>
    internal unsafe readonly byte* address = null;
    internal readonly int blockCount;
    private bool disposed;
    private object owner;
    private NativeMemoryPool pool;
    private bool committed;

    /// <summary>
    /// Rejects a null pool, owner or address and a non-positive count, so every block refers to a
    /// real run of pages.
    /// </summary>
    internal unsafe MemoryBlock(NativeMemoryPool pool, object owner, byte* address, int blockCount, bool committed)
    {
        if (pool == null) { throw new InvalidArgumentException(); }
        if (owner == null) { throw new InvalidArgumentException(); }
        if (blockCount <= 0) { throw new InvalidArgumentException(); }
        if (address == null) { throw new InvalidArgumentException(); }
        this.pool = pool;
        this.owner = owner;
        this.address = address;
        this.blockCount = blockCount;
        this.committed = committed;
    }

    /// <summary>
    /// Finalization marks the block disposed without returning its pages, because Release runs only
    /// from Dispose(true).
    /// </summary>
    ~MemoryBlock()
    {
        Dispose(false);
    }

    public sealed override string ToString()
    {
        if (disposed)
        {
            return String.Empty;
        }

        return String.Empty;
    }

    private void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        disposed = true;

        // Clearing pool and owner after Release keeps the block from reaching the pool again.
        if (disposing && pool != null)
        {
            pool.Release(this, owner, committed);
            pool = null;
            owner = null;
        }
    }

    /// <summary>
    /// Repeated calls do nothing, so the pages are returned at most once.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
