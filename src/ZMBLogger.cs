/*
 * Declares the numeric codes used for logging and for describing Zoombinis: puzzles, map
 * locations, event types and puzzle exit reasons, plus animation, attribute, sound and direction
 * codes. No types or methods here use one another; each enum is a standalone table, so every
 * stored or logged integer depends on the member values staying exactly as they are.
 */
using UnityEngine;
using LitJson;

/// <summary>
/// Only MAP has an explicit value, so the rest count up from it: ZOOMBINI_ISLE is 2 and TOADS is
/// 17. Inserting or reordering a member shifts every value after it.
/// </summary>
public enum ZMBLogPuzzle
{
    MAP = 1,
    ZOOMBINI_ISLE,
    SHELTER_ROCK,
    SHADE_TREE,
    ZOOMBINIVILLE,
    ALLERGIC_CLIFFS,
    FLEENS,
    MUDBALL_WALL,
    PIZZA_PASS,
    FERRYBOAT,
    MIRROR_MACHINE,
    BUBBLEWONDER_ABYSS,
    STONE_RISE,
    STONE_COLD_CAVES,
    HOTEL_DIMENSIA,
    LIONS_LAIR,
    TOADS,
}

/// <summary>
/// Explicit values 0 to 3 run clockwise from NORTH.
/// </summary>
public enum Zoombiniville_Direction
{
    NORTH = 0,
    EAST = 1,
    SOUTH = 2,
    WEST = 3
}

/// <summary>
/// NONE is -1, so FRONT falls to 0 and each later member adds one. The trailing numbers restate
/// those implicit values and must be kept in step if members are inserted or moved.
/// </summary>
public enum ZoombiniAnimations {

    NONE = -1,
    FRONT,                  // 0
    FRONT34,                // 1
    IDLE_BLINK,             // 2
    IDLE_BOP,       // 3
    IDLE_TURN,              // 4
    WALK_34FRONT_ANGLE1,    // 5
    JUMP,           // 6
    WALK_PROFILE,           // 7
    DANGLE,         // 8
    WALK_34BACK,            // 9
    Walk_34FRONT_ANGLE2,    // 10
    FLY,            // 11
    FALL_ON_BUTT,   // 12
    SYNCED,                 // 13

}

/// <summary>
/// NUM_ATTRIBUTES gets the implicit value 4, one past FEET. That makes it the count of real
/// attributes, with NONE at -1 left out. A new attribute must go before NUM_ATTRIBUTES so the count
/// grows with it.
/// </summary>
public enum ZoombiniAttributes
{
    NONE    = -1,
    HAIR    = 0,        // Hair Pattern
    EYES    = 1,        // Eyes Pattern
    NOSE    = 2,        // Nose Pattern
    FEET    = 3,        // Feet Pattern
    NUM_ATTRIBUTES
}

/// <summary>
/// Each sound has an explicit value from 0 to 12, in alphabetical order.
/// </summary>
public enum ZoombiniSound
{
    Brave = 0,
    Excited = 1,
    Happy = 2,
    Hurray = 3,
    Mutter1 = 4,
    Mutter2 = 5,
    Nervous = 6,
    Ouch = 7,
    Relief = 8,
    Sad = 9,
    Scared = 10,
    Warning = 11,
    Worried = 12
}

