/*
 * Keeps three reference-counted pools of Surface tiles, each with its own SpinLock and parallel
 * 1024-slot arrays, and draws tiles and text. Solid tiles are keyed by color, width tiles by color
 * plus a width rounded up to a multiple of 32, and height tiles by color plus a height rounded the
 * same way. Each Get call reuses a live matching slot or builds a Surface in the first empty one.
 * Each Release call lowers the count and disposes the tile at zero. TileRectangle clips an area
 * and passes it to DrawTiled, which repeats a tile across it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
internal sealed class TileCache {
  /// <summary>
  /// Sets every slot of all three pools to empty with count zero. Lookups also test for a non-null
  /// tile, so the Black placeholder color never produces a false match.
  /// </summary>
  static TileCache() {
    solidLock = new SpinLock();
    solidTiles = new Surface[1024];
    solidCounts = new uint[1024];
    solidColors = new System.Drawing.Color[1024];
    for (int solidIndex = 0; solidIndex < solidTiles.Length; solidIndex++) {
      solidTiles[solidIndex] = null;
      solidCounts[solidIndex] = 0;
      solidColors[solidIndex] = System.Drawing.Color.Black;
    }
    widthLock = new SpinLock();
    widthTiles = new Surface[1024];
    widthCounts = new uint[1024];
    widthSizes = new uint[1024];
    widthColors = new System.Drawing.Color[1024];
    for (int widthIndex = 0; widthIndex < widthTiles.Length; widthIndex++) {
      widthTiles[widthIndex] = null;
      widthCounts[widthIndex] = 0;
      widthSizes[widthIndex] = 0;
      widthColors[widthIndex] = System.Drawing.Color.Black;
    }
    heightLock = new SpinLock();
    heightTiles = new Surface[1024];
    heightCounts = new uint[1024];
    heightSizes = new uint[1024];
    heightColors = new System.Drawing.Color[1024];
    for (int heightIndex = 0; heightIndex < heightTiles.Length; heightIndex++) {
      heightTiles[heightIndex] = null;
      heightCounts[heightIndex] = 0;
      heightSizes[heightIndex] = 0;
      heightColors[heightIndex] = System.Drawing.Color.Black;
    }
    return;
  }
  internal static Surface GetSolidTile(System.Drawing.Color color) {
    int token = 0;
    Surface result = null;
    try {
      // Spins on due until it sets a nonzero token; each exit passes the token to duf, and the
      // outer catch calls duf only if the token is nonzero.
      do {
        solidLock.due(ref token);
      } while (token == 0);
      // First pass: a live tile of an equal color has its count raised and is shared. The null
      // test skips released slots, whose old color stays behind.
      for (int index = 0; index < solidTiles.Length; index++) {
        if (solidColors[index] == color && solidTiles[index] != null) {
          result = solidTiles[index];
          solidCounts[index]++;
          solidLock.duf(token);
          return result;
        }
      }
      // Second pass: the first empty slot receives a new Surface with count 1.
      for (int slot = 0; slot < solidTiles.Length; slot++) {
        if (solidTiles[slot] == null) {
          try {
            // Builds the tile with agy from 0, the primary screen's working-area width and 250,
            // then passes the color's ARGB value as a uint to acw.
            result = Surface.agy(0, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width, 250);
            result.acw((uint)(color.ToArgb()));
            solidTiles[slot] = result;
            solidColors[slot] = color;
            solidCounts[slot] = 1;
            solidLock.duf(token);
            return result;
          } catch (System.Exception _) {
            // If acw throws after agy succeeded, the new Surface is disposed here rather than
            // dropped; the slot stays empty and null is returned.
            if (result != null) {
              result.Dispose();
            }
            result = null;
            solidTiles[slot] = null;
            solidCounts[slot] = 0;
            solidLock.duf(token);
            return result;
          }
        }
      }
      // Every slot holds a tile of another color, so null is returned.
      solidLock.duf(token);
      return null;
    } catch (System.Exception _) {
      if (token != 0) {
        solidLock.duf(token);
      }
      return null;
    }
  }
  internal static void ReleaseSolidTile(Surface tile) {
    int token = 0;
    if (tile == null) {
      throw new IndexFault();
    }
    try {
      do {
        solidLock.due(ref token);
      } while (token == 0);
      for (int index = 0; index < solidTiles.Length; index++) {
        // Matches by reference, so only a tile handed out by GetSolidTile is found.
        if (solidTiles[index] == tile) {
          solidCounts[index]--;
          // At zero the slot is cleared before Dispose, so a later GetSolidTile cannot return the
          // disposed tile; exceptions from Dispose are swallowed.
          if (solidCounts[index] == 0) {
            try {
              solidTiles[index] = null;
              tile.Dispose();
            } catch (System.Exception _) {
            }
            solidLock.duf(token);
            return;
          }
          else if (solidCounts[index] < 0) {
            solidLock.duf(token);
            throw new LimitFault();
          }
          else {
            solidLock.duf(token);
            return;
          }
        }
      }
      solidLock.duf(token);
      token = 0;
      throw new LimitFault();
    } catch (System.Exception _) {
      if (token != 0) {
        solidLock.duf(token);
      }
    }
  }
  internal static Surface GetWidthTile(System.Drawing.Color color, int width) {
    int token = 0;
    int size = 0;
    Surface result = null;
    // A width below 1 throws IndexFault before any locking.
    if (width < 1) {
      throw new IndexFault();
    }
    // Rounds width up to the next multiple of 32 so that nearby widths share a tile. For example,
    // 70 gives 2 with remainder 6, so 96; 64 stays 64; 1 becomes 32.
    size = width >> 5;
    size = (width - (size << 5)) > 0 ? (size + 1) << 5 : size << 5;
    try {
      do {
        widthLock.due(ref token);
      } while (token == 0);
      for (int index = 0; index < widthTiles.Length; index++) {
        // A slot matches only on an equal color, an equal rounded size and a live tile.
        if (widthColors[index] == color && widthSizes[index] == size && widthTiles[index] != null) {
          result = widthTiles[index];
          widthCounts[index]++;
          widthLock.duf(token);
          return result;
        }
      }
      for (int slot = 0; slot < widthTiles.Length; slot++) {
        if (widthTiles[slot] == null) {
          try {
            // The new tile is built from 0, the rounded size and the primary screen's working-area
            // height.
            result = Surface.agy(0, size, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height);
            result.acw((uint)(color.ToArgb()));
            widthTiles[slot] = result;
            widthColors[slot] = color;
            widthSizes[slot] = (uint)size;
            widthCounts[slot] = 1;
            widthLock.duf(token);
            return result;
          } catch (System.Exception _) {
            // Disposes a Surface made before acw failed; the slot stays empty and null is
            // returned.
            if (result != null) {
              result.Dispose();
            }
            result = null;
            widthTiles[slot] = null;
            widthCounts[slot] = 0;
            widthLock.duf(token);
            return result;
          }
        }
      }
      widthLock.duf(token);
      return null;
    } catch (System.Exception _) {
      if (token != 0) {
        widthLock.duf(token);
      }
      return null;
    }
  }
  internal static void ReleaseWidthTile(Surface tile) {
    int token = 0;
    if (tile == null) {
      throw new IndexFault();
    }
    // Throws IndexFault unless acl() is a multiple of 32. For example, 96 leaves 96 - 96 = 0 and
    // passes, while 70 leaves 70 - 64 = 6 and throws.
    if (tile.acl() - ((tile.acl() >> 5) << 5) != 0) {
      throw new IndexFault();
    }
    try {
      do {
        widthLock.due(ref token);
      } while (token == 0);
      for (int index = 0; index < widthTiles.Length; index++) {
        if (widthTiles[index] == tile) {
          widthCounts[index]--;
          // Follows the same release rule as the solid pool: once the count reaches zero, clear
          // the slot, then dispose the tile.
          if (widthCounts[index] == 0) {
            try {
              widthTiles[index] = null;
              tile.Dispose();
            } catch (System.Exception _) {
            }
            widthLock.duf(token);
            return;
          }
          else if (widthCounts[index] < 0) {
            widthLock.duf(token);
            throw new LimitFault();
          }
          else {
            widthLock.duf(token);
            return;
          }
        }
      }
      widthLock.duf(token);
      token = 0;
      throw new LimitFault();
    } catch (System.Exception _) {
      if (token != 0) {
        widthLock.duf(token);
      }
    }
  }
  internal static Surface GetHeightTile(System.Drawing.Color color, int height) {
    int token = 0;
    int size = 0;
    Surface result = null;
    if (height < 1) {
      throw new IndexFault();
    }
    // Rounds height up to a multiple of 32 as GetWidthTile does: 250 gives 7 with remainder 26, so
    // 256.
    size = height >> 5;
    size = (height - (size << 5)) > 0 ? (size + 1) << 5 : size << 5;
    try {
      do {
        heightLock.due(ref token);
      } while (token == 0);
      for (int index = 0; index < heightTiles.Length; index++) {
        if (heightColors[index] == color && heightSizes[index] == size && heightTiles[index] != null) {
          result = heightTiles[index];
          heightCounts[index]++;
          heightLock.duf(token);
          return result;
        }
      }
      for (int slot = 0; slot < heightTiles.Length; slot++) {
        if (heightTiles[slot] == null) {
          try {
            // Here the rounded size is the third argument and the working-area width is the
            // second, the reverse of the width pool.
            result = Surface.agy(0, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width, size);
            result.acw((uint)(color.ToArgb()));
            heightTiles[slot] = result;
            heightColors[slot] = color;
            heightSizes[slot] = (uint)size;
            heightCounts[slot] = 1;
            heightLock.duf(token);
            return result;
          } catch (System.Exception _) {
            if (result != null) {
              result.Dispose();
            }
            result = null;
            heightTiles[slot] = null;
            heightCounts[slot] = 0;
            heightLock.duf(token);
            return result;
          }
        }
      }
      heightLock.duf(token);
      return null;
    } catch (System.Exception _) {
      if (token != 0) {
        heightLock.duf(token);
      }
      return null;
    }
  }
  internal static void ReleaseHeightTile(Surface tile) {
    int token = 0;
    if (tile == null) {
      throw new IndexFault();
    }
    // Requires acm() to be a multiple of 32; for example, 256 passes and 250 throws IndexFault.
    if (tile.acm() - ((tile.acm() >> 5) << 5) != 0) {
      throw new IndexFault();
    }
    try {
      do {
        heightLock.due(ref token);
      } while (token == 0);
      for (int index = 0; index < heightTiles.Length; index++) {
        if (heightTiles[index] == tile) {
          heightCounts[index]--;
          // Clears the slot before disposing at zero, so GetHeightTile never returns a disposed
          // tile.
          if (heightCounts[index] == 0) {
            try {
              heightTiles[index] = null;
              tile.Dispose();
            } catch (System.Exception _) {
            }
            heightLock.duf(token);
            return;
          }
          else if (heightCounts[index] < 0) {
            heightLock.duf(token);
            throw new LimitFault();
          }
          else {
            heightLock.duf(token);
            return;
          }
        }
      }
      heightLock.duf(token);
      token = 0;
      throw new LimitFault();
    } catch (System.Exception _) {
      if (token != 0) {
        heightLock.duf(token);
      }
    }
  }
  /// <summary>
  /// Draws only the part of the rectangle inside clip: area (10, 10, 100, 50) with clip (0, 0, 60,
  /// 200) becomes (10, 10, 50, 50). With no overlap, nothing is drawn.
  /// </summary>
  internal static void TileRectangle(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip, Surface tile, int left, int top, int width, int height) {
    System.Drawing.Rectangle area = new System.Drawing.Rectangle(left, top, width, height);
    if (area.IntersectsWith(clip)) {
      area.Intersect(clip);
      DrawTiled(graphics, tile, area.X, area.Y, area.Width, area.Height);
    }
    return;
  }
  /// <summary>
  /// Covers the area with copies of the tile, using acl() as the horizontal step and acm() as the
  /// vertical step. It draws full steps first, then shorter pieces for what is left.
  /// </summary>
  private static void DrawTiled(System.Drawing.Graphics graphics, Surface tile, int left, int top, int width, int height) {
    int x = 0;
    int y = 0;
    int drawWidth = 0;
    int drawHeight = 0;
    int rows = 0;
    int columns = 0;
    // A null graphics or tile, or a width or height below 1, throws IndexFault.
    if (graphics == null) {
      throw new IndexFault();
    }
    if (tile == null) {
      throw new IndexFault();
    }
    if (width < 1) {
      throw new IndexFault();
    }
    if (height < 1) {
      throw new IndexFault();
    }
    // A negative left is moved to 0 and the width is shrunk by the overhang: left -20 with width
    // 100 gives x 0 and drawWidth 80. An area lying entirely to the left returns at once.
    if (left < 0) {
      if ((left + width) < 0) {
        return;
      }
      x = 0;
      drawWidth = width + left;
    }
    else {
      x = left;
      drawWidth = width;
    }
    if (top < 0) {
      if ((top + height) < 0) {
        return;
      }
      y = 0;
      drawHeight = height + top;
    }
    else {
      y = top;
      drawHeight = height;
    }
    // An area no larger than one tile takes one call: x4 with the origin when the area matches
    // acl() by acm() exactly, otherwise y4 with the reduced size.
    if (drawWidth <= tile.acl() && drawHeight <= tile.acm()) {
      if (drawWidth == tile.acl() && drawHeight == tile.acm()) {
        tile.x4(graphics, x, y);
        return;
      }
      tile.y4(graphics, x, y, (uint)(drawWidth), (uint)(drawHeight));
      return;
    }
    // For a narrow but tall area, full-height strips are stacked downward, then the leftover is
    // drawn. With acm() 250 and drawHeight 600, strips go at y and y + 250, then a 100-high piece
    // goes at y + 500.
    if (drawWidth <= tile.acl()) {
      rows = drawHeight / tile.acm();
      for (int row = 0; row < rows; row++) {
        tile.y4(graphics, x, y, (uint)(drawWidth), (uint)(tile.acm()));
        y += tile.acm();
      }
      drawHeight -= rows * tile.acm();
      if (drawHeight > 0) {
        tile.y4(graphics, x, y, (uint)(drawWidth), (uint)(drawHeight));
      }
      return;
    }
    // For a short but wide area, rows counts columns. With acl() 32 and drawWidth 70, pieces go at
    // x and x + 32, then a 6-wide piece goes at x + 64.
    if (drawHeight <= tile.acm()) {
      rows = drawWidth / tile.acl();
      for (int column = 0; column < rows; column++) {
        tile.y4(graphics, x, y, (uint)(tile.acl()), (uint)(drawHeight));
        x += tile.acl();
      }
      drawWidth -= rows * tile.acl();
      if (drawWidth > 0) {
        tile.y4(graphics, x, y, (uint)(drawWidth), (uint)(drawHeight));
      }
      return;
    }
    // For an area larger both ways, drawing goes column by column: full tiles down each column,
    // then a shorter bottom piece, and finally a narrower last column. A 32 by 32 tile over 70 by
    // 40 gives columns 2 and rows 1, so each column draws 32 by 32 then 32 by 8, and the last
    // column draws 6 by 32 then 6 by 8.
    rows = drawHeight / tile.acm();
    columns = drawWidth / tile.acl();
    // startY and startHeight restore the vertical position and height that each column's inner
    // loop uses up.
    int startY = y;
    int startHeight = drawHeight;
    for (int column = 0; column < columns; column++) {
      y = startY;
      drawHeight = startHeight;
      for (int row = 0; row < rows; row++) {
        tile.y4(graphics, x, y, (uint)(tile.acl()), (uint)(tile.acm()));
        y += tile.acm();
      }
      drawHeight -= rows * tile.acm();
      if (drawHeight > 0) {
        tile.y4(graphics, x, y, (uint)(tile.acl()), (uint)(drawHeight));
      }
      x += tile.acl();
    }
    drawWidth -= columns * tile.acl();
    if (drawWidth > 0) {
      y = startY;
      drawHeight = startHeight;
      for (int row = 0; row < rows; row++) {
        tile.y4(graphics, x, y, (uint)(drawWidth), (uint)(tile.acm()));
        y += tile.acm();
      }
      drawHeight -= rows * tile.acm();
      if (drawHeight > 0) {
        tile.y4(graphics, x, y, (uint)(drawWidth), (uint)(drawHeight));
      }
    }
    return;
  }
  internal static System.Drawing.Size MeasureText(System.Drawing.Bitmap bitmap, string text, System.Drawing.Font font, bool singleLine) {
    System.Drawing.Graphics graphics = null;
    System.Drawing.Size size = default(System.Drawing.Size);
    // A null bitmap, null or empty text, or a null font throws IndexFault before any Graphics is
    // made.
    if (bitmap == null) {
      throw new IndexFault();
    }
    if (text == null || text == System.String.Empty) {
      throw new IndexFault();
    }
    if (font == null) {
      throw new IndexFault();
    }
    try {
      graphics = System.Drawing.Graphics.FromImage(bitmap);
      graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      // Single-line text is measured against an unbounded size without wrapping. Otherwise
      // WordBreak wraps the text to the bitmap's width with unbounded height. ExternalLeading
      // counts the font's line leading, and NoPadding drops the side padding.
      if (singleLine) {
        size = System.Windows.Forms.TextRenderer.MeasureText(graphics, text, font, new System.Drawing.Size(System.Int32.MaxValue, System.Int32.MaxValue), System.Windows.Forms.TextFormatFlags.ExternalLeading | System.Windows.Forms.TextFormatFlags.NoPadding);
      }
      else {
        size = System.Windows.Forms.TextRenderer.MeasureText(graphics, text, font, new System.Drawing.Size(bitmap.Width, System.Int32.MaxValue), System.Windows.Forms.TextFormatFlags.ExternalLeading | System.Windows.Forms.TextFormatFlags.WordBreak | System.Windows.Forms.TextFormatFlags.NoPadding);
      }
      graphics.Dispose();
      graphics = null;
      return size;
    } catch (System.Exception _) {
      if (graphics != null) {
        graphics.Dispose();
        graphics = null;
      }
      return size;
    }
  }
  internal static void DrawTextOnBitmap(System.Drawing.Bitmap bitmap, string text, System.Drawing.Font font, System.Drawing.Color color, System.Drawing.Point location, bool singleLine) {
    System.Drawing.Graphics graphics = null;
    System.Drawing.Size size = default(System.Drawing.Size);
    if (bitmap == null) {
      throw new IndexFault();
    }
    if (text == null || text == System.String.Empty) {
      throw new IndexFault();
    }
    if (font == null) {
      throw new IndexFault();
    }
    try {
      graphics = System.Drawing.Graphics.FromImage(bitmap);
      graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      // Measures with the same flags it then draws with, so the text is laid out in a rectangle at
      // location that is exactly the measured size, on a transparent background.
      if (singleLine) {
        size = System.Windows.Forms.TextRenderer.MeasureText(graphics, text, font, new System.Drawing.Size(System.Int32.MaxValue, System.Int32.MaxValue), System.Windows.Forms.TextFormatFlags.ExternalLeading | System.Windows.Forms.TextFormatFlags.NoPadding);
      }
      else {
        size = System.Windows.Forms.TextRenderer.MeasureText(graphics, text, font, new System.Drawing.Size(bitmap.Width, System.Int32.MaxValue), System.Windows.Forms.TextFormatFlags.ExternalLeading | System.Windows.Forms.TextFormatFlags.WordBreak | System.Windows.Forms.TextFormatFlags.NoPadding);
      }
      System.Windows.Forms.TextRenderer.DrawText(graphics, text, font, new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height), color, System.Drawing.Color.Transparent, singleLine ? System.Windows.Forms.TextFormatFlags.ExternalLeading | System.Windows.Forms.TextFormatFlags.NoPadding : System.Windows.Forms.TextFormatFlags.ExternalLeading | System.Windows.Forms.TextFormatFlags.WordBreak | System.Windows.Forms.TextFormatFlags.NoPadding);
      graphics.Dispose();
      graphics = null;
    } catch (System.Exception _) {
      if (graphics != null) {
        graphics.Dispose();
        graphics = null;
      }
    }
  }
  /// <summary>
  /// Each pool's lock guards only that pool's arrays. Within a pool, one index ties a tile to its
  /// count and color, and for the width and height pools also to its rounded size.
  /// </summary>
  private static SpinLock solidLock;
  private static Surface[] solidTiles;
  private static uint[] solidCounts;
  private static System.Drawing.Color[] solidColors;
  private static SpinLock widthLock;
  private static Surface[] widthTiles;
  private static uint[] widthCounts;
  private static uint[] widthSizes;
  private static System.Drawing.Color[] widthColors;
  private static SpinLock heightLock;
  private static Surface[] heightTiles;
  private static uint[] heightCounts;
  private static uint[] heightSizes;
  private static System.Drawing.Color[] heightColors;
}
