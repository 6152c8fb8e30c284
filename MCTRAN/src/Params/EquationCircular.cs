/*
 * Represents a second-degree curve in two variables s and t by six coefficients, evaluated
 * throughout as A·s² + B·t² + C·s·t + D·s + E·t + F, and answers questions about that curve. GetS
 * and GetT solve the curve for one variable given the other, using SolveEq2's quadratic formula.
 * MinS, MaxS, MinT and MaxT build on them: each forms two quadratic equations for candidate
 * positions, evaluates the curve at every candidate with both roots, and keeps the extreme result.
 * Direction, together with IsDirection and GetPointDirection, tells which side of the curve a
 * point lies on. The static GetEquation overloads build the straight line through two points, and
 * every computed property recalculates from the current coefficients on each call.
 */
using System;

namespace Params
{
    /// <summary>
    /// ax^2 + bxy + cy^2 + dx + ey + f = 0 이라는 식이 있을 때 a, b, c, d, e, f를 멤버로 갖고 있는 클래스임
    /// </summary>
    public class EquationCircular
    {
        /// <summary>
        /// With TWOSIDE, IsDirection accepts any point. With Positive or Negative, it accepts only
        /// points where the evaluated expression has that sign or rounds to zero. EqualsWith
        /// compares Direction along with the coefficients.
        /// </summary>
        public EquationDirection Direction { get; set; }
        /// <summary>
        /// As GetValue, GetPointDirection and IsDirection use them, A multiplies s², B multiplies
        /// t², C multiplies s·t, D multiplies s, E multiplies t, and F is the constant.
        /// </summary>
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double D { get; set; }
        public double E { get; set; }
        public double F { get; set; }
        public string Key{ get; set; }
        public EquationCircular()
        {
            // Starts as the zero polynomial, so IsLinear is true, and with TWOSIDE, so IsDirection
            // accepts every point until Direction is changed. Key stays null.
            this.A = this.B = this.C = this.D = this.E = this.F = 0;
            this.Direction = EquationDirection.TWOSIDE;
        }

        /// <summary>
        /// 직선인지 여부를 결과로 반환합니다.
        /// </summary>
        public bool IsLinear
        {
            get
            {
                // Uses exact comparison with zero, so a tiny nonzero quadratic coefficient such as
                // 1e-15 makes the curve count as non-linear.
                return this.A == 0 && this.B == 0 && this.C == 0;
            }
        }

        /// <summary>
        /// T 한개만을 가진 식인지 확인합니다.
        /// </summary>
        public bool IsUniqeT()
        {
            // With A, C and D zero, no term contains s, leaving B·t² + E·t + F. B and E may
            // themselves still be zero.
            if (this.A == 0 && this.C == 0 && this.D == 0)
                return true;
            return false;
        }


        /// <summary>
        /// S 한개만을 가진 식인지 확인합니다.
        /// </summary>
        public bool IsUniqeS()
        {
            // With B, C and E zero, no term contains t, leaving A·s² + D·s + F.
            if (this.B == 0 && this.C == 0 && this.E == 0)
                return true;
            return false;
        }

