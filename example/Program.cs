// The start: a small building shown in a WinD3D, the mode from the first argument
// (0 whole building, 1 floor, 2 selection, 3 element).
using EB3D;
using EB3DDB;
using EBCore;
using GuiDB;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace EB3DExample
{
    public static class Program
    {
        /// <summary>
        /// WinForms wants its UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // With no argument the mode is 0. A non-numeric argument makes int.Parse throw, and
            // any other number goes to BeginRender unchanged.
            int mode = args.Length > 0 ? int.Parse(args[0]) : 0;
            EBDB ebDb = BuildModel();
            WinD3D winD3D = new WinD3D(ebDb) { Dock = DockStyle.Fill };
            // Each UIReDrawAll call prints the current selection as type name and UniqueId, e.g.
            // "Selected: GuiBeam 3" in modes 2 and 3. An empty selection prints only the prefix.
            ebDb.UIReDraw += ifReDraw => Console.WriteLine("Selected: " + string.Join(", ", ebDb.EleUserSels.Select(ele => ele.GetType().Name + " " + ele.UniqueId)));
            if (mode == 2 || mode == 3)
            {
                // GBeams[0] is the live beam with UniqueId 3, and the deleted beam 7 sits at index
                // 1. Mode 2 marks the live beam and records it in the database's selection; mode 3
                // also puts it in the control's own SelectedEles.
                DbElement beam = ebDb.GProject.GFloors[0].GBeams[0];
                beam.IfBeSel = true;
                ebDb.EleUserSels.Add(beam);
                if (mode == 3) { winD3D.SelectedEles.Add(beam); }
            }
            Form form = new Form() { Text = "EB3D", Width = 1200, Height = 800 };
            form.Controls.Add(winD3D);
            // Rendering starts only once the form is shown, when the docked control has its window
            // and its size.
            form.Shown += (sender, e) => winD3D.BeginRender(mode);
            Application.Run(form);
        }

        /// <summary>
        /// One standard floor with an element of each kind and a deleted beam, used by two
        /// storeys 3000 high at levels 0 and 3000; the first storey is the active 2D view.
        /// </summary>
        public static EBDB BuildModel()
        {
            EBDB ebDb = new EBDB();
            GuiFloor floor = new GuiFloor() { UniqueId = 1 };
            // Each element gets the idType that Solid lists for its kind: column 2, wall 3, beam
            // 0, plate 1, stair 4, detail 5. The column and wall span the full 3000. The beam
            // (2600 to 3000) and the plate (2850 to 3000) sit at the top, and the stair and detail
            // stay low.
            floor.GColumns.Add(Element<GuiColumn>(floor, 1, 2, Box(new Vector3(0, 0, 0), new Vector3(400, 400, 3000))));
            floor.GWalls.Add(Element<GuiWall>(floor, 2, 3, Box(new Vector3(2000, 0, 0), new Vector3(4000, 200, 3000))));
            floor.GBeams.Add(Element<GuiBeam>(floor, 3, 0, Box(new Vector3(0, 2000, 2600), new Vector3(6000, 2300, 3000))));
            floor.GPlates.Add(Element<GuiPlate>(floor, 4, 1, Box(new Vector3(0, 4000, 2850), new Vector3(6000, 6000, 3000))));
            floor.GStairs.Add(Element<GuiStair>(floor, 5, 4, Box(new Vector3(5000, 0, 0), new Vector3(6000, 1500, 1500))));
            floor.GDetails.Add(Element<GuiDetail>(floor, 6, 5, Box(new Vector3(2800, 4800, 0), new Vector3(3200, 5200, 500))));
            // Beam 7 stays in GBeams with ifBeDel set, so the floor holds an element marked
            // deleted beside the live beam 3.
            GuiBeam deleted = Element<GuiBeam>(floor, 7, 0, Box(new Vector3(0, 7000, 2600), new Vector3(6000, 7300, 3000)));
            deleted.ifBeDel = true;
            floor.GBeams.Add(deleted);
            ebDb.GProject.GFloors.Add(floor);
            // Both storeys refer to this same GuiFloor, one at level 0 and one at 3000.
            ebDb.GProject.GNatuViews.Add(new GuiView() { GLevel = 0, GHeight = 3000, GFloor = floor });
            ebDb.GProject.GNatuViews.Add(new GuiView() { GLevel = 3000, GHeight = 3000, GFloor = floor });
            ebDb.ActivView2D = new View2D() { GView = ebDb.GProject.GNatuViews[0] };
            return ebDb;
        }

        /// <summary>
        /// Stamps the given solid in place, not a copy, with the element's id, kind and floor, so
        /// solid.id equals the new element's UniqueId.
        /// </summary>
        private static T Element<T>(GuiFloor floor, int uniqueId, int idType, Solid solid) where T : DbElement, new()
        {
            solid.id = uniqueId;
            solid.idType = idType;
            solid.floorId = floor.UniqueId;
            return new T() { UniqueId = uniqueId, solid = solid };
        }

        /// <summary>
        /// A box from min to max: 12 triangles with their outward normals, wound clockwise seen
        /// from outside, and its 12 edges.
        /// </summary>
        public static Solid Box(Vector3 min, Vector3 max)
        {
            Vector4[] corners = new Vector4[8];
            for (int i = 0; i < 8; i++)
            {
                // Bit 0 of i picks X, bit 1 picks Y and bit 2 picks Z, each from min (0) or max
                // (1): i = 5 (binary 101) gives (max.X, min.Y, max.Z).
                corners[i] = new Vector4((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z, 1.0f);
            }
            List<Vector4> faces = new List<Vector4>();
            List<Vector4> edges = new List<Vector4>();
            for (int axis = 0; axis < 3; axis++)
            {
                // u and v are the corner bits of the two other axes, since % binds before <<. Axis
                // 0 gives u = 2 (Y) and v = 4 (Z); axis 2 gives u = 1 and v = 2.
                int u = 1 << (axis + 1) % 3;
                int v = 1 << (axis + 2) % 3;
                for (int side = 0; side < 2; side++)
                {
                    Vector4 normal = Vector4.Zero;
                    normal[axis] = side == 0 ? -1.0f : 1.0f;
                    // Two triangles cover the face's four corners. Side 0 lists them in reverse
                    // order, so its winding flips together with its normal.
                    int[] triangles = side == 1 ? new[] { 0, u, u | v, 0, u | v, v } : new[] { 0, u | v, u, 0, v, u | v };
                    foreach (int corner in triangles)
                    {
                        // side << axis sets the axis bit on the max face: axis 2, side 1 adds 4,
                        // putting every corner at max.Z.
                        faces.Add(corners[(side << axis) | corner]);
                        faces.Add(normal);
                    }
                }
                // Each corner without the axis bit pairs with its neighbour across that axis,
                // giving 4 edges per axis and 12 in all. Meanwhile faces ends with 36 positions,
                // each followed by its normal.
                for (int i = 0; i < 8; i++)
                {
                    if ((i & 1 << axis) == 0)
                    {
                        edges.Add(corners[i]);
                        edges.Add(corners[i | 1 << axis]);
                    }
                }
            }
            // The constructor derives the bounds and the bounding sphere from these points.
            return new Solid(faces.ToArray(), edges.ToArray());
        }
    }
}
