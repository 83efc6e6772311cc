using EB3DDB;
using EBCore;
using SharpDX;
using SharpDX.Direct3D;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EB3D.Tests
{
    /// <summary>
    /// The camera seen through the frame's worldViewProjection: where world points land on the
    /// 1500 x 800 control.
    /// </summary>
    public class CameraTests
    {
        private static readonly Vector3 Centre = new Vector3(3000, 3000, 3000);
        private static readonly Vector3 Corner = new Vector3(6000, 6000, 6000);
        private static readonly Vector2 Middle = new Vector2(750, 400);

        /// <summary>
        /// Passes when actual lies within the given pixels of expected, half a pixel by default.
        /// </summary>
        private static void Near(Vector2 expected, Vector2 actual, float pixels = 0.5f)
        {
            Assert.InRange(Vector2.Distance(expected, actual), 0, pixels);
        }

        [Fact]
        public void StandardViewsLookAlongTheirAxesAlsoFromCtrlDigitsAndMiddleDoubleClickZoomsAll()
        {
            Host host = new Host();
            host.BeginRender(0);
            // For views 1 to 5 in turn, the direction from Centre towards the camera.
            Vector3[] towardsCamera = { new Vector3(0, 0, 1), new Vector3(0, 1, 0), new Vector3(-1, 0, 0), new Vector3(1, 1, 1), new Vector3(0.4f, 1, 0.5f) };
            Keys[] digits = { Keys.D1, Keys.D2, Keys.D3, Keys.D4 };
            for (int n = 1; n <= 5; n++)
            {
                host.SetStanView(n);
                Matrix byCall = host.Wvp;
                Vector4 centre = Vector3.Transform(Centre, byCall);
                Vector4 nearer = Vector3.Transform(Centre + Vector3.Normalize(towardsCamera[n - 1]) * 1000, byCall);
                // With a perspective projection whose W is the view depth, a point 1000 nearer
                // along this direction loses exactly 1000 of W only if the camera looks straight
                // along it.
                Assert.InRange(centre.W - nearer.W, 999, 1001);
                Near(Middle, host.Pixel(Centre));
                if (n < 5)
                {
                    // Switching away first (n = 4 goes to 1) means Ctrl plus digit n has to bring
                    // the camera back to the very same matrix.
                    host.SetStanView(n % 4 + 1);
                    host.Key(digits[n - 1] | Keys.Control);
                    Assert.Equal(byCall, host.Wvp);
                }
            }

            // A middle drag moves Corner by 100 to 1000 pixels; a middle double click must then
            // bring it back within half a pixel.
            Vector2 corner = host.Pixel(Corner);
            host.Drag(MouseButtons.Middle, Middle, new Vector2(900, 500));
            Assert.InRange(Vector2.Distance(corner, host.Pixel(Corner)), 100, 1000);
            host.Mouse("doubleclick", MouseButtons.Middle, Middle);
            Near(corner, host.Pixel(Corner));
        }

        [Fact]
        public void RightDragOrbitsLikeCtrlMiddleDragMiddleDragPansAndWheelZoomsAboutThePointUnderTheCursor()
        {
            Host orbit = new Host();
            orbit.BeginRender(0);
            Vector2 corner = orbit.Pixel(Corner);
            // An orbit keeps Centre in the middle while Corner moves. Holding Ctrl during a middle
            // drag must give the identical matrix.
            orbit.Drag(MouseButtons.Right, Middle, new Vector2(900, 450));
            Near(Middle, orbit.Pixel(Centre));
            Assert.InRange(Vector2.Distance(corner, orbit.Pixel(Corner)), 50, 1000);
            Host ctrlMiddle = new Host();
            ctrlMiddle.BeginRender(0);
            ctrlMiddle.Key(Keys.ControlKey);
            ctrlMiddle.Drag(MouseButtons.Middle, Middle, new Vector2(900, 450));
            Assert.Equal(orbit.Wvp, ctrlMiddle.Wvp);

            Host pan = new Host();
            pan.BeginRender(0);
            pan.Drag(MouseButtons.Middle, Middle, new Vector2(850, 460));
            // After a pan, Centre follows the cursor to the drag's end point within one pixel.
            Near(new Vector2(850, 460), pan.Pixel(Centre), 1.0f);

            Host zoom = new Host();
            zoom.BeginRender(0);
            zoom.Mouse("move", MouseButtons.None, zoom.Pixel(new Vector3(1000, 1000, 0)));
            float before = Vector2.Distance(Middle, zoom.Pixel(Corner));
            // One notch back (-120) with the cursor over (1000, 1000, 0) keeps Centre in the
            // middle and scales distances from it to about 0.91.
            zoom.Mouse("wheel", MouseButtons.None, zoom.Pixel(new Vector3(1000, 1000, 0)), -120);
            Near(Middle, zoom.Pixel(Centre));
            Assert.InRange(Vector2.Distance(Middle, zoom.Pixel(Corner)) / before, 0.90f, 0.92f);

            Vector3 columnTop = new Vector3(200, 200, 6000);
            Vector2 cursor = zoom.Pixel(columnTop);
            before = Vector2.Distance(cursor, zoom.Pixel(Corner));
            zoom.Mouse("move", MouseButtons.None, cursor);
            // One notch forward over (200, 200, 6000) keeps that point under the cursor and scales
            // distances from it by about 1.1.
            zoom.Mouse("wheel", MouseButtons.None, cursor, 120);
            Near(cursor, zoom.Pixel(columnTop));
            Assert.InRange(Vector2.Distance(cursor, zoom.Pixel(Corner)) / before, 1.09f, 1.11f);

        }

        [Fact]
        public void AddedSolidsAreDrawnAndZoomAllFitsThemAfterRemoveAndClear()
        {
            Host host = new Host(new EBDB());
            // The far box pulls the fitted centre to (25500, 500, 500), the middle of x 0 to
            // 51000. Once it is removed, the centre is (1500, 500, 500), the middle of 0 to 3000.
            Solid first = EB3DExample.Program.Box(new Vector3(0, 0, 0), new Vector3(1000, 1000, 1000));
            Solid second = EB3DExample.Program.Box(new Vector3(2000, 0, 0), new Vector3(3000, 1000, 1000));
            Solid far = EB3DExample.Program.Box(new Vector3(50000, 0, 0), new Vector3(51000, 1000, 1000));
            host.AddSolid(first);
            host.AddSolid(new List<Solid> { second, far });
            host.RenewSolidBuffer();
            host.ZoomAll();
            AssertFits(host, 3, new Vector3(25500, 500, 500));

            host.RemoveSolid(far);
            host.RenewSolidBuffer();
            host.ZoomAll();
            AssertFits(host, 2, new Vector3(1500, 500, 500));

            host.ClearSolid();
            host.RenewSolidBuffer();
            host.ZoomAll();
            Assert.Null(host.Drawn(host.colorF, PrimitiveTopology.TriangleList));
        }

        private static void AssertFits(Host host, int solids, Vector3 centre)
        {
            Vector4[] positions = Host.Positions(host.Drawn(host.colorF, PrimitiveTopology.TriangleList));
            // Box gives 36 positions per solid: 6 faces, 2 triangles each, 3 corners each.
            Assert.Equal(solids * 36, positions.Length);
            Assert.All(positions, p => Assert.InRange(host.Pixel(new Vector3(p.X, p.Y, p.Z)).X, 0, 1500));
            Assert.All(positions, p => Assert.InRange(host.Pixel(new Vector3(p.X, p.Y, p.Z)).Y, 0, 800));
            Near(Middle, host.Pixel(centre));
        }

        [Fact]
        public void ResizingRebuildsTheProjectionForTheNewAspect()
        {
            Host host = new Host();
            host.BeginRender(0);
            // Aspect divides the length of the matrix's Y column by that of its X column. This
            // gives width over height, 1500 / 800 = 1.875, when the view scales all axes alike.
            Assert.Equal(1500 / 800.0, Aspect(host.Wvp), 3);
            host.Size = new System.Drawing.Size(800, 800);
            Assert.Equal(1.0, Aspect(host.Wvp), 3);
        }

        private static double Aspect(Matrix m)
        {
            return new Vector3(m.M12, m.M22, m.M32).Length() / new Vector3(m.M11, m.M21, m.M31).Length();
        }

        [Fact]
        public void ReleaseFreesTheDirect3DObjectsAndTheControl()
        {
            Host host = new Host();
            host.BeginRender(0);
            host.Release();
            Assert.True(host.IsDisposed);
            // These private fields are read by reflection, so the names must match WinD3D's
            // fields.
            foreach (string name in new[] { "device", "context", "swapChain", "factory", "verticesBufferF", "renderView", "depthView" })
            {
                Assert.True(host.Private<DisposeBase>(name).IsDisposed, name);
            }
        }
    }
}