        /// <summary>
        /// 계산할 수 있는 S의(음)최소값
        /// </summary>
        public GeometryPoint2D MinS
        {
            // Each pass below builds coefficients a, b, c and solves them with SolveEq2 for two
            // candidate t values. It then asks GetS for the s on the curve at each candidate, with
            // both roots, and keeps the smallest s together with its candidate t. The two passes
            // differ only in the sign of the last term of each coefficient, and the smaller of
            // their results is returned.
            get
            {
                double a = Math.Pow(this.C, 4) - (4 * this.B * this.A * Math.Pow(this.C, 2)) - (Math.Pow(4 * this.B * this.A - Math.Pow(this.C, 2), 2));
                double b = (2 * Math.Pow(this.C, 3) * this.D - 4 * Math.Pow(this.C, 2) * this.C * this.E - 2 * (4 * this.B * this.A - Math.Pow(this.C, 2)) * (2 * this.A * this.E - this.C * this.D));
                double c = (Math.Pow(this.C, 2) * Math.Pow(this.D, 2) - 4 * this.A * this.F * Math.Pow(this.C, 2) - Math.Pow(2 * this.A * this.E - this.C * this.D, 2));
                double? ret1, ret2;

                this.SolveEq2(a, b, c, out ret1, out ret2);

                double? ans1, ans2;

                GeometryPoint2D current;
                // The + root at ret2 seeds the search; the remaining combinations are compared
                // against it below.
                GeometryPoint2D ret = new GeometryPoint2D()
                {
                    s = this.GetS(ret2, true).Value,
                    t = ret2
                };
                current = ret;

                // When both candidates coincide, only the − root at that t is left to check, since
                // the + root was the seed. Example: ret1 = ret2 = 2 compares only GetS(2, false)
                // against GetS(2, true).
                if (ret1 != ret2)
                {
                    double? t1 = this.GetS(ret1, true);

                    // Lifted < on double? is false when either side is null. A NaN s, from a
                    // negative discriminant in GetS, also compares false, so such a candidate
                    // never replaces the current best.
                    if (t1.Value < current.s)
                    {
                        current.s = this.GetS(ret1, true).Value;
                        current.t = ret1;
                    }

                    double? t2 = this.GetS(ret1, false);
                    if (t2.Value < current.s)
                    {
                        current.s = this.GetS(ret1, false).Value;
                        current.t = ret1;
                    }

                    double? t3 = this.GetS(ret2, false);
                    if (t3.Value < current.s)
                    {
                        current.s = this.GetS(ret2, false).Value;
                        current.t = ret2;
                    }
                }
                else if (ret1 == ret2)
                {
                    double? t2 = this.GetS(ret1, false);
                    if (t2.Value < current.s)
                    {
                        current.s = this.GetS(ret1, false).Value;
                        current.t = ret1;
                    }
                }

                // The second pass matches the first except that the squared term in a, the last
                // product in b and the last square in c are added instead of subtracted.
                a = Math.Pow(this.C, 4) - (4 * this.B * this.A * Math.Pow(this.C, 2)) + (Math.Pow(4 * this.B * this.A - Math.Pow(this.C, 2), 2));
                b = (2 * Math.Pow(this.C, 3) * this.D - 4 * Math.Pow(this.C, 2) * this.C * this.E + 2 * (4 * this.B * this.A - Math.Pow(this.C, 2)) * (2 * this.A * this.E - this.C * this.D));
                c = (Math.Pow(this.C, 2) * Math.Pow(this.D, 2) - 4 * this.A * this.F * Math.Pow(this.C, 2) + Math.Pow(2 * this.A * this.E - this.C * this.D, 2));

                this.SolveEq2(a, b, c, out ans1, out ans2);

                GeometryPoint2D ans = new GeometryPoint2D()
                {
                    s = this.GetS(ans2, true).Value,
                    t = ans2
                };

                if (ans1 != ans2)
                {
                    if (GetS(ans1, true).Value < ans.s)
                    {
                        ans.s = GetS(ans1, true).Value;
                        ans.t = ans1;
                    }

                    if (GetS(ans1, false).Value < ans.s)
                    {
                        ans.s = GetS(ans1, false).Value;
                        ans.t = ans1;
                    }

                    if (GetS(ans2, false).Value < ans.s)
                    {
                        ans.s = GetS(ans2, false).Value;
                        ans.t = ans2;
                    }
                }
                else if (ans1 == ans2)
                {
                    if (GetS(ans1, false).Value < ans.s)
                    {
                        ans.s = GetS(ans1, false).Value;
                        ans.t = ans1;
                    }
                }

                // Chooses the first pass only when both s values are non-null and the first is
                // strictly smaller; ties and nulls go to the second pass.
                if (current.s != null && ans.s != null && current.s.Value < ans.s.Value)
                {
                    return current;
                }
                else
                {
                    return ans;
                }
            }
        }

