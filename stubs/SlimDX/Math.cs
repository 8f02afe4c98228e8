/*
 * Stand-in for SlimDX (the managed DirectX wrapper), which no package registry here serves. It
 * holds only the members the project calls. The math is real math with Direct3D's conventions:
 * row vectors, left-handed matrices, D3DX's formulas for projection and transforms.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SlimDX
{
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 UnitY => new Vector3(0, 1, 0);

        public static Vector3 operator +(Vector3 left, Vector3 right) => new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

        public static Vector3 operator -(Vector3 left, Vector3 right) => new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

        public static Vector3 Multiply(Vector3 value, float scale) => new Vector3(value.X * scale, value.Y * scale, value.Z * scale);

        public static Vector3 Lerp(Vector3 start, Vector3 end, float amount) => start + Multiply(end - start, amount);

        internal static float Dot(Vector3 left, Vector3 right) => left.X * right.X + left.Y * right.Y + left.Z * right.Z;

        internal static Vector3 Cross(Vector3 left, Vector3 right) =>
            new Vector3(left.Y * right.Z - left.Z * right.Y, left.Z * right.X - left.X * right.Z, left.X * right.Y - left.Y * right.X);

        internal static Vector3 Normalize(Vector3 value) => Multiply(value, 1f / (float)Math.Sqrt(Dot(value, value)));

        /// <summary>
        /// Transforms the point (w = 1) and divides by the resulting w.
        /// </summary>
        public static Vector3 TransformCoordinate(Vector3 coordinate, Matrix transform)
        {
            var x = coordinate.X * transform.M11 + coordinate.Y * transform.M21 + coordinate.Z * transform.M31 + transform.M41;
            var y = coordinate.X * transform.M12 + coordinate.Y * transform.M22 + coordinate.Z * transform.M32 + transform.M42;
            var z = coordinate.X * transform.M13 + coordinate.Y * transform.M23 + coordinate.Z * transform.M33 + transform.M43;
            var w = coordinate.X * transform.M14 + coordinate.Y * transform.M24 + coordinate.Z * transform.M34 + transform.M44;
            return new Vector3(x / w, y / w, z / w);
        }

        /// <summary>
        /// Projects a point to the viewport: X grows to the right, Y downwards, Z spans minZ..maxZ.
        /// </summary>
        public static Vector3 Project(Vector3 vector, float x, float y, float width, float height, float minZ, float maxZ, Matrix worldViewProjection)
        {
            var v = TransformCoordinate(vector, worldViewProjection);
            return new Vector3((1 + v.X) * 0.5f * width + x, (1 - v.Y) * 0.5f * height + y, v.Z * (maxZ - minZ) + minZ);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", X, Y, Z);
    }

    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    /// <summary>
    /// A colour of four floats from 0 to 1, laid out red, green, blue, alpha.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct Color4
    {
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;

        public Color4(float alpha, float red, float green, float blue)
        {
            Alpha = alpha;
            Red = red;
            Green = green;
            Blue = blue;
        }

        public static explicit operator Color4(System.Drawing.Color color) =>
            new Color4(color.A / 255f, color.R / 255f, color.G / 255f, color.B / 255f);

        /// <summary>
        /// The colour as #AARRGGBB, the same digits as System.Drawing.Color's ARGB value.
        /// </summary>
        public override string ToString()
        {
            byte Byte(float component) => (byte)Math.Round(Math.Max(0, Math.Min(1, component)) * 255);
            return $"#{Byte(Alpha):X2}{Byte(Red):X2}{Byte(Green):X2}{Byte(Blue):X2}";
        }
    }

    /// <summary>
    /// A 4x4 matrix stored row by row (M11 to M44), 64 bytes.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity => new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };

        public static Matrix operator *(Matrix left, Matrix right)
        {
            var l = left.ToArray();
            var r = right.ToArray();
            var product = new float[16];
            for (var row = 0; row < 4; row++)
            {
                for (var column = 0; column < 4; column++)
                {
                    for (var k = 0; k < 4; k++)
                    {
                        product[row * 4 + column] += l[row * 4 + k] * r[k * 4 + column];
                    }
                }
            }
            return FromArray(product);
        }

        public static Matrix Transpose(Matrix matrix)
        {
            var m = matrix.ToArray();
            var transposed = new float[16];
            for (var row = 0; row < 4; row++)
            {
                for (var column = 0; column < 4; column++)
                {
                    transposed[column * 4 + row] = m[row * 4 + column];
                }
            }
            return FromArray(transposed);
        }

        /// <summary>
        /// Roll about Z first, then pitch about X, then yaw about Y (angles in radians).
        /// </summary>
        public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            float cr = (float)Math.Cos(roll), sr = (float)Math.Sin(roll);
            float cp = (float)Math.Cos(pitch), sp = (float)Math.Sin(pitch);
            float cy = (float)Math.Cos(yaw), sy = (float)Math.Sin(yaw);
            var rotationZ = new Matrix { M11 = cr, M12 = sr, M21 = -sr, M22 = cr, M33 = 1, M44 = 1 };
            var rotationX = new Matrix { M11 = 1, M22 = cp, M23 = sp, M32 = -sp, M33 = cp, M44 = 1 };
            var rotationY = new Matrix { M11 = cy, M13 = -sy, M22 = 1, M31 = sy, M33 = cy, M44 = 1 };
            return rotationZ * rotationX * rotationY;
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
        {
            var zAxis = Vector3.Normalize(target - eye);
            var xAxis = Vector3.Normalize(Vector3.Cross(up, zAxis));
            var yAxis = Vector3.Cross(zAxis, xAxis);
            return new Matrix
            {
                M11 = xAxis.X, M12 = yAxis.X, M13 = zAxis.X,
                M21 = xAxis.Y, M22 = yAxis.Y, M23 = zAxis.Y,
                M31 = xAxis.Z, M32 = yAxis.Z, M33 = zAxis.Z,
                M41 = -Vector3.Dot(xAxis, eye), M42 = -Vector3.Dot(yAxis, eye), M43 = -Vector3.Dot(zAxis, eye), M44 = 1
            };
        }

        public static Matrix PerspectiveFovLH(float fov, float aspect, float znear, float zfar)
        {
            var yScale = (float)(1 / Math.Tan(fov / 2));
            return new Matrix
            {
                M11 = yScale / aspect,
                M22 = yScale,
                M33 = zfar / (zfar - znear),
                M34 = 1,
                M43 = -znear * zfar / (zfar - znear)
            };
        }

        private float[] ToArray() => new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };

        private static Matrix FromArray(float[] m) => new Matrix
        {
            M11 = m[0], M12 = m[1], M13 = m[2], M14 = m[3],
            M21 = m[4], M22 = m[5], M23 = m[6], M24 = m[7],
            M31 = m[8], M32 = m[9], M33 = m[10], M34 = m[11],
            M41 = m[12], M42 = m[13], M43 = m[14], M44 = m[15]
        };
    }

    public struct Rational
    {
        public int Numerator;
        public int Denominator;

        public Rational(int numerator, int denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }
    }

    /// <summary>
    /// An HRESULT; 0 is success.
    /// </summary>
    public struct Result
    {
        public int Code { get; }

        public Result(int code)
        {
            Code = code;
        }
    }

    public class CompilationException : Exception
    {
        public CompilationException(string message) : base(message) { }
    }

    /// <summary>
    /// A block of memory written value by value, as the vertex and constant buffers are filled.
    /// </summary>
    public class DataStream : IDisposable
    {
        internal byte[] Data { get; }

        public long Position { get; set; }

        public DataStream(long sizeInBytes, bool canRead, bool canWrite)
        {
            Data = new byte[sizeInBytes];
        }

        internal DataStream(byte[] data)
        {
            Data = data;
        }

        public void Write<T>(T value) where T : struct
        {
            var handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject() + (int)Position, false);
            }
            finally
            {
                handle.Free();
            }
            Position += Marshal.SizeOf(typeof(T));
        }

        internal T Read<T>(int offset) where T : struct
        {
            var handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A COM object: ComPointer points at memory whose first pointer-sized value is the address of
    /// the interface's table of function addresses, as in the real COM layout.
    /// </summary>
    public abstract class ComObject : IDisposable
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int NotImplementedMethod(IntPtr self);

        /// <summary>
        /// Keeps every delegate behind a table entry alive, so its address stays callable.
        /// </summary>
        private static readonly System.Collections.Generic.List<Delegate> TableMethods = new System.Collections.Generic.List<Delegate>();

        public IntPtr ComPointer { get; protected set; }

        /// <summary>
        /// Builds a table of methodCount callable addresses. The given methods fill their slots;
        /// every other slot gets its own function that answers E_NOTIMPL.
        /// </summary>
        protected static IntPtr CreateVTable(int methodCount, int slot, Delegate method)
        {
            var table = Marshal.AllocHGlobal(methodCount * IntPtr.Size);
            for (var i = 0; i < methodCount; i++)
            {
                // A delegate that captures its slot gets a function address of its own.
                var index = i;
                var entry = i == slot ? method : new NotImplementedMethod(self => NotImplemented(index));
                TableMethods.Add(entry);
                Marshal.WriteIntPtr(table, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(entry));
            }
            return table;
        }

        private static int NotImplemented(int slot) => unchecked((int)0x80004001);

        protected static IntPtr CreateComPointer(IntPtr vTable)
        {
            var pointer = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(pointer, vTable);
            return pointer;
        }

        public virtual void Dispose()
        {
        }
    }
}
