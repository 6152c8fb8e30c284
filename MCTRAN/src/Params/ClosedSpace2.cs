using System;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
namespace Params {
    public class ClosedSpace2 {

        public ClosedSpace2() {
            this.Fill = ClosedSpaceFills.In;
            this.Lines = new List<DrawLine2D>();
            this.ClosedSpace = new List<ClosedSpace>();
        }

        /// <summary>
        /// زمين يا كاه
        /// </summary>
        public ClosedSpaceFills Fill { get; set; }

        public List<ClosedSpace> ClosedSpace { get; set; }

        /// <summary>
        /// لیست خطوطی که متشکل یک محوطه بسته هستند
        /// </summary>
        public List<DrawLine2D> Lines { get; set; }

        /// <summary>
        /// ایندکسی که برای نمایش به راحتی کلیک کردن در جدول مربوط به دیتاگرید است
        /// </summary>
        public string CellIndex { get; set; }

        /// <summary>
        /// لیست نقاطی که برای رسم نیاز است
        /// </summary>
        public List<System.Windows.Point> Points { get; set; }


        /// <summary>
        /// This is reset at the start of every MakeClosedSpaces call, so no state carries over
        /// between runs.
        /// </summary>
        Queue<GeometryPoint2D> queue = new Queue<GeometryPoint2D>();
        /// <summary>
        /// This is a breadth-first walk from the first line's p1. Each newly reached point records
        /// in VisitingLine the line that reached it. Reaching an already visited point means that
        /// line closes a loop, and a ClosedSpace is built from it. Visited flags are never cleared
        /// here, so the points must start unvisited.
        /// </summary>
        internal void MakeClosedSpaces(List<DrawLine2D> Lines) {
            try {
                DrawLine2D line = Lines.ElementAt(0);
                this.queue = new Queue<GeometryPoint2D>();
                HashSet<DrawLine2D> done = new HashSet<DrawLine2D>();
                // The start point gets no VisitingLine, which makes it the root where
                // GetClosedSpace's back-walks stop.
                line.p1.Visited = true;
                this.queue.Enqueue(line.p1);
                while (this.queue.Count > 0) {
                    GeometryPoint2D temp = queue.Dequeue();
                    // Lines are matched by coordinate equality, not reference, so separate point
                    // objects at the same s and t join lines.
                    foreach (var item in from m in Lines where m.p1.Equals(temp) || m.p2.Equals(temp) select m) {
                        if (!done.Add(item)) {
                            continue;
                        }
                        if (item.p1.Equals(temp)) {
                            if (!item.p2.Visited) {
                                queue.Enqueue(item.p2);
                                item.p2.Visited = true;
                                item.p2.VisitingLine = item;
                            } else {
                                this.ClosedSpace.Add(this.GetClosedSpace(item));
                            }
                        }
                        if (item.p2.Equals(temp)) {
                            if (!item.p1.Visited) {
                                queue.Enqueue(item.p1);
                                item.p1.Visited = true;
                                item.p1.VisitingLine = item;
                            } else {
                                this.ClosedSpace.Add(this.GetClosedSpace(item));
                            }
                        }
                    }
                }
            } catch { }
        }

        /// <summary>
        /// این متد محوطه بسته ای را که با این خط بسته میشود برمیگرداند
        /// </summary>
        private ClosedSpace GetClosedSpace(DrawLine2D line) {
            // This walks from both ends of the closing line back to the root through VisitingLine.
            // Example: closing line B-C, where B was reached via A-B and C via A-C, gives [B-C,
            // A-C, A-B].
            GeometryPoint2D begin1 = line.p1;
            GeometryPoint2D begin2 = line.p2;
            // Each found space inherits this object's CellIndex and Fill.
            var space = new ClosedSpace { CellIndex = this.CellIndex, Fill = this.Fill };
            while (begin2.VisitingLine != null) {
                space.Lines.Add(begin2.VisitingLine);
                begin2 = begin2.VisitingLine.p2.Equals(begin2) ? begin2.VisitingLine.p1 : begin2.VisitingLine.p2;
            }
            // The p1 side is collected on a stack so it is appended in reverse, running from the
            // root towards p1.
            Stack<DrawLine2D> stack = new Stack<DrawLine2D>();
            while (begin1.VisitingLine != null) {
                stack.Push(begin1.VisitingLine);
                begin1 = begin1.VisitingLine.p1.Equals(begin1) ? begin1.VisitingLine.p2 : begin1.VisitingLine.p1;
            }
            while (stack.Count > 0) {
                space.Lines.Add(stack.Pop());
            }
            // The closing line goes first so the list starts at the edge that completed the loop.
            space.Lines.Insert(0, line);
            return space;
        }


