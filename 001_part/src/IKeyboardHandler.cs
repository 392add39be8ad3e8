/*
 * Handles a CommandButton with a handled flag and filters accepted Keys.
 */
using System.Windows.Forms;

internal interface IKeyboardHandler
{
    void HandleKey(CommandButton button, bool handled);
    bool IsKeyAccepted(Keys key);
}
