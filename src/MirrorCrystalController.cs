/*
 * Drives the big crystal. It shows left and right zoombini reflections that fade in and out
 * through a timed blur, and plays clips from one crystal animation set to raise, lower, return or
 * sparkle the crystal. RaiseCrystal and LowerCrystal record the direction in _crystalState so that
 * ReturnCrystal can pick the matching return clip. Each clip is wrapped in a
 * CustomZoombiniAnimationSync bound to the crystal's game object and started through
 * CustomAnimationUpdate with 15.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MirrorCrystalController : MonoBehaviour {
    private const string kCenterToUp         = "ascend";
    private const string kUpToCenter         = "ascend_return";
    private const string kCenterToDown       = "descend";
    private const string kDownToCenter       = "descend_return";
    private const string kAnimationSetName   = "bigGem_ani";
    private const string kGemSparkle         = "sparkle";

    [SerializeField] private EntityAnimationController _crystalAnimation;

    [SerializeField] private MirrorSpriteController _leftZoombini;
    [SerializeField] private MirrorSpriteController _rightZoombini;

    /// <summary>
    /// Starts as Center, the enum default, and is set only by RaiseCrystal and LowerCrystal;
    /// ReturnCrystal reads it but does not set it back.
    /// </summary>
    private CrystalState _crystalState;

    private enum CrystalState {
        Center = 0,
        Up = 1,
        Down = 2
    }

    /// <summary>
    /// StartCoroutine runs BlurIn up to its first yield at once, so the reflections already carry
    /// the 0.01 blur before SetActive shows them.
    /// </summary>
    public void UpdateCrystalReflection(Zoombini leftZoombini, Zoombini rightZoombini) {
        _leftZoombini.InitWithData(leftZoombini, true);
        _rightZoombini.InitWithData(rightZoombini, true);
        StartCoroutine(BlurIn());
        SetReflectionsVisible(true);
    }

    public void ResetCrystalReflection() {
        // The sprites stay active while the blur rises and are hidden only from BlurOut's
        // completion callback.
        StartCoroutine(BlurOut(() => {
            SetReflectionsVisible(false);    
        }));
    }

    private void SetReflectionsVisible(bool visible) {
        _leftZoombini.gameObject.SetActive(visible);
        _rightZoombini.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Blur falls from 0.01 at 0.05 per second, so the fade lasts about 0.2 s; at 60 fps each frame
    /// removes about 0.00083, roughly 12 frames. UpdateDeformers is called after each write so that
    /// the new amount is applied.
    /// </summary>
    private IEnumerator BlurIn() {
        float blurAmt = 0.01f;

        while(blurAmt >= 0f) {
            _leftZoombini.blurAmount = blurAmt;
            _rightZoombini.blurAmount = blurAmt;

            blurAmt -= Time.deltaTime * 0.05f;

            _leftZoombini.UpdateDeformers(true);
            _rightZoombini.UpdateDeformers(true);
            yield return 0;
        }

        // The loop exits once the value drops below zero, so the exact 0 is written here.
        _leftZoombini.blurAmount = 0f;
        _rightZoombini.blurAmount = 0f;

        _leftZoombini.UpdateDeformers(true);
        _rightZoombini.UpdateDeformers(true);
    }

    private IEnumerator BlurOut(Action onComplete) {
        float blurAmt = 0f;

        while(blurAmt <= 0.01f) {
            _leftZoombini.blurAmount = blurAmt;
            _rightZoombini.blurAmount = blurAmt;
            
            blurAmt += Time.deltaTime * 0.05f;

            _leftZoombini.UpdateDeformers(true);
            _rightZoombini.UpdateDeformers(true);
            yield return 0;
        }

        _leftZoombini.blurAmount = 0.01f;
        _rightZoombini.blurAmount = 0.01f;

        _leftZoombini.UpdateDeformers(true);
        _rightZoombini.UpdateDeformers(true);

        onComplete();
    }

    /// <summary>
    /// Plays the up-to-center return clip without touching _crystalState, so a later ReturnCrystal
    /// still depends on the last raise or lower.
    /// </summary>
    public void PlayFirstDrop() {
        var sync = new CustomZoombiniAnimationSync();
        sync.SetSyncedGameObject(_crystalAnimation.gameObject);

        sync.LoadDataForAnimation(kAnimationSetName, kUpToCenter, true, MirrorMachineController.CustomMirrorAnimations);

        CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15);
    }

    public void RaiseCrystal() {
        _crystalState = CrystalState.Up;

        CustomAnimationUpdate.StartCustomAnimationUpdateObject(BuildCrystalSync(kCenterToUp), 15);
    }

    public void LowerCrystal() {
        _crystalState = CrystalState.Down;

        CustomAnimationUpdate.StartCustomAnimationUpdateObject(BuildCrystalSync(kCenterToDown), 15);
    }

    public void ReturnCrystal(Action onComplete) {
        // In the Center state neither case matches, so no animation starts and onComplete is never
        // invoked.
        switch(_crystalState) {
        case CrystalState.Up:
            CustomAnimationUpdate.StartCustomAnimationUpdateObject(BuildCrystalSync(kUpToCenter), 15, onComplete);
            break;
        case CrystalState.Down:
            CustomAnimationUpdate.StartCustomAnimationUpdateObject(BuildCrystalSync(kDownToCenter), 15, onComplete);
            break;
        }
    }

    public void PlayCrystalSparkle() {
        _crystalAnimation.GoToAndPlay(kGemSparkle, kGemSparkle + "_end");
    }

    private CustomZoombiniAnimationSync BuildCrystalSync(string crystalAnimationName) {
        var sync = new CustomZoombiniAnimationSync();
        sync.SetSyncedGameObject(_crystalAnimation.gameObject);

        sync.LoadDataForAnimation(kAnimationSetName, crystalAnimationName, true, MirrorMachineController.CustomMirrorAnimations);

        return sync;
    }
}
