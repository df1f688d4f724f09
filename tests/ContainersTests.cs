using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Dallevia.MobileControls.Tests
{
    public class ContainersTests
    {
        [Fact]
        public void InputPanelVisibilityRaisesEnabledChangedAndShrinksTheDesktop()
        {
            InputPanel.Visible = false;
            var full = InputPanel.Instance.VisibleDesktop;
            int raised = 0;
            EventHandler count = (s, e) => raised++;
            InputPanel.Instance.EnabledChanged += count;
            try
            {
                InputPanel.Visible = true;
                InputPanel.Visible = true;
                Assert.Equal(1, raised);
                Assert.Equal(full.Height - Utils.ScaleY(80), InputPanel.Instance.VisibleDesktop.Height);
                InputPanel.Visible = false;
                Assert.Equal(2, raised);
                Assert.Equal(full, InputPanel.Instance.VisibleDesktop);
            }
            finally
            {
                InputPanel.Instance.EnabledChanged -= count;
            }
        }
    }
}
