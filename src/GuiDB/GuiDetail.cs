/*
 * Marks an element as a detail; it adds nothing to DbElement.
 */
using EBCore;

namespace GuiDB
{
    public class GuiDetail : DbElement
    {
    }
}
