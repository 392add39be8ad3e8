/// <summary>
/// Keeps a FIFO queue as a singly linked list behind a dummy head node, together with a separate
/// count. Every head, tail and Next swap goes through SwapIfSame, which compares and replaces a
/// reference under one static spin lock shared by all instances. count is changed by
/// Interlocked.CompareExchange loops that back off with SpinBackoff. Enqueue methods raise count
/// first and link a pre-built chain after the last node second, so a dequeuer that sees count above
/// zero but no linked node waits for the link. Tail may lag behind the last node, and each user of
/// it first walks it forward.
/// </summary>
internal sealed class LockFreeQueue2
{
    private int count = 0;
    private LockFreeQueue2.QueueNode head = null;
    private LockFreeQueue2.QueueNode tail = null;
    public LockFreeQueue2()
    {
      head = new LockFreeQueue2.QueueNode(null);
      tail = head;
    }
    /// <summary>
    /// Returns the value location held before the call. The swap happened only when that returned
    /// value is comparand, which callers test by reference.
    /// </summary>
    private static QueueNode SwapIfSame(ref LockFreeQueue2.QueueNode location, QueueNode value, QueueNode comparand)
    {
      int n = 0;
      QueueNode result = null;
      try
      {
        nodeLock.Acquire(ref n);
        result = location;
        if ((object)location == (object)comparand)
        {
          location = value;
        }
      }
      finally
      {
        nodeLock.Release(n);
      }
      return result;
    }
    /// <summary>
    /// Returns 0 for a null item and 1 otherwise. e is set true only when count was 0 just before
    /// this item was counted, as for the first item into an empty queue.
    /// </summary>
    public int EnqueueItem(A a, ref bool e)
    {
      QueueNode n = null;
      QueueNode result = null;
      QueueNode x = null;
      SpinBackoff backoff = null;
      int n2;
      int n3;
      int n4;
      if (a == null)
      {
        return 0;
      }
      n = new QueueNode(a);
      while (true)
      {
        // count is raised before the node is linked. Dequeue and DequeueAll rely on this order and
        // spin rather than report empty while a link is pending.
        n3 = count;
        n2 = n3 + 1;
        n4 = System.Threading.Interlocked.CompareExchange(ref count, n2, n3);
        if (n4 == n3)
        {
          break;
        }
        if (backoff == null)
        {
          backoff = new SpinBackoff();
        }
        backoff.eai();
      }
      while (true)
      {
        // Tail is first moved to the real last node, which finishes the work of any enqueuer that
        // linked a chain but has not yet swung tail.
        result = tail;
        x = result.Next;
        while (x != null)
        {
          SwapIfSame(ref tail, x, result);
          result = tail;
          x = result.Next;
        }
        // The link succeeds only if the last node's Next was still null. Otherwise another
        // enqueuer won, and the loop retries after backing off.
        if (SwapIfSame(ref result.Next, n, null) == null)
        {
          if (n3 == 0)
          {
            e = true;
            break;
          }
          else
          {
            e = false;
            break;
          }
        }
        if (backoff == null)
        {
          backoff = new SpinBackoff();
        }
        backoff.eai();
      }
      // Tail is swung to the new node only if it still points at the node linked to. A failure
      // here is harmless, because the next caller walks tail forward.
      SwapIfSame(ref tail, n, result);
      return 1;
    }
    /// <summary>
    /// Links ga nodes that all carry the same item in one swap and returns ga. It returns 0 for a
    /// null item or a ga below 1. For example, ga 3 raises count by 3 before the three-node chain
    /// is linked.
    /// </summary>
    public int EnqueueCopies(A a, int ga, ref bool gb)
    {
      QueueNode result = null;
      QueueNode x = null;
      QueueNode c = null;
      QueueNode d = null;
      QueueNode e = null;
      SpinBackoff backoff = null;
      int n2;
      int n3;
      int n4;
      if (a == null)
      {
        return 0;
      }
      if (ga < 1)
      {
        return 0;
      }
      result = new QueueNode(a);
      x = result;
      for (int i = 1; i < ga; i++)
      {
        c = new QueueNode(a);
        x.Next = c;
        x = c;
      }
      while (true)
      {
        n3 = count;
        n2 = n3 + ga;
        n4 = System.Threading.Interlocked.CompareExchange(ref count, n2, n3);
        if (n4 == n3)
        {
          break;
        }
        if (backoff == null)
        {
          backoff = new SpinBackoff();
        }
        backoff.eai();
      }
      while (true)
      {
        d = tail;
        e = d.Next;
        while (e != null)
        {
          SwapIfSame(ref tail, e, d);
          d = tail;
          e = d.Next;
        }
        if (SwapIfSame(ref d.Next, result, null) == null)
        {
          if (n3 == 0)
          {
            gb = true;
            break;
          }
          else
          {
            gb = false;
            break;
          }
        }
        if (backoff == null)
        {
          backoff = new SpinBackoff();
        }
        backoff.eai();
      }
      SwapIfSame(ref tail, x, d);
      return ga;
    }
    /// <summary>
    /// Null entries are skipped, so [a, null, b] becomes a two-node chain, raises count by 2 and
    /// returns 2. The input array is used as it is when it holds no nulls.
    /// </summary>
    public int EnqueueAll(A[] a, ref bool e)
    {
      QueueNode n = null;
      QueueNode result = null;
      QueueNode x = null;
      QueueNode c = null;
      QueueNode d = null;
      A[] items = null;
      int ge = 0;
      int n2 = 0;
      int n3 = 0;
      SpinBackoff backoff = null;
      int n4;
      int n5;
      int n6;
      if (a == null)
      {
        return 0;
      }
      n2 = a.Length;
      if (n2 == 0)
      {
        return 0;
      }
      for (int i = 0; i < n2; i++)
      {
        if (a[i] != null)
        {
          ge++;
        }
      }
      if (ge == 0)
      {
        return 0;
      }
      if (ge == n2)
      {
        items = a;
      }
      else
      {
        items = new A[ge];
        for (int j = 0; j < n2; j++)
        {
          if (a[j] != null)
          {
            items[n3] = a[j];
            n3++;
          }
        }
      }
      n = new QueueNode(items[0]);
      result = n;
      for (int k = 1; k < ge; k++)
      {
        x = new QueueNode(items[k]);
        result.Next = x;
        result = x;
      }
      while (true)
      {
        n5 = count;
        n4 = n5 + ge;
        n6 = System.Threading.Interlocked.CompareExchange(ref count, n4, n5);
        if (n6 == n5)
        {
          break;
        }
        if (backoff == null)
        {
          backoff = new SpinBackoff();
        }
        backoff.eai();
      }
      while (true)
      {
        c = tail;
        d = c.Next;
        while (d != null)
        {
          SwapIfSame(ref tail, d, c);
          c = tail;
          d = c.Next;
        }
        if (SwapIfSame(ref c.Next, n, null) == null)
        {
          if (n5 == 0)
          {
            e = true;
            break;
          }
          else
          {
            e = false;
            break;
          }
        }
        if (backoff == null)
        {
          backoff = new SpinBackoff();
        }
        backoff.eai();
      }
      SwapIfSame(ref tail, result, c);
      return ge;
    }
    /// <summary>
    /// Moving head to its successor makes that successor the new dummy, and its Item is returned.
    /// count is lowered only after the head swap wins. A null result means nothing is linked and
    /// count is 0.
    /// </summary>
    public A Dequeue()
    {
      QueueNode x = null;
      QueueNode c = null;
      SpinBackoff backoff = null;
      int n;
      int n2;
      int n3;
      while (true)
      {
        x = head;
        c = x.Next;
        if (c == null)
        {
          if (count != 0)
          {
            if (backoff == null)
            {
              backoff = new SpinBackoff();
            }
            backoff.eai();
            continue;
          }
          return null;
        }
        if ((object)SwapIfSame(ref head, c, x) == (object)x)
        {
          while (true)
          {
            n2 = count;
            n = n2 - 1;
            n3 = System.Threading.Interlocked.CompareExchange(ref count, n, n2);
            if (n3 == n2)
            {
              break;
            }
            if (backoff == null)
            {
              backoff = new SpinBackoff();
            }
            backoff.eai();
          }
          return c.Item;
        }
        if (backoff == null)
        {
          backoff = new SpinBackoff();
        }
        backoff.eai();
      }
    }
    /// <summary>
    /// Detaches everything from head up to the current tail in one head swap and counts the
    /// detached nodes by walking from the old head. It then lowers count by that number and copies
    /// the items in queue order. If nothing was detached but count is nonzero, an enqueue is still
    /// linking and the loop retries.
    /// </summary>
    public A[] DequeueAll()
    {
      QueueNode x = null;
      QueueNode c = null;
      QueueNode d = null;
      QueueNode result = null;
      A[] e = null;
      SpinBackoff backoff = null;
      int n = 0;
      int n2 = 0;
      int n3 = 0;
      int n4 = 0;
      while (true)
      {
        x = head;
        c = tail;
        d = c.Next;
        while (d != null)
        {
          SwapIfSame(ref tail, d, c);
          c = tail;
          d = c.Next;
        }
        if ((object)SwapIfSame(ref head, c, x) == (object)x)
        {
          result = x;
          while (true)
          {
            if ((object)result == (object)c)
            {
              break;
            }
            n++;
            result = result.Next;
          }
          if (n == 0)
          {
            if (count != 0)
            {
              if (backoff == null)
              {
                backoff = new SpinBackoff();
              }
              backoff.eai();
              continue;
            }
            return null;
          }
          while (true)
          {
            n3 = count;
            n2 = n3 - n;
            n4 = System.Threading.Interlocked.CompareExchange(ref count, n2, n3);
            if (n4 == n3)
            {
              break;
            }
            if (backoff == null)
            {
              backoff = new SpinBackoff();
            }
            backoff.eai();
          }
          e = new A[n];
          result = x.Next;
          for (int i = 0; i < n; i++)
          {
            e[i] = result.Item;
            result = result.Next;
          }
          return e;
        }
        else
        {
          if (backoff == null)
          {
            backoff = new SpinBackoff();
          }
          backoff.eai();
        }
      }
    }
    /// <summary>
    /// Returns the item of the node after the dummy head without removing it, or null when no node
    /// is linked.
    /// </summary>
    public A PeekHead()
    {
      QueueNode x = null;
      QueueNode c = null;
      x = head;
      c = x.Next;
      if (c != null)
      {
        return c.Item;
      }
      return null;
    }
    /// <summary>
    /// Moves tail to the last linked node first. If that node is the head dummy, nothing is linked
    /// and null is returned.
    /// </summary>
    public A PeekTail()
    {
      QueueNode x = null;
      QueueNode c = null;
      x = tail;
      c = x.Next;
      while (c != null)
      {
        SwapIfSame(ref tail, c, x);
        x = tail;
        c = x.Next;
      }
      if ((object)x == (object)head)
      {
        return null;
      }
      return x.Item;
    }
    public sealed override string ToString()
    {
      return string.Empty;
    }
    /// <summary>
    /// Item is fixed at construction. Next changes only through SwapIfSame, or while a chain is
    /// still being built by the enqueuing caller.
    /// </summary>
    private class QueueNode
    {
        internal readonly A Item = null;
        internal LockFreeQueue2.QueueNode Next = null;
        public QueueNode(A a)
        {
          Item = a;
        }
      }
      /// <summary>
      /// One static lock makes SwapIfSame calls from every queue instance run one at a time.
      /// </summary>
      private static readonly SpinLock nodeLock = new SpinLock();
}
