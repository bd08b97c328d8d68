using System;
using System.Windows.Forms;
using Xunit;

namespace ProxyRecordingPlayer.Tests
{
    public class ClickableToolStripTests
    {
        class Strip : ClickableToolStrip
        {
            public void Send(int msg)
            {
                var m = Message.Create(Handle, msg, IntPtr.Zero, (IntPtr)((5 << 16) | 5));
                WndProc(ref m);
            }
        }

        [Fact]
        public void AButtonUpWithoutItsDownGetsTheDownFirst()
        {
            using (var strip = new Strip())
            {
                int downs = 0;
                strip.MouseDown += (s, e) => downs++;
                strip.Send(0x0202);
                Assert.Equal(1, downs);
                strip.Send(0x0201);
                strip.Send(0x0202);
                Assert.Equal(2, downs);
            }
        }
    }
}
