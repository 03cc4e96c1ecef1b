/*
 * Subclass of DropTargetController that adds nothing, giving Toads drop targets their own type.
 */
using UnityEngine;

public class ToadsDropTarget : DropTargetController
{

}