        /// <summary>
        /// 계산할 수 있는 S의 최대값
        /// </summary>
        public GeometryPoint2D MaxS
        {
            // Runs the same two-pass search as MinS but with > instead of <. Each pass keeps the
            // largest s obtained from GetS at its candidates, and the larger pass result is
            // returned.
            get
            {
                double a = Math.Pow(this.C, 4) - (4 * this.B * this.A * Math.Pow(this.C, 2)) - (Math.Pow(4 * this.B * this.A - Math.Pow(this.C, 2), 2));
                double b = (2 * Math.Pow(this.C, 3) * this.D - 4 * Math.Pow(this.C, 2) * this.C * this.E - 2 * (4 * this.B * this.A - Math.Pow(this.C, 2)) * (2 * this.A * this.E - this.C * this.D));
                double c = (Math.Pow(this.C, 2) * Math.Pow(this.D, 2) - 4 * this.A * this.F * Math.Pow(this.C, 2) - Math.Pow(2 * this.A * this.E - this.C * this.D, 2));
                double? ret1, ret2;

                this.SolveEq2(a, b, c, out ret1, out ret2);

                double? ans1, ans2;

                GeometryPoint2D current;
                GeometryPoint2D ret = new GeometryPoint2D()
                {
                    s = this.GetS(ret2, true).Value,
                    t = ret2
                };

                current = ret;

                if (ret1 != ret2)
                {
                    if (this.GetS(ret1, true).Value > current.s)
                    {
                        current.s = this.GetS(ret1, true).Value;
                        current.t = ret1;
                    }

                    if (this.GetS(ret1, false).Value > current.s)
                    {
                        current.s = this.GetS(ret1, false).Value;
                        current.t = ret1;
                    }

                    if (this.GetS(ret2, false).Value > current.s)
                    {
                        current.s = this.GetS(ret2, false).Value;
                        current.t = ret2;
                    }
                }
                else if (ret1 == ret2)
                {
                    if (this.GetS(ret1, false).Value > current.s)
                    {
                        current.s = this.GetS(ret1, false).Value;
                        current.t = ret1;
                    }
                }

                a = Math.Pow(this.C, 4) - (4 * this.B * this.A * Math.Pow(this.C, 2)) + (Math.Pow(4 * this.B * this.A - Math.Pow(this.C, 2), 2));
                b = (2 * Math.Pow(this.C, 3) * this.D - 4 * Math.Pow(this.C, 2) * this.C * this.E + 2 * (4 * this.B * this.A - Math.Pow(this.C, 2)) * (2 * this.A * this.E - this.C * this.D));
                c = (Math.Pow(this.C, 2) * Math.Pow(this.D, 2) - 4 * this.A * this.F * Math.Pow(this.C, 2) + Math.Pow(2 * this.A * this.E - this.C * this.D, 2));

                this.SolveEq2(a, b, c, out ans1, out ans2);

                GeometryPoint2D ans = new GeometryPoint2D()
                {
                    s = this.GetS(ans2, true).Value,
                    t = ans2
                };

                if (ans1 != ans2)
                {
                    if (GetS(ans1, true).Value > ans.s)
                    {
                        ans.s = GetS(ans1, true).Value;
                        ans.t = ans1;
                    }

                    if (GetS(ans1, false).Value > ans.s)
                    {
                        ans.s = GetS(ans1, false).Value;
                        ans.t = ans1;
                    }

                    if (GetS(ans2, false).Value > ans.s)
                    {
                        ans.s = GetS(ans2, false).Value;
                        ans.t = ans2;
                    }
                }
                else if (ans1 == ans2)
                {
                    if (GetS(ans1, false).Value > ans.s)
                    {
                        ans.s = GetS(ans1, false).Value;
                        ans.t = ans1;
                    }
                }

                // A strictly larger first-pass result wins; on a tie or a null s, the second pass
                // is returned.
                if (current.s != null && ans.s != null && current.s.Value > ans.s.Value)
                {
                    return current;
                }
                else
                {
                    return ans;
                }

            }
        }


