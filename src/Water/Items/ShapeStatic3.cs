/*
 * Level item type with no members beyond those inherited from Item.
 */
using UnityEngine;

namespace Water.Items
{
    public class ShapeStatic3 : Item
    {
    }
}
