using Rhino.ZalriTra.Model;
using System;
using System.Globalization;

namespace Rhino.ZalriTra.Helper
{
    public class CalculateSpeedHelper
    {
        /// <summary>
        /// Uses the current user's rider and bicycle weights, so PubCommData.CurrentUser must be
        /// set.
        /// </summary>
        public static double CalculateSpeed(double elevationv, double gradev, double powerv)
        {
            double rweightv = PubCommData.CurrentUser.Weight;
            double bweightv = PubCommData.CurrentUser.BicycleWeight;
            return CalculateSpeed(elevationv, gradev, powerv, rweightv, bweightv);
        }

        /// <summary>
        /// Returns km/h to two decimals. Elevation is in metres, grade in percent, power in watts,
        /// weights in kg.
        /// </summary>
        public static double CalculateSpeed(double elevationv, double gradev, double powerv, double rweightv, double bweightv)
        {
            // Negative power returns 0 without solving.
            if (powerv < 0)
            {
                return 0;
            }

            // Descents steeper than -10% are treated as -10%.
            if (gradev < -10)
            {
                gradev = -10;
            }

            double[] rho_settings = new double[] { 0.005, 0.004, 0.012 };
            double[] cda_settings = new double[] { 0.388, 0.445, 0.42, 0.3, 0.233, 0.2 };
            int mphv = 0;
            int atempv = 25;
            double windv = 0.0;
            double cdav = cda_settings[0];
            double etav = 0.95;
            double rrv = rho_settings[0];

            // At sea level and 25 °C: 1.293 - 0.1065 = 1.1865 kg/m³.
            double atmosv = (1.293 - 0.00426 * atempv) * Math.Exp(-elevationv / 7000); //calculating atmospheric density using elevation and temperature

            double aeror = 0.5 * cdav * atmosv; //aero drag coefficent

            // Gravity plus rolling force in newtons, negative on steep descents; 80 kg total on
            // 2%: 9.8*80*(0.02+0.005) = 19.6 N.
            double troadv = 9.8 * (rweightv + bweightv) * ((gradev * 0.01) + rrv);

            double speedv = Newton(aeror, windv, troadv, etav, powerv); //Speed in meters per second using Newton's Method

            // mphv is 0, so the factor is 1; the rounded string is parsed back with invariant
            // culture.
            return double.Parse(makeDecimal2(speedv * 3.6 * (mphv == 1 ? 1.609 : 1)), CultureInfo.InvariantCulture); //speed in kmph
        }

        /// <summary>
        /// Solves tran*p = x*(aero*(x+hw)² + tr) for the speed x in m/s.
        /// </summary>
        private static double Newton(double aero, double hw, double tr, double tran, double p)
        {
            double x = 20; //assume we're riding at 20mps (72kph) and use newtons method to numerically solve for velocity
            int maxiter = 10;
            double tol = 0.05; //Convergence tolerence

            // Newton's method takes a solution, x, to try, then calculates what that solution yields, f(x) vs our desired outcome, y. 
            // It tries to iteratively find an x to make x = y

            for (int i = 0; i < maxiter; i++)
            {
                double w = x + hw;
                // Flips drag when the relative wind is negative, so drag keeps opposing the air
                // flow.
                double s = w > 0 ? aero : -aero;
                double f = x * (s * w * w + tr) - tran * p; //Power is force (for cycling it is dominated by aero drag) times velocity so the goal is to find the velocity(x) that solves for the power wattage we input
                double f1 = s * (3 * x + hw) * w + tr; //this is the derivative of f(x)

                //slope of the curve at f(x)

                double newx = x - f / f1; //assuming that this is a close guess, find the next guess using this slope equation
                if (Math.Abs(newx - x) < tol)
                {
                    return newx; //if the guess is close enough, just return this result.
                }
                x = newx; //If the guess wasnt close enough, start the loop over with the new guess as x
            }

            // No convergence within 10 steps yields 0, not the last guess.
            return 0;
        }

        //8.186 to 8.19
        private static string makeDecimal2(double value)
        {
            // Rounds to hundredths by hand: 8.186 becomes 819 and then "8.19"; 0.05 becomes 5 and
            // then "0.05".
            if (value != 0)
            {
                double hundredths = Math.Round(value * 100);

                int wholePart;
                if (hundredths < 100)
                {
                    wholePart = 0;
                }
                else
                {
                    wholePart = Convert.ToInt32((Math.Floor(hundredths / 100)), CultureInfo.InvariantCulture);
                }

                double fraction = hundredths % 100;
                string padding = (fraction < 10) ? "0" : "";
                return (wholePart.ToString() + "." + padding + fraction.ToString());
            }

            // Zero gives "0".
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