        /// <summary>
        /// 계산할 수 있는 T의 (음수)최소값
        /// </summary>
        public GeometryPoint2D MinT
        {
            // Mirrors MinS for t. tmp only supplies the coefficients, so the roots found are
            // candidate s values. The curve itself is still evaluated through this.GetT at those
            // candidates, keeping the smallest t.
            get
            {
                //S와T를 바꿔서 구하고, 그값의 T와 S를 바꿔 넣는다.
                EquationCircular tmp = new EquationCircular()
                {
                    A = this.B,
                    C = this.C,
                    B = this.A,
                    D = this.E,
                    E = this.D,
                    F = this.F
                };

                // Built from tmp, where A and B and also D and E are exchanged. The returned point
                // keeps the T value in its s field and the candidate in its t field.
                double a = Math.Pow(tmp.C, 4) - (4 * tmp.B * tmp.A * Math.Pow(tmp.C, 2)) - (Math.Pow(4 * tmp.B * tmp.A - Math.Pow(tmp.C, 2), 2));
                double b = (2 * Math.Pow(tmp.C, 3) * tmp.D - 4 * Math.Pow(tmp.C, 2) * tmp.C * tmp.E - 2 * (4 * tmp.B * tmp.A - Math.Pow(tmp.C, 2)) * (2 * tmp.A * tmp.E - tmp.C * tmp.D));
                double c = (Math.Pow(tmp.C, 2) * Math.Pow(tmp.D, 2) - 4 * tmp.A * tmp.F * Math.Pow(tmp.C, 2) - Math.Pow(2 * tmp.A * tmp.E - tmp.C * tmp.D, 2));

                double? ret1, ret2;
                this.SolveEq2(a, b, c, out ret1, out ret2);

                double? ans1, ans2;

                GeometryPoint2D current;
                // Seeds with the t from the + root at candidate ret2. The rest is the same minimum
                // search as MinS, with GetT in place of GetS.
                GeometryPoint2D ret = new GeometryPoint2D()
                {
                    s = this.GetT(ret2, true).Value,
                    t = ret2
                };
                current = ret;

                if (ret1 != ret2)
                {
                    if (GetT(ret1, true).Value < current.s)
                    {
                        current.s = this.GetT(ret1, true).Value;
                        current.t = ret1;
                    }

                    if (this.GetT(ret1, false).Value < current.s)
                    {
                        current.s = this.GetT(ret1, false).Value;
                        current.t = ret1;
                    }

                    if (this.GetT(ret2, false).Value < current.s)
                    {
                        current.s = this.GetT(ret2, false).Value;
                        current.t = ret2;
                    }
                }
                else if (ret1 == ret2)
                {
                    if (GetT(ret1, false).Value < current.s)
                    {
                        current.s = GetT(ret1, false).Value;
                        current.t = ret1;
                    }
                }

                a = Math.Pow(tmp.C, 4) - (4 * tmp.B * tmp.A * Math.Pow(tmp.C, 2)) + (Math.Pow(4 * tmp.B * tmp.A - Math.Pow(tmp.C, 2), 2));
                b = (2 * Math.Pow(tmp.C, 3) * tmp.D - 4 * Math.Pow(tmp.C, 2) * tmp.C * tmp.E + 2 * (4 * tmp.B * tmp.A - Math.Pow(tmp.C, 2)) * (2 * tmp.A * tmp.E - tmp.C * tmp.D));
                c = (Math.Pow(tmp.C, 2) * Math.Pow(tmp.D, 2) - 4 * tmp.A * tmp.F * Math.Pow(tmp.C, 2) + Math.Pow(2 * tmp.A * tmp.E - tmp.C * tmp.D, 2));

                this.SolveEq2(a, b, c, out ans1, out ans2);

                GeometryPoint2D ans = new GeometryPoint2D()
                {
                    s = this.GetT(ans2, true).Value,
                    t = ans2
                };

                if (ans1 != ans2)
                {
                    if (GetT(ans1, true).Value < ans.s)
                    {
                        ans.s = GetT(ans1, true).Value;
                        ans.t = ans1;
                    }

                    if (GetT(ans1, false).Value < ans.s)
                    {
                        ans.s = GetT(ans1, false).Value;
                        ans.t = ans1;
                    }

                    if (GetT(ans2, false).Value < ans.s)
                    {
                        ans.s = GetT(ans2, false).Value;
                        ans.t = ans2;
                    }
                }
                else if (ans1 == ans2)
                {
                    if (GetT(ans1, false).Value < ans.s)
                    {
                        ans.s = GetT(ans1, false).Value;
                        ans.t = ans1;
                    }
                }

                // Uses the same rule as MinS: the first pass wins only if it is strictly smaller
                // and both values are non-null.
                if (current.s != null && ans.s != null && current.s.Value < ans.s.Value)
                {
                    return current;
                }
                else
                {
                    return ans;
                }
            }
        }

