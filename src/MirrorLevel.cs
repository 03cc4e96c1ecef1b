/*
 * Runs the shared flow of a mirror machine puzzle level. It spawns the puzzle's zoombinis into an
 * intro group, folds a dropped zoombini and its shards into one predicted zoombini, and compares
 * the left and right results. It then plays crystal, beam and cart animations and logs accept,
 * reject and eject events. Init must run first, because it publishes the reflection shards as
 * statics that the drop-target controllers read. Submit and Validate are empty hooks here.
 * PostSubmit sets IsPuzzleBusy, which the cart completion callback in SendCartAndZoombini clears.
 */
using UnityEngine;
using System.Collections.Generic;

public class MirrorLevel : MonoBehaviour {
    //=========================================================================
    // Editor hooks
    //=========================================================================
    [SerializeField] protected DestinationGroup _zmbIntroDestinationGroup;
    [SerializeField] protected DestinationGroup _leftDroppedGroup;
    [SerializeField] protected DestinationGroup _shardIntroDestinationGroup;
    [SerializeField] protected DestinationGroup _rightDroppedGroup;

    [SerializeField] protected GameObject _zoombiniSpawnPoint;

    [SerializeField] protected MirrorDropTargetController _leftDropTargets;
    [SerializeField] protected MirrorDropTargetController _rightDropTargets;
    protected List<ZoombiniController> _zoombiniControllers;
    
    //=========================================================================
    // Fields
    //=========================================================================
    [SerializeField] protected MirrorShard _leftReflectionShard;
    [SerializeField] protected MirrorShard _rightReflectionShard;
    
    /// <summary>
    /// Null until Init assigns them; MirrorDropTargetController.RedistributeShards reads the left
    /// and right ones as the base values for cycling shards.
    /// </summary>
    public static MirrorShard LeftReflectionShard;
    public static MirrorShard RightReflectionShard;
    public static MirrorShard RightSecondReflectionShard;
    
    protected bool _puzzleStartLogged = false;

    //=========================================================================
    // Public methods
    //=========================================================================
    public virtual void Init() {
        // Store static reference to these for optimization
        LeftReflectionShard = _leftReflectionShard;
        RightReflectionShard = _rightReflectionShard;

        LoadZoombinis();
        _leftDropTargets.PlayCrystalVisual();
        _rightDropTargets.PlayCrystalVisual();

        MirrorMachineController.CrystalController.PlayFirstDrop();
    }
    public virtual void LogPuzzleStart() { }
    public virtual void LogRefreshWall() { }

    public virtual void Submit() {
    }

    //=========================================================================
    // Protected methods
    //=========================================================================
    protected virtual void PostSubmit() {
        // Both dropped groups stop accepting drags, and IsPuzzleBusy is cleared again only by the
        // completion callback in SendCartAndZoombini.
        _rightDroppedGroup.SetAllDraggable(false);
        _leftDroppedGroup.SetAllDraggable(false);

        MirrorMachineController.IsPuzzleBusy = true;

        MirrorMachineController.CrystalController.PlayCrystalSparkle();
    }

    public virtual void PromptToResetSwitch() {
        // The switch is offered for reset only while MirrorMachineController.PuzzleZoombinis is
        // not empty.
        if(MirrorMachineController.PuzzleZoombinis.Count > 0) {
            SwitchEnable();
            SwitchPromptToReset();
        }
    }

    public virtual void PlayFaceBeam(System.Action callback) {
        MirrorMachineController.BeamsController.PlayFaceBeamAnimation(callback);
    }

    public virtual void DoMirrorAnimation(ZoombiniController zmb, Zoombini leftZoombini, Zoombini rightZoombini) {
        MirrorMachineController.CrystalController.UpdateCrystalReflection(leftZoombini, rightZoombini);
        // The match result is computed once and captured by both beam callbacks: the first raises
        // the crystal on a match and lowers it otherwise, and the second sends the cart with the
        // same result.
        bool isCorrect = Zoombini.CheckAppearanceEquality(leftZoombini, rightZoombini);

        MirrorSoundController.PlayRadiation();
        MirrorMachineController.BeamsController.PlayBigBeamAnimation(delegate() {
            if(isCorrect) {
                MirrorMachineController.CrystalController.RaiseCrystal();
            } else {
                MirrorMachineController.CrystalController.LowerCrystal();
            }
        }, delegate() {
            SendCartAndZoombini(zmb, isCorrect);
        });

        // Logging runs as soon as the animations are started, not when they end.
        LogMirrorAcceptReject(zmb, leftZoombini, rightZoombini);
    }

