using EBCore;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// WinForms under Mono and the static DbElement.IfShowConPt want one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EB3D.Tests
{
    /// <summary>
    /// A WinD3D driven through its control events as a user drives it, at the pixels where world
    /// points appear, and read through the frame that the Direct3D stand-in kept.
    /// </summary>
    public class Host : WinD3D
    {
        public readonly EBDB Db;
        public int Redraws = 0;

        public Host(EBDB db) : base(db)
        {
            Db = db;
            db.UIReDraw += ifReDraw => Redraws++;
        }

        public Host() : this(EB3DExample.Program.BuildModel()) { }

        public T Private<T>(string name)
        {
            return (T)typeof(WinD3D).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        public List<DrawCall> Frame { get { return Private<DeviceContext>("context").Draws; } }

        /// <summary>
        /// The frame's draw of lines (or triangles) in the colour c, null when there is none.
        /// </summary>
        public DrawCall Drawn(System.Drawing.Color c, PrimitiveTopology topology = PrimitiveTopology.LineList)
        {
            Vector4 rgba = new Vector4(c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, 1.0f);
            return Frame.SingleOrDefault(d => d.Topology == topology && !(d.Constants is Vector4) && Field<Vector4>(d, "diffuseCol") == rgba);
        }

        public static T Field<T>(DrawCall d, string name)
        {
            return (T)d.Constants.GetType().GetField(name).GetValue(d.Constants);
        }

        public static Vector4[] Positions(DrawCall d)
        {
            return ((Vector4[])d.Vertices).Where(v => v.W == 1.0f).ToArray();
        }

        public Matrix Wvp { get { return Field<Matrix>(Frame.First(d => !(d.Constants is Vector4)), "worldViewProjection"); } }

        /// <summary>
        /// Where a world point appears on the control, in pixels.
        /// </summary>
        public Vector2 Pixel(Vector3 world)
        {
            Vector4 clip = Vector3.Transform(world, Wvp);
            return new Vector2((clip.X / clip.W + 1.0f) * Width / 2.0f, (1.0f - clip.Y / clip.W) * Height / 2.0f);
        }

        public void Mouse(string action, MouseButtons button, Vector2 at, int delta = 0)
        {
            MouseEventArgs e = new MouseEventArgs(button, 1, (int)System.Math.Round(at.X), (int)System.Math.Round(at.Y), delta);
            if (action == "down") OnMouseDown(e);
            else if (action == "move") OnMouseMove(e);
            else if (action == "up") OnMouseUp(e);
            else if (action == "wheel") OnMouseWheel(e);
            else OnMouseDoubleClick(e);
        }

        /// <summary>
        /// A drag from one point to another in steps moves, as a real mouse makes it.
        /// </summary>
        public void Drag(MouseButtons button, Vector2 from, Vector2 to, int steps = 4)
        {
            Mouse("move", MouseButtons.None, from);
            Mouse("down", button, from);
            for (int i = 1; i <= steps; i++)
            {
                Mouse("move", button, Vector2.Lerp(from, to, i / (float)steps));
            }
            Mouse("up", button, to);
        }

        /// <summary>
        /// Hovers the world point, then clicks it with the modifier key held.
        /// </summary>
        public new void Click(Vector3 world, Keys modifier = Keys.None)
        {
            Mouse("move", MouseButtons.None, Pixel(world));
            if (modifier != Keys.None) { Key(modifier); }
            Mouse("down", MouseButtons.Left, Pixel(world));
            Mouse("up", MouseButtons.Left, Pixel(world));
            if (modifier != Keys.None) { Key(modifier, false); }
        }

        public void Key(Keys keyData, bool down = true)
        {
            if (down) OnKeyDown(new KeyEventArgs(keyData));
            else OnKeyUp(new KeyEventArgs(keyData));
        }

        public void Tab()
        {
            OnPreviewKeyDown(new PreviewKeyDownEventArgs(Keys.Tab));
        }
    }
}
