// A stand-in for Microsoft Excel: its TTEST and CHITEST worksheet functions, which NPOI leaves
// unimplemented, computed with MathNet.Numerics and registered with NPOI's evaluator.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Statistics;
using NPOI.SS.Formula.Eval;
using NPOI.SS.Formula.Functions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// TTEST(array1, array2, tails, type): type 1 paired, 2 equal variance, 3 unequal variance
    /// (Welch). Cells holding no number are left out; fewer than two values or no variance gives #DIV/0!.
    /// </summary>
    class TTest : Function
    {
        public ValueEval Evaluate(ValueEval[] Args, int SrcRow, int SrcColumn)
        {
            if (Args.Length != 4)
            {
                return ErrorEval.VALUE_INVALID;
            }
            try
            {
                List<double> X = Numbers.Of(Args[0]);
                List<double> Y = Numbers.Of(Args[1]);
                double Tails = OperandResolver.CoerceValueToDouble(OperandResolver.GetSingleValue(Args[2], SrcRow, SrcColumn));
                double Type = OperandResolver.CoerceValueToDouble(OperandResolver.GetSingleValue(Args[3], SrcRow, SrcColumn));
                // Tails and type are compared as given, so 2.5 gives #NUM! here, while Excel
                // truncates both to integers and would run a two-tailed test.
                if ((Tails != 1 && Tails != 2) || (Type != 1 && Type != 2 && Type != 3))
                {
                    return ErrorEval.NUM_ERROR;
                }
                double T, DegreesOfFreedom;
                if (Type == 1)
                {
                    if (X.Count != Y.Count)
                    {
                        return ErrorEval.NA;
                    }
                    List<double> D = X.Zip(Y, (A, B) => A - B).Where(V => !double.IsNaN(V)).ToList();
                    if (D.Count < 2)
                    {
                        return ErrorEval.DIV_ZERO;
                    }
                    T = D.Mean() / Math.Sqrt(D.Variance() / D.Count);
                    DegreesOfFreedom = D.Count - 1;
                }
                else
                {
                    X = X.Where(V => !double.IsNaN(V)).ToList();
                    Y = Y.Where(V => !double.IsNaN(V)).ToList();
                    if (X.Count < 2 || Y.Count < 2)
                    {
                        return ErrorEval.DIV_ZERO;
                    }
                    double VarianceX = X.Variance(), VarianceY = Y.Variance();
                    double VX = VarianceX / X.Count, VY = VarianceY / Y.Count;
                    double SquaredError;
                    if (Type == 2)
                    {
                        DegreesOfFreedom = X.Count + Y.Count - 2;
                        double Pooled = ((X.Count - 1) * VarianceX + (Y.Count - 1) * VarianceY) / DegreesOfFreedom;
                        SquaredError = Pooled * (1.0 / X.Count + 1.0 / Y.Count);
                    }
                    else
                    {
                        SquaredError = VX + VY;
                        DegreesOfFreedom = SquaredError * SquaredError / (VX * VX / (X.Count - 1) + VY * VY / (Y.Count - 1));
                    }
                    T = (X.Mean() - Y.Mean()) / Math.Sqrt(SquaredError);
                }
                if (double.IsNaN(T) || double.IsInfinity(T))
                {
                    return ErrorEval.DIV_ZERO;
                }
                return new NumberEval(Tails * StudentT.CDF(0, 1, DegreesOfFreedom, -Math.Abs(T)));
            }
            catch (EvaluationException E)
            {
                return E.GetErrorEval();
            }
        }
    }

    /// <summary>
    /// CHITEST(actual, expected): the upper tail of chi-square summed over all cells, with
    /// (rows-1)(columns-1) degrees of freedom, or n-1 for a single row or column.
    /// </summary>
    class ChiTest : Function
    {
        public ValueEval Evaluate(ValueEval[] Args, int SrcRow, int SrcColumn)
        {
            if (Args.Length != 2)
            {
                return ErrorEval.VALUE_INVALID;
            }
            try
            {
                List<double> Actual = Numbers.Of(Args[0]);
                List<double> Expected = Numbers.Of(Args[1]);
                if (Actual.Count != Expected.Count || Actual.Count < 2)
                {
                    return ErrorEval.NA;
                }
                double Sum = 0;
                for (int i = 0; i < Actual.Count; i++)
                {
                    if (Expected[i] == 0)
                    {
                        return ErrorEval.DIV_ZERO;
                    }
                    Sum += (Actual[i] - Expected[i]) * (Actual[i] - Expected[i]) / Expected[i];
                }
                AreaEval Area = Args[0] as AreaEval;
                int Rows = Area == null ? 1 : Area.Height, Columns = Area == null ? 1 : Area.Width;
                int DegreesOfFreedom = Rows > 1 && Columns > 1 ? (Rows - 1) * (Columns - 1) : Actual.Count - 1;
                return new NumberEval(SpecialFunctions.GammaUpperRegularized(DegreesOfFreedom / 2.0, Sum / 2.0));
            }
            catch (EvaluationException E)
            {
                return E.GetErrorEval();
            }
        }
    }

    static class Numbers
    {
        /// <summary>The cells of an argument, NaN where a cell holds no number; an error cell is thrown.</summary>
        public static List<double> Of(ValueEval Arg)
        {
            List<double> Values = new List<double>();
            AreaEval Area = Arg as AreaEval;
            for (int r = 0; r < (Area == null ? 1 : Area.Height); r++)
            {
                for (int c = 0; c < (Area == null ? 1 : Area.Width); c++)
                {
                    ValueEval V = Area == null ? OperandResolver.GetSingleValue(Arg, 0, 0) : Area.GetRelativeValue(r, c);
                    if (V is ErrorEval)
                    {
                        throw new EvaluationException((ErrorEval)V);
                    }
                    Values.Add(V is NumberEval ? ((NumberEval)V).NumberValue : double.NaN);
                }
            }
            return Values;
        }
    }
}
