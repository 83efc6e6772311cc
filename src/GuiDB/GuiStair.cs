/*
 * Marks an element as a stair; it adds nothing to DbElement.
 */
using EBCore;

namespace GuiDB
{
    public class GuiStair : DbElement
    {
    }
}
