/*
 * Manages native or pinned memory divided into 16-byte blocks. A NativeSegment serves allocations
 * from one current range, taking each from either end according to a clock-seeded bit pattern.
 * Returned ranges go into an offset-sorted free list that merges neighbours, and the largest free
 * range is promoted when it outgrows the current one. When every block is back, the segment marks
 * itself emptied and frees its memory, and SegmentPool later drops it. TryAllocate waits only on
 * allocLock and merely tries freeLock, while ReleaseBlock waits only on freeLock and merely tries
 * allocLock, so neither waits for a lock the other holds.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Threading;
using System.IO;

internal sealed unsafe class NativeSegment : CriticalFinalizerObject, IDisposable {
    /// <summary>
    /// Passed as the new protection to VirtualProtectWithFallback. Protect sets ProtectExecute and
    /// TryUnprotect sets ProtectExecuteReadWrite, each across the whole segment.
    /// </summary>
    private const int ProtectExecute = 1 << 4;
    private const int ProtectExecuteRead = 1 << 5;
    private const int ProtectExecuteReadWrite = 1 << 6;

    /// <summary>
    /// Starts from 4096-byte pages and 64 KiB granularity, and takes the values read from the
    /// system information record when they differ. All page-to-block arithmetic below uses
    /// pageSize.
    /// </summary>
    static NativeSegment() {
        pageSize = 4096;
        allocationGranularity = 1 << 16;
        AppEnvironment.RawHeader info;
        info = new AppEnvironment.RawHeader();
        KernelNative.GetSystemInfoWithFallback(ref info);
        if (info.Reserved3 != allocationGranularity)
            allocationGranularity = (int)info.Reserved3;
        if (info.Size != pageSize)
            pageSize = (int)info.Size;
        nativePools = new ItemList<NativeMemoryPool>();
    }

    internal static readonly int pageSize;
    internal static readonly int allocationGranularity;
    private static ItemList<NativeMemoryPool> nativePools;

    /// <summary>
    /// key moves the low four bits of each tick-count byte into reversed byte positions: bits 0-3
    /// go to 24-27, bits 8-11 to 16-19, and so on. Blocks, leases and the protection calls must
    /// present it back.
    /// </summary>
    internal NativeSegment(int pages, BlockAllocator.PoolKind poolKind) {
        int misalignment = 0;
        unchecked {
            uint ticks = (uint)DateTime.Now.Ticks;
            key = ((ticks >> 0) & 0xF) << 24;
            key |= ((ticks >> 8) & 0xF) << 16;
            key |= ((ticks >> 16) & 0xF) << 8;
            key |= ((ticks >> 24) & 0xF) << 0;
        }
        // Only Guarded segments get a protection lock.
        if (poolKind == BlockAllocator.PoolKind.Guarded) {
            kind = poolKind;
            protectLock = new CriticalLock();
        }
        else if (poolKind == BlockAllocator.PoolKind.Unguarded)
            kind = poolKind;
        else
            kind = BlockAllocator.PoolKind.Standard;
        // Non-positive page counts become one page. With 4096-byte pages each page holds 256
        // blocks, so 3 pages give 768 blocks, all in the current range from offset 0.
        if (pages <= 0)
            pages = 1;
        pageCount = pages;
        if (pageSize == 4096)
            blockCount = pageCount << 8;
        else
            blockCount = pageCount * (pageSize >> 4);
        available = blockCount;
        current = new FreeRange();
        current.offset = 0;
        current.length = blockCount;
        // Native memory is requested only below 8192 pages. Otherwise, or if that request returns
        // null, a managed array is pinned instead.
        if (pageCount < 8192)
            nativeBlock = AllocateNative(pageCount, kind);
        if (nativeBlock != null)
            baseAddress = nativeBlock.address;
        else {
            // The extra 16 bytes leave room to move the base up to a 16-byte boundary. A pinned
            // address ending in 0x8 has misalignment 8 and is moved forward by 8 bytes.
            buffer = new byte[(blockCount << 4) + 16];
            bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            IntPtr pinned = bufferHandle.AddrOfPinnedObject();
            misalignment = (int)(pinned.ToInt64() & 0xF);
            if (misalignment == 0)
                baseAddress = (byte*)bufferHandle.AddrOfPinnedObject().ToPointer();
            else
                baseAddress = (byte*)bufferHandle.AddrOfPinnedObject().ToPointer() + (16 - misalignment);
        }
        randomBits = (uint)DateTime.Now.Ticks;
    }

    ~NativeSegment() {
        Dispose(false);
    }

    /// <summary>
    /// Tries the shared native pools in order. A pool is tried when its AvailableCount covers the
    /// pages, or when it reports 0 but still has a nonzero FreeCount. A failed try moves on, and a
    /// pool reporting -1 is removed. When the list runs out, a new pool is created, allocated from
    /// and appended, and its result is returned.
    /// </summary>
    private static MemoryBlock AllocateNative(int pages, BlockAllocator.PoolKind poolKind) {
        MemoryBlock result = null;
        ItemList<NativeMemoryPool>.Cursor2 cursor = null;
        NativeMemoryPool pool = null;
        int free = 0;
        if (pages <= 0)
            throw new InvalidArgumentException();
        if (pages > 8192)
            return null;
        cursor = nativePools.GetCursor();
        pool = cursor.First();
        while (true) {
            if (pool == null) {
                pool = new NativeMemoryPool();
                result = pool.Allocate(pages, poolKind);
                cursor.Add(pool);
                return result;
            }
            else {
                free = pool.AvailableCount();
                if (free >= pages || (free == 0 && pool.FreeCount() != 0)) {
                    result = pool.Allocate(pages, poolKind);
                    if (result != null)
                        return result;
                    pool = cursor.Next();
                }
                else {
                    if (free == -1)
                        cursor.RemoveCurrent();
                    pool = cursor.Next();
                }
            }
        }
    }

    internal int GetAllocatedCount() {
        if (disposed || emptied)
            return 0;
        return allocatedCount;
    }

    internal int GetFreeCount() {
        if (disposed || emptied)
            return 0;
        return blockCount - allocatedCount;
    }

    /// <summary>
    /// A disposed or emptied segment reports -1, which SegmentPool treats as the sign to drop it.
    /// available is only the length of the current range, not all free blocks.
    /// </summary>
    internal int GetAvailable() {
        if (disposed || emptied)
            return -1;
        return available;
    }

    internal int GetPageCount() {
        if (disposed || emptied)
            return 0;
        return pageCount;
    }

    /// <summary>
    /// Unlike GetPageCount, this still reports pages after the segment is emptied, so SegmentPool
    /// subtracts exactly what it added.
    /// </summary>
    internal int GetSizeForRelease() {
        if (disposed)
            return 0;
        return pageCount;
    }

    internal int GetBlockCount() {
        if (disposed || emptied)
            return 0;
        return blockCount;
    }

    /// <summary>
    /// Only the current range is searched, so a request longer than available fails even if
    /// free-list ranges could hold it. The spin loop keeps trying allocLock until it gets the lock
    /// or available drops below the request. The check is repeated under the lock because another
    /// allocation may have used the range meanwhile.
    /// </summary>
    internal PooledBlock TryAllocate(int blocks, bool clear) {
        int allocToken = 0;
        int freeToken = 0;
        int snapshot = 0;
        int start = 0;
        bool fromFront = false;
        bool allocLocked = false;
        bool freeLocked = false;
        SpinLimiter spinner = null;
        FreeRange node = null;
        FreeRange previous = null;
        FreeRange taken = null;
        if (disposed || emptied)
            return null;
        if (blocks > blockCount)
            return null;
        if (blocks <= 0)
            return null;
        try {
            while (true) {
                if (available < blocks)
                    return null;
                allocLocked = allocLock.TryEnter(ref allocToken);
                if (allocLocked)
                    break;
                if (spinner == null)
                    spinner = new SpinLimiter();
                spinner.Spin();
            }
            snapshot = available;
            if (snapshot < blocks)
                return null;
            available = snapshot - blocks;
            Interlocked.Add(ref allocatedCount, blocks);
            current.length = current.length - blocks;
            // randomBits is reseeded from the clock if it holds this one fixed value. A uint shift
            // uses only the low five bits of its count, so the bit tested is allocationCounter mod
            // 32. allocationCounter advances by the block count.
            if (randomBits == 2863311530u) randomBits = (uint)DateTime.Now.Ticks;
            if (((randomBits >> (allocationCounter & 0x1FF)) & 1) == 0)
                fromFront = true;
            allocationCounter += blocks;
            // With offset 0 and length 256, taking 16 leaves length 240. From the front, the
            // blocks start at 0 and the offset becomes 16; from the back, they start at 240 and
            // the offset stays 0.
            if (fromFront) {
                start = current.offset;
                current.offset += blocks;
            }
            else
                start = current.offset + current.length;
            // Once the current range is used up but blocks remain free, the largest free range
            // becomes current and is unlinked, and the list is rescanned for the next largest. If
            // freeLock is busy, current stays empty with available 0 until a later ReleaseBlock
            // promotes a range.
            if (current.length == 0 && allocatedCount != blockCount) {
                try {
                    freeLocked = freeLock.TryEnter(ref freeToken);
                    if (freeLocked) {
                        current = largest;
                        available = largest.length;
                        taken = largest;
                        largest = null;
                        previous = null;
                        node = freeList;
                        if (node == taken) {
                            node = node.next;
                            freeList = node;
                        }
                        while (node != null) {
                            if (largest == null)
                                largest = node;
                            else if (node.length > largest.length)
                                largest = node;
                            previous = node;
                            node = node.next;
                            if (node == taken) {
                                node = node.next;
                                previous.next = node;
                            }
                        }
                        current.next = null;
                    }
                }
                finally {
                    if (freeLocked)
                        freeLock.Exit(freeToken);
                }
            }
        }
        finally {
            if (allocLocked)
                allocLock.Exit(allocToken);
        }
        // The block is built after both locks are released, at the segment base plus start * 16.
        return PooledBlock.Create(this, key, baseAddress + (start << 4), blocks << 4, blocks, kind, clear);
    }

    /// <summary>
    /// Converts the block's address back into a block offset and inserts the range into the free
    /// list under freeLock, merging it with neighbours. A further pass reinserts an old current
    /// range that was displaced by a promotion. That pass has alreadyCounted set because the range
    /// was never part of allocatedCount.
    /// </summary>
    internal void ReleaseBlock(PooledBlock block, uint blockKey) {
        int freeToken = 0;
        int allocToken = 0;
        int offset = 0;
        int count = 0;
        int availableSnapshot = 0;
        bool allocLocked = false;
        bool alreadyCounted = false;
        FreeRange prior = null;
        FreeRange following = null;
        FreeRange node = null;
        FreeRange displaced = null;
        if (disposed || emptied)
            return;
        if (block == null)
            throw new InvalidArgumentException();
        if (blockKey != key)
            throw new InvalidArgumentException();
        offset = (int)(block.baseAddress - baseAddress) >> 4;
        count = block.blockCount;
        try {
            freeLock.Enter(ref freeToken);
            while (true) {
                // With an empty free list, returning the whole segment marks it emptied. Otherwise
                // the range becomes the only free node and the largest.
                if (freeList == null) {
                    if (count == blockCount) {
                        emptied = true;
                        break;
                    }
                    else if (count == allocatedCount) {
                        try {
                            allocLocked = allocLock.TryEnter(ref allocToken);
                            if (allocLocked && count == allocatedCount) {
                                available = 0;
                                emptied = true;
                            }
                        }
                        finally {
                            if (allocLocked)
                                allocLock.Exit(allocToken);
                        }
                        if (emptied)
                            break;
                        if (!alreadyCounted)
                            Interlocked.Add(ref allocatedCount, -count);
                        node = new FreeRange();
                        node.length = count;
                        node.offset = offset;
                        freeList = node;
                        largest = node;
                    }
                    else {
                        if (!alreadyCounted)
                            Interlocked.Add(ref allocatedCount, -count);
                        node = new FreeRange();
                        node.length = count;
                        node.offset = offset;
                        freeList = node;
                        largest = node;
                    }
                }
                else {
                    // count equal to allocatedCount means this is the last outstanding range. The
                    // check is repeated under allocLock so a concurrent TryAllocate cannot slip
                    // in. If the lock is busy, the range is freed normally.
                    if (count == allocatedCount) {
                        try {
                            allocLocked = allocLock.TryEnter(ref allocToken);
                            if (allocLocked && count == allocatedCount) {
                                available = 0;
                                emptied = true;
                            }
                        }
                        finally {
                            if (allocLocked)
                                allocLock.Exit(allocToken);
                        }
                        if (emptied)
                            break;
                    }
                    // prior ends as the last node starting at or before offset, and following as
                    // the first node after it. For example, nodes at 0 and 64 with offset 32 give
                    // prior 0 and following 64.
                    prior = null;
                    following = freeList;
                    while (following != null) {
                        if (following.offset > offset)
                            break;
                        prior = following;
                        following = following.next;
                    }
                    // With no earlier node, the range either extends following downwards when it
                    // ends exactly at following.offset, or becomes the new head.
                    if (prior == null) {
                        if (offset + count == following.offset) {
                            if (!alreadyCounted)
                                Interlocked.Add(ref allocatedCount, -count);
                            following.length += count;
                            following.offset -= count;
                            if (following.length > largest.length)
                                largest = following;
                        }
                        else {
                            if (!alreadyCounted)
                                Interlocked.Add(ref allocatedCount, -count);
                            node = new FreeRange();
                            node.length = count;
                            node.offset = offset;
                            node.next = following;
                            freeList = node;
                            if (node.length > largest.length)
                                largest = node;
                        }
                    }
                    else if (following == null) {
                        if (offset == prior.offset + prior.length) {
                            if (!alreadyCounted)
                                Interlocked.Add(ref allocatedCount, -count);
                            prior.length += count;
                            if (prior.length > largest.length)
                                largest = prior;
                        }
                        else {
                            if (!alreadyCounted)
                                Interlocked.Add(ref allocatedCount, -count);
                            node = new FreeRange();
                            node.length = count;
                            node.offset = offset;
                            prior.next = node;
                            if (node.length > largest.length)
                                largest = node;
                        }
                    }
                    else if (offset == prior.offset + prior.length) {
                        if (!alreadyCounted)
                            Interlocked.Add(ref allocatedCount, -count);
                        prior.length += count;
                        if (prior.offset + prior.length == following.offset) {
                            prior.length += following.length;
                            prior.next = following.next;
                            following.next = null;
                        }
                        if (prior.length > largest.length)
                            largest = prior;
                    }
                    else if (offset + count == following.offset) {
                        if (!alreadyCounted)
                            Interlocked.Add(ref allocatedCount, -count);
                        following.length += count;
                        following.offset -= count;
                        if (following.length > largest.length)
                            largest = following;
                    }
                    else {
                        if (!alreadyCounted)
                            Interlocked.Add(ref allocatedCount, -count);
                        node = new FreeRange();
                        node.length = count;
                        node.offset = offset;
                        node.next = prior.next;
                        prior.next = node;
                        if (node.length > largest.length)
                            largest = node;
                    }
                }
                // The free list is reorganised only when its largest range is longer than the
                // current range.
                availableSnapshot = available;
                if (largest.length <= availableSnapshot)
                    return;
                // If current touches largest on either side, current absorbs it. Otherwise largest
                // becomes current, and the old current, unless empty, goes round the loop again to
                // be freed. If allocLock is busy, nothing moves and the method returns.
                try {
                    allocLocked = allocLock.TryEnter(ref allocToken);
                    if (allocLocked) {
                        displaced = current;
                        if (displaced.length + displaced.offset == largest.offset) {
                            displaced.length += largest.length;
                            available = displaced.length;
                            displaced = null;
                        }
                        else if (largest.length + largest.offset == displaced.offset) {
                            displaced.length += largest.length;
                            displaced.offset -= largest.length;
                            available = displaced.length;
                            displaced = null;
                        }
                        else {
                            current = largest;
                            available = largest.length;
                            if (displaced.length == 0)
                                displaced = null;
                        }
                    }
                }
                finally {
                    if (allocLocked)
                        allocLock.Exit(allocToken);
                }
                if (!allocLocked)
                    return;
                // The promoted or absorbed node is unlinked and largest is recomputed over the
                // rest, which leaves it null when no node remains.
                following = largest;
                largest = null;
                prior = null;
                node = freeList;
                if (node == following) {
                    node = node.next;
                    freeList = node;
                }
                while (node != null) {
                    if (largest == null)
                        largest = node;
                    else if (node.length > largest.length)
                        largest = node;
                    prior = node;
                    node = node.next;
                    if (node == following) {
                        node = node.next;
                        prior.next = node;
                    }
                }
                current.next = null;
                if (displaced == null)
                    return;
                offset = displaced.offset;
                count = displaced.length;
                alreadyCounted = true;
            }
        }
        finally {
            freeLock.Exit(freeToken);
        }
        // Reached only through the emptied breaks, since every other path returns inside the loop.
        // The memory is released after freeLock is let go.
        if (nativeBlock == null) {
            if (bufferHandle.IsAllocated)
                bufferHandle.Free();
            buffer = null;
        }
        else {
            nativeBlock.Dispose();
            nativeBlock = null;
        }
        baseAddress = null;
    }

    /// <summary>
    /// Calls nest through unprotectDepth under protectLock. Only the first call makes all pageCount
    /// pages read-write-execute, and Protect restores ProtectExecute when the depth returns to
    /// zero. Non-guarded segments, a wrong key or the managed buffer give false and leave the pages
    /// untouched.
    /// </summary>
    internal bool TryUnprotect(uint segmentKey) {
        int oldProtect = 0;
        int token = 0;
        if (disposed || emptied)
            return false;
        if (kind != BlockAllocator.PoolKind.Guarded)
            return false;
        if (segmentKey != key)
            return false;
        if (nativeBlock == null)
            return false;
        protectLock.Enter(ref token);
        try {
            unprotectDepth += 1;
            if (unprotectDepth == 1) {
                if (pageSize == 4096)
                    KernelNative.VirtualProtectWithFallback(new IntPtr(baseAddress), pageCount << 12, ProtectExecuteReadWrite, ref oldProtect);
                else
                    KernelNative.VirtualProtectWithFallback(new IntPtr(baseAddress), pageCount * pageSize, ProtectExecuteReadWrite, ref oldProtect);
            }
            return true;
        }
        finally {
            protectLock.Exit(token);
        }
    }

    /// <summary>
    /// Must be paired with a successful TryUnprotect; the pages change only when the depth returns
    /// to zero.
    /// </summary>
    internal void Protect(uint segmentKey) {
        int oldProtect = 0;
        int token = 0;
        if (disposed || emptied)
            return;
        if (kind != BlockAllocator.PoolKind.Guarded)
            return;
        if (segmentKey != key)
            return;
        if (nativeBlock == null)
            return;
        protectLock.Enter(ref token);
        try {
            unprotectDepth -= 1;
            if (unprotectDepth == 0) {
                if (pageSize == 4096)
                    KernelNative.VirtualProtectWithFallback(new IntPtr(baseAddress), pageCount << 12, ProtectExecute, ref oldProtect);
                else
                    KernelNative.VirtualProtectWithFallback(new IntPtr(baseAddress), pageCount * pageSize, ProtectExecute, ref oldProtect);
            }
        }
        finally {
            protectLock.Exit(token);
        }
    }

    public sealed override string ToString() {
        if (disposed || emptied)
            return string.Empty;
        return string.Empty;
    }

    /// <summary>
    /// The guard also skips emptied segments, whose memory ReleaseBlock has already freed. The
    /// finalizer path only marks the segment disposed.
    /// </summary>
    private void Dispose(bool disposing) {
        if (disposed || emptied)
            return;
        disposed = true;
        if (disposing) {
            if (nativeBlock == null) {
                if (bufferHandle.IsAllocated)
                    bufferHandle.Free();
                buffer = null;
            }
            else {
                nativeBlock.Dispose();
                nativeBlock = null;
            }
            baseAddress = null;
        }
    }

    /// <summary>
    /// Only an emptied segment is acted on. A segment with blocks still out is left alone and stays
    /// finalizable.
    /// </summary>
    public void Dispose() {
        if (disposed)
            return;
        if (emptied) {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// allocLock covers current and available; freeLock covers freeList and largest.
    /// </summary>
    private CriticalLock allocLock = new CriticalLock();
    private CriticalLock freeLock = new CriticalLock();
    private bool disposed;
    private CriticalLock protectLock;
    private volatile int unprotectDepth;
    private bool emptied;
    private byte* baseAddress = null;
    private FreeRange freeList;
    private FreeRange largest;
    /// <summary>
    /// The range TryAllocate carves from; available tracks its length.
    /// </summary>
    private FreeRange current;
    private volatile int available;
    private uint key;
    private int allocationCounter;
    private uint randomBits = unchecked((uint)-1431655766);
    private BlockAllocator.PoolKind kind = BlockAllocator.PoolKind.Standard;
    private MemoryBlock nativeBlock;
    private byte[] buffer;
    private readonly int pageCount;
    private readonly int blockCount;
    private volatile int allocatedCount;
    private readonly GCHandle bufferHandle;
}


internal sealed class SegmentPool {
    internal SegmentPool(BlockAllocator.PoolKind poolKind) {
        if (poolKind == BlockAllocator.PoolKind.Guarded)
            kind = poolKind;
        else if (poolKind == BlockAllocator.PoolKind.Unguarded)
            kind = poolKind;
        else
            kind = BlockAllocator.PoolKind.Standard;
    }

    /// <summary>
    /// The total counts pages, as added by AddPooled when each segment is created.
    /// </summary>
    internal int GetPooledBytes() {
        return pooledPages;
    }

    /// <summary>
    /// Removes every segment whose GetAvailable is -1 and subtracts its pages, then returns the
    /// remaining page total. Removed segments are not disposed here.
    /// </summary>
    internal int ReleaseEmptySegments() {
        ItemList<NativeSegment>.Cursor2 cursor = null;
        NativeSegment segment = null;
        int pages = 0;
        cursor = segments.GetCursor();
        segment = cursor.First();
        while (true) {
            if (segment == null)
                break;
            if (segment.GetAvailable() >= 0)
                segment = cursor.Next();
            else {
                if (segment.GetAvailable() == -1) {
                    pages = segment.GetSizeForRelease();
                    if (cursor.RemoveCurrent())
                        RemovePooled(pages);
                }
                segment = cursor.Next();
            }
        }
        return pooledPages;
    }

    /// <summary>
    /// Goes through the segments in order, trying any whose current range can hold the request and
    /// moving on when TryAllocate fails. Emptied or disposed segments met on the way are removed,
    /// subtracted and disposed. If none fits, a new segment of just enough pages is made: 300
    /// blocks are 4800 bytes, so 2 pages of 4096. A constructor failure returns null.
    /// </summary>
    internal PooledBlock AllocateBlocks(int blocks, bool clear) {
        PooledBlock result = null;
        int pages = 0;
        int bytes = 0;
        int free = 0;
        ItemList<NativeSegment>.Cursor2 cursor = null;
        NativeSegment segment = null;
        if (blocks <= 0)
            throw new InvalidArgumentException();
        cursor = segments.GetCursor();
        segment = cursor.First();
        while (true) {
            if (segment == null) {
                bytes = blocks << 4;
                if (NativeSegment.pageSize == 4096) {
                    pages = bytes >> 12;
                    if ((bytes & 4095) != 0)
                        pages++;
                }
                else {
                    pages = bytes / NativeSegment.pageSize;
                    if ((bytes % NativeSegment.pageSize) != 0)
                        pages++;
                }
                try {
                    segment = new NativeSegment(pages, kind);
                }
                catch (Exception) {
                    result = null;
                    break;
                }
                // Pages are counted before allocating, and the segment joins the list even if
                // TryAllocate returns null.
                AddPooled(pages);
                result = segment.TryAllocate(blocks, clear);
                cursor.Add(segment);
                break;
            }
            else {
                free = segment.GetAvailable();
                if (free >= blocks) {
                    result = segment.TryAllocate(blocks, clear);
                    if (result != null)
                        break;
                    segment = cursor.Next();
                }
                else {
                    if (free == -1) {
                        pages = segment.GetSizeForRelease();
                        if (cursor.RemoveCurrent()) {
                            RemovePooled(pages);
                            segment.Dispose();
                        }
                    }
                    segment = cursor.Next();
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Compare-and-swap loop, retried until no other thread changed the total in between. pages
    /// must be positive.
    /// </summary>
    private void AddPooled(int pages) {
        int snapshot = 0;
        if (pages <= 0)
            throw new InvalidArgumentException();
        do {
            snapshot = pooledPages;
        }
        while (Interlocked.CompareExchange(ref pooledPages, snapshot + pages, snapshot) != snapshot);
    }

    private void RemovePooled(int pages) {
        int snapshot = 0;
        if (pages <= 0)
            throw new InvalidArgumentException();
        do {
            snapshot = pooledPages;
        }
        while (Interlocked.CompareExchange(ref pooledPages, snapshot - pages, snapshot) != snapshot);
    }

    public sealed override string ToString() {
        return string.Empty;
    }

    private volatile int pooledPages;
    private ItemList<NativeSegment> segments = new ItemList<NativeSegment>();
    private BlockAllocator.PoolKind kind = BlockAllocator.PoolKind.Standard;
}
