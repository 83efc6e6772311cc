/*
 * Tests render the two-storey building with mode 0 in the constructor. They then feed the Host
 * clicks, keys and drags at screen pixels projected from model points. Each test checks the
 * selection list, the element flags and the outline draw calls: colorLT for the hover highlight
 * and colorLS for selected solids. ColumnTop and WallTop lie at height 6000, the top of the upper
 * storey, and serve as click targets for the first column and the first wall. xUnit creates a new
 * instance, and with it a new Host, for each test.
 */
using EBCore;
using GuiDB;
using SharpDX;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static EB3D.Tests.RenderTests;

namespace EB3D.Tests
{
    /// <summary>
    /// Picking and selection on the example's building seen from above (BeginRender(0)).
    /// </summary>
    public class SelectionTests
    {
        private static readonly Vector3 ColumnTop = new Vector3(200, 200, 6000);
        private static readonly Vector3 WallTop = new Vector3(3000, 100, 6000);
        private readonly Host host = new Host();
        private readonly GuiColumn column;
        private readonly GuiWall wall;

        public SelectionTests()
        {
            host.BeginRender(0);
            column = host.Db.GProject.GFloors[0].GColumns[0];
            wall = host.Db.GProject.GFloors[0].GWalls[0];
        }

        [Fact]
        public void HoverOutlinesTheSolidUnderTheCursorAndTabMovesToTheNextHit()
        {
            host.Mouse("move", MouseButtons.None, host.Pixel(new Vector3(3000, 5000, 6000)));
            // The first hit under the cursor spans 5850–6000. Tab steps to the next solid along
            // the same ray, which here spans 3000–3500.
            Assert.Equal(new float[] { 5850, 6000 }, Zs((Vector4[])host.Drawn(host.colorLT).Vertices));
            host.Tab();
            Assert.Equal(new float[] { 3000, 3500 }, Zs((Vector4[])host.Drawn(host.colorLT).Vertices));
            // With nothing under the cursor the hover outline disappears, so no colorLT call is
            // recorded.
            host.Mouse("move", MouseButtons.None, host.Pixel(new Vector3(1000, 1000, 0)));
            Assert.Null(host.Drawn(host.colorLT));
        }

        [Fact]
        public void ClickReplacesCtrlClickAddsShiftClickRemovesAndConnectionPointsFollowTheLimit()
        {
            // Connection points show only while the selection count stays within this limit.
            host.Db.CPtShowLimit = 1;
            host.Click(ColumnTop);
            Assert.Equal(new DbElement[] { column }, host.Db.EleUserSels);
            Assert.True(column.IfBeSel && DbElement.IfShowConPt);
            Assert.True(host.Redraws > 0);
            // 24 outline vertices are the edges of a single solid.
            Assert.Equal(24, host.Drawn(host.colorLS).VertexCount);

            // Ctrl appends to the selection, and two elements exceed the limit of 1, so connection
            // points are hidden.
            host.Click(WallTop, Keys.ControlKey);
            Assert.Equal(new DbElement[] { column, wall }, host.Db.EleUserSels);
            Assert.False(DbElement.IfShowConPt);

            // Shift removes the clicked element and clears its IfBeSel. With one element left,
            // connection points show again.
            host.Click(ColumnTop, Keys.ShiftKey);
            Assert.Equal(new DbElement[] { wall }, host.Db.EleUserSels);
            Assert.False(column.IfBeSel);
            Assert.True(DbElement.IfShowConPt);

            // A plain click replaces the whole selection and deselects the wall.
            host.Click(ColumnTop);
            Assert.Equal(new DbElement[] { column }, host.Db.EleUserSels);
            Assert.False(wall.IfBeSel);
            Assert.Equal(24, host.Drawn(host.colorLS).VertexCount);
        }

        [Fact]
        public void BoxLeftToRightSelectsSolidsInsideRightToLeftAlsoCrossingAndShiftBoxRemoves()
        {
            // A left-to-right drag selects solids wholly inside the box. The list may repeat
            // elements, hence Distinct, and four solids are outlined.
            host.Drag(MouseButtons.Left, host.Pixel(new Vector3(-300, -300, 6000)), host.Pixel(new Vector3(4300, 1000, 6000)));
            Assert.Equal(new DbElement[] { column, wall }, host.Db.EleUserSels.Distinct().OrderBy(e => e.UniqueId));
            Assert.Equal(4 * 24, host.Drawn(host.colorLS).VertexCount);

            // Holding Shift through the drag makes the box remove elements, here only the column.
            host.Key(Keys.ShiftKey);
            host.Drag(MouseButtons.Left, host.Pixel(new Vector3(-300, -300, 6000)), host.Pixel(new Vector3(1000, 1000, 6000)));
            host.Key(Keys.ShiftKey, false);
            Assert.Equal(new DbElement[] { wall }, host.Db.EleUserSels.Distinct());
            Assert.False(column.IfBeSel);

            Vector2 left = host.Pixel(new Vector3(200, -300, 6000));
            Vector2 right = host.Pixel(new Vector3(1000, 300, 6000));
            // This box only partly covers the column. Left to right it selects nothing and, being
            // a plain box, also drops the wall. Right to left it takes what it crosses.
            host.Drag(MouseButtons.Left, left, right);
            Assert.Empty(host.Db.EleUserSels);
            host.Drag(MouseButtons.Left, right, left);
            Assert.Equal(new DbElement[] { column }, host.Db.EleUserSels.Distinct());
        }

        [Fact]
        public void EscapeClearsTheSelectionAlsoOneMadeElsewhere()
        {
            GuiPlate plate = host.Db.GProject.GFloors[0].GPlates[0];
            host.Click(ColumnTop);
            plate.IfBeSel = true;
            // The plate is selected directly through its flag and the database list, so Escape
            // must clear a selection the Host did not make.
            host.Db.EleUserSels.Add(plate);
            int redraws = host.Redraws;

            host.Key(Keys.Escape);
            Assert.Empty(host.Db.EleUserSels);
            Assert.False(column.IfBeSel || plate.IfBeSel);
            Assert.Null(host.Drawn(host.colorLS));
            // Escape also triggers a redraw, counted by Redraws.
            Assert.True(host.Redraws > redraws);
        }
    }
}
