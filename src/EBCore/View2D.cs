using GuiDB;

namespace EBCore
{
    /// <summary>
    /// A 2D view of the program: the storey it shows.
    /// </summary>
    public class View2D
    {
        public GuiView GView;
    }
}
