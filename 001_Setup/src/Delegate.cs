/*
 * Declares a delegate type that takes a message string and returns a Windows Forms DialogResult.
 */
using System.Windows.Forms;

namespace Setup
{
    internal delegate DialogResult MessageBoxShow(string msg);
}
