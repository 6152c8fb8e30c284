/*
 * Holds one x/y pair of doubles, set by the constructor and changeable afterwards.
 */
namespace MCTRAN.Pages
{
    public class ChartPoint
    {
        public double XData { get; set; }
        public double YData { get; set; }

        public ChartPoint(double xdata, double ydata)
        {
            this.XData = xdata;
            this.YData = ydata;
        }
    }
}
