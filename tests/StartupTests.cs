/*
 * Opens the window on a fresh unit and checks the start-up view: eight visible channel panels, the
 * idle state, the unit reported as found, the Set button label and generation not yet enabled.
 */
using System.Collections;
using System.Windows.Forms;
using Xunit;

namespace Cyravia.Tests
{
	public class StartupTests
	{
		[Fact]
		public void WindowShowsEightChannelPanelsAndFindsTheUnit()
		{
			using (Ui ui = new Ui())
			{
				ArrayList panels = ui.Get<ArrayList>("panelChannels_");
				Assert.Equal(8, panels.Count);
				foreach (Panel p in panels)
					Assert.True(p.Visible);
				Assert.Equal(ApplicationState.Idle, ui.State);
				Assert.True(ui.Get<bool>("podIdOk"));
				Assert.StartsWith("Control Unit found", ui.Get<ToolStripStatusLabel>("toolStripStatusMessage").Text);
				Assert.Equal("Set", ui.Get<Button>("buttonSet").Text);
				Assert.False(ui.Get<Button>("buttonGenerate").Enabled);
			}
		}
	}
}