        /// <summary>
        /// 계산할 수 있는 T의 최대값
        /// </summary>
        public GeometryPoint2D MaxT
        {
            // Works like MinT but keeps the largest t from GetT across both passes. tmp again
            // swaps A with B and D with E only to build the coefficients.
            get
            {
                //S와T를 바꿔서 구하고, 그값의 T와 S를 바꿔 넣는다.
                EquationCircular tmp = new EquationCircular()
                {
                    A = this.B,
                    C = this.C,
                    B = this.A,
                    D = this.E,
                    E = this.D,
                    F = this.F
                };

                double a = Math.Pow(tmp.C, 4) - (4 * tmp.B * tmp.A * Math.Pow(tmp.C, 2)) - (Math.Pow(4 * tmp.B * tmp.A - Math.Pow(tmp.C, 2), 2));
                double b = (2 * Math.Pow(tmp.C, 3) * tmp.D - 4 * Math.Pow(tmp.C, 2) * tmp.C * tmp.E - 2 * (4 * tmp.B * tmp.A - Math.Pow(tmp.C, 2)) * (2 * tmp.A * tmp.E - tmp.C * tmp.D));
                double c = (Math.Pow(tmp.C, 2) * Math.Pow(tmp.D, 2) - 4 * tmp.A * tmp.F * Math.Pow(tmp.C, 2) - Math.Pow(2 * tmp.A * tmp.E - tmp.C * tmp.D, 2));

                double? ret1, ret2;
                this.SolveEq2(a, b, c, out ret1, out ret2);

                double? ans1, ans2;

                GeometryPoint2D current;
                GeometryPoint2D ret = new GeometryPoint2D()
                {
                    s = this.GetT(ret2, true).Value,
                    t = ret2
                };

                current = ret;
                if (ret1 != ret2)
                {
                    if (this.GetT(ret1, true).Value > current.s)
                    {
                        current.s = this.GetT(ret1, true).Value;
                        current.t = ret1;
                    }

                    if (this.GetT(ret1, false).Value > current.s)
                    {
                        current.s = this.GetT(ret1, false).Value;
                        current.t = ret1;
                    }

                    if (this.GetT(ret2, false).Value > current.s)
                    {
                        current.s = this.GetT(ret2, false).Value;
                        current.t = ret2;
                    }
                }
                else if (ret1 == ret2)
                {
                    if (GetT(ret1, false).Value > current.s)
                    {
                        current.s = GetT(ret1, false).Value;
                        current.t = ret1;
                    }
                }

                a = Math.Pow(tmp.C, 4) - (4 * tmp.B * tmp.A * Math.Pow(tmp.C, 2)) + (Math.Pow(4 * tmp.B * tmp.A - Math.Pow(tmp.C, 2), 2));
                b = (2 * Math.Pow(tmp.C, 3) * tmp.D - 4 * Math.Pow(tmp.C, 2) * tmp.C * tmp.E + 2 * (4 * tmp.B * tmp.A - Math.Pow(tmp.C, 2)) * (2 * tmp.A * tmp.E - tmp.C * tmp.D));
                c = (Math.Pow(tmp.C, 2) * Math.Pow(tmp.D, 2) - 4 * tmp.A * tmp.F * Math.Pow(tmp.C, 2) + Math.Pow(2 * tmp.A * tmp.E - tmp.C * tmp.D, 2));

                this.SolveEq2(a, b, c, out ans1, out ans2);

                GeometryPoint2D ans = new GeometryPoint2D()
                {
                    s = this.GetT(ans2, true).Value,
                    t = ans2
                };

                if (ans1 != ans2)
                {
                    if (GetT(ans1, true).Value > ans.s)
                    {
                        ans.s = GetT(ans1, true).Value;
                        ans.t = ans1;
                    }

                    if (GetT(ans1, false).Value > ans.s)
                    {
                        ans.s = GetT(ans1, false).Value;
                        ans.t = ans1;
                    }

                    if (GetT(ans2, false).Value > ans.s)
                    {
                        ans.s = GetT(ans2, false).Value;
                        ans.t = ans2;
                    }
                }
                else if (ans1 == ans2)
                {
                    if (GetT(ans1, false).Value > ans.s)
                    {
                        ans.s = GetT(ans1, false).Value;
                        ans.t = ans1;
                    }
                }

                // Uses strict > on non-null values; otherwise the second-pass result is returned.
                if (current.s != null && ans.s != null && current.s.Value > ans.s.Value)
                {
                    return current;
                }
                else
                {
                    return ans;
                }
            }
        }

