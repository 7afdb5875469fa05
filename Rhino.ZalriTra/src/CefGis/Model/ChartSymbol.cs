/*
 * Turns a slope grade and the following grade into strings for a chart label. GradeSymbol gives
 * the sign, GradeDisplay gives the size and NextGrade gives a signed value. Distance is rounded
 * once, at construction.
 */
using System;

namespace Rhino.ZalriTra.CefGis.Model
{
    public class ChartSymbol
    {
        private double _grade;
        private double _nextGrade;
        public ChartSymbol(double grade, double nextGrade, double distance)
        {
            _grade = grade;
            _nextGrade = nextGrade;
            // Rounded to one decimal, so 12.37 becomes 12.4. Values set later through the setter
            // are stored unrounded.
            this.Distance = Math.Round(distance, 1);
        }
        public string GradeSymbol
        {
            get
            {
                if (_grade > 0)
                {
                    return "+";
                }
                else if (_grade < 0)
                {
                    return "-";
                }
                return "";
            }
        }
        public string GradeDisplay
        {
            get
            {
                if (_grade < 0)
                {
                    // Shows the size only, with at most one decimal: -3.46 shows as 3.5. A grade
                    // of 0.04 pairs a "+" symbol with the text "0".
                    return (_grade * -1).ToString("0.#");
                }
                else if (_grade > 0)
                {
                    return (_grade).ToString("0.#");
                }
                else { return "0"; }
            }
        }
        public string NextGrade
        {
            get
            {
                if (_nextGrade > 0)
                {
                    return ("+" + _nextGrade.ToString("0.#"));
                }
                // ToString keeps its own minus sign for negative values and shows zero as "0", so
                // only positive values need the added "+".
                return _nextGrade.ToString("0.#");
            }
        }

        public double Distance
        {
            get; set;
        }
    }
}
