/*
 * One drop-target layout on one side of the machine. It relays shard drops and removals from its
 * targets to the owning MirrorDropTargetController, passing the target's position, and moves
 * shards onto its targets when asked. The controller registers itself through SetParentController,
 * and Start gives every listed target a back-reference to this collection. _isEnabled, set by
 * SetEnabled, gates the outline calls, so a disabled layout ignores them.
 */
using UnityEngine;
using System.Collections.Generic;

public class MirrorDropTargetCollection : MonoBehaviour {
    //=========================================================================
    // Editor hooks
    //=========================================================================
    [SerializeField] private List<MirrorDropTarget> _dropTargetControllers;
    
    //=========================================================================
    // Fields
    //=========================================================================
    private bool _isEnabled;

    private MirrorDropTargetController _parentController;

    //=========================================================================
    // Properties
    //=========================================================================
    public MirrorDropTargetController.DropTargetSide DropTargetSide {
        get { return _parentController.GetSide; }
    }

    //=========================================================================
    // Public methods
    //=========================================================================
    void Start() {
        // Until this runs, a child target's side and shard calls would reach a null parent.
        for(int i = 0; i < _dropTargetControllers.Count; i++) {
            _dropTargetControllers[i].SetParentController(this);
        }
    }

    public void SetParentController(MirrorDropTargetController parentController) {
        _parentController = parentController;
    }

    public void AddShard(MirrorShard shard, int shardPosition) {
        _parentController.AddShard(shard, shardPosition);
    }

    public void RemoveShard(MirrorShard shard) {
        _parentController.RemoveShard(shard);
    }

    public void TurnOnTargetsVisual() {
        if(!_isEnabled) return;

        for(int i = 0; i < _dropTargetControllers.Count; i++) {
            _dropTargetControllers[i].SolidOn();
        }
    }

    public void DistributeShards(MirrorShard[] shards) {
        // Shard i goes to target i, so the array must not be longer than the target list or the
        // index throws.
        for(int i = 0; i < shards.Length; i++) {
            shards[i].transform.position = _dropTargetControllers[i].transform.position;
        }
    }

    public void TurnOffTargetsVisual() {
        if(!_isEnabled) return;

        for(int i = 0; i < _dropTargetControllers.Count; i++) {
            _dropTargetControllers[i].SolidOff();
        }
    }

    public void SetEnabled(bool isEnabled) {
        _isEnabled = isEnabled;

        // DropEnabled's setter already toggles each target's object; the extra SetActive applies
        // the same value.
        for(int i = 0; i < _dropTargetControllers.Count; i++) {
            _dropTargetControllers[i].DropEnabled = _isEnabled;
            _dropTargetControllers[i].gameObject.SetActive(_isEnabled);
        }
    }

    public int GetIndexOfDropTarget(DropTargetController dt) {
        // Compares references; returns -1 when the target is not in this collection.
        for(int i = 0; i < _dropTargetControllers.Count; i++) {
            if(_dropTargetControllers[i] == dt) {
                return i;
            }
        }

        return -1;
    }
}
