using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class BubblewonderAbyssTests : GameTest {

	// The launch pads of the level grids (src/Resources/BubbleWonderAbyss/Levels): A launches up
	// column 2 from the bottom, B launches right along row 4.
	private static readonly (int x, int y) PadA = (2, 12);
	private static readonly (int x, int y) PadB = (0, 4);

	private readonly List<string> _errorLogs = new List<string>();

	public BubblewonderAbyssTests() {
		Application.logMessageReceived += OnLog;
	}

	private void OnLog(string text, string trace, LogType type) {
		if(type == LogType.Error) {
			_errorLogs.Add(text);
		}
	}

	/// <summary>No exceptions and no errors logged by the game.</summary>
	private void AssertClean() {
		Application.logMessageReceived -= OnLog;
		AssertNoErrors();
		Assert.Empty(_errorLogs);
	}

	private static BubblewonderAbyssController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY, int partySize = 16) {
		Host.Areas[Module.BubblewonderAbyss] = BubblewonderAbyssScene.Build;
		BubblewonderAbyssController c = StartArea<BubblewonderAbyssController>(Module.BubblewonderAbyss, level, mode, partySize);
		Host.RunUntil(() => c.Zoombinis.All(zc => zc.Draggable), 30f, "the party to walk in");
		return c;
	}

	private static T Field<T>(object o, string name) {
		return (T)Wire.Get(o, name);
	}

	private static bool Has(ZoombiniController zc, AttributeInfo trait) {
		return zc.Data.GetTraitValue((ZoombiniAttributes)trait.attributeValue) == trait.traitValue;
	}

	private static List<MultipartBodyController> Succeeded(BubblewonderAbyssController c) {
		return Field<List<MultipartBodyController>>(c, "_successfulZoombinis");
	}

	private static T TileAt<T>(BubblewonderAbyssController c, int x, int y) where T : Component {
		return c._grid.GetTile(x, y).GetComponentInChildren<T>();
	}

	/// <summary>Drops the Zoombini on the pad once it takes a drop.</summary>
	private static void Drop(BubblewonderAbyssController c, ZoombiniController zc, (int x, int y) pad) {
		DropTargetController target = TileAt<DropTargetController>(c, pad.x, pad.y);
		Host.RunUntil(() => target.DropEnabled && zc.Draggable, 30f, "the pad to take a drop");
		BubblewonderAbyssScene.Drag(zc, BubblewonderAbyssScene.At(pad.x, pad.y));
	}

	/// <summary>Launches the Zoombini and runs until it has fallen, reached the exit line or waits again.</summary>
	private static void Launch(BubblewonderAbyssController c, ZoombiniController zc, (int x, int y) pad) {
		Drop(c, zc, pad);
		Host.RunUntil(() => zc == null || Succeeded(c).Contains(zc) || c._upperLeftGroup.Contains(zc) && zc.Draggable, 30f, "the bubble to land");
	}

	private static void LeaveByArrow() {
		HUDController.Instance.OnArrow();
		Host.RunUntil(() => Engine.LoadedScenes.Last() != "BubblewonderAbyss" && !MainController.Instance.ModuleIsLoading, 30f, "the area to end");
	}

	private static List<ZMBLogData> Logged(ZMBLogEventType type) {
		string level = ZMBLogData.GenerateLevelString(Module.BubblewonderAbyss, DataManager.Instance.CurrentPuzzleLevel);
		return LoggedEvents(type).Where(d => d.level == level).ToList();
	}

	[Fact]
	public void TheWholePartyFloatsToTheExitAndTheRoadToZoombinivilleFollows() {
		BubblewonderAbyssController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();
		AttributeInfo key = Field<AttributeInfo>(c, "_key");

		// Key holders turn right at the key arrow to the exit; the others go by pad B, where a
		// changing arrow sends every second one back to the upper left to try again.
		for(int launches = 0; launches < 40 && Succeeded(c).Count < 16; launches++) {
			ZoombiniController zc = c.Zoombinis.First(z => c._introGroup.Contains(z) || c._upperLeftGroup.Contains(z));
			Launch(c, zc, Has(zc, key) ? PadA : PadB);
		}
		Assert.Equal(16, c._exitGroup.Occupants.Count);
		LeaveByArrow();

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		Assert.Equal("RoadToZoombiniville", Engine.LoadedScenes.Last());
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		Assert.Equal("16", start.eventData["numZoombinisEntering"]);
		Assert.Equal("WORMHOLES_94", start.eventData["Data1"]);
		Assert.StartsWith("KEY=", (string)start.eventData["Data10"]);
		Assert.Equal(16, Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED).Count(d => (string)d.eventData["location"] == "171"));
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), Logged(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertClean();
	}

	[Fact]
	public void TheKeyArrowTurnsOnlyKeyHoldersAndTheOthersFallIntoTheVoidAndAreLost() {
		BubblewonderAbyssController c = Start(0);
		AttributeInfo key = Field<AttributeInfo>(c, "_key");
		ZoombiniController faller = c.Zoombinis.First(z => !Has(z, key));
		ZoombiniController keyHolder = c.Zoombinis.First(z => Has(z, key));

		Launch(c, faller, PadA);
		Launch(c, keyHolder, PadA);
		Assert.True(faller == null);
		Assert.Equal(new MultipartBodyController[] { keyHolder }, Succeeded(c));
		Assert.Equal(15, Field<int>(c, "_zoombiniCount"));
		int survivor = keyHolder.Data.id;
		LeaveByArrow();

		Assert.Equal(new[] { survivor }, DataManager.Instance.CurrentUserData.currentParty.IDs.ToArray());
		Assert.Equal("Fall_94", Logged(ZMBLogEventType.ZOOMBINI_EJECTED).Single().eventData["reason"]);
		Assert.Single(Logged(ZMBLogEventType.TURN_RIGHT));
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("1", exit.eventData["ejectedCount"]);
		Assert.Equal("14", exit.eventData["leftBehindCount"]);
		AssertClean();
	}
}
