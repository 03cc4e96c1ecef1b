using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;

/// <summary>
/// The Mirror Machine scene as the test host builds it: the machine with its lever, crystal, beams
/// and carts, the two shard prefabs and the four levels (each with the line of Zoombinis on the
/// left, the wall of shards on the right, the two platforms and their drop targets between). Each
/// cart's clip lays out its labels in the order the cart rolls through them.
/// </summary>
public static class MirrorMachineScene {

	public static readonly Vector3 LeftPlatform = new Vector3(-200f, 0f, 0f);
	public static readonly Vector3 RightPlatform = new Vector3(200f, 0f, 0f);

	private static readonly string[] CART_LABELS = new[] { "enter", "position1", "position2", "start", "zmbSmackGem", "layerSwitch", "layerSwitchFurther" }
		.Concat(Enumerable.Range(1, 16).Select(i => "position3_" + i))
		.Concat(Enumerable.Range(1, 3).Select(i => "position3_" + i + "_exit")).ToArray();

	public static void Build(GameObject root) {
		Wire.Add<CelebrationController>(root, "Celebration");
		Wire.Add<MirrorMachineController>(root, "MirrorMachineController", c => {
			Wire.Set(c, "_smallShardPrefab", Engine.MakePrefab(() => Shard(null, "Small Shard").gameObject));
			Wire.Set(c, "_largeShardPrefab", Engine.MakePrefab(() => Shard(null, "Large Shard").gameObject));
			Wire.Set(c, "_customMirrorAnimations", Resources.Load<CustomZoombiniAnimations>("CustomAnimations/MirrorCustomAnimations"));
			Wire.Set(c, "_mirrorCartGenerator", Wire.Add<MirrorMachineCartGenerator>(c.gameObject, "Carts", g =>
				Wire.Set(g, "_cartPool", Wire.Many<MirrorMachineCartAnimationController>(g.gameObject, "Cart", 16, (cart, i) => {
					foreach(string label in CART_LABELS) cart.Clip.getFrameLabel(label);
				}))));
			GameObject typeA = Child(c, "Mirrors A"), typeB = Child(c, "Mirrors B");
			Wire.Set(c, "_mirrorLevelTypeA", typeA);
			Wire.Set(c, "_mirrorLevelTypeB", typeB);
			Wire.Set(c, "_mirrorLevel0", Level<MirrorLevel0>(typeA, "Level 0"));
			Wire.Set(c, "_mirrorLevel1", Level<MirrorLevel1>(typeA, "Level 1", l => {
				Wire.Set(l, "_leftFilters", Wire.Many<MirrorShard>(l.gameObject, "Left Filter", 2, (s, i) => Shard(s)));
				Wire.Set(l, "_rightFilters", Wire.Many<MirrorShard>(l.gameObject, "Right Filter", 2, (s, i) => Shard(s)));
			}));
			Wire.Set(c, "_mirrorLevel2", Level<MirrorLevel2>(typeB, "Level 2"));
			Wire.Set(c, "_mirrorLevel3", Level<MirrorLevel3>(typeB, "Level 3", l => {
				Wire.Set(l, "_rightSecondReflectionShards", Wire.Many<MirrorShard>(l.gameObject, "Second Reflection", 8, (s, i) => Shard(s)).ToArray());
				Wire.Set(l, "_rotatingPlatformController", Wire.Add<MirrorPlatformController>(l.gameObject, "Rotating Platform", p => {
					Wire.Set(p, "_crystalPositions", Enumerable.Range(0, 8).Select(i => Child(p, "Crystal " + i)).ToArray());
					// A half turn: four of the eight steps.
					p.gameObject.AddComponent<Animation>().clip = new AnimationClip {
						length = 1f,
						events = Enumerable.Range(1, 4).Select(i => new AnimationEvent { time = 0.2f * i, functionName = "PlatformRotateUpdate" }).ToArray()
					};
				}));
			}));
		});
	}

	private static T Level<T>(GameObject parent, string name, System.Action<T> set = null) where T : MirrorLevel {
		return Wire.Add<T>(parent, name, l => {
			Wire.Set(l, "_zmbIntroDestinationGroup", Group(l, "Zoombinis", 16, -900f, -200f));
			Wire.Set(l, "_leftDroppedGroup", Group(l, "Left Platform", 2, LeftPlatform.x, 0f));
			Wire.Set(l, "_shardIntroDestinationGroup", Group(l, "Shard Wall", 16, 800f, 300f));
			Wire.Set(l, "_rightDroppedGroup", Group(l, "Right Platform", 2, RightPlatform.x, 0f));
			Wire.Set(l, "_leftDropTargets", Side(l, "Left Targets", MirrorDropTargetController.DropTargetSide.Left, LeftPlatform));
			Wire.Set(l, "_rightDropTargets", Side(l, "Right Targets", MirrorDropTargetController.DropTargetSide.Right, RightPlatform));
			Wire.Set(l, "_leftReflectionShard", Shard(l.gameObject, "Left Reflection"));
			Wire.Set(l, "_rightReflectionShard", Shard(l.gameObject, "Right Reflection"));
			set?.Invoke(l);
		});
	}

	/// <summary>A side's layouts: the one for n placed shards has n + 1 targets stacked over the platform.</summary>
	private static MirrorDropTargetController Side(Component parent, string name, MirrorDropTargetController.DropTargetSide side, Vector3 at) {
		return Wire.Add<MirrorDropTargetController>(parent.gameObject, name, d => {
			Wire.Set(d, "_dropTargetSide", side);
			Wire.Set(d, "_dropTargetCollections", Wire.Many<MirrorDropTargetCollection>(d.gameObject, "Layout", 4, (col, n) =>
				Wire.Set(col, "_dropTargetControllers", Wire.Many<MirrorDropTarget>(col.gameObject, "Target", n + 1, (t, i) => {
					t.transform.position = at + new Vector3(0f, 120f * i, 0f);
					t.gameObject.layer = LayerMask.NameToLayer("DropTarget");
					t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
				}))));
		});
	}

	private static MirrorShard Shard(GameObject parent, string name) {
		return Wire.Add<MirrorShard>(parent, name, Shard);
	}

	private static void Shard(MirrorShard s) {
		s.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(80f, 80f);
	}

	private static GameObject Child(Component parent, string name) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	private static DestinationGroup Group(Component parent, string name, int slots, float x, float y) {
		return Wire.Add<DestinationGroup>(parent.gameObject, name, g => {
			List<DestinationGroup.Slot> list = new List<DestinationGroup.Slot>();
			for(int i = 0; i < slots; i++) {
				GameObject marker = Child(g, "Slot " + i);
				marker.transform.position = new Vector3(x + 60f * (i % 8), y - 120f * (i / 8), 0f);
				list.Add(new DestinationGroup.Slot { marker = marker });
			}
			Wire.Set(g, "_slots", list);
		});
	}

	/// <summary>Drags the body onto the point and lets go, as the player does (a shard hangs 100 below the pointer).</summary>
	public static void Drag(MultipartBodyController body, Vector3 to) {
		Input.mousePosition = body is MirrorShard ? to + new Vector3(0f, 100f, 0f) : to;
		body.SendMessage("OnMouseDown");
		body.SendMessage("OnMouseDrag");
		body.SendMessage("OnMouseUp");
	}
}
