/*
 * Runs the Data Arcade login and event logging end to end through the game's own UI and session
 * objects. Each test either starts the game to Zoombini Isle or launches it, then acts through the
 * widget, the login form or DataManager, and checks what the server recorded in Host.Logged and
 * Host.Server.LoggedIn. The helpers read private fields with Wire.Get and advance engine time with
 * Settle, so queued requests are answered before any assertion. Server errors are simulated by
 * setting Host.Server.Fail to a status code, and resetting it to 0 lets a retry through.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The Data Arcade from the start: Host.Start runs the stand-in server and logs in through the form;
/// play events arrive at the server decrypted; errors show the widget's panel.
/// </summary>
public class DataArcadeTests : GameTest {

	/// <summary>
	/// The widget is looked up again on every access, so after a scene change this finds the
	/// current one, or null if there is none.
	/// </summary>
	private static DAUIWidget Widget { get { return Object.FindObjectOfType<DAUIWidget>(); } }

	/// <summary>
	/// Reads the widget's private _errorPanel and uses activeSelf, so the result is the panel's own
	/// flag and not whether its parents are active.
	/// </summary>
	private static bool ErrorPanelShown { get { return ((GameObject)Wire.Get(Widget, "_errorPanel")).activeSelf; } }

	/// <summary>
	/// The form counts as shown while any DAUILogin object exists.
	/// </summary>
	private static bool FormShown { get { return Object.FindObjectOfType<DAUILogin>() != null; } }

	/// <summary>Runs a few frames: each request queued in the session is answered by the next frame.</summary>
	private static void Settle() {
		Engine.Run(0.3f);
	}

	/// <summary>
	/// Invokes the button's listeners directly, with no pointer event, then settles so the request
	/// the click sends is answered.
	/// </summary>
	private static void Click(object owner, string button) {
		((Button)Wire.Get(owner, button)).onClick.Invoke();
		Settle();
	}

	/// <summary>Presses the widget's button, which logs out, and runs until the login form shows.</summary>
	private static void LogOut() {
		Widget.OnButtonClick();
		Host.RunUntil(() => FormShown, 5f, "the login form");
	}

	/// <summary>Turns captions on or off, which the game logs as CAPTIONS_ON / CAPTIONS_OFF.</summary>
	private static void ToggleCaptions() {
		// The setting is flipped from its current value, so two calls restore it. Here the first
		// call logs CAPTIONS_ON and the second CAPTIONS_OFF.
		DataManager.Instance.SetCaptions(!DataManager.Instance.CurrentUserData.captions);
		Settle();
	}

	[Fact]
	public void LogsInPlaysWithEventsArrivingAtTheServerAndLogsOut() {
		StartToZoombiniIsle();
		// After the start, only the host's own account is logged in at the server.
		Assert.Equal(new[] { Host.User }, Host.Server.LoggedIn);
		Assert.False(FormShown);

		CreatePlayer("Tester");
		Settle();
		Assert.Equal("Tester", LoggedEvents(ZMBLogEventType.GAME_SESSION_START).Single().eventData["gameName"]);
		ToggleCaptions();

		ZMBLogData start = LoggedEvents(ZMBLogEventType.PUZZLE_START).Last();
		Assert.Equal("Tester", start.eventData["gameName"]);
		// A captionsMode of "0" shows the puzzle start was logged before captions were turned on.
		Assert.Equal("0", start.eventData["captionsMode"]);
		Assert.Equal(ZMBLogEventType.CAPTIONS_ON, Host.Logged.Last().eventType);
		Assert.Equal(ZMBLogData.GenerateLevelString(Module.ZoombiniIsle, -1), Host.Logged.Last().level);

		LogOut();

		Assert.Equal(ZMBLogEventType.GAME_SESSION_END, Host.Logged.Last().eventType);
		Assert.Empty(Host.Server.LoggedIn);
		Assert.False(DASession.Instance.IsLoggedIn);

		// Another account logs in to the player selection and plays a game of its own.
		((Dictionary<string, string>)Wire.Get(Host.Server, "_accounts"))["other"] = "pass";
		Host.LogIn("other", "pass");
		Host.WaitForArea<CreatorController>();
		// A fresh login lands at player selection with no player chosen until CreatePlayer.
		Assert.Null(DataManager.Instance.CurrentUserData);
		// A logout at the player selection, with no game open, ends the session too.
		LogOut();
		Assert.Equal(ZMBLogEventType.GAME_SESSION_END, Host.Logged.Last().eventType);
		AssertNoErrors();
		Host.LogIn("other", "pass");
		Host.WaitForArea<CreatorController>();
		CreatePlayer("Other");
		Settle();
		Assert.Equal(new[] { "other" }, Host.Server.LoggedIn);
		Assert.Equal("Other", LoggedEvents(ZMBLogEventType.GAME_SESSION_START).Last().eventData["gameName"]);
		AssertNoErrors();
	}

	[Fact]
	public void AWrongPasswordIsShownInTheFormAndTheRightOneLogsIn() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		LogOut();

		Host.LogIn(Host.User, "wrong");
		Settle();

		DAUILogin form = Object.FindObjectOfType<DAUILogin>();
		Assert.NotNull(form);
		Assert.Equal("401: Wrong username or password.", ((Text)Wire.Get(form, "_errorField")).text);
		Assert.Empty(Host.Server.LoggedIn);
		Assert.Null(GameObject.Find("wait-login"));

		Host.LogIn(Host.User, Host.Password);
		Settle();
		Assert.True(DASession.Instance.IsLoggedIn);
		Assert.False(FormShown);
		AssertNoErrors();
	}

	[Fact]
	public void AServerErrorPausesTheGameAndHoldsEventsUntilARetrySucceeds() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		Settle();
		int before = Host.Logged.Count;
		// From here on, the server answers each request with status 500 until Fail is reset to 0.
		Host.Server.Fail = 500;

		ToggleCaptions();

		Assert.True(ErrorPanelShown);
		// A time scale of 0 means the game is paused while the error panel shows.
		Assert.Equal(0f, Time.timeScale);
		ToggleCaptions();
		Click(Widget, "_retryButton");
		Assert.True(ErrorPanelShown);
		// While the server still fails, none of the held events has reached it.
		Assert.Equal(before, Host.Logged.Count);

		Host.Server.Fail = 0;
		Click(Widget, "_retryButton");
		Host.RunUntil(() => !ErrorPanelShown, 5f, "the error panel to hide");

		Assert.Equal(1f, Time.timeScale);
		Assert.Null(GameObject.Find("wait-retry"));
		Settle();
		// Both held caption events arrive in their order, with the recovery event logged between
		// them.
		Assert.Equal(new[] { ZMBLogEventType.CAPTIONS_ON, ZMBLogEventType.RECOVERED_FROM_ERROR_DIALOG, ZMBLogEventType.CAPTIONS_OFF }, Host.Logged.Skip(before).Select(d => d.eventType));
		AssertNoErrors();
	}

	[Fact]
	public void ARequestRefusedForGoodLetsTheEventsQueuedBehindItGo() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		Settle();
		// The wrong password is refused for good rather than failing like a server error, so the
		// panel stays hidden and the captions event queued behind it is still delivered.
		DASession.Instance.LogIn(Host.User, "wrong");
		ToggleCaptions();

		Assert.False(ErrorPanelShown);
		Assert.Equal(ZMBLogEventType.CAPTIONS_ON, Host.Logged.Last().eventType);
		AssertNoErrors();
	}

	[Fact]
	public void AbortingAServerErrorEndsTheSessionAndShowsTheLoginAgain() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		Settle();
		Host.Server.Fail = 500;
		ToggleCaptions();

		Click(Widget, "_abortButton");
		Host.WaitForArea<CreatorController>();

		Assert.False(ErrorPanelShown);
		Assert.Null(DataManager.Instance.CurrentUserData);
		Assert.False(DASession.Instance.IsLoggedIn);
		Assert.True(FormShown);
		// After an abort, auto login is off and the form must be used.
		Assert.False(DataManager.Instance.allowAutoLogin);
		AssertNoErrors();
	}

	[Fact]
	public void HelpHoldsEventsBackUntilTheGameResumes() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		Settle();
		int before = Host.Logged.Count;

		MainController.Instance.OnHelpButton();
		ToggleCaptions();
		// While help is open, only SELECT_HELP reaches the server and the caption change is held
		// back.
		Assert.Equal(new[] { ZMBLogEventType.SELECT_HELP }, Host.Logged.Skip(before).Select(d => d.eventType));

		MainController.Instance.OnHelpDismiss();
		Settle();
		// On dismissal, RESUME_GAME is logged before the held CAPTIONS_ON.
		Assert.Equal(new[] { ZMBLogEventType.SELECT_HELP, ZMBLogEventType.RESUME_GAME, ZMBLogEventType.CAPTIONS_ON }, Host.Logged.Skip(before).Select(d => d.eventType));
		AssertNoErrors();
	}

	[Fact]
	public void LaunchesWhoseRequestsFailAtOnceThrowNothing() {
		// The client refuses this address at once, as it sometimes does a closed port.
		System.Environment.SetEnvironmentVariable("DATA_ARCADE_URL", "ftp://127.0.0.1/");
		// Each of the repeated launches must run its span with no exception or error logged.
		for(int i = 0; i < 3; i++) {
			Host.Launch();
			Engine.Run(4f);
			AssertNoErrors();
		}
	}

	[Fact]
	public void TheStartsRunEndsWithTheQuitLoggingTheSessionEnd() {
		StartToZoombiniIsle();
		// Environment variables last for the whole process, so Program.Main reads these
		// credentials.
		System.Environment.SetEnvironmentVariable("DATA_ARCADE_USER", Host.User);
		System.Environment.SetEnvironmentVariable("DATA_ARCADE_PASSWORD", Host.Password);
		// Main returns 0 as its exit code for a run that quits normally.
		Assert.Equal(0, Program.Main(new[] { "5" }));
		Assert.Equal(ZMBLogEventType.GAME_SESSION_END, Host.Logged.Last().eventType);
	}
}