/// <summary>
/// GRID is 1, then PUZZLE_START_AREA jumps to 170 and each later member counts up by one. For
/// example, ZOOMBINI_ISLE here is 173 and WALKWAY_FRONT_SCENE3 is 245. These values never match
/// ZMBLogPuzzle values with the same name, such as puzzle ZOOMBINI_ISLE at 2.
/// </summary>
public enum ZMBLogLocation {
    GRID = 1,
    PUZZLE_START_AREA = 170,
    PUZZLE_EXIT_AREA,
    PUZZLE_TRANSITION,
    ZOOMBINI_ISLE,
    ZOOMBINI_ISLE_CAVE_DOOR,
    SHELTER_ROCK,
    SHADE_TREE,
    ZOOMBINIVILLE,
    PATH1,
    PATH2,
    PATH3,
    PATH4,
    PATH1_HOLDING_AREA,
    PATH2_HOLDING_AREA,
    PATH3_HOLDING_AREA,
    PATH4_HOLDING_AREA,
    PIZZA_MACHINE,
    MEAL_DELIVERY,
    ARNO_ROCK,
    WILLA_ROCK,
    SHYLER_ROCK,
    MEAL_PIT,
    ARNO_HANDS,
    WILLA_HANDS,
    SHYLER_HANDS,
    MUDBALL_MACHINE,
    WALL_OF_FILTERS,
    FILTER_LOCATION_1,
    FILTER_LOCATION_2,
    FILTER_LOCATION_3,
    FILTER_LOCATION_4,
    FILTER_LOCATION_5,
    FILTER_LOCATION_6,
    LEVER,
    IMAGE1_LOCATION,
    IMAGE2_LOCATION,
    ZOOMBINI1_HOLDING_AREA,
    ZOOMBINI2_HOLDING_AREA,
    WALL_OF_ZOOMBINIS,
    ZOOMBINIS_WAIT_AREA1,
    ZOOMBINIS_WAIT_AREA2,
    BUBBLE_LAUNCH1,
    BUBBLE_LAUNCH2,
    BUBBLE_LAUNCH3,
    BUBBLE_LAUNCH4,
    BRANCH,
    MATCHING_SPOT,
    BEEHIVE,
    GROUND_IN_FLEENS,
    BARRED_DOOR,
    OFF_THE_LEDGE,
    WAND,
    CLOCKTOWER,
    WINDMILL,
    SCHOOLHOUSE,
    BOWLING_ALLEY,
    SWIMMING_POOL,
    BAND_SHELL,
    GENERAL_STORE,
    FIREHOUSE,
    CITY_HALL,
    LIBRARY,
    COURTHOUSE,
    PAPERCLIP_MUSEUM,
    OBSERVATORY,
    PLAYGROUND,
    OPERA_HOUSE,
    MONUMENT,
    ZOOMBINIVILLE_NORTH,
    ZOOMBINIVILLE_EAST,
    ZOOMBINIVILLE_SOUTH,
    ZOOMBINIVILLE_WEST,
    GROUND_ONE,
    GROUND_TWO,
    PUZZLE_REJECTION_AREA,
    WALKWAY_FRONT_SCENE3
}