        /// <summary>
        /// 이차방정식 계산 (참고: http://www.purplemath.com/modules/quadform.htm)
        /// </summary>
        public bool SolveEq2(double a, double b, double c, out double? ret1, out double? ret2)
        {
            // Returns the two roots of a·x² + b·x + c = 0: ret1 takes +√ and ret2 takes −√ of the
            // discriminant, so ret1 is the larger root only when a > 0. Example: a=1, b=-3, c=2
            // gives discriminant 1, ret1 = 2, ret2 = 1, and a return of true.
            try
            {
                // With a zero, the equation is linear and both outputs get the same root −c/b.
                // Example: a=0, b=2, c=-4 gives 2 for both. When b is also zero, the double
                // division yields infinity or NaN rather than throwing.
                if (a == 0)
                {
                    ret1 = ret2 = -1 * c / b;
                }
                else
                {
                    // A negative discriminant makes Math.Sqrt return NaN, so both roots become NaN
                    // and the method returns false. Callers that ignore the return value receive
                    // those NaN values.
                    ret1 = (-b + Math.Sqrt(b * b - 4 * a * c)) / (2 * a);
                    ret2 = (-b - Math.Sqrt(b * b - 4 * a * c)) / (2 * a);
                }

                // Only ret1 is tested; true means it is a number, and infinities count as numbers
                // here.
                return !double.IsNaN(ret1.Value);
            }
            catch
            {
                // On any exception, both outputs are null and the result is false.
                ret1 = null;
                ret2 = null;
                return false;
            }
        }

        /// <summary>
        /// S에 관한 2차방정식을 풉니다.
        /// </summary>
        public bool SolveEqS(GeometryPoint2D p, out double? ret1, out double? ret2)
        {
            // Solves the curve for t at p.s, as B·t² + (E + C·s)·t + (A·s² + D·s + F) = 0. Local b
            // holds the constant and c the linear coefficient, hence the (a, c, b) order in the
            // call. Both p.s and p.t must be non-null.
            double a = this.B;
            double b = this.A * p.s.Value * p.s.Value + this.D * p.s.Value + this.F;
            double c = this.E + this.C * p.s.Value;

            SolveEq2(a, c, b, out ret1, out ret2);
            // Returns true when the + root ret1 is at least as close to p.t as ret2, so ties
            // return true. Example: roots 3 and 1 with p.t = 2 are both 1 away, giving true.
            if (Math.Abs(ret1.Value - p.t.Value) <= Math.Abs(ret2.Value - p.t.Value))
                return true;
            return false;
        }

