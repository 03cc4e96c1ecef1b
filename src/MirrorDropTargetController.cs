/*
 * Keeps one side's ordered list of placed shards and decides which of its layout collections is
 * live. Every add or remove calls UseCollectionForCount with the new count. That call disables all
 * collections and enables the one at that index for the next drop. It then has RedistributeShards
 * move the shards onto the collection at count-1 and settle each shard's cycling attribute, taking
 * the value from the shards before it or from the side's reflection shard. Collections register
 * this controller in Start, which must come before any shard call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MirrorDropTargetController : MonoBehaviour {
    public enum DropTargetSide {
        Left = 0,
        Right = 1
    }

    //=========================================================================
    // Editor hooks
    //=========================================================================
    [SerializeField] private DropTargetSide _dropTargetSide;
    [SerializeField] private List<MirrorDropTargetCollection> _dropTargetCollections;
    [SerializeField] private List<GemAnimationSettings> _gemAnimationComponents;
    [Serializable]
    public class GemAnimationSettings {
        public SortedEntityAnimationController _animationController;
        public bool isHole;
    }

    //=========================================================================
    // Fields
    //=========================================================================
    private MirrorDropTargetCollection _currentCollection;
    private List<MirrorShard> _shards = new List<MirrorShard>();
    
    //=========================================================================
    // Properties
    //=========================================================================
    public DropTargetSide GetSide {
        get { return _dropTargetSide; }
    }

    public List<MirrorShard> Shards {
        get { return _shards; }
        set { _shards = value; }
    }
    
    
    //=========================================================================
    // Private methods
    //=========================================================================
    int Count() {
        return Shards.Count;
    }

    bool Contains(MirrorShard shard) {
        return Shards.Contains(shard);
    }

    void Remove(MirrorShard shard) {
        Shards.Remove(shard);
    }

    void Insert(MirrorShard shard, int pos) {
        Shards.Insert(pos, shard);
    }

    public void Clear() {
        Shards.Clear();
    }

    //=========================================================================
    // Public methods
    //=========================================================================
    void Start() {
        // Start replaces the list with an empty one, then UseCollectionForCount(0) makes the first
        // collection the live drop layout.
        Shards = new List<MirrorShard>();
        for(int i = 0; i < _dropTargetCollections.Count; i++) {
            _dropTargetCollections[i].SetParentController(this);
        }
        UseCollectionForCount(Count());
    }

    public void RedistributeShards() {
        if(Count() > 0) {
            // Shards are laid out on the targets of collection count-1, while collection count is
            // the one left open for drops.
            _dropTargetCollections[Count() - 1].DistributeShards(Shards.ToArray());

            // The static reflection shards are set in MirrorLevel.Init, which must have run before
            // any shard is placed.
            MirrorShard globalShard = null;
            if(_dropTargetSide == DropTargetSide.Left)
                globalShard = MirrorLevel.LeftReflectionShard;
            else
                globalShard = MirrorLevel.RightReflectionShard;

            // The first shard's cycling attribute settles at the reflection shard's value for that
            // attribute.
            Shards[0].StopCyclingAttribute(globalShard.Data.GetTraitValue(Shards[0].CyclingAttribute));
            for(int i = 1; i < _shards.Count; i++) {
                // Later shards take the value from the nearest earlier shard where it is not -1,
                // and otherwise from the reflection shard. Example: with shards A, B and C, where
                // C cycles EYES, if B's eyes is -1 and A's is 2, C stops at 2.
                int attr = Shards[i - 1].Data.GetTraitValue(Shards[i].CyclingAttribute);
                if(attr == -1) {
                    for(int k = i - 1; k >= 0; k--) {
                        attr = Shards[k].Data.GetTraitValue(Shards[i].CyclingAttribute);
                        if(attr != -1) { break; }
                    }
                    if(attr == -1)
                        attr = globalShard.Data.GetTraitValue(Shards[i].CyclingAttribute);
                }
                Shards[i].StopCyclingAttribute(attr);
            }
        }
    }

    public void AddShard(MirrorShard shard, int shardPosition) {
        // shardPosition is the dropped target's sibling index; it must lie between 0 and the
        // current count, or List.Insert throws.
        Insert(shard, shardPosition);
        UseCollectionForCount(Count());
    }

    public void RemoveShard(MirrorShard shard) {
        // An absent shard is ignored, but the layout is still refreshed.
        if(Contains(shard)) {
            Remove(shard);
        }
        UseCollectionForCount(Count());
    }

    public void UseCollectionForCount(int count) {
        // All layouts are disabled first so that only one stays live. Example: with three
        // collections, count 2 enables collection 2, while count 3 leaves none enabled, so no drop
        // target is active.
        SetAllEnabled(false);
        if(count < _dropTargetCollections.Count) {
            _currentCollection = _dropTargetCollections[count];
        } else {
            _currentCollection = null;
        }
        SetCurrentEnabled(true);
        RedistributeShards();
    }

    public void TurnOffTargetsVisual() {
        if(_currentCollection == null) return;

        _currentCollection.TurnOffTargetsVisual();
    }

    public void TurnOnTargetVisual() {
        if(_currentCollection == null) return;

        _currentCollection.TurnOnTargetsVisual();
    }

    public void SetAllEnabled(bool isEnabled) {
        for(int i = 0; i < _dropTargetCollections.Count; i++) {
            _dropTargetCollections[i].SetEnabled(isEnabled);
        }
    }

    public void SetCurrentEnabled(bool isEnabled) {
        if(_currentCollection == null) return;

        _currentCollection.SetEnabled(isEnabled);
    }

    public int GetIndexOfDropTarget(DropTargetController dt) {
        // Looks only in the live collection; returns -1 when there is none or the target is not in
        // it.
        int num = -1;
        if(_currentCollection != null) {
            num = _currentCollection.GetIndexOfDropTarget(dt);
        }
        return num;
    }

    public void PlayCrystalVisual() {
        foreach(GemAnimationSettings gemSettings in _gemAnimationComponents) {
            // Builds names such as sparkle3 or sparkle_hole3; Random.Range with ints excludes the
            // upper bound, so the number is 1 to 4.
            string anim = "sparkle{0}{1}";
            if(gemSettings.isHole) {
                anim = string.Format(anim, "_hole", UnityEngine.Random.Range(1, 5));
            }
            else {
                anim = string.Format(anim, "", UnityEngine.Random.Range(1, 5));
            }

            gemSettings._animationController.GoToAndPlay(anim, anim + "_end");
        }
    }
}
