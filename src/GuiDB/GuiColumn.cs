/*
 * Marks an element as a column; it adds nothing to DbElement.
 */
using EBCore;

namespace GuiDB
{
    public class GuiColumn : DbElement
    {
    }
}
