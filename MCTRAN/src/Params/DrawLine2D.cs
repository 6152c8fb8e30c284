/*
 * Turns a conic curve, held as an EquationCircular with coefficients A to F, into drawable
 * polylines and coordinate ranges, either for the part between two points or for the whole curve.
 * The static GetLine factories build an instance from two endpoints, store their midpoint as pm
 * and fit the equation to the endpoints. GetPoints(int) tests pm to choose the branch the segment
 * follows, and splits the segment at Equation.MinS or MaxS when an endpoint lies on the other
 * branch. It then samples each piece by solving the conic as a quadratic in one coordinate per
 * step. MinMax fills the range fields by the same branch test without sampling, and IsCrossed
 * intersects the curve with a straight line.
 */
namespace Params
{
    using System;
    using System.Collections.Generic;

    using System.Windows;

    public class DrawLine2D
    {
        public EquationCircular Equation { get; set; }
        public GeometryPoint2D p1 { get; set; }
        public GeometryPoint2D p2 { get; set; }
        public GeometryPoint2D pm { get; set; }
        /// <summary>
        /// Range of the segment or curve, filled by MinMax; GetPoints(int) sets only MinS and MaxS,
        /// and only when p1 is null.
        /// </summary>
        public double? MinS = null;
        public double? MinT = null;
        public double? MaxS = null;
        public double? MaxT = null;
        public bool IsMain;
        /// <summary>
        /// Holds the list last built by GetPoints(int), which returns this same instance, so each
        /// call replaces the field with a new list.
        /// </summary>
        List<System.Windows.Point> Points;
        /// <summary>
        /// Compares endpoints and equation only; pm is not part of the comparison.
        /// </summary>
        internal bool EqualsWith(DrawLine2D line)
        {
            return p1.Equals(line.p1) && p2.Equals(line.p2) && Equation.EqualsWith(line.Equation);
        }

        public List<Point> GetPoints(int resolution)
        {
            Points = new List<Point>();
            // With no endpoint the whole curve is drawn: one branch from Equation.MinS to MaxS,
            // then the other branch back, closing the outline.
            if (p1 == null)
            {
                var MM = Equation.MinS;
                var MM2 = Equation.MaxS;
                MaxS = MM2.s;
                MinS = MM.s;
                Points.AddRange(GetPoints(MM, MM2, true, resolution));
                Points.AddRange(GetPoints(MM2, MM, false, resolution));
                return Points;
            }
            if (Equation.IsLinear)
            {
                Points.Add(new Point() { X = p1.s.Value, Y = p1.t.Value });
                Points.Add(new Point() { X = p2.s.Value, Y = p2.t.Value });
                return Points;
            }

            bool IsPositive = false;
            // The boolean SolveEqS returns for a point is used as the branch that point lies on;
            // pm decides which branch the segment between p1 and p2 follows.
            IsPositive = Equation.SolveEqS(pm, out double? s, out double? p);
            GeometryPoint2D xp1 = p1, xp2 = p2;
            // An endpoint whose branch differs from pm's means the path turns through an extreme
            // point of the equation, so that extreme becomes an intermediate stop. When p1.s is
            // not below p2.s, the roles swap: MinS becomes the second stop and MaxS the first.
            if (p1.s.Value < p2.s.Value)
            {
                if (Equation.MinS.s.HasValue && (Equation.SolveEqS(p1, out s, out p)) != IsPositive)
                    xp1 = Equation.MinS;
                if (Equation.MaxS.s.HasValue && Equation.SolveEqS(p2, out s, out p) != IsPositive)
                    xp2 = Equation.MaxS;
            }
            else
            {
                if (Equation.MinS.s.HasValue && Equation.SolveEqS(p1, out s, out p) != IsPositive)
                    xp2 = Equation.MinS;
                if (Equation.MaxS.s.HasValue && Equation.SolveEqS(p2, out s, out p) != IsPositive)
                    xp1 = Equation.MaxS;

            }
            // The piece from p1 to its turning point lies on the branch opposite pm. p1 is then
            // moved to that point, so the following piece starts there.
            if (!xp1.Equals(p1))
            {
                Points.AddRange(GetPoints(p1, xp1, !IsPositive, resolution));
                p1 = xp1;
            }
            if (!xp2.Equals(p2))
            {
                // The middle piece follows pm's branch up to the second turning point, and the
                // last piece returns to p2 on the opposite branch.
                Points.AddRange(GetPoints(p1, xp2, IsPositive, resolution));
                Points.AddRange(GetPoints(xp2, p2, !IsPositive, resolution));
                p1 = xp2;
            }
            else
                Points.AddRange(GetPoints(p1, p2, IsPositive, resolution));
            return Points;
        }

