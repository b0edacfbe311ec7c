/*
 * Corrects a QT interval for heart rate with one of four formulas, taking QT and mean inter-beat
 * interval in the same integer time base, and reports the unit of each formula's result.
 */
using System;

namespace Branelor.CardioTools
{
    public static class QTCorrection
    {
        /// <summary>
        /// Divides both inputs by 1,000,000 before applying the formula, whose constants work in
        /// seconds. Example: QT 400000 and IBI 640000 become 0.4 and 0.64, giving Bazett 0.5,
        /// Fridericia about 0.464, Framingham about 0.455 and Hodge about 0.459. An unlisted
        /// procedure returns 0.
        /// </summary>
        public static double CorrectQT(long qtInterval, double meanIBI, enQTCorrectionProcedure qtCorrectionProcedure)
        {
            double result = 0;
            switch (qtCorrectionProcedure)
            {
                case enQTCorrectionProcedure.Bazett:
                    result = QTCorrection.bazett((double)qtInterval / 1000000.0, (double)meanIBI / 1000000.0);
                    break;
                case enQTCorrectionProcedure.Framingham:
                    result = QTCorrection.framingham((double)qtInterval / 1000000.0, (double)meanIBI / 1000000.0);
                    break;
                case enQTCorrectionProcedure.Fridericia:
                    result = QTCorrection.fridericia((double)qtInterval / 1000000.0, (double)meanIBI / 1000000.0);
                    break;
                case enQTCorrectionProcedure.Hodge:
                    result = QTCorrection.hodge((double)qtInterval / 1000000.0, (double)meanIBI / 1000000.0);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Units follow from the formulas: dividing QT by the square root of an interval leaves
        /// s^0.5, dividing by the cube root leaves s^(2/3), and the additive formulas stay in
        /// seconds.
        /// </summary>
        public static string GetOutputUnit(enQTCorrectionProcedure qtCorrectionProcedure)
        { 
            string result = "";
            switch (qtCorrectionProcedure)
            {
                case enQTCorrectionProcedure.Bazett:
                    result = "s^0.5";
                    break;
                case enQTCorrectionProcedure.Framingham:
                    result = "s";
                    break;
                case enQTCorrectionProcedure.Fridericia:
                    result = "s^(2/3)";
                    break;
                case enQTCorrectionProcedure.Hodge:
                    result = "s";
                    break;
            }
            return result;
        }

        private static double bazett(double qtInterval, double ibi)
        {
            return
                (double)qtInterval / System.Math.Sqrt(ibi);
        }
        private static double framingham(double qtInterval, double ibi)
        {
            return
                qtInterval + 0.154 * (1 - ibi);
        }
        private static double fridericia(double qtInterval, double ibi)
        {
            return
                (double)qtInterval / Math.Pow(ibi, 1.0 / 3.0);
        }
        private static double hodge(double qtInterval, double ibi)
        {
            // Uses the rate form 1/ibi; for example, an ibi of 0.8 s adds 0.105 × 0.25 = 0.02625
            // s.
            return
                qtInterval + 0.105 * ((1.0 / ibi) -1);
        }
    }
}
