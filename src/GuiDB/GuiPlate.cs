/*
 * Marks an element as a plate; it adds nothing to DbElement.
 */
using EBCore;

namespace GuiDB
{
    public class GuiPlate : DbElement
    {
    }
}