        public void MinMax()
        {
            // For the whole curve, the ranges come straight from the equation's extreme points.
            if (p1 == null)
            {
                var MM = Equation.MinS;
                var MM2 = Equation.MaxS;
                MaxS = MM2.s;
                MinS = MM.s;
                var MM3 = Equation.MinT;
                var MM4 = Equation.MaxT;
                MaxT = MM4.t;
                MinT = MM3.t;
                return;
            }
            if (Equation.IsLinear)
            {
                MaxS = Math.Max(p1.s.Value, p2.s.Value);
                MinS = Math.Min(p1.s.Value, p2.s.Value);
                MaxT = Math.Max(p1.t.Value, p2.t.Value);
                MinT = Math.Min(p1.t.Value, p2.t.Value);
                return;
            }
            bool IsPositive = false;
            IsPositive = Equation.SolveEqS(pm, out double? s, out double? p);
            // Starts from the endpoints' own range and widens a bound to the equation's extreme
            // when the branch test shows the path turns through it. The T range below repeats this
            // with SolveEqT, MinT and MaxT.
            if (p1.s.Value < p2.s.Value)
            {
                MinS = p1.s;
                MaxS = p2.s;
                if (Equation.MinS.s.HasValue && Equation.SolveEqS(p1, out s, out p) != IsPositive)
                    MinS = Equation.MinS.s;
                if (Equation.MaxS.s.HasValue && Equation.SolveEqS(p2, out s, out p) != IsPositive)
                    MaxS = Equation.MaxS.s;
            }
            else
            {
                MinS = p2.s;
                MaxS = p1.s;
                if (Equation.MinS.s.HasValue && Equation.SolveEqS(p1, out s, out p) != IsPositive)
                    MinS = Equation.MinS.s;
                if (Equation.MaxS.s.HasValue && Equation.SolveEqS(p2, out s, out p) != IsPositive)
                    MaxS = Equation.MaxS.s;
            }
            if (p1.t.Value < p2.t.Value)
            {
                MinT = p1.t;
                MaxT = p2.t;
                if (Equation.MinT.t.HasValue && Equation.SolveEqT(p1, out s, out p) != IsPositive)
                    MinT = Equation.MinT.t;
                if (Equation.MaxT.t.HasValue && Equation.SolveEqT(p2, out s, out p) != IsPositive)
                    MaxT = Equation.MaxT.t;
            }
            else
            {
                MinT = p2.t;
                MaxT = p1.t;
                if (Equation.MinT.t.HasValue && Equation.SolveEqT(p1, out s, out p) != IsPositive)
                    MinT = Equation.MinT.t;
                if (Equation.MaxT.t.HasValue && Equation.SolveEqT(p2, out s, out p) != IsPositive)
                    MaxT = Equation.MaxT.t;
            }
        }

