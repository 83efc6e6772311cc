/*
 * Checks Solid.MoveZ on boxes from the example program. An offset alone raises a solid, and an
 * offset with a height also stretches it. The result is a new solid with the same ids and flags,
 * while the source keeps its heights.
 */
using EB3DDB;
using SharpDX;
using System.Linq;
using Xunit;
using static EB3D.Tests.RenderTests;

namespace EB3D.Tests
{
    public class SolidTests
    {
        [Fact]
        public void MoveZRaisesOrStretchesThePositionsAndKeepsNormalsIdsAndTheOriginal()
        {
            Solid column = EB3DExample.Program.Box(new Vector3(0, 0, 0), new Vector3(400, 400, 3000));
            column.id = 9;
            column.idType = 2;
            column.floorId = 4;
            column.IfDrawLine = false;

            Solid raised = column.MoveZ(3000);
            Assert.Equal(new float[] { 3000, 6000 }, Zs(raised.verticesF));
            Assert.Equal(new float[] { 3000, 6000 }, Zs(raised.verticesL));
            Assert.Equal(new Vector3(200, 200, 4500), raised.Center);

            // The 0–3000 column moved with height 4000 spans 3000–7000, and Radius becomes half
            // the diagonal of 400 × 400 × 4000.
            Solid stretched = column.MoveZ(3000, 4000);
            Assert.Equal(new float[] { 3000, 7000 }, Zs(stretched.verticesF));
            Assert.Equal(new float[] { 3000, 7000 }, Zs(stretched.verticesL));
            Assert.Equal(new Vector3(400, 400, 4000).Length() / 2, stretched.Radius, 2);
            // Entries with W = 0 are not positions and come through unchanged.
            Assert.Equal(column.verticesF.Where(v => v.W == 0), stretched.verticesF.Where(v => v.W == 0));
            foreach (Solid moved in new[] { raised, stretched })
            {
                Assert.Equal((9, 2, 4, false), (moved.id, moved.idType, moved.floorId, moved.IfDrawLine));
            }
            Assert.Equal(new float[] { 0, 3000 }, Zs(column.verticesF));

            // A box lying from -400 to 0 is only shifted by 3000, to 2600–3000, and is not
            // stretched.
            Solid below = EB3DExample.Program.Box(new Vector3(0, 0, -400), new Vector3(100, 100, 0));
            Assert.Equal(new float[] { 2600, 3000 }, Zs(below.MoveZ(3000, 4000).verticesF));
        }
    }
}
