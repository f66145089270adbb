/*
 * Declares a cursor callback that receives whether the cursor is entering.
 */
using UnityEngine;

public interface ICursorCollider
{
    bool OnCursorHit(bool onEnter);
}
