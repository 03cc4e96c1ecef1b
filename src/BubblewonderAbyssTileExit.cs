/// <summary>
/// Ends a bubble's path: Triggered marks it complete and reports it to the controller according to
/// PuzzleExitType, which whoever builds the tile sets. Exit and any value not listed go to
/// ZoombiniLandedExit; UpperLeft and BottomRight go to their own handlers.
/// </summary>
public class BubblewonderAbyssTileExit : BubblewonderAbyssTile
{
    private BubblewonderAbyssTileData.PuzzleExitTypes _puzzleExit;

    public BubblewonderAbyssTileData.PuzzleExitTypes PuzzleExitType
    {
        get { return _puzzleExit; }
        set { _puzzleExit = value; }
    }

    public override void Triggered(ZoombiniBubble zb)
    {
        zb.complete = true;
        switch (_puzzleExit)
        {
            case BubblewonderAbyssTileData.PuzzleExitTypes.Exit:
            default:
                BubblewonderAbyssController.ZoombiniLandedExit(zb);
                break;
            case BubblewonderAbyssTileData.PuzzleExitTypes.UpperLeft:
                BubblewonderAbyssController.ZoombiniLandedUpperLeft(zb);
                break;
            case BubblewonderAbyssTileData.PuzzleExitTypes.BottomRight:
                BubblewonderAbyssController.ZoombiniLandedBottomRight(zb);
                break;
        }
    }
}
