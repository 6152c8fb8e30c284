/*
 * A point matched by its s and t values, plus marks for a breadth-first walk.
 */
namespace Params {
    public class GeometryPoint2D {
        public bool Visited { get; set; }
        public DrawLine2D VisitingLine { get; set; }
        public string Key { get; set; }
        public double? s { get; set; }
        public double? t { get; set; }
        public override bool Equals(object obj) {
            GeometryPoint2D other = obj as GeometryPoint2D;
            if (other == null) return false;
            // Nullable == treats two nulls as equal, so points with unset coordinates match each
            // other.
            return other.s == this.s && other.t == this.t;
        }
    }
}
