/*
 * Checks GameMessageBox listener lifetime: a listener runs at most once, and the box raises the UI
 * level above Minimal while open and returns it to Full when closed.
 */
using Xunit;

// The HUD's message box: listeners, buttons and the UI level it holds while open.
public class MessageBoxTests
{
	[Fact]
	public void ListenerAddedBeforeOpenRunsOnceAndTheLevelComesBack()
	{
		using Session session = new Session();
		session.Run(0.5f);
		GameMessageBox box = GameHud.GetInstance().GetMessageBox();
		int nConfirmed = 0;
		box.AddConfirmListener(() => nConfirmed++);
		box.Open("Title", "Text", GameMessageBox.Type.YesNo);
		Assert.True(Game.GetUiLevel() > Game.UiLevel.Minimal);
		// A YesNo box shows no Other button.
		Assert.Null(Runner.FindUi("Other"));
		session.Click("Confirm");
		Assert.Equal(1, nConfirmed);
		Assert.Equal(Game.UiLevel.Full, Game.GetUiLevel());
		// Listeners are cleared on close, so confirming a second box does not count again.
		box.Open("Title", "Text", GameMessageBox.Type.YesNo);
		session.Click("Confirm");
		Assert.Equal(1, nConfirmed);
	}

	[Fact]
	public void ForceCloseRunsNoListenerAndClearsThem()
	{
		using Session session = new Session();
		session.Run(0.5f);
		GameMessageBox box = GameHud.GetInstance().GetMessageBox();
		int nOther = 0;
		box.Open("Title", "Text", GameMessageBox.Type.MessageCenterButton);
		box.AddOtherListener(() => nOther++);
		// ForceClose hides the box without running the Other listener and drops it, so a later
		// box's Other click leaves nOther at 0.
		box.ForceClose();
		Assert.Null(Runner.FindUi("Other"));
		box.Open("Title", "Text", GameMessageBox.Type.YesNoMaybe);
		session.Click("Other");
		Assert.Equal(0, nOther);
		Assert.Equal(Game.UiLevel.Full, Game.GetUiLevel());
	}
}
