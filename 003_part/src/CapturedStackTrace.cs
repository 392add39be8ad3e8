/*
 * Takes one stack snapshot at construction, skipping the requested frames, and serves it as a
 * fixed array. FrameCount, GetFrame and GetFrames read only that stored array, and ToString always
 * returns an empty string.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class CapturedStackTrace : StackTrace {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal CapturedStackTrace(uint skipFrames) {
    StackTrace st = null;
    // If capture throws, the frames come from that exception's own trace minus two frames. If that
    // also fails, or either trace has no frames, the snapshot is an empty array.
    try {
      st = new StackTrace((int)skipFrames, true);
      frames = st.GetFrames();
      if (frames == null) {
        frames = new StackFrame[0];
      }
      st = null;
    } catch (Exception exc1) {
      try {
        st = new StackTrace(exc1, 2, true);
        frames = st.GetFrames();
        if (frames == null) {
          frames = new StackFrame[0];
        }
        st = null;
        return;
      } catch (Exception) {
        frames = new StackFrame[0];
        st = null;
        return;
      }
    }
  }
  public sealed override int FrameCount {
    get {
      return frames.Length;
    }
  }
  public sealed override StackFrame GetFrame(int index) {
    if (index < 0 || index >= frames.Length) {
      throw new InvalidArgumentException();
    }
    return frames[index];
  }
  public sealed override StackFrame[] GetFrames() {
    // Returns a copy, so callers cannot change the stored frames.
    StackFrame[] sf = null;
    sf = new StackFrame[frames.Length];
    for (int i = 0; i < frames.Length; i++) {
      sf[i] = frames[i];
    }
    return sf;
  }
  public sealed override string ToString() {
    return string.Empty;
  }

  private StackFrame[] frames;
}
