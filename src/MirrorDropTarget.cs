/*
 * A single drop slot that forwards shard drops and removals to its owning
 * MirrorDropTargetCollection, giving its sibling index in the hierarchy as the insert position.
 * SetParentController must run before any side lookup or shard call.
 */
using UnityEngine;

public class MirrorDropTarget : DropTargetController {
    MirrorDropTargetCollection _parentController;

    /// <summary>The solid outline shown while a drag could end on the target.</summary>
    [SerializeField] private GameObject _solid;
    
    public MirrorDropTargetController.DropTargetSide DropTargetSide {
        get { return _parentController.DropTargetSide; }
    }

    public override bool DropEnabled {
        get { return base.DropEnabled; }
        set {
            // Deactivating the object hides the target as well as disabling drops.
            this.gameObject.SetActive(value);
            base.DropEnabled = value;
        }
    }

    public void SolidOn() {
        _solid.SetActive(true);
    }

    public void SolidOff() {
        _solid.SetActive(false);
    }

    public void SetParentController(MirrorDropTargetCollection parentController) {
        _parentController = parentController;
    }

    public void AddShard(MirrorShard shard) {
        _parentController.AddShard(shard, transform.GetSiblingIndex());
    }

    public void RemoveShard(MirrorShard shard) {
        _parentController.RemoveShard(shard);
    }
}
