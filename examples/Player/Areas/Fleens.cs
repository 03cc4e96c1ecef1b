/*
 * Builds the Fleens scene under the root: a celebration object and the Fleens controller, whose
 * setter assigns its scene references by field name through Wire.Set. These are the spawn and
 * Fleen drop points, a Fleen prefab made through Engine.MakePrefab, custom animations loaded from
 * Resources, the path drop target, and the slot groups for each stage of the chase and the exits.
 * Most groups lie on the path at y -300 or on the branch above it; x grows from the spawn on the
 * far left to the exits at x 2000, with the Fleens' run-off group farther left still.
 */
using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Fleens: the line of Zoombinis on the left, the path drop target, the Fleens on the branch,
		/// the platform and the cliff, the way around the tree and the two end rows of eight on the
		/// branch (Zoombinis above, their Fleens below), and the ways off screen. A Fleen lands behind
		/// the Zoombini it chases, so the Zoombini reaches each point first.
		/// </summary>
		[Area(Module.Fleens)]
		private static void Fleens(GameObject root) {
			Wire.Add<CelebrationController>(root, "Celebration");
			Wire.Add<FleensController>(root, "FleensController", c => {
				Wire.Set(c, "_zoombiniSpawnPoint", Point(c, "Spawn", -1500f, -300f));
				Wire.Set(c, "_fleenDropStart", Point(c, "Fleen Drop Start", -300f, -300f));
				// Each Fleen is a FleenController with a child animation clip, whose object gets a
				// Renderer, stored in _animation.
				Wire.Set(c, "_fleensPrefab", Engine.MakePrefab(() => Wire.Add<FleenController>(null, "Fleen", f => {
					EntityAnimationController clip = Wire.Add<EntityAnimationController>(f.gameObject, "Animation");
					clip.gameObject.AddComponent<Renderer>();
					Wire.Set(f, "_animation", clip);
				}).gameObject));
				// Resources.Load returns null when no asset of that type is at the path, leaving
				// the field null.
				Wire.Set(c, "_fleensCustomAnimations", Resources.Load<CustomZoombiniAnimations>("CustomAnimations/FleensCustomAnimations"));
				// The line runs leftwards from x -400: slot 15 sits at -1000, still right of the
				// spawn at -1500.
				Wire.Set(c, "_zmbIntroDestinationGroup", Slots(c.gameObject, "Intro", 16, i => new Vector3(-400f - 40f * i, -300f, 0f)));
				Wire.Set(c, "_zmbIntroSequenceGroup", Slots(c.gameObject, "Intro Sequence", 1, i => new Vector3(-200f, -300f, 0f)));
				// A 100 x 100 box at x 0 on the path, right of the single intro-sequence spot at
				// -200.
				Wire.Set(c, "_zmbPathDropTarget", Wire.Add<DropTargetController>(c.gameObject, "Path Drop Target", t => {
					t.transform.position = new Vector3(0f, -300f, 0f);
					t.gameObject.layer = LayerMask.NameToLayer("DropTarget");
					t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
				}));
				Wire.Set(c, "_fleensBeeBranchPositions", Slots(c.gameObject, "Branch Fleens", 3, i => new Vector3(400f + 40f * i, 400f, 0f)));
				Wire.Set(c, "_fleensPlatformPositions", Slots(c.gameObject, "Platform Fleens", 5, i => new Vector3(600f + 40f * i, 0f, 0f)));
				Wire.Set(c, "_fleensCliffPositions", Slots(c.gameObject, "Cliff Fleens", 16, i => new Vector3(800f + 40f * i, -100f, 0f)));
				// Each Fleen group sits 50 left of its Zoombini group: before the tree, slot 1 is
				// (340, -300) for the Zoombini and (290, -300) for its Fleen.
				Wire.Set(c, "_zmbMoveBeforeTreeGroup", Slots(c.gameObject, "Zoombini Before Tree", 3, i => new Vector3(300f + 40f * i, -300f, 0f)));
				Wire.Set(c, "_fleensMoveBeforeTreeGroup", Slots(c.gameObject, "Fleen Before Tree", 3, i => new Vector3(250f + 40f * i, -300f, 0f)));
				Wire.Set(c, "_zmbMoveToTreeGroup", Slots(c.gameObject, "Zoombini To Tree", 2, i => new Vector3(400f + 40f * i, -200f, 0f)));
				Wire.Set(c, "_fleensMoveToTreeGroup", Slots(c.gameObject, "Fleen To Tree", 2, i => new Vector3(350f + 40f * i, -200f, 0f)));
				Wire.Set(c, "_zmbMoveBehindTreeGroup", Slots(c.gameObject, "Zoombini Behind Tree", 2, i => new Vector3(450f + 40f * i, -100f, 0f)));
				Wire.Set(c, "_fleensMoveBehindTreeGroup", Slots(c.gameObject, "Fleen Behind Tree", 2, i => new Vector3(400f + 40f * i, -100f, 0f)));
				Wire.Set(c, "_zmbMoveForwardTreeGroup", Slots(c.gameObject, "Zoombini Past Tree", 2, i => new Vector3(500f + 40f * i, 100f, 0f)));
				Wire.Set(c, "_fleensMoveForwardTreeGroup", Slots(c.gameObject, "Fleen Past Tree", 2, i => new Vector3(450f + 40f * i, 100f, 0f)));
				// The end rows share x, spaced 60: slot 7 is at x 920, the Zoombini at y 200 and
				// its Fleen at y 150.
				Wire.Set(c, "_zmbChaseEndDestination", Slots(c.gameObject, "Zoombini End Row", 8, i => new Vector3(500f + 60f * i, 200f, 0f)));
				Wire.Set(c, "_fleensChaseEndPosition", Slots(c.gameObject, "Fleen End Row", 8, i => new Vector3(500f + 60f * i, 150f, 0f)));
				Wire.Set(c, "_fleensRunFromBeesGroup1", Slots(c.gameObject, "Run From Bees 1", 1, i => new Vector3(1200f, -300f, 0f)));
				Wire.Set(c, "_fleensRunFromBeesGroup2", Slots(c.gameObject, "Run From Bees 2", 1, i => new Vector3(-800f, -300f, 0f)));
				// Forty slots going left from -2000; slot 39 sits at -3560.
				Wire.Set(c, "_fleensRunOffScreenGroup", Slots(c.gameObject, "Run Off Screen", 40, i => new Vector3(-2000f - 40f * i, -300f, 0f)));
				// Both exits start at x 2000, the one from the tree at the end rows' height and
				// the one from the intro on the path.
				Wire.Set(c, "_zmbExitGroupFromTree", Slots(c.gameObject, "Exit From Tree", 16, i => new Vector3(2000f + 40f * i, 200f, 0f)));
				Wire.Set(c, "_zmbExitGroupFromIntro", Slots(c.gameObject, "Exit From Intro", 16, i => new Vector3(2000f + 40f * i, -300f, 0f)));
			});
		}
	}
}
