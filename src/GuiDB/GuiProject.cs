using System.Collections.Generic;

namespace GuiDB
{
    public class GuiProject
    {
        /// <summary>
        /// The standard floors.
        /// </summary>
        public List<GuiFloor> GFloors = new List<GuiFloor> { };
        /// <summary>
        /// The natural storeys, bottom up; several may share one standard floor.
        /// </summary>
        public List<GuiView> GNatuViews = new List<GuiView> { };
    }
}
