/*
 * Shares Font objects keyed by family name, point size and style through 1024 slots in parallel
 * static arrays. It uses the same lock, lookup and reference-count scheme as the brush pool: reuse
 * a live match, otherwise build a font in the first empty slot, and dispose it when its count
 * drops to zero.
 */
using System;
using System.Drawing;
internal sealed class FontCache {
  static FontCache() {
    sync = new SpinLock();
    fonts = new System.Drawing.Font[1024];
    refCounts = new uint[1024];
    names = new string[1024];
    sizes = new float[1024];
    styles = new System.Drawing.FontStyle[1024];
    for (int index = 0; index < fonts.Length; index++) {
      fonts[index] = null;
      refCounts[index] = 0;
      names[index] = System.String.Empty;
      sizes[index] = 8;
      styles[index] = System.Drawing.FontStyle.Regular;
    }
    return;
  }
  internal static System.Drawing.Font GetFont(string name, float size, System.Drawing.FontStyle style) {
    int token = 0;
    System.Drawing.Font result = null;
    // Rejects a null or empty name and any size below 5 before the lock is taken; for example, 4.5
    // throws IndexFault while 5 passes.
    if (name == null || name == System.String.Empty) {
      throw new IndexFault();
    }
    if (size < 5) {
      throw new IndexFault();
    }
    // Only single styles pass: Bold | Italic equals none of the five listed values and throws.
    if (style != System.Drawing.FontStyle.Bold && style != System.Drawing.FontStyle.Italic && style != System.Drawing.FontStyle.Regular && style != System.Drawing.FontStyle.Strikeout && style != System.Drawing.FontStyle.Underline) {
      throw new IndexFault();
    }
    try {
      do {
        sync.due(ref token);
      } while (token == 0);
      int index;
      for (index = 0; index < fonts.Length; index++) {
        // CompareTo compares by the current culture and is case-sensitive, so "Arial" and "arial"
        // take separate slots, and sizes must match exactly as floats. Unused slots hold an empty
        // name, so CompareTo never meets null.
        if (names[index].CompareTo(name) == 0 && sizes[index] == size && styles[index] == style && fonts[index] != null) {
          result = fonts[index];
          refCounts[index]++;
          sync.duf(token);
          return result;
        }
      }
      for (index = 0; index < fonts.Length; index++) {
        if (fonts[index] == null) {
          try {
            // Builds the font in points with character set 0; if the constructor throws, the slot
            // stays empty and null is returned.
            result = new System.Drawing.Font(name, size, style, System.Drawing.GraphicsUnit.Point, 0);
            fonts[index] = result;
            names[index] = name;
            sizes[index] = size;
            styles[index] = style;
            refCounts[index] = 1;
            sync.duf(token);
            return result;
          } catch (System.Exception _) {
            result = null;
            fonts[index] = null;
            refCounts[index] = 0;
            sync.duf(token);
            return result;
          }
        }
      }
      // Every slot holds some other font, so the pool is full and null is returned.
      sync.duf(token);
      return null;
    } catch (System.Exception _) {
      if (token != 0) {
        sync.duf(token);
      }
      return null;
    }
  }
  internal static void ReleaseFont(System.Drawing.Font font) {
    int token = 0;
    if (font == null) {
      throw new IndexFault();
    }
    try {
      do {
        sync.due(ref token);
      } while (token == 0);
      for (int index = 0; index < fonts.Length; index++) {
        if (fonts[index] == font) {
          // Clears the slot before Dispose, so no later GetFont returns a disposed font.
          refCounts[index]--;
          if (refCounts[index] == 0) {
            try {
              fonts[index] = null;
              font.Dispose();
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
  private static System.Drawing.Font[] fonts;
  private static uint[] refCounts;
  private static string[] names;
  private static float[] sizes;
  private static System.Drawing.FontStyle[] styles;
}
