/*
 * Declares the enumerations naming the choices for simulation and geometry settings, such as
 * boundary kinds, fill types, mesh shapes and tally quantities, plus bounds for a non-negative
 * double.
 */
namespace Params
{
    public enum ActionTypes
    {
        Add,
        Delete,
        Import,
        Edit
    }
    public enum Boundary
    {
        Normal,
        Reflective,
        White,
        Periodic
    }
    public enum ClosedSpaceFills
    {
        In,
        Out
    }
    public enum DefinitenessType
    {
        PositiveDefinite,
        PositiveSemidefinite,
        NegativeDefinite,
        NegativeSemidefinite,
        Indefinite
    }
    public enum EquationDirection
    {
        Positive,
        Negative,
        TWOSIDE
    }
    public enum FillTypes
    {
        Pattern,
        Infinite
    }
    public enum FrameTypes
    {
        /// <summary>
        /// Numbering starts at 1, so Hexagonal is 2 and the default value 0 matches no member.
        /// </summary>
        Rectangular = 1,
        Hexagonal
    }
    public enum Implicit_Types
    {
        IMPLICIT,
        NO_IMPLICIT
    }
    public enum MeshTallyType
    {
        Flux,
        Power
    }
    public enum MeshType
    {
        Cartesian,
        Cylindrical,
        Spherical
    }
    public enum SurfaceDirection
    {
        Positive,
        Negative
    }
    struct udouble
    {
        /// <summary>
        /// A rounded value just under double.MaxValue.
        /// </summary>
        public const double MaxValue = 1.79769e+308d;
        public const double MinValue = 0d;
    }
}