        /// <summary>
        /// این متد نقاطی را که برای رسم خطوط مورد نیاز است برمیگرداند
        /// </summary>
        /// <param name="resolution">این متغیر وضوح مورد نظر را دریافت میکند هر چه بیشتر باشد نقاط بیشتری پرداخت میکند</param>
        internal void CallPoints(int resolution) {
            try {
                this.Points = new List<System.Windows.Point>();
                // At least one line is required; with none, the exception is swallowed and Points
                // stays empty.
                DrawLine2D temp = this.Lines.ElementAt(0);
                this.Points.AddRange(temp.GetPoints(resolution));
                GeometryPoint2D end = temp.p2;
                for (int i = 1; i < this.Lines.Count; i++) {
                    var line = this.Lines.ElementAt(i).GetPoints(resolution);
                    // A segment is reversed when it does not start where the previous line ends,
                    // so the sampled points run as one outline.
                    if (!end.Equals(this.Lines.ElementAt(i).p1)) {
                        line.Reverse();
                        end = this.Lines.ElementAt(i).p1;
                    } else {
                        end = this.Lines.ElementAt(i).p2;
                    }
                    this.Points.AddRange(line);
                }
            } catch { }
        }

        /// <summary>
        /// این متد نقاطی را که برای رسم خطوط مورد نیاز است برمیگرداند
        /// این متد با مقدار وضوح 200 برنامه را اجرا میکند
        /// </summary>
        internal void CallPoints() {
            try {
                this.Points = new List<System.Windows.Point>();
                // Same as the resolution overload, with 200 samples per line.
                DrawLine2D temp = this.Lines.ElementAt(0);
                this.Points.AddRange(temp.GetPoints(200));
                GeometryPoint2D end = temp.p2;
                for (int i = 1; i < this.Lines.Count; i++) {
                    var line = this.Lines.ElementAt(i).GetPoints(200);
                    if (!end.Equals(this.Lines.ElementAt(i).p1)) {
                        line.Reverse();
                        end = this.Lines.ElementAt(i).p1;
                    } else {
                        end = this.Lines.ElementAt(i).p2;
                    }
                    this.Points.AddRange(line);
                }
            } catch { }
        }


        /// <summary>
        /// این متد کمترین مقدار مختصات س را بازگردانی میکند
        /// </summary>
        public double _MinS {
            get {
                return this.Points.Min(m => m.X);
            }
        }
        /// <summary>
        /// این متد بالاترین مقدار مختصات ت را بازگردانی میکند
        /// </summary>
        public double _MaxT {
            get {
                return this.Points.Max(m => m.Y);
            }
        }


        /// <summary>
        /// برای اینکه بفهمیم دو محوطه یکسان هستند یا نه
        /// </summary>
        public bool EqualsWith(ClosedSpace space) {
            if (this.Lines.Count != space.Lines.Count) {
                return false;
            }
            for (int i = 0; i < this.Lines.Count; i++) {
                DrawLine2D line1, line2;
                line1 = this.Lines.ElementAt(i);
                line2 = space.Lines.ElementAt(i);
                if (!line1.EqualsWith(line2)) {
                    return false;
                }
            }
            return this.Lines.Count == space.Lines.Count;
        }


        /// <summary>
        /// برای اینکه بفهمیم که آیا یک محدوطه بسته در محدوده محدوده بسته دیگر قرار دارند یا خیر
        /// </summary>
        public bool Contains(ClosedSpace space) {
            System.Windows.Point point = space.Points.ElementAt(0);
            foreach (var item in this.Lines) {
                if (item.Equation.GetPointDirection(point.X, point.Y) != item.Equation.Direction) {
                    return false;
                }
            }
            return true;
        }

    }
}
