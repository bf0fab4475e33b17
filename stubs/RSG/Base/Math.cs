// Stand-in for the maker's RSG.Base.Math library: the vector, matrix and bounding volume types
// that the scene objects and the validators use.
using System;
using System.Linq;

namespace RSG.Base.Math
{
    /// <summary>
    /// A 3D vector.
    /// </summary>
    public class Vector3f
    {
        #region Properties
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public Vector3f()
        {
        }

        public Vector3f(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
        #endregion // Constructor(s)

        #region Operators
        public static Vector3f operator +(Vector3f a, Vector3f b)
        {
            return (new Vector3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z));
        }

        public static Vector3f operator -(Vector3f a, Vector3f b)
        {
            return (new Vector3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z));
        }

        public static Vector3f operator /(Vector3f a, float s)
        {
            return (new Vector3f(a.X / s, a.Y / s, a.Z / s));
        }
        #endregion // Operators

        #region Public Methods
        public double Magnitude()
        {
            return (System.Math.Sqrt(this.Dot(this)));
        }

        public float Dot(Vector3f v)
        {
            return (this.X * v.X + this.Y * v.Y + this.Z * v.Z);
        }

        public override String ToString()
        {
            return (String.Format("{0} {1} {2}", this.X, this.Y, this.Z));
        }
        #endregion // Public Methods
    }

    /// <summary>
    /// A 3x4 transform: rows A, B, C and the translation D.
    /// </summary>
    public class Matrix34f
    {
        #region Properties
        public Vector3f A { get; set; }
        public Vector3f B { get; set; }
        public Vector3f C { get; set; }
        public Vector3f D { get; set; }
        public Vector3f Translation { get { return this.D; } }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// The identity transform.
        /// </summary>
        public Matrix34f()
            : this(new Vector3f(1, 0, 0), new Vector3f(0, 1, 0), new Vector3f(0, 0, 1), new Vector3f())
        {
        }

        public Matrix34f(Vector3f a, Vector3f b, Vector3f c, Vector3f d)
        {
            this.A = a;
            this.B = b;
            this.C = c;
            this.D = d;
        }
        #endregion // Constructor(s)

        #region Operators
        /// <summary>
        /// The box around the 8 corners of a box, each transformed as (A.p, B.p, C.p) + D.
        /// </summary>
        public static BoundingBox3f operator *(Matrix34f m, BoundingBox3f box)
        {
            BoundingBox3f result = new BoundingBox3f();
            if (box.IsEmpty)
                return (result);
            for (int corner = 0; corner < 8; ++corner)
            {
                Vector3f p = new Vector3f((corner & 1) == 0 ? box.Min.X : box.Max.X,
                    (corner & 2) == 0 ? box.Min.Y : box.Max.Y, (corner & 4) == 0 ? box.Min.Z : box.Max.Z);
                result.Expand(new Vector3f(m.A.Dot(p), m.B.Dot(p), m.C.Dot(p)) + m.D);
            }
            return (result);
        }
        #endregion // Operators

        #region Public Methods
        /// <summary>
        /// The transform with its 3x3 part transposed; the translation stays.
        /// </summary>
        public Matrix34f Transpose()
        {
            return (new Matrix34f(new Vector3f(this.A.X, this.B.X, this.C.X), new Vector3f(this.A.Y, this.B.Y, this.C.Y),
                new Vector3f(this.A.Z, this.B.Z, this.C.Z), this.D));
        }
        #endregion // Public Methods
    }

    /// <summary>
    /// An axis aligned box; a new box is empty until it is expanded.
    /// </summary>
    public class BoundingBox3f
    {
        #region Properties
        public Vector3f Min { get; private set; }
        public Vector3f Max { get; private set; }
        public bool IsEmpty { get { return (this.Min.X > this.Max.X); } }
        #endregion // Properties

        #region Constructor(s)
        public BoundingBox3f()
        {
            this.Min = new Vector3f(float.MaxValue, float.MaxValue, float.MaxValue);
            this.Max = new Vector3f(float.MinValue, float.MinValue, float.MinValue);
        }

        public BoundingBox3f(Vector3f min, Vector3f max)
        {
            this.Min = new Vector3f(min.X, min.Y, min.Z);
            this.Max = new Vector3f(max.X, max.Y, max.Z);
        }
        #endregion // Constructor(s)

        #region Public Methods
        public void Expand(Vector3f p)
        {
            this.Min = new Vector3f(System.Math.Min(this.Min.X, p.X), System.Math.Min(this.Min.Y, p.Y), System.Math.Min(this.Min.Z, p.Z));
            this.Max = new Vector3f(System.Math.Max(this.Max.X, p.X), System.Math.Max(this.Max.Y, p.Y), System.Math.Max(this.Max.Z, p.Z));
        }

        public void Expand(BoundingBox3f box)
        {
            if (box.IsEmpty)
                return;
            this.Expand(box.Min);
            this.Expand(box.Max);
        }

        /// <summary>
        /// Whether the point is inside the box, its faces included.
        /// </summary>
        public bool Contains(Vector3f p)
        {
            return (this.Contains(p, true));
        }

        /// <summary>
        /// Whether the point is inside the box; on its faces only when inclusive.
        /// </summary>
        public bool Contains(Vector3f p, bool inclusive)
        {
            if (inclusive)
                return (p.X >= this.Min.X && p.X <= this.Max.X && p.Y >= this.Min.Y && p.Y <= this.Max.Y && p.Z >= this.Min.Z && p.Z <= this.Max.Z);
            return (p.X > this.Min.X && p.X < this.Max.X && p.Y > this.Min.Y && p.Y < this.Max.Y && p.Z > this.Min.Z && p.Z < this.Max.Z);
        }

        public Vector3f Centre()
        {
            return ((this.Min + this.Max) / 2.0f);
        }
        #endregion // Public Methods
    }

    /// <summary>
    /// The sphere around a box: its radius is half the box's diagonal.
    /// </summary>
    public class BoundingSpheref
    {
        #region Properties
        public float Radius { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public BoundingSpheref(BoundingBox3f box)
        {
            this.Radius = box.IsEmpty ? 0.0f : (float)((box.Max - box.Min).Magnitude() / 2.0);
        }
        #endregion // Constructor(s)
    }

    /// <summary>
    /// Small numeric helpers.
    /// </summary>
    public static class Utils
    {
        public static T Minimum<T>(params T[] values) where T : IComparable<T>
        {
            return (values.Min());
        }

        public static T Maximum<T>(params T[] values) where T : IComparable<T>
        {
            return (values.Max());
        }
    }
} // RSG.Base.Math