/// <summary>
/// Every member has an explicit value, so reordering lines changes nothing. Values are grouped in
/// blocks by the section comments and leave gaps, such as 120 to 123 and 181 to 182. A new member
/// needs its own explicit value, or it takes the previous value plus one and may collide with a
/// later code.
/// </summary>
public enum ZMBLogEventType {
    //Game state
    CREATE_NEW_GAME = 101,
    SELECT_ANOTHER_GAME = 102,
    ACHIEVEMENT_ZOOMBINIVILLE_BUILDING = 103,
    ACHIEVEMENT_NEW_LEVEL_UNLOCKED = 104,
    GAME_SESSION_START = 105,
    GAME_SESSION_END = 106,
    SELECT_PUZZLE = 107,
    SELECT_PUZZLE_LEVEL = 108,
    SELECT_MAP = 109,
    SELECT_HELP = 110,
    PRACTICE_MODE_ON = 111,
    PRACTICE_MODE_OFF = 112,
    PAUSE_GAME = 113,
    RESUME_GAME = 114,
    ABANDON_JOURNEY_DIALOG = 115,
    DELETE_GAME = 116,
    CHANGE_LANGUAGE = 117,
    CAPTIONS_ON = 118,
    CAPTIONS_OFF = 119,
    PUZZLE_START = 124,
    PUZZLE_EXIT = 128,
    //Adding/removing objects
    LIFT_OBJECT = 140,
    DROP_OBJECT = 141,
    OBJECT_MOVE_ACCEPTED = 142,
    OBJECT_MOVE_REJECTED = 143,
    OBJECT_STUCK = 144,
    ZOOMBINI_EJECTED = 145,
    OBJECT_UNSTUCK = 146,
    //Zoombini Generator
    ROLL_DICE_ALL_ZOOMBINIS = 150,
    ROLL_DICE_ONE_ZOOMBINI = 151,
    SELECT_ZOOMBINI_ATTRIBUTE = 152,
    RETURN_ZOOMBINI_CAVE = 153,
    SPAWN_ZOOMBINI = 154,
    REJECTED_NOT_UNIQUE = 155,
    REJECTED_TOO_MANY = 156,
    //Pizza Pass
    SELECT_PIZZA_TOPPING = 160,
    SELECT_ICE_CREAM_TOPPING = 161,
    REMOVE_PIZZA_TOPPING = 162,
    REMOVE_ICE_CREAM_TOPPING = 163,
    DELIVER_PIZZA_ICE_CREAM = 164,
    TROLL_ACCEPTS = 165,
    TROLL_WANTS_MORE = 166,
    TROLL_DISLIKES_SOMETHING = 167,
    TROLL_REJECTS_DELIVERY = 168,
    //Mudball Wall
    SELECT_MUDBALL_ATTRIBUTE = 180,
    LAUNCH_MUDBALL = 183,
    HIT_EMPTY_TILE = 184,
    HIT_DOTS_TILE = 185,
    HIT_REPEAT_TILE = 188,
    //Mirror Image
    PULL_LEVER = 200,
    RELEASE_LEVER = 201,
    MIRROR_IMAGE_ACCEPTED = 202,
    MIRROR_IMAGE_REJECTED = 203,
    LIFT_FILTER = 204,
    DROP_FILTER = 205,
    FILTER_MOVED = 206,
    REFRESH_WALL = 207,
    //Bubblewonder Abyss
    HIT_TARGET_GRID = 210,
    RELEASE_BUBBLE_FROM_SPARKLE_GRID = 211,
    BUBBLE_COLLISION = 212,
    CHANGE_ARROW_DIRECTION = 213,
    TURN_LEFT = 214,
    TURN_RIGHT = 215,
    BEEHIVE_STIRS = 230,
    BEES_RELEASED = 231,
    FLEEN_CHASES_ZOOMBINI = 232,
    //Stone Rise Cliffs
    CUBBY_SCROLL = 240,
    EASTER_EGG_START = 241,
    EASTER_EGG_END = 242,
    STONES_CONNECT = 250,
    STONES_DISCONNECT = 251,
    REFRESH_SOLUTION = 260,
    OBJECT_PLACED_IN_CORRECT_LOCATION = 270,
    OBJECT_RECOVERED = 271,
    //Jigsaw Lilypad Pond
    ZOOMBINI_HOP_ON_TOAD = 280,
    TOAD_TURN_LEFT = 281,
    TOAD_TURN_RIGHT = 282,
    TOAD_TURN_180 = 283,
    TOAD_SWIM_BACK = 284,
    TOAD_SWIM_AWAY = 285,
    CRAB_START = 286,
    CRAB_EXIT = 287,
    CRAB_TURN_LEFT = 288,
    CRAB_TURN_RIGHT = 289,
    CRAB_TURN_180 = 290,
    TOAD_CRAB_COLLISION = 291,
    CRAB_CRAB_COLLISION = 292,
    WAND_ON = 293,
    WAND_OFF = 294,
    WAND_SELECT_FIRST_LILYPAD = 295,
    WAND_SELECT_SECOND_LILYPAD = 296,
    //Zoombiniville
    ACHIEVEMENT_OTHER = 300,
    SHOW_ACHIEVEMENTS = 301,
    HIDE_ACHIEVEMENTS = 302,
    SCROLL_LEFT_ZOOMBINIVILLE = 303,
    SCROLL_RIGHT_ZOOMBINIVILLE = 304,
    NEW_BUILDING_APPEARS = 305,
    ANIMATION_END = 306,
    //Error codes
    RECOVERED_FROM_ERROR_DIALOG = 307
}

/// <summary>
/// No member has an explicit value, so the codes run from 0 for SUCCESSFULLY_MOVED_ALL to 8 for
/// ABORTED. The order of members is therefore part of the logged value.
/// </summary>
public enum ZMBLogExitReason {
    SUCCESSFULLY_MOVED_ALL,
    SUCCESSFULLY_MOVED_SOME,
    RAN_OUT_OF_TURNS_MOVED_SOME,
    RAN_OUT_OF_TURNS_MOVED_NONE,
    ALL_EJECTED,
    QUIT_TO_MAP,
    RETURNED_TO_MAP,
    QUIT_GAME,
    ABORTED
}
