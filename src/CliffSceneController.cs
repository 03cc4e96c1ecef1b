/*
 * Runs the cliff interstitial scene shown between puzzles. Start, when in the main scene with a
 * data manager, advances the path and spawns this scene's Zoombinis one at a time into the
 * destination group; PostStart plays the narration and background animations alongside the base
 * routine. The scene ends through EndInterstitial when the narration finishes, after ten seconds
 * when sound effects are off, or on a click.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CliffSceneController : ModuleControllerBase
{
    private const Module _nextModule = Module.AllergicCliffs;
    /// <summary>
    /// Path 0 is used both to pick the narration type and to read the user's level on that path.
    /// </summary>
    private const int _pathIndex = 0;
	DataManager _dm;

    [SerializeField]
    ZoombiniPool _zoombiniPool;

    [SerializeField]
    DestinationGroup _destinationGroup;

    List<Zoombini> _zoombinis;

    [SerializeField]
    private SortedEntityAnimationController _wavesAnimation;

    [SerializeField]
    private SortedEntityAnimationController _crabAnimation;

    [SerializeField]
    private SortedEntityAnimationController _seagullAnimation;

    void Start ()
    {
		if (CheckForMainScene ()) {
			_dm = DataManager.Instance;
			if (_dm != null) {
				_dm.GetNextPuzzleOnPath(true);
                InitializeZoombinis();
            }
		}
	}

    protected override IEnumerator PostStart()
    {
        StartCoroutine(PlayNarration());
        StartCoroutine(DoBackgroundAnimations());
        yield return StartCoroutine(base.PostStart());
    }

    private IEnumerator DoBackgroundAnimations()
    {
        // Waves loop; the crab plays once, and the seagull once after a three-second delay.
        _wavesAnimation.GoToAndPlayByIndex(0, _wavesAnimation.Clip.totalFrames, true);
        _crabAnimation.GoToAndPlayByIndex(0, _crabAnimation.Clip.totalFrames, false);

        yield return new WaitForSeconds(3.0f);

        _seagullAnimation.GoToAndPlayByIndex(0, _seagullAnimation.Clip.totalFrames, false);
    }

    public void OnClick()
    {
        EndInterstitial();
    }

    private void EndInterstitial()
    {
        _dm.MapInterstitialDone();
    }

    private void InitializeZoombinis()
    {
        _zoombinis = _dm.GetZoombinisForPuzzle(16);
        StartCoroutine(SpawnZoombinisOverTime());
    }

    private IEnumerator SpawnZoombinisOverTime()
    {
        // Takes Zoombinis from the front so they arrive in list order. Each costs 2.6 s (0.1 + 1.5
        // + 1.0), so five take 13 s. A Zoombini is drawn on the Background layer as its move
        // starts and switches to the Zoombini layer 1.5 s later.
        while (_zoombinis.Count > 0)
        {
            Zoombini newZoombini = _zoombinis[0];
            _zoombinis.RemoveAt(0);

            ZoombiniController zc = _zoombiniPool.GetZoombini();
            zc.InitWithData(newZoombini, true);
            zc.SetSortingLayer("Background", true);

            _destinationGroup.AddToNextAvailable(zc);
            
            yield return new WaitForSeconds(0.1f);

            _destinationGroup.OneZoombiniMoveIntoPosition(zc, 12.0f);
            
            yield return new WaitForSeconds(1.5f);
            
            zc.SetSortingLayer("Zoombini", true);
            
            yield return new WaitForSeconds(1.0f);
        }
    }

    private IEnumerator PlayNarration()
    {
        yield return new WaitForSeconds(0.1f);

        // The sfx flag decides whether narration plays; with it off, the scene waits ten seconds
        // instead.
        if (_dm.CurrentUserData.sfx)
        {
            string narration = GetNarrationForModule();
            SecondaryAudioController.PlayResource(narration, () =>
            {
                EndInterstitial();
            });
        }
        else
        {
            yield return new WaitForSeconds(10f);
            EndInterstitial();
        }
    }

    private string GetNarrationForModule()
    {
        string result = string.Empty;
        NarrationType zoombiniCliffNarrationType = NarrationTypes.GetNarrationTypeForModule(Module.AllergicCliffs, _pathIndex);
        int zoombiniCliffPathLevel = _dm.CurrentUserData.pathLevels.GetLevelForPath(_pathIndex);

        // Random.Range with ints excludes the upper bound: levels 1 and 2 choose among six clips A
        // to F, other levels among five with E left out.
        switch (zoombiniCliffNarrationType)
        {
            case NarrationType.GENERIC:
                if (zoombiniCliffPathLevel == 1 || zoombiniCliffPathLevel == 2)
                {
                    switch (UnityEngine.Random.Range(0, 6))
                    {
                        case 0: result = "Transition1A"; break;
                        case 1: result = "Transition1B"; break;
                        case 2: result = "Transition1C"; break;
                        case 3: result = "Transition1D"; break;
                        case 4: result = "Transition1E"; break;
                        case 5: result = "Transition1F"; break;
                    }
                }
                else
                {
                    switch (UnityEngine.Random.Range(0, 5))
                    {
                        case 0: result = "Transition1A"; break;
                        case 1: result = "Transition1B"; break;
                        case 2: result = "Transition1C"; break;
                        case 3: result = "Transition1D"; break;
                        case 4: result = "Transition1F"; break;
                    }
                }

                break;
            // LEVEL1 always uses A, and any other type uses E.
            case NarrationType.LEVEL1:
                result = "Transition1A";
                break;
            default:
                result = "Transition1E";
                break;
        }

        // Clip names are turned into a resource path under audio/narrator.
        return "audio/narrator/" + result;
    }
}
