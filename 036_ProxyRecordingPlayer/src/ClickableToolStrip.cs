using System.Windows.Forms;

namespace ProxyRecordingPlayer
{
    /// <summary>
    /// Click on a ToolStrip sends the same command again
    /// </summary>
    public class ClickableToolStrip : ToolStrip
    {
        /// <summary>
        /// Win32 message IDs compared against Message.Msg; cast to int where they are written back.
        /// </summary>
        const uint WM_LBUTTONDOWN = 0x0201; /* left button down */
        const uint WM_LBUTTONUP = 0x0202; /* left button up */

        /// <summary>
        /// Static, so the pressed state is shared by every ClickableToolStrip instance, not tracked
        /// per strip.
        /// </summary>
        private static bool down = false;

        protected override void WndProc(ref Message m)
        {
            //If we get mouse up but did not get mouse down
            //send mouse down first
            if (m.Msg == WM_LBUTTONUP && down == false)
            {
                // Replay a button-down before the up so the strip sees a full click even when the
                // down went elsewhere.
                m.Msg = (int)WM_LBUTTONDOWN;
                base.WndProc(ref m);
                m.Msg = (int)WM_LBUTTONUP;
            }

            if (m.Msg == WM_LBUTTONDOWN)
                down = true;

            if (m.Msg == WM_LBUTTONUP)
                down = false;

            base.WndProc(ref m);
        }
    }
}
