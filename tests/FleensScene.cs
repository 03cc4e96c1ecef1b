using System.Collections.Generic;
using Player;
using UnityEngine;

/// <summary>
/// The Fleens scene as the test host builds it: the line of Zoombinis on the left, the path drop
/// target, the Fleens on the branch, the platform and the cliff, the way around the tree and the
/// two end rows on the branch (Zoombinis above, their Fleens below), and the ways off screen. A
/// Fleen lands behind the Zoombini it chases, so the Zoombini reaches each point first.
/// </summary>
public static class FleensScene {

	public static readonly Vector3 Path = new Vector3(0f, -300f, 0f);

	public static void Build(GameObject root) {
		Wire.Add<CelebrationController>(root, "Celebration");
		Wire.Add<FleensController>(root, "FleensController", c => {
			Wire.Set(c, "_zoombiniSpawnPoint", Point(c, "Spawn", -1500f, -300f));
			Wire.Set(c, "_fleenDropStart", Point(c, "Fleen Drop Start", -300f, -300f));
			Wire.Set(c, "_fleensPrefab", Engine.MakePrefab(() => Wire.Add<FleenController>(null, "Fleen", f => {
				EntityAnimationController clip = Wire.Add<EntityAnimationController>(f.gameObject, "Animation");
				clip.gameObject.AddComponent<Renderer>();
				Wire.Set(f, "_animation", clip);
			}).gameObject));
			Wire.Set(c, "_fleensCustomAnimations", Resources.Load<CustomZoombiniAnimations>("CustomAnimations/FleensCustomAnimations"));
			Wire.Set(c, "_zmbIntroDestinationGroup", Group(c, "Intro", 16, -400f, -300f, -40f));
			Wire.Set(c, "_zmbIntroSequenceGroup", Group(c, "Intro Sequence", 1, -200f, -300f));
			Wire.Set(c, "_zmbPathDropTarget", Wire.Add<DropTargetController>(c.gameObject, "Path Drop Target", t => {
				t.transform.position = Path;
				t.gameObject.layer = LayerMask.NameToLayer("DropTarget");
				t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
			}));
			Wire.Set(c, "_fleensBeeBranchPositions", Group(c, "Branch Fleens", 3, 400f, 400f));
			Wire.Set(c, "_fleensPlatformPositions", Group(c, "Platform Fleens", 5, 600f, 0f));
			Wire.Set(c, "_fleensCliffPositions", Group(c, "Cliff Fleens", 16, 800f, -100f));
			Wire.Set(c, "_zmbMoveBeforeTreeGroup", Group(c, "Zoombini Before Tree", 3, 300f, -300f));
			Wire.Set(c, "_fleensMoveBeforeTreeGroup", Group(c, "Fleen Before Tree", 3, 250f, -300f));
			Wire.Set(c, "_zmbMoveToTreeGroup", Group(c, "Zoombini To Tree", 2, 400f, -200f));
			Wire.Set(c, "_fleensMoveToTreeGroup", Group(c, "Fleen To Tree", 2, 350f, -200f));
			Wire.Set(c, "_zmbMoveBehindTreeGroup", Group(c, "Zoombini Behind Tree", 2, 450f, -100f));
			Wire.Set(c, "_fleensMoveBehindTreeGroup", Group(c, "Fleen Behind Tree", 2, 400f, -100f));
			Wire.Set(c, "_zmbMoveForwardTreeGroup", Group(c, "Zoombini Past Tree", 2, 500f, 100f));
			Wire.Set(c, "_fleensMoveForwardTreeGroup", Group(c, "Fleen Past Tree", 2, 450f, 100f));
			Wire.Set(c, "_zmbChaseEndDestination", Group(c, "Zoombini End Row", EndRowSlots, 500f, 200f, 60f));
			Wire.Set(c, "_fleensChaseEndPosition", Group(c, "Fleen End Row", EndRowSlots, 500f, 150f, 60f));
			Wire.Set(c, "_fleensRunFromBeesGroup1", Group(c, "Run From Bees 1", 1, 1200f, -300f));
			Wire.Set(c, "_fleensRunFromBeesGroup2", Group(c, "Run From Bees 2", 1, -800f, -300f));
			Wire.Set(c, "_fleensRunOffScreenGroup", Group(c, "Run Off Screen", 40, -2000f, -300f, -40f));
			Wire.Set(c, "_zmbExitGroupFromTree", Group(c, "Exit From Tree", 16, 2000f, 200f));
			Wire.Set(c, "_zmbExitGroupFromIntro", Group(c, "Exit From Intro", 16, 2000f, -300f));
		});
	}

	/// <summary>Slots of each end row at level 0 (level 1 takes two off).</summary>
	public const int EndRowSlots = 8;

	private static GameObject Point(Component parent, string name, float x, float y) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.transform.position = new Vector3(x, y, 0f);
		return go;
	}

	private static DestinationGroup Group(Component parent, string name, int slots, float x, float y, float step = 40f) {
		return Wire.Add<DestinationGroup>(parent.gameObject, name, g => {
			List<DestinationGroup.Slot> list = new List<DestinationGroup.Slot>();
			for(int i = 0; i < slots; i++) {
				list.Add(new DestinationGroup.Slot { marker = Point(g, "Slot " + i, x + step * i, y) });
			}
			Wire.Set(g, "_slots", list);
		});
	}
}
