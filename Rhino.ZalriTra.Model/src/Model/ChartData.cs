/*
 * One chart point: a string label paired with a numeric value.
 */
namespace Rhino.ZalriTra.Model
{
    public class ChartData
    {
        public string Key { get; set; }
        public double Value { get; set; }
    }
}
