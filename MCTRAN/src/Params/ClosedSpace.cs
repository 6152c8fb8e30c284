using System.Collections.Generic;
using System.Linq;
namespace Params {
    public class ClosedSpace {
        public ClosedSpace() {
            this.Fill = ClosedSpaceFills.In;
            this.Lines = new List<DrawLine2D>();
        }

        /// <summary>
        /// زمين يا كاه
        /// </summary>
        public ClosedSpaceFills Fill { get; set; }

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
        /// این متد نقاطی را که برای رسم خطوط مورد نیاز است برمیگرداند
        /// </summary>
        /// <param name="resolution">این متغیر وضوح مورد نظر را دریافت میکند هر چه بیشتر باشد نقاط بیشتری پرداخت میکند</param>
        internal void CallPoints(int resolution) {
            // Any exception while sampling is swallowed, so Points may hold only the lines sampled
            // before the failure, or stay empty.
            try {
                this.Points = new List<System.Windows.Point>();
                // Lines are appended in list order with no reversal, so each segment's points
                // follow that line's own direction.
                for (int i = 0; i < this.Lines.Count; i++) {
                    this.Points.AddRange(this.Lines.ElementAt(i).GetPoints(resolution));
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
                for (int i = 0; i < this.Lines.Count; i++) {
                    this.Points.AddRange(this.Lines.ElementAt(i).GetPoints(200));
                }
            } catch { }
        }


        /// <summary>
        /// این متد کمترین مقدار مختصات س را بازگردانی میکند
        /// </summary>
        public double _MinS {
            // Points must be filled by CallPoints first; Min throws on a null or empty list.
            get {
                return this.Points.Min(m => m.X);
            }
        }

        /// <summary>
        /// این متد بالاترین مقدار مختصات ت را بازگردانی میکند
        /// </summary>
        public double _MaxT {
            // Same precondition as _MinS: Points must be filled and non-empty.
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
            // Only the other space's first sampled point is tested, and its Points must already be
            // filled. It counts as inside when that point lies on the expected side of every
            // bounding line of this space.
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
