/*
 * Models a frame bounded by planes, each given by coefficients a, b, c and d, and derives the
 * polygon those planes cut out on a section plane. IsValid checks how the plane normals relate to
 * each other, using a four-plane test for Rectangular frames and a six-plane test otherwise, and
 * writes to ErrorCode. Points() fills one shared list with the corners in boundary order. The
 * hexagonal branch also records which list indices PointX1, PointX2, PointY1 and PointY2 return.
 * Width, Height and the hexagonal corner getters read that list, so Points() must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Params
{
        public class Frame
        {
            /// <summary>
            /// Keeps the caller's list as is; S1 to S8 read it by position, so the order of the
            /// surfaces decides each plane's role.
            /// </summary>
            public Frame(List<Surface> surfaces)
            {
                Surfaces = surfaces;
            }
            /// <summary>
            /// Leaves Surfaces null; IsValid then returns false through its catch, and the geometry
            /// members throw until Surfaces is set.
            /// </summary>
            public Frame()
            { }

            public bool IsValid
            {
                get
                {
                    if (Type == FrameTypes.Rectangular)
                        return IsValidOrt();
                    else
                        return IsValidHex();
                }
            }

            /// <summary>
            /// Needs S1 perpendicular to S3, S1 parallel to S2 and S3 parallel to S4.
            /// </summary>
            private bool IsValidOrt()
            {
                ErrorCode = "";
                try
                {
                    bool IsValid = true;
                    // Exact zero dot product of the S1 and S3 normals; for example (1,0,0) and
                    // (0,1,0) give 0, while (1,1,0) and (0,1,0) give 1 and fail.
                    IsValid = IsValid && S1.a * S3.a + S1.b * S3.b + S1.c * S3.c == 0;

                    // Ratio test for parallel normals. Double division by zero gives NaN or
                    // Infinity, and NaN never compares equal, so the difference checks cover zero
                    // components. For S1=(1,0,0) and S2=(2,0,0), 1/2 == 0/0 is false and a differs
                    // by -1, but b differs by 0, so the test passes.
                    bool IsValid1 = S1.a / S2.a == S1.b / S2.b || S1.a - S2.a == 0 || S1.b - S2.b == 0;

                    IsValid1 = IsValid1 && (S1.a / S2.a == S1.c / S2.c || S1.a - S2.a == 0 || S1.c - S2.c == 0);

                    IsValid = IsValid && IsValid1;


                    // Applies the same ratio test to S3 and S4.
                    IsValid1 = S3.a / S4.a == S3.b / S4.b || S3.a - S4.a == 0 || S3.b - S4.b == 0;

                    IsValid1 = IsValid1 && (S3.a / S4.a == S3.c / S4.c || S3.a - S4.a == 0 || S3.c - S4.c == 0);

                    ErrorCode = "invalidframe";

                    return IsValid && IsValid1;
                }
                catch
                {
                    // Reached when Surfaces is null, has too few entries or holds an item that is
                    // not an SRF_P; division by zero alone does not throw here.
                    ErrorCode = "invalidframe";
                    return false;
                }
            }

            /// <summary>
            /// Needs S1 not parallel to S3 or S5, and each pair S1/S2, S3/S4 and S5/S6 parallel,
            /// which are the three pairs of opposite sides of a hexagon.
            /// </summary>
            private bool IsValidHex()
            {
                ErrorCode = "";
                try
                {
                    bool IsValid = true;

                    // Cross product of the S1 and S3 normals; all three components are zero only
                    // for parallel normals. For example, (1,0,0) and (2,0,0) give (0,0,0), and the
                    // frame is rejected.
                    double cX = S1.b * S3.c - S1.c * S3.b;
                    double cY = S1.c * S3.a - S1.a * S3.c;
                    double cZ = S1.a * S3.b - S1.b * S3.a;
                    if (cX == 0 && cY == 0 && cZ == 0)
                    {
                        return false;
                    }
                    cX = S1.b * S5.c - S1.c * S5.b;
                    cY = S1.c * S5.a - S1.a * S5.c;
                    cZ = S1.a * S5.b - S1.b * S5.a;
                    if (cX == 0 && cY == 0 && cZ == 0)
                    {
                        return false;
                    }

                    bool IsValid1 = S1.a / S2.a == S1.b / S2.b || S1.a - S2.a == 0 || S1.b - S2.b == 0;

                    IsValid1 = IsValid1 && (S1.a / S2.a == S1.c / S2.c || S1.a - S2.a == 0 || S1.c - S2.c == 0);

                    IsValid = IsValid && IsValid1;


                    // Unlike the S1/S2 check, this fallback needs the a and the b components to
                    // match together.
                    IsValid1 = S3.a / S4.a == S3.b / S4.b || (S3.a - S4.a == 0 && S3.b - S4.b == 0);

                    IsValid1 = IsValid1 && (S3.a / S4.a == S3.c / S4.c || S3.a - S4.a == 0 || S3.c - S4.c == 0);

                    IsValid = IsValid && IsValid1;

                    IsValid1 = S5.a / S6.a == S5.b / S6.b || (S5.a - S6.a == 0 && S5.b - S6.b == 0);

                    IsValid1 = IsValid1 && (S5.a / S6.a == S5.c / S6.c || S5.c - S6.c == 0 || S5.c - S6.c == 0);

                    ErrorCode = "invalidframe";

                    return IsValid && IsValid1;
                }
                catch
                {
                    ErrorCode = "invalidframe";
                    return false;
                }

            }
            /// <summary>
            /// One shared result list. Each Points() call clears and refills this same instance, so
            /// a list returned earlier changes along with it.
            /// </summary>
            List<Point3D> points;
            /// <summary>
            /// Creates the list on first use, then dispatches on Type to OrtPoists or HexPoint.
            /// </summary>
            public List<Point3D> Points() 
            {
                if (points == null)
                {
                    points = new List<Point3D>();
                }
                // Both builders only append, so clearing here keeps repeated calls from stacking
                // old corners.
                points.Clear();

                if(Type== FrameTypes.Rectangular)
                    return OrtPoists();
                else
                    return HexPoint();
            }

            /// <summary>
            /// Appends six corners to points, which must already exist; Points() makes sure it
            /// does. In every branch each consecutive pair, including last to first, shares one
            /// plane, so the list walks the hexagon's boundary.
            /// </summary>
            public List<Point3D> HexPoint()
            {
                // ss comes from the S1 and S3 coefficients and is the third row of every
                // getPointSection call, so all corners lie on one plane through the origin.
                double[] s1 = new double[] { S1.a, S1.b, S1.c };
                double[] ss = CC200_Math.ExMultipluy(s1, new double[] { S3.a, S3.b, S3.c });
                CC200_Math.Normal(ss);

                // Resets the corner indices; the two branches further down where dis1 >= dis2
                // overwrite x1 and x2, and y1 and y2 keep 1 and 5.
                x1 = 0;
                x2 = 4;
                y1 = 1;
                y2 = 5;

                // The four corners that lie on S1, one with each of S3, S4, S5 and S6.
                Point3D s13 = getPointSection(S1, S3, ss);
                Point3D s14 = getPointSection(S1, S4, ss);
                Point3D s15 = getPointSection(S1, S5, ss);
                Point3D s16 = getPointSection(S1, S6, ss);
                // Measures whether the S1/S5 corner lies nearer the S3 end or the S4 end of S1.
                // That decides which of S5 and S6 borders S3 and which borders S4.
                double dis1 = distance(s13, s15);
                double dis2 = distance(s14, s15);
                // When S5's corner is equally far from both ends, within 1e-6, the comparison
                // switches to S6's corner.
                if (Math.Abs(dis1 - dis2) < 0.000001)
                {
                    dis1 = distance(s13, s16);
                    dis2 = distance(s14, s16);
                }
                {
                    if (dis1 < dis2)
                    {
                        double dis3 = distance(s13, s16);
                        if (dis3 < dis1)
                        {
                            points.Add(s16);
                            points.Add(s13);
                            points.Add(getPointSection(S3, S5, ss));
                            points.Add(getPointSection(S5, S2, ss));
                            points.Add(getPointSection(S2, S4, ss));
                            points.Add(getPointSection(S4, S6, ss));


                        }
                        else
                        {
                            points.Add(s15);
                            points.Add(s13);
                            points.Add(getPointSection(S3, S6, ss));
                            points.Add(getPointSection(S2, S6, ss));
                            points.Add(getPointSection(S2, S4, ss));
                            points.Add(getPointSection(S5, S4, ss));
                        }
                    }
                    else
                    {
                        double dis3 = distance(s14, s16);
                        if (dis3 < dis2)
                        {
                            // In this ordering PointX2 reads index 2, the S3/S2 corner, instead of
                            // index 4.
                            x1 = 0;
                            x2 = 2;
                            points.Add(s16);
                            points.Add(getPointSection(S3, S6, ss));
                            points.Add(getPointSection(S3, S2, ss));
                            points.Add(getPointSection(S5, S2, ss));
                            points.Add(getPointSection(S5, S4, ss));
                            points.Add(s14);

                        }
                        else
                        {
                            x1 = 0;
                            x2 = 2;
                            points.Add(s15);
                            points.Add(getPointSection(S3, S5, ss));
                            points.Add(getPointSection(S3, S2, ss));
                            points.Add(getPointSection(S6, S2, ss));
                            points.Add(getPointSection(S6, S4, ss));
                            points.Add(s14);
                        }
                    }
                }
                return points;
            }

            /// <summary>
            /// Straight-line Euclidean distance between two points.
            /// </summary>
            private double distance(Point3D s13, Point3D s14)
            {
               return Math.Abs(Math.Sqrt( (s14.X - s13.X) * (s14.X - s13.X)
              + (s14.Y - s13.Y) * (s14.Y - s13.Y)
               + (s14.Z - s13.Z) * (s14.Z - s13.Z)));
            }
            /// <summary>
            /// Solves a 3x3 system for the point that lies on plane s1 and plane s2 (ax+by+cz=d)
            /// and on the plane through the origin with normal ss. For example, s1 as x=2, s2 as
            /// y=3 and ss=(0,0,1) give (2,3,0).
            /// </summary>
            private Point3D getPointSection(SRF_P s1, SRF_P s2, double[] ss)
            {
                Matrix A;
                Matrix b;
                Matrix Sol;
                A = new Matrix(new double[3, 3] 
                { { s1.a, s1.b, s1.c }, 
                  { s2.a, s2.b, s2.c },
                  { ss[0], ss[1], ss[2] } 
                });

                b = new Matrix(new double[3, 1] { { s1.d }, { s2.d }, { 0} });
                Sol = A.Inverse() * b;

                // Reads the three entries of the solution column, keeping their real parts.
                Point3D p4 = new Point3D(Sol[1, 1].Re, Sol[2, 1].Re, Sol[3, 1].Re);
                return p4;


            }

            /// <summary>
            /// Appends the corners S1/S3, S3/S2, S2/S4 and S4/S1, in which each neighbour shares a
            /// plane, so index 0 is opposite 2 and index 1 is opposite 3. Like HexPoint, it needs
            /// points created by Points().
            /// </summary>
            public List<Point3D> OrtPoists()
            {
                double[] s1 = new double[] { S1.a, S1.b, S1.c };
                double[] ss = CC200_Math.ExMultipluy(s1, new double[] { S3.a, S3.b, S3.c });
                CC200_Math.Normal(ss);


                x1 = 0;
                x2 = 4;
                y1 = 1;
                y2 = 5;
                points.Add(getPointSection(S1, S3, ss));
                points.Add(getPointSection(S3, S2, ss));
                points.Add(getPointSection(S2, S4, ss));
                points.Add(getPointSection(S4, S1, ss));

                return points;
            }
            public List<Surface> Surfaces { get; set; }

            public FrameTypes Type { get; set; }

            /// <summary>
            /// The Rectangular case solves S1, S3 and the plane z=0 directly, without Points();
            /// other types return the stored corner at index x1.
            /// </summary>
            public Point3D PointX1
            {
                get
                {

                    if (Type == FrameTypes.Rectangular)
                    {
                        Matrix A;
                        Matrix b;
                        Matrix Sol;
                        A = new Matrix(new double[3, 3] { { S1.a, S1.b, S1.c }, 
                                                      { S3.a, S3.b, S3.c }, 
                                                      { 0,0,1 } });

                        b = new Matrix(new double[3, 1] { { S1.d }, { S3.d }, { 0 } });
                        Sol = A.Inverse() * b;
                        return new Point3D( Sol[1, 1].Re, Sol[2, 1].Re, Sol[3, 1].Re );
                    }
                    else
                        return points.ElementAt(x1);
                }
            }
            public Point3D PointX2
            {
                get
                {
                    if (Type == FrameTypes.Rectangular)
                    {
                        Matrix A;
                        Matrix b;
                        Matrix Sol;
                        A = new Matrix(new double[3, 3] { { S2.a, S2.b, S2.c }, 
                                                      { S3.a, S3.b, S3.c }, 
                                                      { 0,0,1 } });

                        b = new Matrix(new double[3, 1] { { S2.d }, { S3.d }, { 0 } });
                        Sol = A.Inverse() * b;
                        return new Point3D( Sol[1, 1].Re, Sol[2, 1].Re, Sol[3, 1].Re );
                    }
                    else
                        return points.ElementAt(x2);
                }
            }
            /// <summary>
            /// In the Rectangular case this solves the same system as PointX1, so both return the
            /// same point.
            /// </summary>
            public Point3D PointY1
            {
                get
                {
                    if (Type == FrameTypes.Rectangular)
                    {
                        Matrix A;
                        Matrix b;
                        Matrix Sol;
                        A = new Matrix(new double[3, 3] { { S1.a, S1.b, S1.c }, 
                                                      { S3.a, S3.b, S3.c }, 
                                                      { 0,0,1 } });

                        b = new Matrix(new double[3, 1] { { S1.d }, { S3.d }, { 0 } });
                        Sol = A.Inverse() * b;
                        return new Point3D( Sol[1, 1].Re, Sol[2, 1].Re, Sol[3, 1].Re );
                    }
                    else
                        return points.ElementAt(y1);
                }
            }
            /// <summary>
            /// The Rectangular case intersects S1 with S4 on z=0.
            /// </summary>
            public Point3D PointY2
            {
                get
                {
                    if (Type == FrameTypes.Rectangular)
                    {
                        Matrix A;
                        Matrix b;
                        Matrix Sol;
                        A = new Matrix(new double[3, 3] { { S1.a, S1.b, S1.c }, 
                                                      { S4.a, S4.b, S4.c }, 
                                                      { 0,0,1 } });

                        b = new Matrix(new double[3, 1] { { S1.d }, { S4.d }, { 0 } });
                        Sol = A.Inverse() * b;
                        return new Point3D( Sol[1, 1].Re, Sol[2, 1].Re, Sol[3, 1].Re );
                    }
                    else
                        return points.ElementAt(y2);
                }
            }

            /// <summary>
            /// X offset from PointX1 to PointX2; corners (1,2,0) and (4,6,0) give 3, and XY would
            /// give 4 for the same pair.
            /// </summary>
            public double XX
            {
                get
                {
                    Point3D pp = PointX2;
                    return (pp.X - PointX1.X);
                }
            }
            public double XY
            {
                get
                {
                    Point3D pp = PointX2;
                    return (pp.Y - PointX1.Y);
                }
            }
            /// <summary>
            /// Same as XX and XY, but taken along the PointY1 to PointY2 edge.
            /// </summary>
            public double YX
            {
                get
                {
                    Point3D pp = PointY2;
                    return (pp.X - PointY1.X);
                }
            }
            public double YY
            {
                get
                {
                    Point3D pp = PointY2;
                    return (pp.Y - PointY1.Y);
                }
            }
            /// <summary>
            /// Largest X gap between opposite corners, so it needs the Points() list. For the
            /// rectangle (0,0), (3,0), (3,5), (0,5), both diagonals give 3. For hexagons, opposite
            /// corners sit three indices apart.
            /// </summary>
            public double Width
            {
                get
                {
                    if (Type == FrameTypes.Rectangular)
                    {
                        var p0 = points.ElementAt(0);

                        return Math.Max(Math.Abs(p0.X - points.ElementAt(2).X), Math.Abs(points.ElementAt(1).X - points.ElementAt(3).X));
                    }
                    else
                    {
                        var p0 = points.ElementAt(0);
                        return Math.Max(Math.Max(Math.Abs(p0.X - points.ElementAt(3).X), Math.Abs(points.ElementAt(1).X - points.ElementAt(4).X)),
                          Math.Max(Math.Abs(points.ElementAt(0).X - points.ElementAt(3).X), Math.Abs(points.ElementAt(2).X - points.ElementAt(5).X)));
                    }

                }
            }
            /// <summary>
            /// Same as Width but on Y, so the rectangle example above gives 5.
            /// </summary>
            public double Height
            {
                get
                {
                    if (Type == FrameTypes.Rectangular)
                    {
                        var p0 = points.ElementAt(0);

                        return Math.Max(Math.Abs(p0.Y - points.ElementAt(2).Y), Math.Abs(points.ElementAt(1).Y - points.ElementAt(3).Y));
                    }
                    else
                    {

                        var p0 = points.ElementAt(0);
                        return Math.Max(Math.Max(Math.Abs(p0.Y - points.ElementAt(3).Y), Math.Abs(points.ElementAt(1).Y - points.ElementAt(4).Y)),
                          Math.Max(Math.Abs(points.ElementAt(0).Y - points.ElementAt(3).Y), Math.Abs(points.ElementAt(2).Y - points.ElementAt(5).Y)));
                    }
                }
            }
            /// <summary>
            /// S1 to S8 cast the surface at positions 0 to 7. They throw if the list is shorter or
            /// the item is not an SRF_P, which is why the validity checks catch exceptions.
            /// </summary>
            public SRF_P S1
            {
                get
                {
                    return (SRF_P)Surfaces.ElementAt(0);
                }
            }
            public SRF_P S2
            {
                get
                {
                    return (SRF_P)Surfaces.ElementAt(1);
                }
            }
            public SRF_P S3
            {
                get
                {
                    return (SRF_P)Surfaces.ElementAt(2);
                }
            }
            public SRF_P S4
            {
                get
                {
                    return (SRF_P)Surfaces.ElementAt(3);
                }
            }
            public SRF_P S5
            {
                get
                {
                    return (SRF_P)Surfaces.ElementAt(4);
                }
            }
            public SRF_P S6
            {
                get
                {
                    return (SRF_P)Surfaces.ElementAt(5);
                }
            }
            public SRF_P S7
            {
                get
                {
                    return (SRF_P)Surfaces.ElementAt(6);
                }
            }
            public SRF_P S8
            {
                get
                {
                    return (SRF_P)Surfaces.ElementAt(7);
                }
            }

            /// <summary>
            /// Corner indices used by the hexagonal getters; their defaults match the values
            /// HexPoint resets them to.
            /// </summary>
            private int x1; 
            private int x2 = 4; 
            private int y1 = 1;
            private int y2 = 5;

            /// <summary>
            /// Set to "invalidframe" by the validity checks, and cleared to empty when each check
            /// starts.
            /// </summary>
            public string ErrorCode { get; set; }
        }
 
}