    protected void LogMirrorAcceptReject(ZoombiniController zmb, Zoombini leftZoombini, Zoombini rightZoombini) {
        // Recomputes the same equality as DoMirrorAnimation; instanceID is
        // Zoombini.CountDuplicates of zmb.Data over PuzzleZoombinis, written as text.
        bool isAccepted = Zoombini.CheckAppearanceEquality(leftZoombini, rightZoombini);

        if(isAccepted) {
            ZMBLogData accept = new ZMBLogData(ZMBLogEventType.MIRROR_IMAGE_ACCEPTED);
            accept.eventData["objectID"] = zmb.Data.ToDataArcadeString();
            accept.eventData["instanceID"] = Zoombini.CountDuplicates(zmb.Data, MirrorMachineController.PuzzleZoombinis).ToString();
            accept.eventData["location"] = ((int) DATA_ARCADE_LOCATION.MIRROR_MACHINE).ToString();
            MainController.Instance.DataArcadeLog(accept);
        } else {
            ZMBLogData reject = new ZMBLogData(ZMBLogEventType.MIRROR_IMAGE_REJECTED);
            reject.eventData["objectID"] = zmb.Data.ToDataArcadeString();
            reject.eventData["instanceID"] = Zoombini.CountDuplicates(zmb.Data, MirrorMachineController.PuzzleZoombinis).ToString();
            reject.eventData["location"] = ((int) DATA_ARCADE_LOCATION.MIRROR_MACHINE).ToString();
            reject.eventData["reason"] = Zoombini.GetMismatchString(leftZoombini, rightZoombini, false);
            MainController.Instance.DataArcadeLog(reject);

            // Send zoombini ejected log because DA doesn't log when a zoombini is ejected
            // from mirror machine
            ZMBLogData ejected = new ZMBLogData(ZMBLogEventType.ZOOMBINI_EJECTED);
            ejected.eventData["objectID"] = reject.eventData["objectID"];
            ejected.eventData["instanceID"] = reject.eventData["instanceID"];
            ejected.eventData["location"] = reject.eventData["location"];
            ejected.eventData["reason"] = reject.eventData["reason"];
            // The eject event repeats the reject fields and adds the zoombini's cohort ID.
            ejected.eventData["cohortID"] = zmb.Data.GetCohortID();
            MainController.Instance.DataArcadeLog(ejected);
        }
    }

    public virtual void SendCartAndZoombini(ZoombiniController zmb, bool wasCorrect, bool canReset = true) {
        // Each call adds exactly one entry to SentZoombiniControllers (the controller on success,
        // null on failure) and one cart to CartsSent, so both lists grow in step.
        if(wasCorrect) {
            MirrorSoundController.PlaySuccess();
            MirrorMachineController.SuccessfulZoombinis += 1;
            MirrorMachineController.PlayZoombiniCheer(false);
            MirrorMachineController.SentZoombiniControllers.Add(zmb);
        } else {
            MirrorSoundController.PlayFail();
            MirrorMachineController.ReportLostZoombini(zmb.Data);
            MirrorMachineController.SentZoombiniControllers.Add(null);
        }

        // pos counts this cart among those sent: with two carts already sent, pos is 3 and the
        // cart ends at position3_3.
        int pos = MirrorMachineController.CartsSent.Count + 1;
        string cartAnimationEndName = "position3_" + pos;
        MirrorMachineCartAnimationController cart = MirrorMachineController.CartGenerator.GetReadyCart();
        MirrorMachineController.CartsSent.Add(cart);
        CustomZoombiniAnimationSync animation = BuildZoombiniSync(zmb, wasCorrect, pos, "start", cartAnimationEndName, cart);

        // When the cart switches layers, the zoombini is drawn in Foreground at order 103, the
        // reset prompt is offered, and an animation-end log is sent whose instanceID adds 1 to the
        // duplicate count.
        cart.OnLayerSwitch += delegate() {
            zmb.SetSortingLayer("Foreground", false);
            zmb.SetSortingOrder(103, false);
            this.PromptToResetSwitch();

            ZMBLogData animationEnd = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
            animationEnd.eventData["objectID"] = zmb.Data.ToDataArcadeString();
            animationEnd.eventData["instanceID"] = (Zoombini.CountDuplicates(zmb.Data, MirrorMachineController.PuzzleZoombinis) + 1).ToString();
            animationEnd.eventData["location"] = ((int) DATA_ARCADE_LOCATION.MIRROR_MACHINE).ToString();
            MainController.Instance.DataArcadeLog(animationEnd);
        };

        // The further switch raises the zoombini's order to 120 in the Foreground layer.
        cart.OnLayerSwitchFurther += delegate() {
            zmb.SetSortingLayer("Foreground", false);
            zmb.SetSortingOrder(120, false);
        };

        if(!wasCorrect) {
            // The ouch sound is hooked up only for failed runs.
            cart.OnZMBSmackGem += delegate() {
                ZoombiniSoundController.PlaySound(zmb, ZoombiniSound.Ouch);
            };
        }

        // IsPuzzleBusy is cleared only here, once the synced cart and zoombini animation
        // completes, and the zoombini goes back to its idle bop.
        animation.SyncAndPlay(delegate() {
            zmb.PlayAnimation(ZoombiniAnimations.IDLE_BOP, false);
            MirrorMachineController.IsPuzzleBusy = false;
            Debug.Log("AnimationComplete");
        });

        MirrorMachineController.CartGenerator.AdvanceWaitingCarts();
    }

