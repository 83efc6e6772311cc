/*
 * Holds one standard floor's elements in one list per kind; Program.BuildModel fills it, and two
 * storeys refer to it.
 */
using System.Collections.Generic;

namespace GuiDB
{
    /// <summary>
    /// A standard floor and its elements.
    /// </summary>
    public class GuiFloor
    {
        /// <summary>
        /// Copied into the floorId of each element's solid.
        /// </summary>
        public int UniqueId;
        public List<GuiBeam> GBeams = new List<GuiBeam> { };
        public List<GuiPlate> GPlates = new List<GuiPlate> { };
        public List<GuiColumn> GColumns = new List<GuiColumn> { };
        public List<GuiWall> GWalls = new List<GuiWall> { };
        public List<GuiStair> GStairs = new List<GuiStair> { };
        public List<GuiDetail> GDetails = new List<GuiDetail> { };
    }
}
