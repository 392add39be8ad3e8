/*
 * Converts byte and page requests into counts of 16-byte blocks and sends them to one of three
 * static segment pools: standard, unguarded or guarded. The pools also report their page totals
 * and drop emptied segments.
 */
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

internal sealed class BlockAllocator {
    /// <summary>
    /// Executable and Locked get no pool here. SegmentPool and NativeSegment turn any kind other
    /// than Guarded or Unguarded into Standard.
    /// </summary>
    internal enum PoolKind : int {
        Unguarded = 0,
        Standard = 1,
        Guarded = 2,
        Executable = 3,
        Locked = 4,
    };

    private static SegmentPool unguardedPool;
    private static SegmentPool standardPool;
    private static SegmentPool guardedPool;

    static BlockAllocator() {
        unguardedPool = new SegmentPool(PoolKind.Unguarded);
        standardPool = new SegmentPool(PoolKind.Standard);
        guardedPool = new SegmentPool(PoolKind.Guarded);
    }

    private static PooledBlock AllocateStandardBlocks(int blocks, bool clear) {
        return standardPool.AllocateBlocks(blocks, clear);
    }

    internal static PooledBlock AllocateStandardPages(int bytes, bool clear) {
        // Rounds bytes up to a multiple of 4096, whatever the system page size, then divides by
        // 16. For example, 5000 bytes become 8192 and so 512 blocks.
        return AllocateStandardBlocks((((bytes >> 12) << 12) == bytes ? bytes : ((bytes >> 12) + 1) << 12) >> 4, clear);
    }

    internal static PooledBlock AllocateStandardBytes(int bytes, bool clear) {
        // Ceiling of bytes / 16: 33 bytes leave a remainder after 2 blocks, so the result is 3.
        return AllocateStandardBlocks(((bytes >> 4) << 4) == bytes ? (bytes >> 4) : (bytes >> 4) + 1, clear);
    }

    internal static int RoundUpToBlock(int bytes) {
        if (((bytes >> 4) << 4) != bytes) return ((bytes >> 4) + 1) << 4;
        return bytes;
    }

    /// <summary>
    /// The value is the pool's running total of pages, not bytes.
    /// </summary>
    internal static int GetStandardPooledBytes() {
        return standardPool.GetPooledBytes();
    }

    internal static int ReleaseStandardSegments() {
        return standardPool.ReleaseEmptySegments();
    }

    private static PooledBlock AllocateUnguardedBlocks(int blocks, bool clear) {
        return unguardedPool.AllocateBlocks(blocks, clear);
    }

    internal static PooledBlock AllocateUnguardedBytes(int bytes, bool clear) {
        return AllocateUnguardedBlocks(((bytes >> 4) << 4) == bytes ? (bytes >> 4) : (bytes >> 4) + 1, clear);
    }

    internal static int GetUnguardedPooledBytes() {
        return unguardedPool.GetPooledBytes();
    }

    internal static int ReleaseUnguardedSegments() {
        return unguardedPool.ReleaseEmptySegments();
    }

    private static PooledBlock AllocateGuardedBlocks(int blocks, bool clear) {
        return guardedPool.AllocateBlocks(blocks, clear);
    }

    internal static PooledBlock AllocateGuardedBytes(int bytes, bool clear) {
        return AllocateGuardedBlocks(((bytes >> 4) << 4) == bytes ? (bytes >> 4) : (bytes >> 4) + 1, clear);
    }

    internal static int GetGuardedPooledBytes() {
        return guardedPool.GetPooledBytes();
    }

    internal static int ReleaseGuardedSegments() {
        return guardedPool.ReleaseEmptySegments();
    }

    public sealed override string ToString() {
        return string.Empty;
    }
}

/// <summary>
/// Node of a segment's free list. offset and length count 16-byte blocks, and nodes are kept in
/// ascending offset order.
/// </summary>
internal sealed class FreeRange {
    internal int offset;
    internal int length;
    internal FreeRange next;
}
