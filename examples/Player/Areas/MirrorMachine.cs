using System.Linq;
using UnityEngine;

namespace Player {

	public static partial class Areas {

		private static readonly string[] MirrorMachineCartLabels = new[] { "enter", "position1", "position2", "start", "zmbSmackGem", "layerSwitch", "layerSwitchFurther" }
			.Concat(Enumerable.Range(1, 16).Select(i => "position3_" + i))
			.Concat(Enumerable.Range(1, 3).Select(i => "position3_" + i + "_exit")).ToArray();

		/// <summary>
		/// Mirror Machine: the machine with its lever, crystal, beams and carts, the two shard prefabs
		/// and the four levels (each with the line of Zoombinis on the left, the wall of shards on the
		/// right, the two platforms and their drop targets between). Each cart's clip lays out its
		/// labels in the order the cart rolls through them.
		/// </summary>
		[Area(Module.MirrorMachine)]
		private static void MirrorMachine(GameObject root) {
			Wire.Add<CelebrationController>(root, "Celebration");
			Wire.Add<MirrorMachineController>(root, "MirrorMachineController", c => {
				Wire.Set(c, "_smallShardPrefab", Engine.MakePrefab(() => MirrorMachineShard(null, "Small Shard").gameObject));
				Wire.Set(c, "_largeShardPrefab", Engine.MakePrefab(() => MirrorMachineShard(null, "Large Shard").gameObject));
				Wire.Set(c, "_customMirrorAnimations", Resources.Load<CustomZoombiniAnimations>("CustomAnimations/MirrorCustomAnimations"));
				Wire.Set(c, "_mirrorCartGenerator", Wire.Add<MirrorMachineCartGenerator>(c.gameObject, "Carts", g =>
					Wire.Set(g, "_cartPool", Wire.Many<MirrorMachineCartAnimationController>(g.gameObject, "Cart", 16, (cart, i) => {
						foreach(string label in MirrorMachineCartLabels) cart.Clip.getFrameLabel(label);
					}))));
				GameObject typeA = Child(c, "Mirrors A"), typeB = Child(c, "Mirrors B");
				Wire.Set(c, "_mirrorLevelTypeA", typeA);
				Wire.Set(c, "_mirrorLevelTypeB", typeB);
				Wire.Set(c, "_mirrorLevel0", MirrorMachineLevel<MirrorLevel0>(typeA, "Level 0"));
				Wire.Set(c, "_mirrorLevel1", MirrorMachineLevel<MirrorLevel1>(typeA, "Level 1", l => {
					Wire.Set(l, "_leftFilters", Wire.Many<MirrorShard>(l.gameObject, "Left Filter", 2, (s, i) => MirrorMachineShard(s)));
					Wire.Set(l, "_rightFilters", Wire.Many<MirrorShard>(l.gameObject, "Right Filter", 2, (s, i) => MirrorMachineShard(s)));
				}));
				Wire.Set(c, "_mirrorLevel2", MirrorMachineLevel<MirrorLevel2>(typeB, "Level 2"));
				Wire.Set(c, "_mirrorLevel3", MirrorMachineLevel<MirrorLevel3>(typeB, "Level 3", l => {
					Wire.Set(l, "_rightSecondReflectionShards", Wire.Many<MirrorShard>(l.gameObject, "Second Reflection", 8, (s, i) => MirrorMachineShard(s)).ToArray());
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

		/// <summary>A level: the line of Zoombinis, the platforms (left at x -200, right at x 200) with their drop targets, the wall of shards and the reflections.</summary>
		private static T MirrorMachineLevel<T>(GameObject parent, string name, System.Action<T> set = null) where T : MirrorLevel {
			return Wire.Add<T>(parent, name, l => {
				Wire.Set(l, "_zmbIntroDestinationGroup", Slots(l.gameObject, "Zoombinis", 16, i => new Vector3(-900f + 60f * (i % 8), -200f - 120f * (i / 8), 0f)));
				Wire.Set(l, "_leftDroppedGroup", Slots(l.gameObject, "Left Platform", 2, i => new Vector3(-200f + 60f * i, 0f, 0f)));
				Wire.Set(l, "_shardIntroDestinationGroup", Slots(l.gameObject, "Shard Wall", 16, i => new Vector3(800f + 60f * (i % 8), 300f - 120f * (i / 8), 0f)));
				Wire.Set(l, "_rightDroppedGroup", Slots(l.gameObject, "Right Platform", 2, i => new Vector3(200f + 60f * i, 0f, 0f)));
				Wire.Set(l, "_leftDropTargets", MirrorMachineSide(l, "Left Targets", MirrorDropTargetController.DropTargetSide.Left, new Vector3(-200f, 0f, 0f)));
				Wire.Set(l, "_rightDropTargets", MirrorMachineSide(l, "Right Targets", MirrorDropTargetController.DropTargetSide.Right, new Vector3(200f, 0f, 0f)));
				Wire.Set(l, "_leftReflectionShard", MirrorMachineShard(l.gameObject, "Left Reflection"));
				Wire.Set(l, "_rightReflectionShard", MirrorMachineShard(l.gameObject, "Right Reflection"));
				set?.Invoke(l);
			});
		}

		/// <summary>A side's layouts: the one for n placed shards has n + 1 targets stacked over the platform.</summary>
		private static MirrorDropTargetController MirrorMachineSide(Component parent, string name, MirrorDropTargetController.DropTargetSide side, Vector3 at) {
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

		private static MirrorShard MirrorMachineShard(GameObject parent, string name) {
			return Wire.Add<MirrorShard>(parent, name, MirrorMachineShard);
		}

		private static void MirrorMachineShard(MirrorShard s) {
			s.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(80f, 80f);
		}
	}
}
