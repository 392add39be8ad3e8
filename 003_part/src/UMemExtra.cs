/*
 * BlockLease is a view over part of a PooledBlock's range. Disposing it hands the lease back
 * through ReturnLease with the block's key, which may trigger the block's release. RefRangeNode is
 * a linked node with a start, an end and a use count that starts at 1.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;


internal sealed class RefRangeNode {
    internal volatile int useCount = 1;
    internal int start;
    internal int end;
    internal RefRangeNode next;
}

internal sealed unsafe class BlockLease : CriticalFinalizerObject, IDisposable {
    internal BlockLease(PooledBlock block, uint blockKey, byte* start, int bytes, int blocks) {
        if (block == null)
            throw new InvalidArgumentException();
        if (bytes <= 0)
            throw new InvalidArgumentException();
        if (blocks <= 0)
            throw new InvalidArgumentException();
        if (start == null)
            throw new InvalidArgumentException();
        owner = block;
        key = blockKey;
        address = start;
        byteLength = bytes;
        blockCount = blocks;
    }

    /// <summary>
    /// The finalizer only marks the lease disposed and never calls into the block. A lease that is
    /// never disposed therefore leaves the block's lease count raised.
    /// </summary>
    ~BlockLease() {
        Release(false);
    }

    /// <summary>
    /// Zeros the lease's blocks directly, without the guarded-access calls that PooledBlock uses.
    /// </summary>
    internal void ClearContents() {
        uint* cursor = null;
        if (disposed)
            return;
        cursor = (uint*)address;
        for (int index = 0; index < blockCount; index++) {
            cursor[0] = 0;
            cursor[1] = 0;
            cursor[2] = 0;
            cursor[3] = 0;
            cursor += 4;
        }
    }


    public sealed override string ToString() {
        if (disposed)
            return string.Empty;
        return string.Empty;
    }

    private void Release(bool disposing) {
        if (disposed)
            return;
        disposed = true;
        if (disposing && owner != null) {
            owner.ReturnLease(this, key);
            owner = null;
        }
    }

    public void Dispose() {
        if (disposed)
            return;
        Release(true);
        GC.SuppressFinalize(this);
    }

    private bool disposed;
    internal readonly byte* address = null;
    internal readonly int byteLength;
    internal readonly int blockCount;
    private uint key;
    private PooledBlock owner;
}
