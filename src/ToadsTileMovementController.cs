/*
 * Moves entities across a square NUM_COLS by NUM_COLS tile grid one neighboring tile at a time. A
 * shared static occupancy table keeps two entities from claiming the same tile.
 * PrepareMovementController must run first to build that table; StartGridNavigation then places an
 * entity, marks its tile and adds it to the active list. Each frame Update visits every active
 * entity: one whose move timer has expired gets a direction from SetNextLocation, and SetMove
 * reserves the target and hands the jump to the entity, while any other entity just advances its
 * running jump. Terrain checks read the lily, flower and color grids held by ToadsController.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using pumpkin.events;
using pumpkin.display;

public class ToadsTileMovementController : MonoBehaviour
{
    /// <summary>
    /// Entities visited each frame by UpdateGridEntities; being static, the list is shared by every
    /// controller instance and replaced wholesale by PrepareMovementController.
    /// </summary>
    public static List<ToadsTileMovementEntity> _activeEntities = new List<ToadsTileMovementEntity>();
    /// <summary>
    /// Occupancy flags indexed [x][y]; null until RebuildOccupancyGrid runs, so any read or
    /// in-range write before PrepareMovementController throws.
    /// </summary>
    private static bool[][] _gridOccupancy;

    /// <summary>
    /// Places an entity on tile (xPosition, yPosition) and starts it: visit history and the move
    /// timer are reset, so the first jump comes roughly one AnimationLoopSpeed later, and TimesUsed
    /// rises by one per call. Coordinates must lie inside the grid, since the occupancy lookup
    /// below has no bounds check.
    /// </summary>
    public static void StartGridNavigation(ToadsTileMovementEntity entity, int xPosition, int yPosition)
    {
        entity._isNavigatingGrid = true;
        entity._currentTile = new MathfEx.IntVector2(xPosition, yPosition);
        // Sets both lerp endpoints to the current transform, so UpdatePosition holds the entity
        // still until its first jump.
        entity.SetInitialWorldPosition();

        _activeEntities.Add(entity);
        entity.TimesUsed++;
        entity.Draggable = false;

        entity.ResetTileMoveCounts();
        entity.ResetMoveTime();

        if(entity._entityType == ToadsTileMovementEntity.EntityType.CRAB)
        {
            // Tested before the start tile is marked further down; after that mark the check would
            // always see the tile as taken and the crab would keep its current tile type.
            if(!IsGridTileOccupied(xPosition, yPosition))
            {
                int crabGrid = -1;

                switch (entity._crabGridType)
                {
                    case ToadsTileMovementEntity.CrabGridType.LILY:
                        crabGrid = ToadsController.LilyGrid._tiles[ToadsController.ConvertTwoToOneDimension(xPosition, yPosition)];

                        entity.TileType = (ToadsTileType)crabGrid;
                        break;
                    case ToadsTileMovementEntity.CrabGridType.COLOR:
                        crabGrid = ToadsController.ColorGrid._tiles[ToadsController.ConvertTwoToOneDimension(xPosition, yPosition)];

                        // Color grid values are shifted by 7 into the 7 to 11 range that
                        // _partNames and ToDataArcadeObjectID treat as colors; for example a color
                        // value of 2 becomes tile type 9.
                        entity.TileType = (ToadsTileType)(crabGrid+7);
                        break;
                    case ToadsTileMovementEntity.CrabGridType.FLOWER:
                        crabGrid = ToadsController.FlowerGrid._tiles[ToadsController.ConvertTwoToOneDimension(xPosition, yPosition)];

                        // Flower values are shifted by 4 into the 4 to 6 range; lily values are
                        // used unshifted and land in 0 to 3.
                        entity.TileType = (ToadsTileType)(crabGrid+4);
                        break;
                }
            }
        }

        // Marked for every entity, including a crab that found the tile already taken and so kept
        // its type.
        SetGridTileOccupied(new MathfEx.IntVector2(xPosition, yPosition), true);
    }

    /// <summary>
    /// Drops the entity from per-frame updates; the occupancy grid is left as it is, and toads also
    /// get the inherited GoToAndPlay call.
    /// </summary>
    public static void RemoveFromGridNavigation(ToadsTileMovementEntity entity)
    {
        _activeEntities.Remove(entity);

        if (entity._entityType == ToadsTileMovementEntity.EntityType.TOAD)
        {
            entity.GoToAndPlay(3, 5, false);
        }
    }

    public static bool CanOccupyTile(ToadsTileType tileType, MathfEx.IntVector2 rank)
    {
        return CanOccupyTile(tileType, rank.x, rank.y);
    }

    /// <summary>
    /// True only when the tile carries the terrain part matching tileType on that type's grid and
    /// no entity holds it. Each of the twelve named tile types checks exactly one grid; any other
    /// value, NONE included, yields false, which is why an untyped crab sees every in-grid neighbor
    /// as blocked. Coordinates must already be in range.
    /// </summary>
    public static bool CanOccupyTile(ToadsTileType tileType, int xRank, int yRank)
    {
        switch(tileType)
        {
            case ToadsTileType.BLUE:
                return VerifyColor((int)ToadsColorGridPartType.PART_0, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);

            case ToadsTileType.YELLOW:
                return VerifyColor((int)ToadsColorGridPartType.PART_1, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);

            case ToadsTileType.AQUA:
                return VerifyColor((int)ToadsColorGridPartType.PART_2, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);

            case ToadsTileType.PINK:
                return VerifyColor((int)ToadsColorGridPartType.PART_3, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);
            
            case ToadsTileType.RED:
                return VerifyColor((int)ToadsColorGridPartType.PART_4, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);

            // flowers

            case ToadsTileType.DIAMOND:
                return VerifyFlower((int)ToadsFlowerGridPartType.PART_0, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);

            case ToadsTileType.FLOWER:
                return VerifyFlower((int)ToadsFlowerGridPartType.PART_1, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);

            case ToadsTileType.CROSS:
                return VerifyFlower((int)ToadsFlowerGridPartType.PART_2, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);

            // Lillies

            case ToadsTileType.LILY1:
                return VerifyLily((int)ToadsLilyGridPartType.PART_0, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);

            case ToadsTileType.LILY2:
                return VerifyLily((int)ToadsLilyGridPartType.PART_1, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);

            case ToadsTileType.LILY3:
                return VerifyLily((int)ToadsLilyGridPartType.PART_2, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);

            case ToadsTileType.LILY4:
                return VerifyLily((int)ToadsLilyGridPartType.PART_3, xRank, yRank)
                    && !IsGridTileOccupied(xRank, yRank);
        }

        return false;
    }

    /// <summary>
    /// Debug helper that logs the occupancy flags as text, O for occupied and X for free, one text
    /// line per y value.
    /// </summary>
    private static void PrintOccupancyGrid()
    {
        string grid = "Occ Grid: " + Environment.NewLine;
        for (int i = 0; i < ToadsController.NUM_COLS - 1; i++)
        {
            for (int j = 0; j < ToadsController.NUM_COLS - 1; j++)
            {
                grid += _gridOccupancy[j][i] ? "O" : "X";
            }
            grid += Environment.NewLine;
        }
        Debug.Log(grid);
    }

    /// <summary>
    /// Each Verify helper flattens (xRank, yRank) with ConvertTwoToOneDimension and compares that
    /// grid's stored part value with tileValue.
    /// </summary>
    private static bool VerifyLily(int tileValue, int xRank, int yRank)
    {
        return ToadsController.LilyGrid._tiles[ToadsController.ConvertTwoToOneDimension(xRank, yRank)] == tileValue;
    }

    private static bool VerifyColor(int tileValue, int xRank, int yRank)
    {
        return ToadsController.ColorGrid._tiles[ToadsController.ConvertTwoToOneDimension(xRank, yRank)] == tileValue;
    }

    private static bool VerifyFlower(int tileValue, int xRank, int yRank)
    {
        return ToadsController.FlowerGrid._tiles[ToadsController.ConvertTwoToOneDimension(xRank, yRank)] == tileValue;
    }

    /// <summary>
    /// Resets shared state for a new run: previously active entities are forgotten and every tile
    /// becomes free. Call before StartGridNavigation.
    /// </summary>
    public static void PrepareMovementController()
    {
        _activeEntities = new List<ToadsTileMovementEntity>();
        RebuildOccupancyGrid();
    }

    private static void RebuildOccupancyGrid()
    {
        _gridOccupancy = new bool[ToadsController.NUM_COLS][];
        for (int i = 0; i < ToadsController.NUM_COLS; i++)
        {
            _gridOccupancy[i] = new bool[ToadsController.NUM_COLS];
            for (int j = 0; j < ToadsController.NUM_COLS; j++)
            {
                _gridOccupancy[i][j] = false;
            }
        }
    }

    /// <summary>
    /// No bounds check: x and y must lie in 0 to NUM_COLS-1 or the array access throws.
    /// </summary>
    public static bool IsGridTileOccupied(int x, int y)
    {
        return _gridOccupancy[x][y];
    }

    /// <summary>
    /// Positions outside the grid are logged as a warning and otherwise ignored rather than
    /// throwing.
    /// </summary>
    public static void SetGridTileOccupied(MathfEx.IntVector2 rank, bool isOccupied)
    {
        if(rank.x > ToadsController.NUM_COLS - 1 || rank.x < 0 || rank.y > ToadsController.NUM_COLS - 1 || rank.y < 0)
        {
            Debug.LogWarning(rank.ToString());
        }
        else
        {
            _gridOccupancy[rank.x][rank.y] = isOccupied;
        }
    }

    private void Update()
    {
        UpdateGridEntities();
    }

    /// <summary>
    /// An entity that is both ready and navigating picks its next jump this frame and skips its
    /// position update; every other entity, including one that left through an edge exit, keeps
    /// lerping toward its target.
    /// </summary>
    private void UpdateGridEntities()
    {
        for (int i = 0; i < _activeEntities.Count; i++)
        {
            if (_activeEntities[i].ReadyToMove && _activeEntities[i]._isNavigatingGrid)
            {
                SetNextLocation(_activeEntities[i]);
            }
            else
            {
                _activeEntities[i].UpdatePosition();
            }
        }
    }

    /// <summary>
    /// Chooses the next neighbor. A direction's score is the move number at which the entity last
    /// arrived on that tile, or 0 if never, so the least recently visited open tile wins; blocked
    /// or off-grid directions score int.MaxValue. Returning without a move leaves ReadyToMove true,
    /// so the choice is retried next frame. Example: right blocked, down 0, up 4, left 2 gives
    /// down.
    /// </summary>
    private void SetNextLocation(ToadsTileMovementEntity entity)
    {
        // While ToadsFairyModeController.CanMove is false the decision is deferred to a later
        // frame.
        if(!ToadsFairyModeController.CanMove)
        {
            return;
        }

        PathStatus upStatus = PathStatus.BLOCKED;
        PathStatus downStatus = PathStatus.BLOCKED;
        PathStatus rightStatus = PathStatus.BLOCKED;
        PathStatus leftStatus = PathStatus.BLOCKED;

        int upMoveCount = 0;
        int rightMoveCount = 0;
        int downMoveCount = 0;
        int leftMoveCount = 0;


        // y grows downward on this grid, so the tile above is y - 1.
        MathfEx.IntVector2 aboveLoc = new MathfEx.IntVector2(entity._currentTile.x, entity._currentTile.y - 1);
        MathfEx.IntVector2 rightLoc = new MathfEx.IntVector2(entity._currentTile.x + 1, entity._currentTile.y);
        MathfEx.IntVector2 leftLoc =  new MathfEx.IntVector2(entity._currentTile.x - 1, entity._currentTile.y);
        MathfEx.IntVector2 belowLoc = new MathfEx.IntVector2(entity._currentTile.x, entity._currentTile.y + 1);

        rightMoveCount += entity.GetTileMoveCount(rightLoc);
        // Right is scored first and its edge exit is tested before the other directions, so when
        // HitRight agrees the exit preempts every normal move; the base entity's HitRight and
        // HitBottom return false.
        rightStatus = GetNextTileStatus(entity, rightLoc);

        // Hit the right side.
        if(rightStatus == PathStatus.BLOCKED || rightStatus == PathStatus.HIT_RIGHT)
        {
            rightMoveCount = int.MaxValue;
        }

        // Easter Egg where the toad will leave the building if they hit it's right edge.
        if (rightStatus == PathStatus.HIT_RIGHT && entity.HitRight())
        {
            // Let it leave, which will remove it from the grid.
            SetGridTileOccupied(entity._currentTile, false);
            // Clearing this flag stops further decisions; the entity stays in _activeEntities and
            // UpdatePosition keeps running for it.
            entity._isNavigatingGrid = false;
            return;
        }

        upMoveCount += entity.GetTileMoveCount(aboveLoc);
        upStatus = GetNextTileStatus(entity, aboveLoc);

        // Hit the wall above.
        if(upStatus == PathStatus.BLOCKED || upStatus == PathStatus.HIT_TOP)
        {
            upMoveCount = int.MaxValue;
        }

        downMoveCount += entity.GetTileMoveCount(belowLoc);
        downStatus = GetNextTileStatus(entity, belowLoc);

        // Hit the wall below.
        if (downStatus == PathStatus.BLOCKED || downStatus == PathStatus.HIT_BOTTOM)
        {
            downMoveCount = int.MaxValue;
        }

        // Easter Egg where the toad will leave the building if they hit it's bottom edge.
        if (downStatus == PathStatus.HIT_BOTTOM && entity.HitBottom())
        {
            // Let it leave, which will remove it from the grid.
            SetGridTileOccupied(entity._currentTile, false);
            entity._isNavigatingGrid = false;
            return;
        }

        leftMoveCount +=entity.GetTileMoveCount(leftLoc);
        leftStatus = GetNextTileStatus(entity, leftLoc);


        // Hit the left side.
        if (leftStatus == PathStatus.BLOCKED || leftStatus == PathStatus.HIT_LEFT)
        {
            leftMoveCount = int.MaxValue;
        }



        // Toads try right, then down, up and left: a direction is taken only if it is open and its
        // score is no higher than the others, so ties go to the earlier direction in this order.
        if (entity._entityType == ToadsTileMovementEntity.EntityType.TOAD)
        {

            // Start the sequence with right and work around to the right.
            if (rightMoveCount <= upMoveCount && rightMoveCount <= downMoveCount && rightMoveCount <= leftMoveCount &&
                rightStatus != PathStatus.BLOCKED && rightStatus != PathStatus.HIT_RIGHT)
            {
                SetMove(JumpDirection.RIGHT, entity, rightLoc);
                return;
            }
            // Then down and work around to the right.
            else if (downMoveCount <= upMoveCount && downMoveCount <= rightMoveCount && downMoveCount <= leftMoveCount &&
                downStatus != PathStatus.BLOCKED && downStatus != PathStatus.HIT_BOTTOM)
            {
                SetMove(JumpDirection.DOWN, entity, belowLoc);
                return;
            }
            // Then up and work around to the right.
            else if (upMoveCount <= rightMoveCount && upMoveCount <= downMoveCount && upMoveCount <= leftMoveCount &&
                upStatus != PathStatus.BLOCKED && upStatus != PathStatus.HIT_TOP)
            {
                SetMove(JumpDirection.UP, entity, aboveLoc);
                return;
            }
            // Then left and work around to the right.
            else if (leftMoveCount <= upMoveCount && leftMoveCount < downMoveCount && leftMoveCount <= rightMoveCount &&
                leftStatus != PathStatus.BLOCKED && leftStatus != PathStatus.HIT_LEFT)
            {
                SetMove(JumpDirection.LEFT, entity, leftLoc);
                return;
            }
        }
        else if (entity.TileType != ToadsTileType.NONE)
        {

            // Start the sequence with down.
            if (downMoveCount <= upMoveCount && downMoveCount <= rightMoveCount && downMoveCount <= leftMoveCount &&
                downStatus != PathStatus.BLOCKED && downStatus != PathStatus.HIT_BOTTOM)
            {
                // A typed crab breaks ties in the order down, right, left, up, with the same
                // open-and-lowest-score test.
                SetMove(JumpDirection.DOWN, entity, belowLoc);
                return;
            }
            // Then right.
            else if (rightMoveCount <= upMoveCount && rightMoveCount <= downMoveCount && rightMoveCount <= leftMoveCount &&
                rightStatus != PathStatus.BLOCKED && rightStatus != PathStatus.HIT_RIGHT)
            {
                SetMove(JumpDirection.RIGHT, entity, rightLoc);
                return;
            }
            // Then left.
            else if (leftMoveCount <= upMoveCount && leftMoveCount <= downMoveCount && leftMoveCount <= rightMoveCount &&
                leftStatus != PathStatus.BLOCKED && leftStatus != PathStatus.HIT_LEFT)
            {
                SetMove(JumpDirection.LEFT, entity, leftLoc);
                return;
            }
            // Then up.
            else if (upMoveCount <= rightMoveCount && upMoveCount <= downMoveCount && upMoveCount <= leftMoveCount &&
                upStatus != PathStatus.BLOCKED && upStatus != PathStatus.HIT_TOP)
            {
                SetMove(JumpDirection.UP, entity, aboveLoc);
                return;
            }
        }
        else
        {
            // A crab with no tile type moves straight down each time without consulting the
            // statuses, since CanOccupyTile reports all its in-grid neighbors as blocked.
            SetMove(JumpDirection.DOWN, entity, belowLoc);
        }
    }

    /// <summary>
    /// Reserves nextTile before the jump and frees the old tile only when the jump finishes, so
    /// both stay claimed while the entity is in the air and neither can be picked by another
    /// entity. An untyped crab claims its tile only on arrival.
    /// </summary>
    private void SetMove(JumpDirection toDirection, ToadsTileMovementEntity entity, MathfEx.IntVector2 nextTile)
    {
        // Copied now because MoveTo overwrites _currentTile before this callback runs.
        MathfEx.IntVector2 oldTile = new MathfEx.IntVector2(entity._currentTile.x, entity._currentTile.y);

        if (entity._entityType == ToadsTileMovementEntity.EntityType.TOAD || 
            (entity._entityType == ToadsTileMovementEntity.EntityType.CRAB && entity.TileType != ToadsTileType.NONE ))
        {
            SetGridTileOccupied(nextTile, true);
        }
        
        entity.MoveTo(nextTile, 
            toDirection,
            () =>
            {
                // Runs once, from UpdatePosition, when the jump curve reaches 1.
                if (entity.TileType != ToadsTileType.NONE)
                {
                    SetGridTileOccupied(oldTile, false);
                }
                else if(entity._entityType == ToadsTileMovementEntity.EntityType.CRAB)
                {
                    // On arrival an untyped crab takes the landing tile's type from its chosen
                    // grid, with the same offsets as StartGridNavigation, but only if no one else
                    // holds that tile; it marks the tile occupied either way.
                    if(!IsGridTileOccupied(nextTile.x, nextTile.y))
                    {
                        int crabGrid = -1;

                        switch (entity._crabGridType)
                        {
                            case ToadsTileMovementEntity.CrabGridType.LILY:
                                crabGrid = ToadsController.LilyGrid._tiles[ToadsController.ConvertTwoToOneDimension(nextTile.x, nextTile.y)];

                                entity.TileType = (ToadsTileType)crabGrid;
                                break;
                            case ToadsTileMovementEntity.CrabGridType.COLOR:
                                crabGrid = ToadsController.ColorGrid._tiles[ToadsController.ConvertTwoToOneDimension(nextTile.x, nextTile.y)];

                                entity.TileType = (ToadsTileType)(crabGrid+7);
                                break;
                            case ToadsTileMovementEntity.CrabGridType.FLOWER:
                                crabGrid = ToadsController.FlowerGrid._tiles[ToadsController.ConvertTwoToOneDimension(nextTile.x, nextTile.y)];

                                entity.TileType = (ToadsTileType)(crabGrid + 4);
                                break;
                        }
                    }

                    SetGridTileOccupied(nextTile, true);
                }
            });
    }

    /// <summary>
    /// Bounds come before terrain so CanOccupyTile never indexes outside the grids; a neighbor
    /// differs from the current tile on one axis only, so at most one edge status can apply.
    /// </summary>
    private PathStatus GetNextTileStatus(ToadsTileMovementEntity entity, MathfEx.IntVector2 rank)
    {
        if (rank.x < 0)
        {
            return PathStatus.HIT_LEFT;
        }
        if (rank.x > ToadsController.NUM_COLS-1)
        {
            return PathStatus.HIT_RIGHT;
        }
        if (rank.y < 0)
        {
            return PathStatus.HIT_TOP;
        }
        if (rank.y > ToadsController.NUM_COLS-1)
        {
            return PathStatus.HIT_BOTTOM;
        }

        if(CanOccupyTile(entity.TileType, rank))
        {
            return PathStatus.CONTINUE;
        }

        return PathStatus.BLOCKED;
    }


    /// <summary>
    /// Offsets in grid terms, where y grows downward; any value not listed, such as NONE, falls to
    /// the default and gets the up offset.
    /// </summary>
    public static Vector2 GetJumpDirectionAsVector2(JumpDirection dir)
    {
        switch (dir)
        {
            default:
            case JumpDirection.UP:      return new Vector2(0, -1);
            case JumpDirection.DOWN:    return new Vector2(0, 1);
            case JumpDirection.RIGHT:   return new Vector2(1, 0);
            case JumpDirection.LEFT:    return new Vector2(-1, 0);
        }
    }

    /// <summary>
    /// Terrain-only form of CanOccupyTile: the same part checks, with occupancy ignored, so the
    /// stuck test can pass through tiles other entities stand on.
    /// </summary>
    public static bool CanOccupyTileIgnoreOthers(ToadsTileType tileType, int xRank, int yRank)
    {
        switch (tileType)
        {
            case ToadsTileType.BLUE:
                return VerifyColor((int)ToadsColorGridPartType.PART_0, xRank, yRank);

            case ToadsTileType.YELLOW:
                return VerifyColor((int)ToadsColorGridPartType.PART_1, xRank, yRank);

            case ToadsTileType.AQUA:
                return VerifyColor((int)ToadsColorGridPartType.PART_2, xRank, yRank);

            case ToadsTileType.PINK:
                return VerifyColor((int)ToadsColorGridPartType.PART_3, xRank, yRank);

            case ToadsTileType.RED:
                return VerifyColor((int)ToadsColorGridPartType.PART_4, xRank, yRank);

            // flowers

            case ToadsTileType.DIAMOND:
                return VerifyFlower((int)ToadsFlowerGridPartType.PART_0, xRank, yRank);

            case ToadsTileType.FLOWER:
                return VerifyFlower((int)ToadsFlowerGridPartType.PART_1, xRank, yRank);

            case ToadsTileType.CROSS:
                return VerifyFlower((int)ToadsFlowerGridPartType.PART_2, xRank, yRank);

            // Lillies

            case ToadsTileType.LILY1:
                return VerifyLily((int)ToadsLilyGridPartType.PART_0, xRank, yRank);

            case ToadsTileType.LILY2:
                return VerifyLily((int)ToadsLilyGridPartType.PART_1, xRank, yRank);

            case ToadsTileType.LILY3:
                return VerifyLily((int)ToadsLilyGridPartType.PART_2, xRank, yRank);

            case ToadsTileType.LILY4:
                return VerifyLily((int)ToadsLilyGridPartType.PART_3, xRank, yRank);
        }

        return false;
    }

    /// <summary>
    /// Collects the in-grid neighbors of spot whose terrain suits tileType, ignoring occupancy,
    /// walking JumpDirection values from RIGHT to UP in their declared numeric order.
    /// </summary>
    public static List<MathfEx.IntVector2> GetValidAdjacentSpots(ToadsTileType tileType, MathfEx.IntVector2 spot)
    {
        List<MathfEx.IntVector2> validAdjacentSpots = new List<MathfEx.IntVector2>();

        for (JumpDirection j = JumpDirection.RIGHT; j <= JumpDirection.UP; j++)
        {
            Vector2 v = GetJumpDirectionAsVector2(j);
            MathfEx.IntVector2 adjacentSpot = new MathfEx.IntVector2((int)(spot.x + v.x), (int)(spot.y + v.y));
            // Short-circuiting && means CanOccupyTileIgnoreOthers is reached only with coordinates
            // inside the grid.
            if (adjacentSpot.x >= 0 && adjacentSpot.x <= ToadsController.NUM_COLS - 1 &&
                adjacentSpot.y >= 0 && adjacentSpot.y <= ToadsController.NUM_COLS - 1 &&
                CanOccupyTileIgnoreOthers(tileType, adjacentSpot.x, adjacentSpot.y))
            {
                validAdjacentSpots.Add(adjacentSpot);
            }
        }
        return validAdjacentSpots;
    }
}