        /// <summary>
        /// T에 관한 2차방정식을 풉니다.
        /// </summary>
        public bool SolveEqT(GeometryPoint2D p, out double? ret1, out double? ret2)
        {

            // Does the same for s at p.t, solving A·s² + (D + C·t)·s + (B·t² + E·t + F) = 0 and
            // reporting whether ret1 is at least as close to p.s.
            double a = this.A;
            double b = this.B * p.t.Value * p.t.Value + this.E * p.t.Value + this.F;
            double c = this.D + this.C * p.t.Value;

            SolveEq2(a, c, b, out ret1, out ret2);

            if (Math.Abs(ret1.Value - p.s.Value) <= Math.Abs(ret2.Value - p.s.Value))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the t on the curve at the given s, taking the +√ root when positive is true and
        /// the −√ root otherwise; a null s gives null. Example: A=1, B=1, F=-25 and s=3 solve t² −
        /// 16 = 0, giving 4 for positive and −4 otherwise.
        /// </summary>
        internal double? GetT(double? s, bool positive)
        {
            if (s == null)
                return null;

            double a = this.B;
            double b = this.A * s.Value * s.Value + this.D * s.Value + this.F;
            double c = this.E + this.C * s.Value;

            double? ret1, ret2;
            // The arguments are swapped relative to the local names because b holds the constant
            // term and c the linear coefficient.
            SolveEq2(a, c, b, out ret1, out ret2);
            
            return positive ? ret1.Value : ret2.Value;
        }

        /// <summary>
        /// Counterpart of GetT that solves for s at the given t. Example: with A=1, B=1, F=-25, t =
        /// 5 leaves s² = 0, so both roots are 0. t = 6 gives a negative discriminant and therefore
        /// NaN.
        /// </summary>
        internal double? GetS(double? t, bool positive)
        {
            if(t == null)
                return null;

            double a = this.A;
            double b = this.B * t.Value * t.Value + this.E * t.Value + this.F;
            double c = this.D + this.C * t.Value;

            double? ret1, ret2;
            SolveEq2(a, c, b, out ret1, out ret2);
            
            return positive ? ret1.Value : ret2.Value;
        }

        /// <summary>
        /// 해당 점이 곡선의 양(true) 음(false)에 있는지 알 수 있습니다.
        /// </summary>
        internal EquationDirection GetPointDirection(double s, double t)
        {
            //소수점 7자리까지 반올림(근사값 계산)
            double ans = Math.Round(A * s * s + B * t * t + C * s * t + D * s + E * t + F, 7);

            // Rounding to 7 decimals first makes values within about 5e-8 of zero count as zero,
            // and zero is reported as Positive. Example: an evaluated -4e-8 rounds to -0.0, which
            // compares >= 0, so the point is Positive.
            if (ans >= 0)
                return EquationDirection.Positive;
            else
                return EquationDirection.Negative;
        }

        internal bool IsDirection(double s, double t)
        {
            // TWOSIDE accepts every point without evaluating the curve.
            if(this.Direction == EquationDirection.TWOSIDE)
                return true;

            // Rounds to 4 decimals, coarser than GetPointDirection's 7, so a point whose value is
            // 0.00003 counts here as lying on the curve.
            double a = System.Math.Round(this.A * s * s + this.B * t * t + this.C * s * t + this.D * s + this.E * t + this.F,4);

            // A point on the curve satisfies either direction.
            if (a == 0)
                return true;
            // Example: with Direction set to Positive, a value of 0.5 returns true, while −0.5
            // falls through to false.
            if (a > 0 && this.Direction == EquationDirection.Positive)
                return true;
            if (a < 0 && this.Direction == EquationDirection.Negative)
                return true;
            return false;
        }

        /// <summary>
        /// Builds the line through p1 and p2 as D·s − t + F = 0, that is t = slope·s + intercept.
        /// A, B and C stay zero, so IsLinear is true. Example: (0,1) and (2,5) give slope 2 and F =
        /// 5 − 2·2 = 1, so 2s − t + 1 = 0. Equal s values make the slope ±infinity or NaN through
        /// double division.
        /// </summary>
        internal static EquationCircular GetEquation(GeometryPoint2D p1, GeometryPoint2D p2)
        {
            double a = (p2.t.Value - p1.t.Value) / (p2.s.Value - p1.s.Value);

            return new EquationCircular()
            {
                D = a,
                E = -1,
                F = p2.t.Value - (p2.s.Value * a)
            };
        }

        /// <summary>
        /// Uses the same construction for System.Windows.Point, with X taking the place of s and Y
        /// of t.
        /// </summary>
        internal static EquationCircular GetEquation(System.Windows.Point p1, System.Windows.Point p2)
        {

            double oa = (p2.Y - p1.Y) / (p2.X - p1.X);
            return new EquationCircular()
            {
                D = oa,
                E = -1,
                F = p2.Y - (p2.X * oa),
                Direction = EquationDirection.TWOSIDE
            };
        }

        /// <summary>
        /// Returns the unrounded value of the expression at (X, Y). It is zero on the curve, and
        /// its sign gives the side as GetPointDirection would, but without rounding. Example:
        /// A=B=1, F=-25 at (3,4) gives 0.
        /// </summary>
        internal double GetValue(System.Windows.Point point)
        {
            return this.A * point.X * point.X + this.B * point.Y * point.Y + this.C * point.X * point.Y + this.D * point.X + this.E * point.Y + this.F;
        }
        internal bool EqualsWith(EquationCircular eq)
        {
            // Compares all six coefficients and Direction exactly; Key is not compared.
            // Coefficients scaled to describe the same curve, for example all doubled, count as
            // different, and a NaN coefficient never matches.
            if (this.A == eq.A 
                && this.B == eq.B 
                && this.C == eq.C 
                && this.D == eq.D 
                && this.E == eq.E 
                && this.F == eq.F
                && this.Direction == eq.Direction)
            {
                return true;
            }
            else
                return false;
        }
    }
}
