/*
 * Marks an element as a wall; it adds nothing to DbElement.
 */
using EBCore;

namespace GuiDB
{
    public class GuiWall : DbElement
    {
    }
}