    /// <summary>
    /// Binds the zoombini to the cart animation from cartAnimationStartName to
    /// cartAnimationEndName; the zoombini's feet trait chooses the clip, and the result chooses the
    /// label.
    /// </summary>
    protected CustomZoombiniAnimationSync BuildZoombiniSync(ZoombiniController zmb, bool wasCorrect, int pos, string cartAnimationStartName, string cartAnimationEndName, MirrorMachineCartAnimationController cart) {
        CustomZoombiniAnimationSync animation = new CustomZoombiniAnimationSync();
        animation.SetSyncedZoombiniController(zmb);
        animation.SetAnimationController(cart);

        string label = string.Empty;
        // Success uses a label per cart position, for example start_through_position3_2 for pos 2;
        // failure uses one label whatever pos is.
        if(wasCorrect) {
            label = "start_through_position3_" + pos;
        } else {
            label = "start_failure_through_start_failure";
        }
        animation.SetAnimationBeginFrameName(cartAnimationStartName, cartAnimationEndName);

        // TRAIT_NAMES is indexed by attribute, then by the zoombini's value for it, so zoombinis
        // with different feet play different clips.
        string zmbAnimationName = "zmb_MirrorMachine_" + Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, zmb.Data.GetTraitValue(ZoombiniAttributes.FEET)];
        animation.LoadDataForAnimation(zmbAnimationName, label, true, MirrorMachineController.CustomMirrorAnimations);

