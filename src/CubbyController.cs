/*
 * Shows a scrollable grid of cubbies over the rest stop's CubbyData, with at most one Zoombini in
 * each spot. The grid keeps 7 columns by 5 rows of controllers. Columns 1 to 5 are visible and
 * draggable, and columns 0 and 6 hold the neighbouring data columns on either side; grid column c
 * shows data column c + DataStartColumnIndex. InitWithCubbyData must run first: it loads the saved
 * scroll position and builds the display through the parent RestStopController. The page and
 * column buttons start coroutines that shift the start index, rebuild or slide the grid, turn the
 * gears and log a CUBBY_SCROLL event with the IDs removed, kept and added.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CubbyController : MonoBehaviour
{
    private const int NUM_COLS = 7;
    private const int NUM_ROWS = 5;
    /// <summary>
    /// The visible columns are grid columns 1 to NUM_VISIBLE_COLS, and a page scroll moves the
    /// start index by this many.
    /// </summary>
    private const int NUM_VISIBLE_COLS = 5;

    /// <summary>
    /// Chooses which saved user state holds the scroll position: shelterRockState for ShelterRock,
    /// and shadeTreeState for any other module.
    /// </summary>
    private Module _thisRestStop;

    [SerializeField]
    private List<CubbyRowContainer> _rowContainers = null;

    [SerializeField]
    private GameObject _normalShadows = null;

    [SerializeField]
    private GameObject _scrollingShadows = null;

    [SerializeField]
    private Button _pageLeft = null;

    [SerializeField]
    private Button _pageRight = null;

    [SerializeField]
    private Button _columnLeft = null;

    [SerializeField]
    private Button _columnRight = null;

    [SerializeField]
    private GearAnimationController[] _leftGears;

    [SerializeField]
    private GearAnimationController[] _rightGears;

    /// <summary>
    /// The data column shown in grid column 0. Awake sets it to -1, so grid column 1 starts at data
    /// column 0.
    /// </summary>
    private int _dataStartColumnIndex = 0;

    /// <summary>
    /// Indexed [column][row]; a null entry is an empty spot.
    /// </summary>
    private List<List<ZoombiniController>> _zoombinis = null;

    private CubbyData _cubbyData;

    private RestStopController _parentController;

    /// <summary>
    /// Set while a scroll coroutine is between its start and its end, so a second press during the
    /// 0.1 second wait is ignored.
    /// </summary>
    private bool _isScrolling = false;

    /// <summary>
    /// Setting this saves the position into the current user's state for this rest stop, so every
    /// scroll persists it. Awake and InitWithCubbyData write the field directly and skip that save.
    /// </summary>
    public int DataStartColumnIndex
    {
        get { return _dataStartColumnIndex; }
        set
        {
            _dataStartColumnIndex = value;
            if (_thisRestStop == Module.ShelterRock)
            {
                DataManager.Instance.CurrentUserData.shelterRockState.scrollPosition = _dataStartColumnIndex;
            }
            else
            {
                DataManager.Instance.CurrentUserData.shadeTreeState.scrollPosition = _dataStartColumnIndex;
            }
        }
    }

    /// <summary>
    /// Fills every spot with null so later code can index all 7 by 5 spots, then hides the
    /// scrolling frame.
    /// </summary>
    void Awake()
    {
        // build the grid of cubby spots
        _zoombinis = new List<List<ZoombiniController>>();
        for (int i = 0; i < NUM_COLS; ++i)
        {
            var col = new List<ZoombiniController>();
            for (int j = 0; j < NUM_ROWS; ++j) col.Add(null);
            _zoombinis.Add(col);
        }

        _dataStartColumnIndex = -1;

        ShowScrollFrame(false);
    }

    /// <summary>
    /// Must be called before any scroll or spot method, since those use the data and parent
    /// controller stored here. The saved scroll position is restored, the whole grid is rebuilt
    /// from the data, and the buttons are enabled to match.
    /// </summary>
    public void InitWithCubbyData(CubbyData data, RestStopController parentController, Module whichRestStop)
    {
        _cubbyData = data;
        _parentController = parentController;
        _thisRestStop = whichRestStop;
        if (_thisRestStop == Module.ShelterRock)
        {
            _dataStartColumnIndex = DataManager.Instance.CurrentUserData.shelterRockState.scrollPosition;
        }
        else
        {
            _dataStartColumnIndex = DataManager.Instance.CurrentUserData.shadeTreeState.scrollPosition;
        }

        UpdateDisplayForCurrentStartColumn();

        UpdateButtonStates();
    }

    /// <summary>
    /// Releases every current Zoombini back to the parent. Then, for each grid column i, it reads
    /// data column i + start index and asks the parent to create a Zoombini for each entry above
    /// -1; an entry's position in the column is its row. Spots are filled with newAddition false,
    /// so nothing is written back to the data.
    /// </summary>
    private void UpdateDisplayForCurrentStartColumn()
    {
        ReleaseAllZoombinis();

        for (int i = 0; i < NUM_COLS; ++i)
        {
            int colIndex = i + _dataStartColumnIndex;

            var column = _cubbyData.GetColumn(colIndex);
            int rowIndex = 0;
            foreach (int index in column)
            {
                if (index > -1)
                {
                    // There is a user here. index is actually the Zoombini ID.
                    ZoombiniController zc = _parentController.CreateZoombiniForCubby(index);
                    AddZoombiniToSpot(i, rowIndex, zc, false);
                }

                rowIndex++;
            }
        }
    }

    /// <summary>
    /// Plays FRONT34 on each Zoombini in the grid.
    /// </summary>
    public void TurnZoombinisToSide()
    {
        foreach (List<ZoombiniController> col in _zoombinis)
        {
            foreach (ZoombiniController zc in col)
            {
                if (zc != null)
                {
                    zc.PlayAnimation(ZoombiniAnimations.FRONT34, true);
                }
            }
        }
    }

    /// <summary>
    /// Moves each Zoombini 5000 units right. HideZoombinis moves them the same distance left, so a
    /// hide followed by a show leaves them where they were.
    /// </summary>
    public void ShowZoombinis()
    {
        foreach (List<ZoombiniController> col in _zoombinis)
        {
            foreach (ZoombiniController zc in col)
            {
                if (zc != null)
                {
                    Vector3 pos = zc.transform.position;
                    pos.x += 5000.0f;
                    zc.transform.position = pos;
                }
            }
        }
    }

    public void HideZoombinis()
    {
        foreach (List<ZoombiniController> col in _zoombinis)
        {
            foreach (ZoombiniController zc in col)
            {
                if (zc != null)
                {
                    Vector3 pos = zc.transform.position;
                    pos.x -= 5000.0f;
                    zc.transform.position = pos;
                }
            }
        }
    }

    /// <summary>
    /// AddZoombiniToSpot sets Draggable again whenever a Zoombini is placed, so this holds only
    /// until the next placement.
    /// </summary>
    public void DisableAllZoombiniDragging()
    {
        foreach (List<ZoombiniController> col in _zoombinis)
        {
            foreach (ZoombiniController zc in col)
            {
                if (zc != null)
                {
                    zc.Draggable = false;
                }
            }
        }
    }

    #region Public UI Responders

    /// <summary>
    /// Each of the four button handlers does nothing while the parent disallows scrolling;
    /// otherwise it starts the matching coroutine by name.
    /// </summary>
    public void OnPageLeft()
    {
        if (_parentController.scrollingAllowed == false)
        {
            return;
        }

        StartCoroutine("ScrollPageLeft");
    }

    public void OnColumnLeft()
    {
        if (_parentController.scrollingAllowed == false)
        {
            return;
        }

        StartCoroutine("ScrollColumnLeft");
    }

    public void OnPageRight()
    {
        if (_parentController.scrollingAllowed == false)
        {
            return;
        }

        StartCoroutine("ScrollPageRight");
    }

    public void OnColumnRight()
    {
        if (_parentController.scrollingAllowed == false)
        {
            return;
        }

        StartCoroutine("ScrollColumnRight");
    }

    #endregion

    #region Public Coroutines for Scrolling Behaviors

    /// <summary>
    /// Stops if another scroll is running or if start + 10 reaches the column count. Example: with
    /// 12 columns, a start of -1 gives 9 and scrolls to 4, and from 4 the sum of 14 blocks it. The
    /// grid is rebuilt at the new start and hidden by a 5000 unit shift for 0.1 seconds while the
    /// right gears turn, then shown again.
    /// </summary>
    public IEnumerator ScrollPageRight()
    {
        if (_isScrolling)
        {
            yield break;
        }

        if (_dataStartColumnIndex + NUM_VISIBLE_COLS + NUM_VISIBLE_COLS >= _cubbyData.ColumnCount)
        {
            yield break;
        }

        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.CUBBY_SCROLL);
        logData.eventData["scrollDirection"] = "right";
        logData.eventData["columnCount"] = NUM_VISIBLE_COLS.ToString();
        // Captured before the start index changes, so it lists the 25 spots seen before the page
        // turn.
        logData.eventData["removed"] = DA_GetVisibleZoombinis();

        // Goes through the property so the new position is saved.
        DataStartColumnIndex += NUM_VISIBLE_COLS;

        _isScrolling = true;

        StartRightGearAnimation();

        MainController.Instance.PlayUI_SFX("BC1PICKS");

        UpdateDisplayForCurrentStartColumn();

        UpdateButtonStates();

        // The rebuilt Zoombinis already sit at their spots; ShowZoombinis undoes this offset after
        // the wait.
        HideZoombinis();
        TurnZoombinisToSide();

        yield return new WaitForSeconds(0.1f);

        ShowZoombinis();

        StopAllGearAnimations();

        _isScrolling = false;

        logData.eventData["added"] = DA_GetVisibleZoombinis();
        MainController.Instance.DataArcadeLog(logData);
    }

    /// <summary>
    /// Stops once start - 5 would fall below -1, so the start never goes under -1. Example: from 4
    /// it scrolls to -1, and from 3 it is blocked.
    /// </summary>
    public IEnumerator ScrollPageLeft()
    {
        if (_isScrolling)
        {
            yield break;
        }

        if (_dataStartColumnIndex - NUM_VISIBLE_COLS < -1)
        {
            yield break;
        }

        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.CUBBY_SCROLL);
        logData.eventData["scrollDirection"] = "left";
        logData.eventData["columnCount"] = NUM_VISIBLE_COLS.ToString();
        logData.eventData["removed"] = DA_GetVisibleZoombinis();

        DataStartColumnIndex -= NUM_VISIBLE_COLS;

        _isScrolling = true;

        StartLeftGearAnimation();

        MainController.Instance.PlayUI_SFX("BC1PICKS");

        UpdateDisplayForCurrentStartColumn();

        UpdateButtonStates();

        HideZoombinis();
        TurnZoombinisToSide();

        yield return new WaitForSeconds(0.1f);

        ShowZoombinis();

        StopAllGearAnimations();

        _isScrolling = false;

        logData.eventData["added"] = DA_GetVisibleZoombinis();
        MainController.Instance.DataArcadeLog(logData);
    }

    public IEnumerator ScrollColumnRight()
    {
        if (_isScrolling)
        {
            yield break;
        }

        // Here start + 6 reaching the column count means the next step would show a column past
        // the data. A new column is then requested with AddNewColumn only when the last data
        // column has someone in it; otherwise the scroll is refused.
        if (_dataStartColumnIndex + 1 + NUM_VISIBLE_COLS >= _cubbyData.ColumnCount)
        {
            if (!_cubbyData.ColumnIsEmpty(_cubbyData.ColumnCount - 1))
            {
                _cubbyData.AddNewColumn();
            }
            else
            {
                // we are at the end of the schlep, cannot scroll right
                yield break;
            }
        }

        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.CUBBY_SCROLL);
        logData.eventData["scrollDirection"] = "right";
        logData.eventData["columnCount"] = "1";
        // Grid column 1 is the leftmost visible column, which this scroll moves out of view.
        logData.eventData["removed"] = DA_GetZoombinisInColumn(1);

        _isScrolling = true;

        DataStartColumnIndex += 1;

        UpdateButtonStates();

        // Critical - do this after updating the cubby data.
        StartRightGearAnimation();
        MainController.Instance.PlayUI_SFX("BC1PICKS");

        ShowScrollFrame(true);

        // First stage: each Zoombini outside grid column 0 is placed halfway between its spot and
        // the spot to its left, keeping its own z, and is made non-draggable while the scroll
        // frame shows.
        for (int col = 0; col < _zoombinis.Count; col++)
        {
            var thisColumn = _zoombinis[col];
            for (int row = 0; row < thisColumn.Count; row++)
            {
                var zc = thisColumn[row];
                if (zc != null && col > 0)
                {
                    var rowBackground = _rowContainers[row].gameObject;
                    // Spot markers are indexed by grid column here, the same lookup
                    // AddZoombiniToSpot uses.
                    var spots = rowBackground.GetComponentsInChildren<CubbySpotMarker>();
                    var from = spots[col];
                    Vector3 startPos = new Vector3(from.gameObject.transform.position.x, from.gameObject.transform.position.y, zc.gameObject.transform.position.z);
                    var to = spots[col - 1];
                    Vector3 endPos = new Vector3(to.gameObject.transform.position.x, to.gameObject.transform.position.y, zc.gameObject.transform.position.z);
                    Vector3 newPos = Vector3.Lerp(startPos, endPos, 0.5f);
                    zc.gameObject.transform.position = newPos;

                    zc.Draggable = false;
                }
            }
        }

        yield return new WaitForSeconds(0.1f);

        ShowScrollFrame(false);

        // Just shift the whole thing over and add a new column
        for (int col = 0; col < _zoombinis.Count; col++)
        {
            // Columns are walked left to right, so the spot each Zoombini moves into, col - 1, has
            // already been emptied and is not overwritten. The Zoombini in column 0 is released to
            // the parent.
            var thisColumn = _zoombinis[col];
            for (int row = 0; row < thisColumn.Count; row++)
            {
                var zc = thisColumn[row];
                if (zc != null)
                {
                    thisColumn[row] = null;

                    if (col > 0)
                    {
                        // move it over
                        AddZoombiniToSpot(col - 1, row, zc, false);
                    }
                    else
                    {
                        _parentController.ReleaseCubbyZoombini(zc); // falls off the side
                    }
                }
            }
        }

        // The rightmost grid column, data column start + 6, is refilled from the data and turned
        // to FRONT34. Because it is grid column 6, these Zoombinis are not draggable.
        var newColumn = _cubbyData.GetColumn(_dataStartColumnIndex + NUM_COLS - 1);
        int newRow = 0;
        foreach (int index in newColumn)
        {
            if (index > -1)
            {
                // There is a user here.
                ZoombiniController zc = _parentController.CreateZoombiniForCubby(index);
                AddZoombiniToSpot(NUM_COLS - 1, newRow, zc, false);
                zc.PlayAnimation(ZoombiniAnimations.FRONT34, true);
            }

            newRow++;
        }

        StopAllGearAnimations();
        _isScrolling = false;

        // Logged after the shift: grid columns 1 to 4 hold what was in columns 2 to 5, and column
        // 5 holds the column that came into view.
        var unchangedCols = new List<int>() { 1, 2, 3, 4 };
        logData.eventData["unchanged"] = DA_GetZoombinisInColumns(unchangedCols);
        logData.eventData["added"] = DA_GetZoombinisInColumn(5);
        MainController.Instance.DataArcadeLog(logData);
    }

    /// <summary>
    /// Mirrors ScrollColumnRight. At a start of -1 it can only go left by inserting a column at the
    /// front, and that happens only when data column 0 is occupied. The property bump to 0 lets the
    /// decrement below return the start to -1, which puts the inserted column in grid column 1.
    /// </summary>
    public IEnumerator ScrollColumnLeft()
    {
        if (_isScrolling)
        {
            yield break;
        }

        if (_dataStartColumnIndex - 1 < -1)
        {
            if (!_cubbyData.ColumnIsEmpty(0))
            {
                _cubbyData.AddNewColumnAtBeginning();
                DataStartColumnIndex += 1;         // since data was added to the beginning, offset the scroll position so that the zoombinis don't move to where the new column is. they should move with their data (to the right).
            }
            else
            {
                // we are at the head of the schlep, cannot scroll left
                yield break;
            }
        }

        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.CUBBY_SCROLL);
        logData.eventData["scrollDirection"] = "left";
        logData.eventData["columnCount"] = "1";
        // Grid column 5, the rightmost visible one, leaves view on a left scroll.
        logData.eventData["removed"] = DA_GetZoombinisInColumn(5);

        _isScrolling = true;

        DataStartColumnIndex -= 1;

        UpdateButtonStates();

        // Critical - do this after updating the cubby data.
        StartLeftGearAnimation();
        MainController.Instance.PlayUI_SFX("BC1PICKS");

        ShowScrollFrame(true);

        // The same halfway placement as the right scroll, but toward the next spot to the right;
        // grid column 6 stays in place.
        for (int col = 0; col < _zoombinis.Count; col++)
        {
            var thisColumn = _zoombinis[col];
            for (int row = 0; row < thisColumn.Count; row++)
            {
                var zc = thisColumn[row];
                if (zc != null && col < NUM_COLS - 1)
                {
                    var rowBackground = _rowContainers[row].gameObject;
                    var spots = rowBackground.GetComponentsInChildren<CubbySpotMarker>();
                    var from = spots[col];
                    Vector3 startPos = new Vector3(from.gameObject.transform.position.x, from.gameObject.transform.position.y, zc.gameObject.transform.position.z);
                    var to = spots[col + 1];
                    Vector3 endPos = new Vector3(to.gameObject.transform.position.x, to.gameObject.transform.position.y, zc.gameObject.transform.position.z);
                    Vector3 newPos = Vector3.Lerp(startPos, endPos, 0.5f);
                    zc.gameObject.transform.position = newPos;

                    zc.Draggable = false;
                }
            }
        }

        yield return new WaitForSeconds(0.1f);

        ShowScrollFrame(false);

        // Fix the row positions. They don't need to move, just need to update the col index in the data structure
        for (int col = _zoombinis.Count - 1; col >= 0; col--)
        {
            // Walked right to left so that each move into col + 1 lands in a spot already emptied.
            // The Zoombini in grid column 6 is released.
            var thisColumn = _zoombinis[col];
            for (int row = 0; row < thisColumn.Count; row++)
            {
                var zc = thisColumn[row];
                if (zc != null)
                {
                    thisColumn[row] = null;

                    if (col < NUM_COLS - 1)
                    {
                        // move it over
                        AddZoombiniToSpot(col + 1, row, zc, false);
                    }
                    else
                    {
                        _parentController.ReleaseCubbyZoombini(zc); // falls off the side
                    }
                }
            }
        }

        // Grid column 0 is refilled from data column start, the one that has just come up from the
        // left.
        var newColumn = _cubbyData.GetColumn(_dataStartColumnIndex);
        int newRow = 0;
        foreach (int index in newColumn)
        {
            if (index > -1)
            {
                // There is a user here.
                ZoombiniController zc = _parentController.CreateZoombiniForCubby(index);
                AddZoombiniToSpot(0, newRow, zc, false);
                zc.PlayAnimation(ZoombiniAnimations.FRONT34, true);
            }

            newRow++;
        }

        StopAllGearAnimations();
        _isScrolling = false;

        // After the shift, grid columns 2 to 5 hold what was in columns 1 to 4, and column 1 holds
        // the column that came into view.
        var unchangedCols = new List<int>() { 2, 3, 4, 5 };
        logData.eventData["unchanged"] = DA_GetZoombinisInColumns(unchangedCols);
        logData.eventData["added"] = DA_GetZoombinisInColumn(1);
        MainController.Instance.DataArcadeLog(logData);
    }

    #endregion

    #region Public Methods for Cubby Spot management

    /// <summary>
    /// Each button is enabled when the range check at the start of its coroutine would let it
    /// proceed. The page buttons use fixed bounds, and the column buttons also stay enabled at an
    /// end whose column is occupied, since the data can grow there.
    /// </summary>
    private void UpdateButtonStates()
    {
        _pageRight.interactable = !(_dataStartColumnIndex + NUM_VISIBLE_COLS + NUM_VISIBLE_COLS >= _cubbyData.ColumnCount);
        _pageLeft.interactable = !(_dataStartColumnIndex - NUM_VISIBLE_COLS < -1);

        _columnRight.interactable = !(_dataStartColumnIndex + 1 + NUM_VISIBLE_COLS >= _cubbyData.ColumnCount && _cubbyData.ColumnIsEmpty(_cubbyData.ColumnCount - 1));
        _columnLeft.interactable = !(_dataStartColumnIndex - 1 < -1 && _cubbyData.ColumnIsEmpty(0));
    }

    /// <summary>
    /// Returns each Zoombini to the parent and empties its spot; the cubby data is left unchanged.
    /// </summary>
    private void ReleaseAllZoombinis()
    {
        for (int i = 0; i < _zoombinis.Count; ++i)
        {
            var col = _zoombinis[i];

            for (int j = 0; j < col.Count; ++j)
            {
                var zc = col[j];
                if (zc != null)
                {
                    _parentController.ReleaseCubbyZoombini(zc);
                    _zoombinis[i][j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Snaps zc to the spot's x and y while keeping its z. The sorting order is (row + 1) * 100 +
    /// column + 1, so row 2, column 3 gives 304, and a higher row outranks any column. Only visible
    /// columns 1 to 5 allow dragging. With newAddition true, the ID is also written into data
    /// column column + start index, the Zoombini is turned to FRONT34, and the buttons are
    /// refreshed because the end columns may no longer be empty.
    /// </summary>
    public void AddZoombiniToSpot(int columnIndex, int rowIndex, ZoombiniController zc, bool newAddition = true)
    {
        var row = _rowContainers[rowIndex].gameObject;       // UI row container
        var spots = row.GetComponentsInChildren<CubbySpotMarker>();
        var sortingLayerName = spots[columnIndex].gameObject; // UI spot marker (an empty GameObject)
        zc.transform.position = new Vector3(sortingLayerName.transform.position.x, sortingLayerName.transform.position.y, zc.transform.position.z);

        int sortingOrder = ((rowIndex + 1) * 100) + (columnIndex + 1);  // Z will be order sorted by default.
        zc.SetSortingOrder(sortingOrder, true/* Draggable */);
  
        zc.Draggable = (columnIndex > 0 && columnIndex < NUM_COLS - 1);

        _zoombinis[columnIndex][rowIndex] = zc;

        if (newAddition)
        {
            int dataIndex = columnIndex + _dataStartColumnIndex;
            _cubbyData.PutZoombiniInCubby(dataIndex, rowIndex, zc.Data.id);   // id is actually the Zoombini ID from the server

            zc.PlayAnimation(ZoombiniAnimations.FRONT34, true);

            UpdateButtonStates();
        }
    }

    public void RemoveZoombiniFromSpot(int columnIndex, int rowIndex)
    {
    }

    #endregion

    /// <summary>
    /// Clears the first spot holding zc and removes the matching entry at data column i + start
    /// index, row j; i counts only the columns passed before the match. If zc is not in the grid,
    /// nothing changes.
    /// </summary>
    public void Remove(ZoombiniController zc)
    {
        var i = 0;
        var j = 0;
        bool found = false;

        foreach (List<ZoombiniController> col in _zoombinis)
        {
            j = col.IndexOf(zc);
            if (j > -1)
            {
                col[j] = null;
                found = true;
                break;
            }

            i++;
        }

        if (found)
        {
            _cubbyData.RemoveZoombiniFromCubby(i + _dataStartColumnIndex, j);
        }
    }

    /// <summary>
    /// Checks all seven columns, so Zoombinis in the hidden end columns count too.
    /// </summary>
    public bool Contains(ZoombiniController zc)
    {
        bool contains = false;

        foreach (List<ZoombiniController> col in _zoombinis)
        {
            if (col.IndexOf(zc) > -1)
            {
                contains = true;
                break;
            }
        }

        return contains;
    }

    /// <summary>
    /// Returns the logging cell number from ConvertColumnAndRowToIndex for zc's spot, or 0 when zc
    /// is not in the grid.
    /// </summary>
    public int GetDataArcadeCellNumberForZoombini(ZoombiniController zc)
    {
        int ret = 0;

        int i = 0;
        int j = 0;

        foreach (List<ZoombiniController> col in _zoombinis)
        {
            j = col.IndexOf(zc);
            if (j > -1)
            {
                ret = ConvertColumnAndRowToIndex(i, j);
                break;
            }

            i++;
        }

        return ret;
    }

    /// <summary>
    /// Numbers the 25 visible cells from 1 to 25 row by row, left to right, starting with grid row
    /// 4, which DA_GetListFromColumn treats as the top. Example: column 1, row 4 gives 0 + 0 + 1 =
    /// 1; column 2, row 3 gives 1 + 5 + 1 = 7; column 5, row 0 gives 4 + 20 + 1 = 25.
    /// </summary>
    public int ConvertColumnAndRowToIndex(int c, int r)
    {
        c = c - 1;
        r = 4 - r;
        int index = c + (r * 5) + 1;
        return index;
    }

    /// <summary>
    /// Indexes at or beyond the grid size report the spot as unoccupied.
    /// </summary>
    public bool SpotIsOccupied(int columnIndex, int rowIndex)
    {
        bool occupied = false;

        if (columnIndex < _zoombinis.Count)
        {
            var col = _zoombinis[columnIndex];

            if (rowIndex < col.Count && col[rowIndex] != null)
            {
                occupied = true;
            }
        }

        return occupied;
    }

    /// <summary>
    /// Shows or hides the Zoombinis in the two end columns, 0 and 6, by activating or deactivating
    /// their GameObjects.
    /// </summary>
    public void ShowOffscreenZoombinis(bool show)
    {
        var leftCol = _zoombinis[0];
        var rightCol = _zoombinis[_zoombinis.Count - 1];

        foreach (var z in leftCol)
        {
            if (z != null)
            {
                z.gameObject.SetActive(show);
            }
        }

        foreach (var z in rightCol)
        {
            if (z != null)
            {
                z.gameObject.SetActive(show);
            }
        }
    }

    /// <summary>
    /// Swaps the normal shadows for the scrolling ones and toggles each row's scrolling background.
    /// Awake calls it with false, so the normal frame shows first.
    /// </summary>
    private void ShowScrollFrame(bool show = true)
    {
        foreach (CubbyRowContainer rc in _rowContainers)
        {
            rc.ShowScrollingBackground(show);
        }

        _normalShadows.SetActive(!show);
        _scrollingShadows.SetActive(show);
    }

    private void StartLeftGearAnimation()
    {
        foreach (GearAnimationController gear in _leftGears)
        {
            gear.BeginGearAnimation();
        }
    }

    private void StartRightGearAnimation()
    {
        foreach (GearAnimationController gear in _rightGears)
        {
            gear.BeginGearAnimation();
        }
    }

    /// <summary>
    /// Stops both sets, because a scroll starts only one side's gears but always ends here.
    /// </summary>
    private void StopAllGearAnimations()
    {
        foreach (GearAnimationController gear in _leftGears)
        {
            gear.EndGearAnimation();
        }

        foreach (GearAnimationController gear in _rightGears)
        {
            gear.EndGearAnimation();
        }
    }

    #region DataArcade Logging Methods

    /// <summary>
    /// Joins the IDs of grid columns 1 to 5 with commas, top to bottom within each column, giving
    /// 25 entries.
    /// </summary>
    private string DA_GetVisibleZoombinis()
    {
        List<string> ids = new List<string>();

        // Columns
        for (int j = 1; j <= NUM_VISIBLE_COLS; ++j)
        {
            // Rows
            ids.AddRange(DA_GetListFromColumn(j));
        }

        string ret = string.Join(",", ids.ToArray());
        return ret;
    }

    private string DA_GetZoombinisInColumn(int columnIndex)
    {
        List<string> ids = DA_GetListFromColumn(columnIndex);
        string ret = string.Join(",", ids.ToArray());
        return ret;
    }

    private string DA_GetZoombinisInColumns(List<int> columnIndices)
    {
        List<string> ids = new List<string>();

        // Columns
        for (int j = 0; j < columnIndices.Count; ++j)
        {
            // Rows
            ids.AddRange(DA_GetListFromColumn(columnIndices[j]));
        }

        string ret = string.Join(",", ids.ToArray());
        return ret;
    }

    /// <summary>
    /// List is from top to bottom
    /// </summary>
    private List<string> DA_GetListFromColumn(int columnIndex)
    {
        // Walks rows from 4 down to 0 and writes "0000" for an empty spot, so each grid column
        // adds 5 entries. A column index at or past the grid size yields an empty list.
        List<string> ids = new List<string>();
        if (columnIndex < _zoombinis.Count)
        {
            var col = _zoombinis[columnIndex];

            if (col != null)
            {
                for (int i = col.Count - 1; i >= 0; i--)
                {
                    ZoombiniController zc = col[i];
                    if (zc != null)
                    {
                        ids.Add(zc.Data.ToDataArcadeString());
                    }
                    else
                    {
                        ids.Add("0000");
                    }
                }
            }
        }

        return ids;
    }

    #endregion
}
