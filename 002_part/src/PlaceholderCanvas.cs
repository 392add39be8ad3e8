/*
 * Offers canvas, reset, readiness and logging calls that do nothing: GetCanvas always yields null
 * and IsReady always yields false.
 */
using System.Drawing;
using System.Windows.Forms;
internal sealed class PlaceholderCanvas {
  internal static void SetCanvas(System.Drawing.Bitmap canvas) {
    return;
  }
  internal static void Reset() {
    return;
  }
  internal static System.Drawing.Bitmap GetCanvas() {
    return null;
  }
  internal static bool IsReady() {
    return false;
  }
  internal static void LogMessage(string message) {
    return;
  }
}
