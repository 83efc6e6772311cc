/*
 * Tests drive a Host through BeginRender modes 0 to 3 and through NewRender. They then read back
 * the recorded draw calls: face triangles under colorF, outlines under colorL and outlines of
 * selected solids under colorLS. Zs turns a vertex array into the sorted distinct heights of its
 * positions, and most assertions use those heights to tell storeys and elements apart. Each test
 * builds its own Host, so database changes made in one test do not reach another.
 */
using EBCore;
using GuiDB;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Linq;
using Xunit;

namespace EB3D.Tests
{
    /// <summary>
    /// The four modes of BeginRender and NewRender on the example's building: one standard floor
    /// (column, wall, beam, plate, stair, detail and a deleted beam) used by two storeys.
    /// </summary>
    public class RenderTests
    {
        /// <summary>
        /// Only entries with W = 1 count as positions, so a box from 0 to 3000 yields { 0, 3000 }
        /// however many corners share each height.
        /// </summary>
        public static float[] Zs(Vector4[] vertices)
        {
            return vertices.Where(v => v.W == 1.0f).Select(v => v.Z).Distinct().OrderBy(z => z).ToArray();
        }

        private static DrawCall Faces(Host host)
        {
            return host.Drawn(host.colorF, PrimitiveTopology.TriangleList);
        }

        [Fact]
        public void WholeBuildingRaisesEachStoreyStretchesColumnsAndWallsAndSkipsDeleted()
        {
            Host host = new Host();
            host.Db.GProject.GNatuViews[1].GHeight = 4000;
            host.Db.GProject.GFloors[0].GBeams[0].IfBeSel = true;
            host.BeginRender(0);

            // Six drawn elements on each of two storeys give 12 solids, each with 36 face vertices
            // and 24 outline vertices.
            Assert.Equal(12 * 36, Faces(host).VertexCount);
            Assert.Equal(12 * 24, host.Drawn(host.colorL).VertexCount);
            Vector4[] faces = (Vector4[])Faces(host).Vertices;
            // The face array holds 72 entries per solid, twice its 36 vertices, so each 72-entry
            // slice gives one solid's lowest and highest height.
            var spans = Enumerable.Range(0, 12).Select(i => Zs(faces.Skip(72 * i).Take(72).ToArray())).Select(z => (z.First(), z.Last()));
            // The upper storey starts at 3000. Elements short of the floor top are only raised, as
            // 0–500 becomes 3000–3500, while the two spanning 0–3000 stretch to the 4000 height
            // and end at 7000.
            Assert.Equal(new[] { (0f, 500f), (0f, 1500f), (0f, 3000f), (0f, 3000f), (2600f, 3000f), (2850f, 3000f), (3000f, 3500f), (3000f, 4500f), (3000f, 7000f), (3000f, 7000f), (5600f, 6000f), (5850f, 6000f) }, spans.OrderBy(z => z));
            Assert.Equal(6000, Host.Positions(Faces(host)).Max(v => v.Y));
            // One selected beam is outlined on both storeys because both storeys use the same
            // standard floor.
            Assert.Equal(new float[] { 2600, 3000, 5600, 6000 }, Zs((Vector4[])host.Drawn(host.colorLS).Vertices));
        }

        [Fact]
        public void FloorViewShowsTheActiveFloorAtLevel0AndHeight3000WhereUnset()
        {
            Host host = new Host();
            // Level and height of -1 leave them unset, and the test expects level 0 and height
            // 3000 to be used.
            host.Db.ActivView2D.GView = new GuiView() { GLevel = -1, GHeight = -1, GFloor = host.Db.GProject.GFloors[0] };
            host.BeginRender(1);

            Assert.Equal(6 * 36, Faces(host).VertexCount);
            Assert.Equal(new float[] { 0, 500, 1500, 2600, 2850, 3000 }, Zs((Vector4[])Faces(host).Vertices));
        }

        [Fact]
        public void SelectionViewShowsTheSelectedElementsAndKeepsShowingThem()
        {
            Host host = new Host();
            GuiFloor floor = host.Db.GProject.GFloors[0];
            floor.GBeams[0].IfBeSel = true;
            host.BeginRender(2);

            Assert.Equal(new float[] { 2600, 3000, 5600, 6000 }, Zs((Vector4[])Faces(host).Vertices));
            Assert.Equal(2 * 24, host.Drawn(host.colorLS).VertexCount);
            Assert.Equal(new DbElement[] { floor.GBeams[0] }, host.SelectedEles.Distinct());

            floor.GBeams[0].IfBeSel = false;
            floor.GWalls[0].IfBeSel = true;
            // NewRender keeps showing the beam collected by BeginRender(2); as it is no longer
            // selected, no colorLS call is recorded.
            host.NewRender();
            Assert.Equal(new float[] { 2600, 3000, 5600, 6000 }, Zs((Vector4[])Faces(host).Vertices));
            Assert.Null(host.Drawn(host.colorLS));
        }

        [Fact]
        public void ElementViewShowsTheFirstSelectedElementUnmovedAndNothingWithoutOne()
        {
            Host empty = new Host();
            empty.BeginRender(3);
            Assert.Empty(empty.Frame);

            Host host = new Host();
            GuiWall wall = host.Db.GProject.GFloors[0].GWalls[0];
            host.SelectedEles.Add(wall);
            host.SelectedEles.Add(host.Db.GProject.GFloors[0].GBeams[0]);
            host.BeginRender(3);
            // Only the first entry, the wall, is drawn, with exactly its stored vertices and no
            // storey offset.
            Assert.Equal(wall.solid.verticesF, (Vector4[])Faces(host).Vertices);
        }

        [Fact]
        public void NewRenderReloadsTheModelAndKeepsTheCamera()
        {
            Host host = new Host();
            host.BeginRender(0);
            Matrix camera = host.Wvp;
            host.Db.GProject.GFloors[0].GPlates[0].ifBeDel = true;
            host.NewRender();

            // Deleting the plate removes its solid from both storeys, 12 down to 10, and the
            // unchanged Wvp shows the camera was kept.
            Assert.Equal(10 * 36, Faces(host).VertexCount);
            Assert.Equal(camera, host.Wvp);
        }
    }
}