        return animation;
    }

    public virtual void Reset() {
        _zmbIntroDestinationGroup.SetAllDraggable(true);
        _shardIntroDestinationGroup.SetAllDraggable(true);

        _rightDroppedGroup.RemoveAll();
        _leftDroppedGroup.RemoveAll();

        Debug.Log("Reset");

        // SparkleAllTheCrystals is passed on only when the crystal is Up or Down; in the Center
        // state ReturnCrystal drops it.
        MirrorMachineController.CrystalController.ResetCrystalReflection();
        MirrorMachineController.CrystalController.ReturnCrystal(SparkleAllTheCrystals);
    }

    protected virtual void Validate() {

    }

    protected Zoombini FilterDestinationGroup(DestinationGroup group) {
        return FilterZoombiniList(group.Occupants);
    }

    /// <summary>
    /// Returns null when the list is empty or holds only nulls. The first non-null occupant is
    /// cloned as the base, with its id set to -1. Each later occupant first increments the base's
    /// value for its cycling attribute. It then copies its hair, eyes, nose and feet over the base,
    /// skipping values of -1 and the cycling attribute so that the increment survives.
    /// </summary>
    protected Zoombini FilterZoombiniList(List<MultipartBodyController> zmbs) {
        Zoombini zmb = null;

        for(int i = 0; i < zmbs.Count; i++) {
            MultipartBodyController mpb = zmbs[i];
            if(mpb == null) continue;
            
            MirrorShard shard = mpb as MirrorShard;
            if(zmb == null) {
                zmb = mpb.Data.Clone();
                zmb.id = -1;
            } else {
                if(shard != null) {
                    // Example: with base eyes 2 and a shard cycling EYES, eyes becomes
                    // Zoombini.GetIncrementedTraitValue(2), and the shard's own eyes value is not
                    // copied.
                    if(shard.CyclingAttribute != ZoombiniAttributes.NONE)
                        zmb.SetAttributeValue(shard.CyclingAttribute, Zoombini.GetIncrementedTraitValue(zmb.GetTraitValue(shard.CyclingAttribute)));
                } else {
                    // A later occupant that is not a MirrorShard is only logged here; its traits
                    // that are not -1 are still copied below.
                    Debug.Log("MS is null");
                }

                zmb.hair = (mpb.Data.hair == -1 || (shard != null && shard.CyclingAttribute == ZoombiniAttributes.HAIR)) ? zmb.hair : mpb.Data.hair;
                zmb.eyes = (mpb.Data.eyes == -1 || (shard != null && shard.CyclingAttribute == ZoombiniAttributes.EYES)) ? zmb.eyes : mpb.Data.eyes;
                zmb.nose = (mpb.Data.nose == -1 || (shard != null && shard.CyclingAttribute == ZoombiniAttributes.NOSE)) ? zmb.nose : mpb.Data.nose;
                zmb.feet = (mpb.Data.feet == -1 || (shard != null && shard.CyclingAttribute == ZoombiniAttributes.FEET)) ? zmb.feet : mpb.Data.feet;
            }
        }

        return zmb;
    }

    public void SwitchEnable() {
        MirrorMachineController.Switch.IsEnabled = true;
    }

    public void SwitchDisable() {
        MirrorMachineController.Switch.IsEnabled = false;
    }

    public void SwitchPromptToStart() {
        MirrorMachineController.Switch.PromptToSwitch();
    }

    public void SwitchPromptToReset() {
        MirrorMachineController.Switch.PromptToReset();
    }

    public void SwitchRemoveHighlight() {
        MirrorMachineController.Switch.RemoveHighlight();
    }

    /// <summary>
    /// For each puzzle zoombini, this instantiates the ZoombiniController prefab from Resources,
    /// parents it under the level at the spawn point, initialises it with that zoombini and places
    /// it in the next free intro slot. The whole intro group is depth sorted after every addition.
    /// </summary>
    protected virtual void LoadZoombinis() {
        _zoombiniControllers = new List<ZoombiniController>();

        for(int i = 0; i < MirrorMachineController.PuzzleZoombinis.Count; i++) {
            GameObject zmbHolder = Resources.Load("Main/ZoombiniController") as GameObject;
            ZoombiniController zmbController = (GameObject.Instantiate(zmbHolder) as GameObject).GetComponent<ZoombiniController>();
            zmbController.gameObject.transform.parent = this.gameObject.transform;
            zmbController.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;

            Zoombini zmb = MirrorMachineController.PuzzleZoombinis[i];
            zmbController.InitWithData(zmb, true);
            _zmbIntroDestinationGroup.AddToNextAvailable(zmbController);
            _zoombiniControllers.Add(zmbController);

            DepthSortIntroGroup();
        }
    }

    protected void DepthSortIntroGroup() {
        for(int i = 0; i < _zmbIntroDestinationGroup.CountFilledSlots(); i++) {
            MultipartBodyController mpbc = _zmbIntroDestinationGroup.GetControllerAtIndex(i);
            if(mpbc != null) {
                // Sorting order is x times 10, truncated, so x = 3.27 gives 32. Integer division
                // makes z = -added/100 change only in whole steps: added 32 gives z 0, and added
                // 250 gives z -2.
                int added = (int)(mpbc.transform.position.x * 10);
                mpbc.SetSortingOrder(added, true);
                Vector3 pos = mpbc.transform.position;
                pos.z = -added/100;
                mpbc.transform.position = pos;
            }
        }
    }

    /// <summary>
    /// Puts the zoombini back in the intro slot it last occupied and makes the whole intro group
    /// draggable again.
    /// </summary>
    protected void ReturnDroppedZoombini(ZoombiniController zc) {
        _zmbIntroDestinationGroup.AddToSlot(zc, zc.LastSlot);
        _zmbIntroDestinationGroup.SnapIntoPosition(zc);
        zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP, false);
        _zmbIntroDestinationGroup.SetAllDraggable(true);
    }

    protected void ReturnDroppedShard(MirrorShard shard) {
        _shardIntroDestinationGroup.AddToSlot(shard, shard.LastSlot);
        _shardIntroDestinationGroup.SnapIntoPosition(shard);
        _shardIntroDestinationGroup.SetAllDraggable(true);
    }

    /// <summary>
    /// Reset passes this as the ReturnCrystal callback; it sparkles the big crystal and the gems on
    /// both sides.
    /// </summary>
    protected virtual void SparkleAllTheCrystals() {
        MirrorMachineController.CrystalController.PlayCrystalSparkle();
        _leftDropTargets.PlayCrystalVisual();
        _rightDropTargets.PlayCrystalVisual();
    }
}
