/*
 * Shares SolidBrush objects by color through 1024 slots in three parallel static arrays, where one
 * index ties a brush to its color and its reference count. GetBrush reuses a brush or creates one,
 * and ReleaseBrush lowers the count and disposes the brush at zero. Callers therefore release each
 * result once through ReleaseBrush instead of disposing it, since other callers may share it.
 */
using System;
using System.Drawing;
internal sealed class BrushCache {
  static BrushCache() {
    sync = new SpinLock();
    brushes = new System.Drawing.Brush[1024];
    refCounts = new uint[1024];
    colors = new System.Drawing.Color[1024];
    for (int index = 0; index < brushes.Length; index++) {
      brushes[index] = null;
      refCounts[index] = 0;
      colors[index] = System.Drawing.Color.Black;
    }
    return;
  }
  internal static System.Drawing.Brush GetBrush(System.Drawing.Color color) {
    int token = 0;
    System.Drawing.Brush result = null;
    try {
      do {
        // Repeats due until it leaves a nonzero token; each return below passes that token to duf,
        // and the outer catch calls duf only when the token is nonzero.
        sync.due(ref token);
      } while (token == 0);
      int index;
      for (index = 0; index < brushes.Length; index++) {
        // The null test is needed because released slots keep their old color. Color equality also
        // compares names, so Color.Red and FromArgb(255, 0, 0) get separate slots.
        if (colors[index] == color && brushes[index] != null) {
          result = brushes[index];
          refCounts[index]++;
          sync.duf(token);
          return result;
        }
      }
      // With no match, the first empty slot gets a new brush with count 1; if creation throws, the
      // slot stays empty and null is returned.
      for (index = 0; index < brushes.Length; index++) {
        if (brushes[index] == null) {
          try {
            result = new System.Drawing.SolidBrush(color);
            brushes[index] = result;
            colors[index] = color;
            refCounts[index] = 1;
            sync.duf(token);
            return result;
          } catch (System.Exception _) {
            result = null;
            brushes[index] = null;
            refCounts[index] = 0;
            sync.duf(token);
            return result;
          }
        }
      }
      // Every slot holds a brush of another color, so null is returned.
      sync.duf(token);
      return null;
    } catch (System.Exception _) {
      if (token != 0) {
        sync.duf(token);
      }
      return null;
    }
  }
  internal static void ReleaseBrush(System.Drawing.Brush brush) {
    int token = 0;
    if (brush == null) {
      throw new IndexFault();
    }
    try {
      do {
        sync.due(ref token);
      } while (token == 0);
      for (int index = 0; index < brushes.Length; index++) {
        if (brushes[index] == brush) {
          // At zero the slot is cleared before Dispose, so a later GetBrush cannot return the
          // disposed brush; exceptions from Dispose are swallowed.
          refCounts[index]--;
          if (refCounts[index] == 0) {
            try {
              brushes[index] = null;
              brush.Dispose();
            } catch (System.Exception _) {
            }
            sync.duf(token);
            return;
          }
          else if (refCounts[index] < 0) {
            sync.duf(token);
            throw new LimitFault();
          }
          else {
            sync.duf(token);
            return;
          }
        }
      }
      sync.duf(token);
      token = 0;
      throw new LimitFault();
    } catch (System.Exception _) {
      if (token != 0) {
        sync.duf(token);
      }
    }
  }
  private static SpinLock sync;
  private static System.Drawing.Brush[] brushes;
  private static uint[] refCounts;
  private static System.Drawing.Color[] colors;
}
