/*
 * Declares an empty sealed class with no members or behavior.
 */
using System.Windows.Forms;
using Microsoft.Win32;

sealed class MatrixHelpers {
}
