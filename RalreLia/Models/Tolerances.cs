/*
 * Holds two tolerance settings, a percentage as a double and a fixed whole-number amount, set
 * together or one by one.
 */
namespace RalreLia.Models
{
    public class Tolerances
    {
        public double PercentTolerance { get; set; }
        public int ExplicitTolerance { get; set; }

        public Tolerances()
        {
        }

        public Tolerances(double percentTolerance, int explicitTolerance)
        {
            PercentTolerance = percentTolerance;
            ExplicitTolerance = explicitTolerance;
        }
    }
}
