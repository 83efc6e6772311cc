/*
 * Marks an element as a beam; it adds nothing to DbElement.
 */
using EBCore;

namespace GuiDB
{
    public class GuiBeam : DbElement
    {
    }
}
