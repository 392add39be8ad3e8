/*
 * Wraps one range of 16-byte blocks taken from a NativeSegment, hands out BlockLease views over
 * sub-ranges, and gives the range back to the segment when the last holder lets go. leaseCount
 * starts at 0 and rises once per lease. Dispose and every ReturnLease each take one off it, and
 * whichever decrement lands on -1 clears the memory and calls the segment's ReleaseBlock. Blocks
 * released through Dispose go into a static cache, and Create reuses them first. For guarded
 * blocks the clearing methods bracket their writes with TryBeginAccess and EndAccess.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Threading;

internal sealed unsafe class PooledBlock : CriticalFinalizerObject, IDisposable {
    static PooledBlock() {
        recycled = new SegmentQueue<PooledBlock>();
    }

    /// <summary>
    /// All four checks run before any field is set. Clearing comes last because ClearAll needs
    /// kind, the address and blockCount in place.
    /// </summary>
    private PooledBlock(NativeSegment segment, uint segmentKey, byte* address, int bytes, int blocks, BlockAllocator.PoolKind poolKind, bool clear) {
        if (segment == null)
            throw new InvalidArgumentException();
        if (bytes <= 0)
            throw new InvalidArgumentException();
        if (blocks <= 0)
            throw new InvalidArgumentException();
        if (address == null)
            throw new InvalidArgumentException();
        owner = segment;
        key = segmentKey;
        baseAddress = address;
        byteLength = bytes;
        blockCount = blocks;
        kind = poolKind;
        if (clear)
            ClearAll();
    }

    /// <summary>
    /// A block that is already disposed skips this. Otherwise Release(false) tries to return the
    /// range with exceptions swallowed.
    /// </summary>
    ~PooledBlock() {
        if (disposed)
            return;
        Release(false);
    }

    /// <summary>
    /// A cached instance was left disposed and closed by Dispose, so every field is reset here,
    /// including leaseCount back to 0. This path skips the constructor's argument checks. If
    /// anything throws, the partly built block is disposed and null is returned.
    /// </summary>
    internal static PooledBlock Create(NativeSegment segment, uint segmentKey, byte* address, int bytes, int blocks, BlockAllocator.PoolKind poolKind, bool clear) {
        PooledBlock block = null;
        try {
            block = RentFromCache();
            if (block != null) {
                block.disposed = false;
                block.clearingForRelease = false;
                block.leaseCount = 0;
                block.closed = false;
                block.owner = segment;
                block.key = segmentKey;
                block.baseAddress = address;
                block.byteLength = bytes;
                block.blockCount = blocks;
                block.kind = poolKind;
                if (clear)
                    block.ClearAll();
                return block;
            }
            else {
                block = new PooledBlock(segment, segmentKey, address, bytes, blocks, poolKind, clear);
                return block;
            }
        }
        catch (Exception) {
            if (block != null) {
                try {
                    block.Dispose();
                    block = null;
                }
                catch (Exception) {
                    block = null;
                }
            }
            return block;
        }
    }


    /// <summary>
    /// The disposed/closed gate is lifted while clearingForRelease is set, so Release can still
    /// unprotect pages it is about to clear. Non-guarded blocks always get false; guarded ones get
    /// the segment's TryUnprotect answer.
    /// </summary>
    internal bool TryBeginAccess() {
        if ((disposed || closed) && !clearingForRelease)
            return false;
        if (kind != BlockAllocator.PoolKind.Guarded)
            return false;
        return owner.TryUnprotect(key);
    }

    /// <summary>
    /// Each successful TryBeginAccess needs exactly one matching call, so the segment's nesting
    /// depth returns to zero.
    /// </summary>
    internal void EndAccess() {
        if ((disposed || closed) && !clearingForRelease)
            return;
        if (kind != BlockAllocator.PoolKind.Guarded)
            return;
        owner.Protect(key);
    }

    /// <summary>
    /// Arguments count blocks, so first 2 and count 3 zero bytes 32 through 79 with four 32-bit
    /// stores per block. first must be below blockCount even when count is 0.
    /// </summary>
    internal void ClearRange(int first, int count) {
        int end = 0;
        uint* cursor = null;
        if (disposed)
            return;
        if (first < 0)
            throw new InvalidArgumentException();
        if (first >= blockCount)
            throw new InvalidArgumentException();
        if (count < 0)
            throw new InvalidArgumentException();
        if ((first + count) > blockCount)
            throw new InvalidArgumentException();
        if (count == 0)
            return;
        // If a guarded segment cannot be unprotected, for example when it uses a managed buffer,
        // nothing is written.
        if (kind == BlockAllocator.PoolKind.Guarded && !TryBeginAccess())
            return;
        cursor = (uint*)(baseAddress + (first << 4));
        end = first + count;
        for (int index = first; index < end; index++) {
            cursor[0] = 0;
            cursor[1] = 0;
            cursor[2] = 0;
            cursor[3] = 0;
            cursor += 4;
        }
        if (kind == BlockAllocator.PoolKind.Guarded)
            EndAccess();
    }

    internal void ClearAll() {
        uint* cursor = null;
        if (disposed && !clearingForRelease)
            return;
        if (kind == BlockAllocator.PoolKind.Guarded && !TryBeginAccess())
            return;
        cursor = (uint*)baseAddress;
        for (int index = 0; index < blockCount; index++) {
            cursor[0] = 0;
            cursor[1] = 0;
            cursor[2] = 0;
            cursor[3] = 0;
            cursor += 4;
        }
        if (kind == BlockAllocator.PoolKind.Guarded)
            EndAccess();
    }

    /// <summary>
    /// Bad ranges and closed blocks yield null instead of throwing. The compare-and-swap loop means
    /// an increment cannot slip past the -1 that marks release, and seeing -1 closes the block. For
    /// first 4 and count 2, the lease starts 64 bytes in and spans 32 bytes.
    /// </summary>
    internal BlockLease LeaseRange(int first, int count) {
        int snapshot = 0;
        SpinLimiter spinner = null;
        if (disposed || closed)
            return null;
        if (first < 0)
            return null;
        if (first >= blockCount)
            return null;
        if (count <= 0)
            return null;
        if ((first + count) > blockCount)
            return null;
        while (true) {
            snapshot = leaseCount;
            if (snapshot == -1) {
                closed = true;
                return null;
            }
            if (Interlocked.CompareExchange(ref leaseCount, snapshot + 1, snapshot) == snapshot)
                return new BlockLease(this, key, baseAddress + (first << 4), count << 4, count);
            if (spinner == null)
                spinner = new SpinLimiter();
            else
                spinner.Spin();
        }
    }

    /// <summary>
    /// The count reaches -1 only after Dispose has taken its own decrement as well. Example: two
    /// leases and then Dispose leave 1, and the second ReturnLease moves it from 0 to -1 and
    /// releases the block.
    /// </summary>
    internal void ReturnLease(BlockLease lease, uint leaseKey) {
        int remaining = 0;
        if (disposed)
            return;
        if (lease == null)
            throw new InvalidArgumentException();
        if (leaseKey != key)
            throw new InvalidArgumentException();
        remaining = Interlocked.Decrement(ref leaseCount);
        if (remaining == -1) {
            Release(true);
            GC.SuppressFinalize(this);
        }
    }

    public sealed override string ToString() {
        if (disposed || closed)
            return string.Empty;
        return string.Empty;
    }

    /// <summary>
    /// disposed is set before clearing, so clearingForRelease is raised around ClearAll to let its
    /// guards pass. The disposing branch nulls owner, which skips the second branch. On the
    /// finalizer path, clearing and ReleaseBlock are attempted only when the application is not
    /// shutting down.
    /// </summary>
    private void Release(bool disposing) {
        if (disposed)
            return;
        disposed = true;
        if (disposing && owner != null) {
            clearingForRelease = true;
            ClearAll();
            clearingForRelease = false;
            owner.ReleaseBlock(this, key);
            owner = null;
            key = 0;
            baseAddress = null;
            blockCount = 0;
            byteLength = 0;
        }
        if (owner != null) {
            if (!AppEnvironment.IsShuttingDown) {
                try {
                    clearingForRelease = true;
                    ClearAll();
                    clearingForRelease = false;
                }
                catch (Exception) {
                }
                try {
                    owner.ReleaseBlock(this, key);
                }
                catch (Exception) {
                }
            }
            owner = null;
            key = 0;
            baseAddress = null;
            blockCount = 0;
            byteLength = 0;
        }
    }

    /// <summary>
    /// Dispose marks the block closed so no new leases are issued, and gives up the block's own
    /// share of the count. With no leases out, the count goes from 0 to -1 and the block is
    /// released and cached at once.
    /// </summary>
    public void Dispose() {
        int remaining = 0;
        if (disposed)
            return;
        if (!closed) {
            closed = true;
            remaining = Interlocked.Decrement(ref leaseCount);
            if (remaining == -1) {
                Release(true);
                ReturnToCache(this);
            }
        }
    }

    private static PooledBlock RentFromCache() {
        return recycled.Dequeue();
    }

    private static void ReturnToCache(PooledBlock block) {
        bool added = false;
        if (block == null)
            throw new InvalidArgumentException();
        if (!block.disposed)
            throw new InvalidArgumentException();
        recycled.Enqueue(block, ref added);
    }

    private bool disposed;
    private bool closed;
    private object syncRoot = new object();
    internal byte* baseAddress = null;
    internal int byteLength;
    internal int blockCount;
    /// <summary>
    /// Set only inside Release, so ClearAll, TryBeginAccess and EndAccess still run on a block
    /// already marked disposed.
    /// </summary>
    private bool clearingForRelease;
    private BlockAllocator.PoolKind kind = BlockAllocator.PoolKind.Standard;
    private uint key;
    private NativeSegment owner;
    /// <summary>
    /// Number of leases outstanding. Dispose subtracts one more, so -1 means the block is released.
    /// </summary>
    private volatile int leaseCount;
    private static SegmentQueue<PooledBlock> recycled;
}
