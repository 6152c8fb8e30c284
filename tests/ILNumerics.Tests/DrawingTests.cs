/*
 * Checks three drawing paths on small inputs: the colour enumerator against the Lines colormap,
 * the empty-grid check on a nested scene, and the stacking of a mesh tally and its grids into a
 * rows × columns × 3 array.
 */
using System.Drawing;
using ILNumerics;
using ILNumerics.Drawing;
using ILNumerics.Drawing.Plotting;
using Xunit;

namespace ILNumerics.Tests {
    public class DrawingTests {
        [Fact]
        public void NextColor_gives_the_map_colours_in_row_order_and_wraps() {
            var map = new ILColormap(Colormaps.Lines);
            var colors = new ILColorEnumerator();
            // Columns 1 to 4 of the map hold R, G, B and A as fractions; each is scaled by 255 and
            // truncated, and column 0 is not compared.
            for (int i = 0; i < map.Length; i++) {
                Color c = colors.NextColor();
                Assert.Equal((int)(map.Data.GetValue(i, 4) * 255f), c.A);
                Assert.Equal((int)(map.Data.GetValue(i, 1) * 255f), c.R);
                Assert.Equal((int)(map.Data.GetValue(i, 2) * 255f), c.G);
                Assert.Equal((int)(map.Data.GetValue(i, 3) * 255f), c.B);
            }
            // Past map.Length colours the enumerator wraps, matching a fresh one's first colour.
            Assert.Equal(new ILColorEnumerator().NextColor(), colors.NextColor());
        }

        [Fact]
        public void CheckGridMajorNotEmpty_finds_empty_tagged_grid_lines_at_any_depth() {
            var inner = new ILGroup();
            var root = new ILScene { new ILGroup { inner } };
            var grid = new ILLines { Tag = ILAxis.GridMajorLinesTag };
            var other = new ILLines { Tag = "other" };
            inner.Add(grid);
            inner.Add(other);
            // Both lines start with the stub's 0 × 3 positions; filling only the tagged one flips
            // the result, so lines with another tag are ignored.
            Assert.False(DebugHelper.CheckGridMajorNotEmpty(root));
            grid.Positions.Storage = ILMath.zeros<float>(2, 3);
            Assert.True(DebugHelper.CheckGridMajorNotEmpty(root));
        }

        [Fact]
        public void Mesh_tally_sequence_stacks_values_and_grids() {
            // As PG_RunTime draws a mesh tally: w = 3 X bins, h = 2 Y bins.
            float[] fg = { 10, 20, 30 }, sg = { 5, 7 };
            var tally = new float[3, 2];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 2; j++) tally[i, j] = 100 * i + j;
            ILArray<float> xx = ILMath.vec<float>(1, 1, 3), yy = ILMath.vec<float>(1, 1, 2);
            for (int i = 0; i < xx.Length; i++) xx[i] = fg[i];
            for (int i = 0; i < yy.Length; i++) yy[i] = sg[i];
            ILArray<float> Y = 1f;
            // meshgrid returns the X grid and writes the Y grid into Y, replacing the scalar 1f;
            // both come out 2 × 3.
            ILArray<float> V = ILMath.meshgrid(xx, yy, Y);
            ILArray<float> Q = ILMath.zeros<float>(yy.Length, xx.Length, 3);
            ILArray<float> Z = tally;
            Q[":;:;0"] = Z;
            Q[":;:;1"] = V;
            Q[":;:;2"] = Y;
            for (int r = 0; r < 2; r++)
                for (int c = 0; c < 3; c++) {
                    // The 3 × 2 tally lands transposed, so Q(1, 2, 0) is tally[2, 1] = 201.
                    Assert.Equal(tally[c, r], Q.GetValue(r, c, 0));
                    Assert.Equal(fg[c], Q.GetValue(r, c, 1));
                    Assert.Equal(sg[r], Q.GetValue(r, c, 2));
                }
            Assert.Equal(new[] { 2, 3, 1 }, Q[":;:;1"].S);
        }
    }
}
