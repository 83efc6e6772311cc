using SharpDX;
using System;

namespace EB3DDB
{
    /// <summary>
    /// The geometry of one element: triangles with their normals and the edges as a line list.
    /// </summary>
    public class Solid
    {
        /// <summary>
        /// Position, normal, position, normal...: 6 entries a triangle; positions have W = 1, normals W = 0.
        /// </summary>
        public Vector4[] verticesF;
        /// <summary>
        /// A line list, 2 entries an edge.
        /// </summary>
        public Vector4[] verticesL;
        //bounding sphere: box centre, half the box diagonal
        public Vector3 Center;
        public float Radius;
        public float minX, maxX, minY, maxY, minZ, maxZ;
        public int id;
        /// <summary>
        /// 0 beam, 1 plate, 2 column, 3 wall, 4 stair, 5 detail
        /// </summary>
        public int idType;
        public int floorId;
        public bool IfDrawLine = true;

        public Solid(Vector4[] verticesF, Vector4[] verticesL)
        {
            this.verticesF = verticesF;
            this.verticesL = verticesL;
            minX = minY = minZ = float.MaxValue;
            maxX = maxY = maxZ = float.MinValue;
            for (int i = 0; i < verticesF.Length; i += 2)
            {
                Extend(verticesF[i]);
            }
            foreach (Vector4 pt in verticesL)
            {
                Extend(pt);
            }
            Vector3 min = new Vector3(minX, minY, minZ);
            Vector3 max = new Vector3(maxX, maxY, maxZ);
            Center = (min + max) / 2.0f;
            Radius = Vector3.Distance(min, max) / 2.0f;
        }

        private void Extend(Vector4 pt)
        {
            minX = Math.Min(minX, pt.X); maxX = Math.Max(maxX, pt.X);
            minY = Math.Min(minY, pt.Y); maxY = Math.Max(maxY, pt.Y);
            minZ = Math.Min(minZ, pt.Z); maxZ = Math.Max(maxZ, pt.Z);
        }

        /// <summary>
        /// A copy raised by level.
        /// </summary>
        public Solid MoveZ(float level)
        {
            return Moved(z => z + level);
        }

        /// <summary>
        /// A copy stretched to span the storey: z runs to level + z * height / maxZ. A solid that
        /// does not rise above 0 is only raised.
        /// </summary>
        public Solid MoveZ(float level, float height)
        {
            if (maxZ <= 0) { return MoveZ(level); }
            return Moved(z => level + z * height / maxZ);
        }

        private Solid Moved(Func<float, float> newZ)
        {
            Vector4[] movedF = (Vector4[])verticesF.Clone();
            for (int i = 0; i < movedF.Length; i += 2)
            {
                movedF[i].Z = newZ(movedF[i].Z);
            }
            Vector4[] movedL = (Vector4[])verticesL.Clone();
            for (int i = 0; i < movedL.Length; i++)
            {
                movedL[i].Z = newZ(movedL[i].Z);
            }
            return new Solid(movedF, movedL) { id = id, idType = idType, floorId = floorId, IfDrawLine = IfDrawLine };
        }
    }
}