        /// <summary>
        /// Steps along whichever coordinate spans more, so the samples stay spread out on steep
        /// arcs. With a span of 10 and resolution 4, the step is 2.5.
        /// </summary>
        List<Point> GetPoints(GeometryPoint2D Start, GeometryPoint2D End, bool positive, int resolution)
        {
            if (Math.Abs(Start.s.Value - End.s.Value) > Math.Abs(Start.t.Value - End.t.Value))
                return GetPointsS(Start, End, positive, Math.Abs(Start.s.Value - End.s.Value) / resolution);
            return GetPointsT(Start, End, positive, Math.Abs(Start.t.Value - End.t.Value) / resolution);
        }
        /// <summary>
        /// For each sampled s, solves the conic A·s² + B·t² + C·s·t + D·s + E·t + F = 0 as a
        /// quadratic in t. The s terms are folded into the linear and constant coefficients, and
        /// positive picks the root s1 over s2. The loop stops once the next sample is within one
        /// step of End, and End is then added exactly. From s = 0 to 10 with step 2.5, this gives
        /// 0, 2.5, 5 and 10.
        /// </summary>
        List<Point> GetPointsS(GeometryPoint2D Start, GeometryPoint2D End, bool positive, double step)
        {
            List<Point> Points = new List<Point>();
            Points.Clear();
            double x, y, xl, yr, b, c, F;
            double? s1, s2;
            double sn, fn;
            x = Start.s.Value;
            y = Start.t.Value;
            xl = End.s.Value;
            yr = End.t.Value;
            b = Equation.B;
            #region
            step = Math.Abs(step);
            // The step takes the sign of the direction of travel, so Start may lie on either side
            // of End.
            if (Start.s.Value > End.s.Value)
                step = -1 * step;
            Points.Add(new Point(x, y));
            for (sn = x + step; Math.Abs(sn - xl) > Math.Abs(step); sn += step)
            {
                F = Equation.A * sn * sn + Equation.D * sn + Equation.F;
                c = Equation.E + Equation.C * sn;
                Equation.SolveEq2(b, c, F, out s1, out s2);
                fn = positive ? s1.Value : s2.Value;
                Points.Add(new Point(sn, fn));
            }
            Points.Add(new Point(xl, yr));
            #endregion
            return Points;
        }
        /// <summary>
        /// Mirror of GetPointsS: samples t and solves the conic as a quadratic in s, with A as the
        /// squared coefficient and D + C·t as the linear one.
        /// </summary>
        List<Point> GetPointsT(GeometryPoint2D Start, GeometryPoint2D End, bool positive, double step)
        {
            List<System.Windows.Point> Points = new List<Point>();
            Points.Clear();
            double x, y, xl, yr, a, c, F;
            double? s1, s2;
            double sn, fn;
            x = Start.s.Value;
            y = Start.t.Value;
            xl = End.s.Value;
            yr = End.t.Value;
            a = Equation.A;
            #region
            step = Math.Abs(step);
            if (Start.t.Value > End.t.Value)
                step = -1 * step;
            Points.Add(new Point(x, y));
            for (fn = y + step; Math.Abs(fn - yr) > Math.Abs(step); fn += step)
            {
                F = Equation.B * fn * fn + Equation.E * fn + Equation.F;
                c = Equation.D + Equation.C * fn;
                Equation.SolveEq2(a, c, F, out s1, out s2);
                sn = positive ? s1.Value : s2.Value;
                Points.Add(new Point(sn, fn));
            }
            Points.Add(new Point(xl, yr));
            #endregion
            return Points;
        }
        /// <summary>
        /// Writes the line through (s1, p1) and (s2, p2) as t = k·s + sp, builds quadratic
        /// coefficients from k and sp, and maps each root s back onto the line. It returns true
        /// only if the solver succeeds and both resulting points pass IsOver; res1 and res2 stay
        /// null when the solver fails.
        /// </summary>
        public bool IsCrossed(double s1, double p1, double s2, double p2, out Point? res1, out Point? res2)
        {
            double k = (p2 - p1) / (s2 - s1);
            double fp = k;
            double sp = p1 - k * s1;
            double a = Equation.A + Equation.D * fp;
            double b = Equation.E * sp + Equation.D;
            double c = Equation.F + sp;
            double? _s, _s2;
            bool res =Equation.SolveEq2(a, b, c, out _s, out _s2);
            res1 = null;res2 = null;
            if (res)
            {
                res1 = new Point() { X = _s.Value, Y = k * _s.Value + sp };
                res2 = new Point() { X = _s2.Value, Y = k * _s2.Value + sp };
            }
            return res && IsOver(res1.Value) && IsOver(res2.Value);
        }
        /// <summary>
        /// Accepts a point only when p1.s ≤ X ≤ p2.s and p1.t ≤ Y ≤ p2.t, so any point is rejected
        /// unless p1 is the lower-left corner of the box.
        /// </summary>
        bool IsOver(Point point)
        {
            var res = true &&
                p1.s.Value <= point.X && p1.t.Value <= point.Y &&
                p2.s.Value >= point.X && p2.t.Value >= point.Y;
            return res;
        }
        public static DrawLine2D GetLine(GeometryPoint2D p1, GeometryPoint2D p2)
        {
            // Midpoint of the nullable coordinates; if either endpoint lacks a value, the matching
            // midpoint coordinate is null.
            GeometryPoint2D pm = new GeometryPoint2D()
            {
                s = (p2.s + p1.s) / 2,
                t = (p2.t + p1.t) / 2
            };
            EquationCircular Equation = EquationCircular.GetEquation(p1, p2);
            return new DrawLine2D()
            {
                Equation = Equation,
                p1 = p1,
                p2 = p2,
                pm = pm
            };
        }

        /// <summary>
        /// Same as the GeometryPoint2D overload, but it fits the equation to the raw Points and
        /// converts the endpoints afterwards.
        /// </summary>
        internal static DrawLine2D GetLine(System.Windows.Point p1, System.Windows.Point p2)
        {
            GeometryPoint2D pm = new GeometryPoint2D()
            {
                s = (p2.X + p1.X) / 2,
                t = (p2.Y + p1.Y) / 2
            };
            EquationCircular Equation = EquationCircular.GetEquation(p1, p2);
            return new DrawLine2D()
            {
                Equation = Equation,
                p1 = new GeometryPoint2D()
                {
                    s = p1.X,
                    t = p1.Y
                },
                p2 = new GeometryPoint2D()
                {
                    s = p2.X,
                    t = p2.Y
                },
                pm = pm
            };
        }
    }
}
