/*
 * The three display states of a map location: inactive, active or flashing.
 */
using UnityEngine;

public enum MapLocationDisplayMode {
    INACTIVE,
    ACTIVE,
    FLASHING
}
